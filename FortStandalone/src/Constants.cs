/*
 * Holds a shared, mutable static limit used when the product is unregistered.
 */
namespace FortStandalone {
    internal class Constants {
        internal static int MAX_ENCRYPT_UNREGISTERED = 15;
    }
}
