/*
 * Values are ordinals 0 to 3, not bit counts. KeySz_Unknown is zero and is therefore the default
 * value.
 */
namespace GARRADEX.ICardServiceProvider
{
    public enum SmartCardKeySizes
    {
        KeySz_Unknown = 0,
        KeySz_1024 = 1,
        KeySz_2048 = 2,
        KeySz_4096 = 3
    }
}
