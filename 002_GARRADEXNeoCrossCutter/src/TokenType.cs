/*
 * Token kinds backed by uint; PIN, with value zero, is the only member.
 */
namespace GARRADEX.NeoCrossCutter
{
    public enum TokenType : uint
    {
        PIN = 0,
    }
}
