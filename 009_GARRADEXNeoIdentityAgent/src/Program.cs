using System;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using NLog;
using Unity;

namespace GARRADEX.NeoIdentityAgent
{
    public static class Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     Starts the agent with the command line's Key=Value settings and ends when it exits.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            ConfigReader.Instance.SetCommandLineArguments(args);
            Logger.Info("Program - starting.");
            if (ConfigReader.TrialMode && ConfigReader.TrialExpired)
            {
                Logger.Error("Program - this test version has expired.");
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            using (var bootstrapper = new Bootstrapper(new UnityContainer()))
            {
                Run(bootstrapper);
            }

            Logger.Info("Program - ended.");
        }

        /// <summary>
        ///     Sets the agent going on the calling thread, which becomes its main UI thread: the
        ///     two bootstrapper stages, the listeners, the smart-card dialog hook and the message
        ///     loop, which runs until the application exits.
        /// </summary>
        public static void Run(Bootstrapper bootstrapper)
        {
            bootstrapper.Configure();
            bootstrapper.ConfigureViews();
            bootstrapper.InitialiseViews();
            bootstrapper.Initialise();

            using (var smartCardDialogHook = new SmartCardDialogHook())
            {
                foreach (var label in ConfigReader.Instance.GetStringArray(ConfigurationKeys.SmartCardDialogPromptTitles))
                {
                    smartCardDialogHook.AddWindowLabel(label);
                }

                smartCardDialogHook.StartCapturing();

                Application.Run();
            }
        }
    }
}
