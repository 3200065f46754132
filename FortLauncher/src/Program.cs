/*
 * Opens the passphrase dialog for the one file named on the command line, once that file exists
 * and is found to be Fort-encrypted. It sets up the UI, the translator and DPI awareness first,
 * then checks the file, asks the factory for an encryption machine and runs the dialog with it.
 * Every exception along the way ends as an error message box.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using FortLanguage;
using FortMachine;
using FortRegistry;

namespace FortLauncher {
    static class Program
    {
        // For Windows Vista or greater.
        [DllImport("user32.dll")]
        private static extern bool SetProcessDPIAware();

        [STAThread]
        static void Main(string[] args)
        {
            if(args.Length == 0)
            {
                // Nothing to do.

                return;
            }
            
            try
            {
                Application.EnableVisualStyles();
                // Must run before any window is created, or WinForms throws
                // InvalidOperationException.
                Application.SetCompatibleTextRenderingDefault(false);

                // Built before the file checks because their error texts are translated through
                // it.
                Translator languageTranslator = new Translator(
                    RegistryAccess.GetTranslationPath(), false
                );
                // SetProcessDPIAware first exists in Vista, whose major version is 6, so older
                // systems skip the call.
                if(Environment.OSVersion.Version.Major >= 6)
                {
                    // Only for Vista or greater.

                    SetProcessDPIAware();
                }

                // Display the dialog for what's passed in.

                string filePath = args[0];
                if(!File.Exists(filePath))
                {
                    throw new Exception(filePath + " " + languageTranslator.GetTranslation(
                        RegistryAccess.GetCurrentLanguageName(), "not found."
                    ));
                }

                if(!FortMachineHelpers.IsFileEncrypted(filePath))
                {
                    throw new Exception(filePath + " " + languageTranslator.GetTranslation(
                        RegistryAccess.GetCurrentLanguageName(),
                        "is not encrypted with Fort. Aborting."
                    ));
                }

                IEncryptionMachine machine =
                    new FortFactory().CreateEncryptionMachine();
                // A null machine ends the program quietly, with no message box.
                if(machine == null)
                {
                    return;
                }

                Application.Run(new Fort.PassphraseDialog(
                    machine, filePath, true, false, languageTranslator, false, false
                ));
            }
            catch(Exception exception)
            {
                // Registry and translator failures also land here, shown untranslated.
                MessageBox.Show(
                    exception.Message, "Fort",
                    MessageBoxButtons.OK, MessageBoxIcon.Error
                );
            }
        }
    }
}
