/*
 * Recognises encrypted files by the signature that every encrypted file starts with.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace FortMachine {
    public static class FortMachineHelpers {
        /// <summary>Every encrypted file begins with these bytes.</summary>
        internal static readonly byte[] Signature = Encoding.ASCII.GetBytes("FORTCRYPT1");

        public static bool IsFileEncrypted(string filePath) {
            byte[] head = new byte[Signature.Length];
            using(var file = File.OpenRead(filePath)) {
                // Files shorter than the signature, empty ones included, read fewer bytes and
                // count as not encrypted.
                return file.Read(head, 0, head.Length) == head.Length && head.SequenceEqual(Signature);
            }
        }
    }
}
