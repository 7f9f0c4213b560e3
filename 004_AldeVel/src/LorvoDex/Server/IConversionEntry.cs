/*
 * Read-only view of a conversion entry's current status.
 */
namespace LorvoDex.Server
{
    public interface IConversionEntry {
        ConversionEntryStatus Status { get; }
    }
}
