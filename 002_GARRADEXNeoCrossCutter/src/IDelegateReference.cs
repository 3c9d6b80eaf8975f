/*
 * Contract exposing a delegate through a Target property typed only as Delegate.
 */
using System;

namespace GARRADEX.NeoCrossCutter
{
    public interface IDelegateReference
    {
        Delegate Target { get; }
    }
}
