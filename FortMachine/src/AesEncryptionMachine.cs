/*
 * Writes and reads one encrypted file format: a fixed signature, a 16-byte random salt, a 16-byte
 * IV, the AES ciphertext and a 32-byte MAC. One PBKDF2 stream per file, seeded with the passphrase
 * and salt, yields the AES key and then the MAC key, so both methods must take them in the same
 * order. Each operation runs inside Attempt, which turns a returned reason or a thrown exception
 * into the false result and message of IEncryptionMachine.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;

namespace FortMachine {
    /// <summary>
    /// An encrypted file is: signature, salt, IV, the contents encrypted with AES-256, then an
    /// HMAC-SHA256 of all before it. Both keys are derived from the passphrase and the salt.
    /// </summary>
    internal class AesEncryptionMachine : IEncryptionMachine {
        private const int SaltSize = 16, IvSize = 16, MacSize = 32, Iterations = 100000;

        public string EncryptedFileExtension { get { return ".fort"; } }

        public bool EncryptFile(string sourcePath, string targetPath, string passphrase, out string message) {
            return Attempt(out message, () => {
                using(var keys = new Rfc2898DeriveBytes(passphrase, SaltSize, Iterations, HashAlgorithmName.SHA256))
                using(var aes = Aes.Create()) {
                    // The first 32 bytes of the derived stream are the AES key; the later
                    // GetBytes(32) continues the stream and gives the separate MAC key.
                    aes.Key = keys.GetBytes(32);
                    byte[] plain = File.ReadAllBytes(sourcePath);
                    byte[] body = FortMachineHelpers.Signature.Concat(keys.Salt).Concat(aes.IV)
                        .Concat(aes.CreateEncryptor().TransformFinalBlock(plain, 0, plain.Length)).ToArray();
                    File.WriteAllBytes(targetPath, body.Concat(new HMACSHA256(keys.GetBytes(32)).ComputeHash(body)).ToArray());
                }
                return null;
            });
        }

        public bool DecryptFile(string sourcePath, string targetPath, string passphrase, out string message) {
            return Attempt(out message, () => {
                byte[] data = File.ReadAllBytes(sourcePath);
                int saltAt = FortMachineHelpers.Signature.Length, head = saltAt + SaltSize + IvSize;
                // Example: a 3-byte file pads to one 16-byte block, so the file is 10 + 16 + 16 +
                // 16 + 32 = 90 bytes, head is 42 and length is 90 - 42 - 32 = 16.
                int length = data.Length - head - MacSize;
                if(!FortMachineHelpers.IsFileEncrypted(sourcePath) || length < 0)
                    return "The file is not encrypted or is damaged.";

                byte[] salt = data.Skip(saltAt).Take(SaltSize).ToArray();
                using(var keys = new Rfc2898DeriveBytes(passphrase, salt, Iterations, HashAlgorithmName.SHA256))
                using(var aes = Aes.Create()) {
                    aes.Key = keys.GetBytes(32);
                    aes.IV = data.Skip(saltAt + SaltSize).Take(IvSize).ToArray();
                    // Checked before anything is written, so a wrong passphrase is always told apart.
                    if(!new HMACSHA256(keys.GetBytes(32)).ComputeHash(data, 0, head + length).SequenceEqual(data.Skip(head + length)))
                        return "Wrong passphrase.";
                    File.WriteAllBytes(targetPath, aes.CreateDecryptor().TransformFinalBlock(data, head, length));
                }
                return null;
            });
        }

        /// <param name="work">returns why it failed, or null once done</param>
        private static bool Attempt(out string message, Func<string> work) {
            try {
                message = work();
            } catch(Exception exception) {
                message = exception.Message;
            }
            // Success is defined only by a null message, so work must return null on its success
            // path.
            return message == null;
        }
    }
}
