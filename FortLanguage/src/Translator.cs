using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace FortLanguage {
    /// <summary>
    /// Translates English texts through "&lt;folder&gt;&lt;languageName&gt;.json", a JSON object from
    /// English texts to their translations.
    /// </summary>
    public class Translator {
        private string _translationPath;
        private bool _languageFileRequired;

        /// <param name="languageFileRequired">true: a language with no file throws FileNotFoundException;
        /// false: its texts come back in English</param>
        public Translator(string translationPath, bool languageFileRequired) {
            this._translationPath = translationPath;
            this._languageFileRequired = languageFileRequired;
        }

        /// <returns>the translation, or the text unchanged when the language file lacks it</returns>
        public string GetTranslation(string languageName, string text) {
            string path = this._translationPath + languageName + ".json";
            if(!File.Exists(path)) {
                if(this._languageFileRequired)
                    throw new FileNotFoundException("No language file for " + languageName, path);
                return text;
            }

            var translations = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path));
            return translations.TryGetValue(text, out string translation) ? translation : text;
        }
    }
}
