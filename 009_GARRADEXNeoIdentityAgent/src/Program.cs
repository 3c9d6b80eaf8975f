using System;
using System.Windows.Forms;
using GARRADEX.NeoCrossCutter;
using NLog;
using Unity;

namespace GARRADEX.NeoIdentityAgent
{
    internal static class Program
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        ///     Starts the agent: command-line Key=Value settings first, then the two bootstrapper
        ///     stages on this (the main UI) thread, the listeners, the smart-card dialog hook and the
        ///     message loop, which runs until the application exits.
        /// </summary>
        [STAThread]
        private static void Main(string[] args)
        {
            ConfigReader.Instance.SetCommandLineArguments(args);
            Logger.Info("Program - starting.");

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            using (var bootstrapper = new Bootstrapper(new UnityContainer()))
            using (var smartCardDialogHook = new SmartCardDialogHook())
            {
                bootstrapper.Configure();
                bootstrapper.ConfigureViews();
                bootstrapper.InitialiseViews();
                bootstrapper.Initialise();

                foreach (var label in ConfigReader.Instance.GetStringArray(ConfigurationKeys.SmartCardDialogPromptTitles))
                {
                    smartCardDialogHook.AddWindowLabel(label);
                }

                smartCardDialogHook.StartCapturing();

                Application.Run();
            }

            Logger.Info("Program - ended.");
        }
    }
}
