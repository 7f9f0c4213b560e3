/*
 * Conversion states use implicit values 0 to 10, so NOT_READY is the default and reordering the
 * members renumbers them.
 */
namespace LorvoDex.Server
{
    public enum ConversionEntryStatus
    {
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
        FAILED,
    }

    public interface IConversionEntry
    {
        ConversionEntryStatus Status { get; }
        
    }
}
