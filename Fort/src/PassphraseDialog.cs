/*
 * Shows a fixed-size form that asks for a passphrase, plus a confirmation when encrypting with
 * verification on. On OK it checks the input and runs the machine. Encrypting writes the path plus
 * the machine's extension; decrypting strips that extension, matched without regard to case. After
 * a successful write the source is deleted, OutputPath is set, an optional notice is shown and the
 * form closes. On any refusal or failure the form stays open and shows the translated reason in
 * the error label.
 */
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using FortLanguage;
using FortMachine;
using FortRegistry;

namespace Fort {
    /// <summary>
    /// Asks for a file's passphrase, then encrypts "name" into "name.fort" or decrypts "name.fort"
    /// into "name". The dialog's own file is deleted only once the new one is written.
    /// </summary>
    public class PassphraseDialog : Form {
        /// <summary>Path of the file written, null until one is.</summary>
        public string OutputPath { get; private set; }

        public PassphraseDialog(IEncryptionMachine machine, string filePath, bool decrypt, bool verifyPassphrase,
            Translator translator, bool allowUnsecurePassphrases, bool showSuccessfulConfirmation) {
            // Looks the language up on every call, so each text follows the language that is
            // current at that moment.
            Func<string, string> translate = text => translator.GetTranslation(RegistryAccess.GetCurrentLanguageName(), text);
            var passphrase = new TextBox { UseSystemPasswordChar = true, Bounds = new Rectangle(160, 12, 210, 24) };
            var confirmation = new TextBox { UseSystemPasswordChar = true, Bounds = new Rectangle(160, 42, 210, 24) };
            // The name lets other code find this label through Controls["error"].
            var error = new Label { Name = "error", ForeColor = Color.Red, Bounds = new Rectangle(12, 72, 358, 30) };
            var ok = new Button { Text = translate(decrypt ? "Decrypt" : "Encrypt"), Bounds = new Rectangle(214, 112, 75, 26) };
            var cancel = new Button { Text = translate("Cancel"), Bounds = new Rectangle(295, 112, 75, 26) };
            Text = "Fort - " + Path.GetFileName(filePath);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ClientSize = new Size(382, 150);
            Controls.AddRange(new Control[] {
                new Label { Text = translate("Passphrase:"), Bounds = new Rectangle(12, 15, 145, 20) }, passphrase, error, ok, cancel
            });
            // Otherwise the confirmation box is never shown and stays empty; the match check below
            // runs under the same condition, so that empty text is never compared.
            if(!decrypt && verifyPassphrase)
                Controls.AddRange(new Control[] {
                    new Label { Text = translate("Confirm passphrase:"), Bounds = new Rectangle(12, 45, 145, 20) }, confirmation
                });
            AcceptButton = ok;
            CancelButton = cancel;
            // Run by Application.Run, where a DialogResult alone does not close the form.
            cancel.Click += (sender, e) => Close();

            ok.Click += (sender, e) => {
                string extension = machine.EncryptedFileExtension, message;
                // Example: decrypting "notes.txt.FORT" gives "notes.txt"; a name without the
                // extension gives the same path back, so the file is rewritten in place.
                string target = !decrypt ? filePath + extension
                    : filePath.EndsWith(extension, StringComparison.OrdinalIgnoreCase)
                        ? filePath.Substring(0, filePath.Length - extension.Length) : filePath;

                // Checks run in this order and the first hit wins; the texts are English keys,
                // translated at the end along with any reason the machine returns.
                if(passphrase.Text.Length == 0)
                    message = "Please enter the passphrase.";
                else if(!decrypt && verifyPassphrase && passphrase.Text != confirmation.Text)
                    message = "The passphrases do not match.";
                else if(!decrypt && !allowUnsecurePassphrases && passphrase.Text.Length < 8)
                    message = "The passphrase must have at least 8 characters.";
                else if(decrypt ? machine.DecryptFile(filePath, target, passphrase.Text, out message)
                                : machine.EncryptFile(filePath, target, passphrase.Text, out message)) {
                    // Skipped when decrypting in place, since the new output would otherwise be
                    // deleted.
                    if(target != filePath)
                        File.Delete(filePath);
                    OutputPath = target;
                    if(showSuccessfulConfirmation)
                        MessageBox.Show(translate(decrypt ? "The file was decrypted." : "The file was encrypted."),
                            "Fort", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    DialogResult = DialogResult.OK;
                    Close();
                    return;
                }
                error.Text = translate(message);
            };
        }
    }
}
