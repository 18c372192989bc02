/*
 * Tests SSInstaller's protected install and uninstall steps, calling them the way the example host
 * does. Each test sets the locale or architecture variables it needs before calling a step. It
 * checks the localized refusal and cancel messages, the client path written into the task file,
 * and that a refused uninstall still ends a running client.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace InstallScript
{
    // One class: the tests set process environment variables that the stand-ins read.
    public class SSInstallerTests
    {
        // Creates SSInstaller with the context that the example hands it.
        private static SSInstaller NewInstaller()
        {
            SSInstaller installer = new SSInstaller();
            installer.Context = new InstallContext();
            // Later tests look for QuavilorSecurity.exe in the directory of this path.
            installer.Context.Parameters["assemblypath"] = typeof(SSInstaller).Assembly.Location;
            return installer;
        }

        // Runs a protected step as the example does and rethrows what the step itself threw.
        private static void RunStep(SSInstaller installer, string step)
        {
            MethodInfo method = typeof(Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic);
            try
            {
                method.Invoke(installer, new object[] { new Hashtable() });
            }
            catch (TargetInvocationException e)
            {
                // Without unwrapping, Assert.Throws<InstallException> would see
                // TargetInvocationException and fail, since it requires the exact type.
                throw e.InnerException;
            }
        }

        [Theory]
        [InlineData("en_US.UTF-8", "This setup is only available on Quavilor Computer.")]
        [InlineData("ko_KR.UTF-8", "컴퓨터에서만 설치 가능합니다.")]
        public void InstallIsRefusedOffQuavilorComputers(string lang, string messageEnd)
        {
            // The maker comes from the System.Management stub's sys_vendor read, so this expects a
            // machine with another vendor.
            Environment.SetEnvironmentVariable("LANG", lang);
            InstallException e = Assert.Throws<InstallException>(() => RunStep(NewInstaller(), "OnBeforeInstall"));
            // Only the end of the message is fixed, e.g. for ko_KR it must end with the Korean
            // sentence.
            Assert.EndsWith(messageEnd, e.Message);
        }

        // The task file that the schtasks.exe stand-in writes.
        private static readonly string TaskFile = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SSInstaller).Assembly.Location), "../../../../stubs/Tasks/QuavilorSecurity"));

        [Theory]
        [InlineData(null)]
        [InlineData("AMD64")]
        public void InstallRegistersTheClientTask(string processorArchitew6432)
        {
            // Deleting first keeps a file from an earlier run from passing the check, and
            // File.Delete is silent when the file is absent. TaskFile climbs four levels from the
            // assembly directory, e.g. from X/tests/bin/Debug/net48 to
            // X/stubs/Tasks/QuavilorSecurity.
            File.Delete(TaskFile);
            // Null removes the variable, so both cases, no variable and AMD64, must register the
            // same client path.
            Environment.SetEnvironmentVariable("PROCESSOR_ARCHITEW6432", processorArchitew6432);
            SSInstaller installer = NewInstaller();
            RunStep(installer, "OnAfterInstall");
            string client = Path.Combine(Path.GetDirectoryName(installer.Context.Parameters["assemblypath"]), "QuavilorSecurity.exe");
            // The path must appear in double quotes, which keeps a directory containing spaces
            // intact.
            Assert.Contains("\"" + client + "\"", File.ReadAllText(TaskFile));
        }

        [Theory]
        [InlineData("en_US.UTF-8", "Cancel")]
        [InlineData("ko_KR.UTF-8", "취소")]
        [InlineData("es_MX.UTF-8", "Cancelar")]
        [InlineData("pt_BR.UTF-8", "Cancelar")]
        [InlineData("zh_CN.UTF-8", "取消")]
        public void UninstallIsCancelledInTheUserLanguageWhenThePasswordIsRefused(string lcMessages, string cancel)
        {
            // LC_ALL overrides LC_MESSAGES under POSIX locale rules, so a leftover value would
            // mask the language chosen here.
            Environment.SetEnvironmentVariable("LC_ALL", null);
            Environment.SetEnvironmentVariable("LC_MESSAGES", lcMessages);
            InstallException e = Assert.Throws<InstallException>(() => RunStep(NewInstaller(), "OnBeforeUninstall"));
            // The message must be exactly the cancel word, e.g. "Cancelar" for both es_MX and
            // pt_BR.
            Assert.Equal(cancel, e.Message);
        }

        [Fact]
        public void UninstallEndsTheClientAndKeepsTheTaskUntilThePasswordPasses()
        {
            SSInstaller installer = NewInstaller();
            // Installing first creates the task file that the last assertion expects to survive.
            RunStep(installer, "OnAfterInstall");
            Process client = Process.Start(Path.Combine(Path.GetDirectoryName(installer.Context.Parameters["assemblypath"]), "QuavilorSecurity.exe"));
            try
            {
                Assert.Throws<InstallException>(() => RunStep(installer, "OnBeforeUninstall"));
                // This is true only if the client exited within five seconds, so the step must end
                // it even though it throws.
                Assert.True(client.WaitForExit(5000));
                Assert.True(File.Exists(TaskFile));
            }
            finally
            {
                // Killing in finally keeps a failed assertion from leaving the client running into
                // later tests.
                if (!client.HasExited)
                {
                    client.Kill();
                }
            }
        }
    }
}
