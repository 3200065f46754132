/*
 * Opens a stored path through Process.Start and, if that throws, shows an informational notice
 * translated into the language name read from the registry, rather than letting the error escape.
 */
using System.Windows.Forms;
using System.Diagnostics;
using FortRegistry;
using FortLanguage;

namespace FortStandalone {
    internal class FileOpener {
        private string _path;
        private Translator _translator;

        internal FileOpener(Translator translator, string path) {
            this._translator = translator;
            this._path = path;
        }

        internal void TryOpen() {
            try {
                Process.Start(this._path);
            }
            catch {
                MessageBox.Show(_translator.GetTranslation(RegistryAccess.GetCurrentLanguageName(), "The file does not exists. Operation aborted."), "Fort", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
