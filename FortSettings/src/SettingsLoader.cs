/*
 * Keeps the extension's settings as indented JSON in fort.conf under the APPDATA folder. Load
 * starts from a default Properties, whose constructor creates the folder and fixes the save path,
 * then swaps in the file's contents if present; Save writes all public properties back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace FortSettings{
    public static class SettingsLoader{
		/// <summary>
		/// Loads setting from file.
		/// If there is no file it returns default settings.
		/// </summary>
		/// <returns>Properties object</returns>
		public static Properties Load(){
			Properties prop = new Properties();
			var path = Environment.GetEnvironmentVariable("APPDATA") + "\\Fortcryptoextension";
			path += "\\fort.conf";
			
			// Without the file, the initializer defaults are returned and nothing is written until
			// Save.
			if(File.Exists(path)){
                var json = File.ReadAllText(path);
				// Newtonsoft calls the parameterless constructor, so loaded settings get the save
				// path too; keys absent from the JSON keep their defaults.
				prop = JsonConvert.DeserializeObject<Properties>(json);				
			}
			
			return prop;
		}
    }

	public class Properties{
		private string _path;

		public bool MakeBackupBeforeEncryption{ get; set; } = true;
		public bool AllowUnsecurePassphrases { get; set; } = true;
		public string VirtualKeyBoardPath { get; set; } = "c:\\Windows\\System32\\osk.exe";
		
		public List<string> FilesCache { get; set; } = new List<string>();

		public bool EnablePasswordManagerProtectionTimer{ get; set; } = true;
		public int PasswordAutoEncryptionIntervalInMinutes{ get; set; } = 5;
        public string LastKnownCryptorFilename { get; set; } = "";

        /// <summary>
        /// Every instance creates the folder as a side effect.
        /// </summary>
        public Properties(){
			var path = Environment.GetEnvironmentVariable("APPDATA") + "\\Fortcryptoextension";
			
			if(!Directory.Exists(path))
				Directory.CreateDirectory(path);
			
			path += "\\fort.conf";
			_path = path;
		}
		
        public bool ShowSuccessfulConfirmation { get; set; }
        public bool EncryptDirectoriesRecursively { get; set; }
        public bool VerifyEncryptionPassphrase { get; set; }
        public bool EnableClipboardMonitor { get; set; }
        public bool EncryptFilenames { get; set; }
        public bool DecryptFilenames { get; set; }
		
		public bool Save(){
			try {
				string output = JsonConvert.SerializeObject(this, Formatting.Indented);
                // False overwrites the file rather than appending to it.
                var writer = new StreamWriter(_path, false, Encoding.UTF8);
                writer.Write(output);
                writer.Close();
			    return true;
			} catch {
				return false;
			}
		}
    }

}
