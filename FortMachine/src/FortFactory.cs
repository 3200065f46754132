/*
 * Hands callers an IEncryptionMachine while the AES implementation stays internal.
 */
namespace FortMachine {
    public class FortFactory {
        public IEncryptionMachine CreateEncryptionMachine() {
            return new AesEncryptionMachine();
        }
    }
}
