/*
 * The store's products, and two kinds of special entry: gift and restore.
 */
namespace Stores
{
    public enum Product
    {
        DoubleWinnings,
        UnlockCars,
        UnlockTracks,
        Career30k,
        Career60k,
        Career100k,
        Career200k,
        Career500k,
        Career1m,
        AllAccess
    }

    public enum SpecialProductType
    {
        Gift,
        Restore
    }
}
