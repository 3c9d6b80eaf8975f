/*
 * Plain data holder that pairs an integer certificate count with a SmartCardKeySizes value.
 */
namespace GARRADEX.ICardServiceProvider
{
    public class SmartCardFeatures
    {
        public int maxCertificates;
        public SmartCardKeySizes KeySizes;
    }
}
