/*
 * Runs SSInstaller's install hooks without an installer host. It builds an InstallContext holding
 * this assembly's path, then calls the protected before and after steps through reflection, in
 * that order. If a step throws, its own message goes to standard error and the exit code is 1.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;

namespace InstallScript
{
    /// <summary>
    /// Does the setup host's part: creates SSInstaller, hands it the context with its assembly
    /// path and runs its install steps, or with /u its uninstall steps.
    /// </summary>
    public class InstallUtil
    {
        public static int Main(string[] args)
        {
            // Only an exact "/u" in the first argument selects uninstall; any other or later
            // argument is ignored.
            bool uninstall = (args.Length > 0 && args[0] == "/u");
            SSInstaller installer = new SSInstaller();
            installer.Context = new InstallContext();
            installer.Context.Parameters["assemblypath"] = typeof(SSInstaller).Assembly.Location;

            try
            {
                if (uninstall)
                {
                    // The after step only runs if the before step returned without throwing,
                    // because an exception skips straight to the catch.
                    RunStep(installer, "OnBeforeUninstall");
                    RunStep(installer, "OnAfterUninstall");
                }
                else
                {
                    RunStep(installer, "OnBeforeInstall");
                    RunStep(installer, "OnAfterInstall");
                }
            }
            catch (TargetInvocationException e)
            {
                // Invoke wraps whatever the step threw, so the inner exception carries the step's
                // real message.
                Console.Error.WriteLine(e.InnerException.Message);
                return 1;
            }

            Console.WriteLine(uninstall ? "The uninstall is done." : "The install is done.");
            return 0;
        }

        public static void RunStep(Installer installer, string step)
        {
            // These hooks are protected on Installer, hence NonPublic; invoking the base
            // MethodInfo still dispatches to SSInstaller's overrides, and the new Hashtable serves
            // as the step's saved state.
            MethodInfo method = typeof(Installer).GetMethod(step, BindingFlags.Instance | BindingFlags.NonPublic);
            method.Invoke(installer, new object[] { new Hashtable() });
        }
    }
}
