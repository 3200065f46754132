/*
 * Handles each command-line path in turn. A file that starts with the signature is decrypted
 * through a passphrase dialog and then handed to FileOpener; any other file is encrypted.
 * Settings, translator and machine are created once and shared by every dialog. Successful
 * encryptions are counted so that, without a license, plain files past the cap are not offered for
 * encryption, while decryption is never capped. A failure on one file shows an error box, and the
 * loop moves on to the next file.
 */
using System;
using System.IO;
using System.Windows.Forms;
using FortLanguage;
using FortMachine;
using FortRegistry;
using FortSettings;

namespace FortStandalone {
    static class Program
    {
        /// <summary>
        /// Encrypts each plain file given and decrypts and opens each encrypted one.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            if(args.Length == 0)
            {
                // With no paths, nothing is set up and no window appears.
                return;
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Properties settings = SettingsLoader.Load();
            Translator languageTranslator = new Translator(
                RegistryAccess.GetTranslationPath(), false
            );
            IEncryptionMachine machine = new FortFactory().CreateEncryptionMachine();

            int encrypted = 0;
            bool capShown = false;
            foreach(string filePath in args)
            {
                try
                {
                    if(!File.Exists(filePath))
                    {
                        throw new Exception(filePath + " " + languageTranslator.GetTranslation(
                            RegistryAccess.GetCurrentLanguageName(), "not found."
                        ));
                    }

                    bool decrypt = FortMachineHelpers.IsFileEncrypted(filePath);
                    // Example with a cap of 1: after one successful encryption the second plain
                    // file hits this branch; a cancelled dialog adds nothing to the count.
                    if(!decrypt && !RegistryAccess.IsLicenseInstalled && encrypted >= Constants.MAX_ENCRYPT_UNREGISTERED)
                    {
                        // The plain files past the cap stay as they are; the message shows once.
                        if(capShown)
                        {
                            continue;
                        }
                        capShown = true;
                        throw new Exception(languageTranslator.GetTranslation(
                            RegistryAccess.GetCurrentLanguageName(),
                            "The unregistered version encrypts no more files in one run."
                        ));
                    }

                    var dialog = new Fort.PassphraseDialog(
                        machine, filePath, decrypt, settings.VerifyEncryptionPassphrase, languageTranslator,
                        settings.AllowUnsecurePassphrases, settings.ShowSuccessfulConfirmation
                    );
                    Application.Run(dialog);
                    // OutputPath stays null when the dialog was cancelled or closed without
                    // success, so neither branch runs.
                    if(dialog.OutputPath != null && decrypt)
                    {
                        new FileOpener(languageTranslator, dialog.OutputPath).TryOpen();
                    }
                    else if(dialog.OutputPath != null)
                    {
                        encrypted++;
                    }
                }
                catch(Exception exception)
                {
                    MessageBox.Show(
                        exception.Message, "Fort",
                        MessageBoxButtons.OK, MessageBoxIcon.Error
                    );
                }
            }
        }
    }
}
