/*
 * Conversion entry states with implicit numbers, NOT_READY being zero; reordering members
 * renumbers them.
 */
namespace LorvoDex.Server {
    public enum ConversionEntryStatus {
        NOT_READY,
        MISSING,
        OK,
        DOWNLOADING,
        UNKNOWN,
        PENDING_DOWNLOAD,
        ABORT,
        WAIT_FOR_CONVERSION,
        CONVERTING,
        CONVERTED,
        FAILED
    }
}
