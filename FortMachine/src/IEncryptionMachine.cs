namespace FortMachine {
    /// <summary>
    /// Encrypts and decrypts whole files under a passphrase. Each returns true once targetPath is
    /// written; otherwise message tells why, and a wrong passphrase writes nothing.
    /// </summary>
    public interface IEncryptionMachine {
        /// <summary>Extension an encrypted file's name gets.</summary>
        string EncryptedFileExtension { get; }

        bool EncryptFile(string sourcePath, string targetPath, string passphrase, out string message);

        bool DecryptFile(string sourcePath, string targetPath, string passphrase, out string message);
    }
}
