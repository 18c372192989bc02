/*
 * Gates the setup package's install and uninstall steps. Before install, it asks WMI for the
 * machine's manufacturer and aborts with an InstallException unless the manufacturer contains the
 * expected string. After install, it runs a batch file from the installed assembly's directory
 * through a hidden cmd.exe. Before uninstall, it kills running instances of the security client
 * and relaunches the client in password mode. It aborts with a localized message read from an INI
 * file unless the client exits with the expected code, and only then runs the delete batch file.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Management;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace InstallScript
{
    [RunInstaller(true)]
    public class SSInstaller : System.Configuration.Install.Installer
    {
        private static string SchedulerPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.System) + "\\schtasks.exe";
        public string schFile { get; set; }

        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern ushort GetUserDefaultUILanguage();
        [DllImport("Kernel32.dll", CharSet = CharSet.Auto)]
        private static extern ushort GetSystemDefaultUILanguage();
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// Returns true unconditionally, so OnBeforeUninstall always runs the password step.
        /// </summary>
        private bool ShouldCheckPWforUninstall()
        {
            return true; 
        }

        /// <summary>
        /// Picks an INI file and section from the user's UI language ID and reads KeyName from it;
        /// any ID not listed falls back to the same file and section as the 1033/2057 branch.
        /// Example: ID 1042 reads the key from section "0412" of res\ini\UI_SCC_0412.ini under the
        /// executing assembly's directory.
        /// </summary>
        private string GetUninstallErrorMessage(string KeyName, string defaultMessage)
        {
            // MUI 처리
            ushort UserLanguage = GetUserDefaultUILanguage();
            string iniPath = "";
            string sectionKeyName = "";
            string modulePath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string iniFilePath = modulePath + "\\res\\ini\\";

            if (UserLanguage == 1042) //ko-kr 
            {
                iniPath = iniFilePath + "UI_SCC_0412.ini";
                sectionKeyName = "0412";
            }
            else if ((UserLanguage == 2057) || (UserLanguage == 1033)) //en-uk
            {
                iniPath = iniFilePath + "UI_SCC_0409.ini";
                sectionKeyName = "0409";
            }
            else if ((UserLanguage == 2058) || (UserLanguage == 3082))  //es-mx
            {
                iniPath = iniFilePath + "UI_SCC_0C0A.ini";
                sectionKeyName = "0C0A";
            }
            else if (UserLanguage == 1046)  //pt-br
            {
                iniPath = iniFilePath + "UI_SCC_0416.ini";
                sectionKeyName = "0416";
            }
            else if (UserLanguage == 2052)  //zh-cn
            {
                iniPath = iniFilePath + "UI_SCC_0804.ini";
                sectionKeyName = "0804";
            }
            else //etc lang return en-uk
            {
                iniPath = iniFilePath + "UI_SCC_0409.ini";
                sectionKeyName = "0409";
            }

            // GetPrivateProfileString copies defaultMessage into the buffer when the file, section
            // or key is absent, so the caller always gets some text; longer values are cut to fit
            // the 255-character buffer.
            StringBuilder sbRetVal = new StringBuilder(255);
            GetPrivateProfileString(sectionKeyName, KeyName, defaultMessage, sbRetVal, 255, iniPath);
            return sbRetVal.ToString();
        }


        protected override void OnBeforeInstall(IDictionary savedState)
        {
            // Failing here stops the install before base.OnBeforeInstall runs. This message's
            // language follows the system UI language, while uninstall messages follow the user UI
            // language.
            if (IsQuavilorPC() == false)
            {
                if (GetSystemDefaultUILanguage() == 1042)
                {
                    throw new InstallException("삼성 컴퓨터에서만 설치 가능합니다.");
                }
                else
                {
                    throw new InstallException("This setup is only available on Quavilor Computer.");
                }
            }

            base.OnBeforeInstall(savedState);
        }


        protected override void OnAfterInstall(IDictionary savedState)
        {
            // PROCESSOR_ARCHITEW6432 is set only for a 32-bit process on 64-bit Windows, and that
            // case selects the 64-bit task batch file.
            bool isWow64Process = (string.IsNullOrEmpty(System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432")) == false);
            // The assemblypath parameter is the full path of the installed assembly; its directory
            // holds the batch files and the client executable.
            string assemblypath = Path.GetDirectoryName(this.Context.Parameters["assemblypath"]);

            try
            {
                string batchFilePath = assemblypath + "\\" + ((isWow64Process == true) ? "SSTaskAdd64.bat" : "SSTaskAdd.bat");

                // WaitForExit blocks the installer until the batch finishes, and any failure to
                // start it is swallowed so the install still completes.
                Process.Start(new ProcessStartInfo
                {
                    FileName = Path.Combine(Environment.SystemDirectory, "cmd.exe"),
                    Arguments = string.Format("/C \"{0}\"", batchFilePath),
                    ErrorDialog = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = false
                }).WaitForExit();
            }
            catch
            {
            }
            base.OnAfterInstall(savedState);
        }

        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            string assemblypath = Path.GetDirectoryName(this.Context.Parameters["assemblypath"]);
            //password check
            if (ShouldCheckPWforUninstall())
            {
                string securityPath = assemblypath + "\\QuavilorSecurity.exe";

                //Process 사용하는 Client 종료
                Process[] processes = Process.GetProcessesByName("QuavilorSecurity");

                // Existing client instances are killed first so that the password prompt launched
                // below runs as a new process.
                if (processes.Length != 0)
                {
                    foreach (Process process in processes)
                    {
                        process.Kill();
                        process.Dispose();
                    }
                }

                // 프로세스 메모리 해제 시간 확보
                Thread.Sleep(300);

                // Unlike the batch calls, this start is not inside a try, so an exception here
                // (for example a missing executable) aborts the uninstall.
                Process ClientPasswordProc = Process.Start(new ProcessStartInfo
                {
                    FileName = securityPath,
                    WindowStyle = ProcessWindowStyle.Normal,
                    Arguments = "/UNINSTALL_PW"
                });

                ClientPasswordProc.WaitForExit();
                int exitCode = ClientPasswordProc.ExitCode;
                ClientPasswordProc.Dispose();

                // Any exit code other than 1024 throws, which cancels the uninstall. The message
                // is the localized S_COMMON_BTN_CANCEL text, or "Cancel" when the INI has no
                // value.
                if (exitCode != 1024)
                {
                    string defaultMsgKey = "S_COMMON_BTN_CANCEL";
                    string defaultMessage = "Cancel";

                    defaultMessage = GetUninstallErrorMessage(defaultMsgKey, defaultMessage);
                    throw new InstallException(defaultMessage);
                }


            }

            try
            {

                // Reached only when the password step did not throw, so the tasks are deleted only
                // for an uninstall that will proceed.
                string batchFilePath = assemblypath + "\\SSTaskDelete.bat";

                Process.Start(new ProcessStartInfo
                {
                    FileName = Path.Combine(Environment.SystemDirectory, "cmd.exe"),
                    Arguments = string.Format("/C \"{0}\"", batchFilePath),
                    ErrorDialog = false,
                    WindowStyle = ProcessWindowStyle.Hidden,
                    CreateNoWindow = true,
                    UseShellExecute = false
                }).WaitForExit();
            }
            catch
            {
            }

            base.OnBeforeUninstall(savedState);
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {

            base.OnAfterUninstall(savedState);
        }

        /// <summary>
        /// Returns true as soon as any Win32_ComputerSystem instance has a Manufacturer containing
        /// the string, compared after ToUpper. A null Manufacturer throws inside the try, and that
        /// instance is skipped.
        /// </summary>
        private bool IsQuavilorPC()
        {
            ManagementObjectSearcher mos = new ManagementObjectSearcher(@"root\CIMV2", "Select * from Win32_ComputerSystem");
            foreach (ManagementObject mo in mos.Get())
            {
                try
                {
                    if (mo.GetPropertyValue("Manufacturer").ToString().ToUpper().Contains("QUAVILOR"))
                    {
                        return true;
                    }
                }
                catch { }
            }

            return false;
        }
    }
}
