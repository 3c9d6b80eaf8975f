/*
 * A payload type with no data and only a parameterless constructor.
 */
namespace GARRADEX.NeoCrossCutter
{
    public class ErrorEventArgs
    {
        public ErrorEventArgs()
        {

        }
    }
}
