/*
 * Values are ordinals 0 to 3, not bit counts. KeySize_Unknown is zero and is therefore the default
 * value.
 */
namespace GARRADEX.ICardServiceProvider
{
    public enum SmartCardKeySizes
    {
        KeySize_Unknown = 0,
        KeySize_1024 = 1,
        KeySize_2048 = 2,
        KeySize_4096 = 3
    }
}
