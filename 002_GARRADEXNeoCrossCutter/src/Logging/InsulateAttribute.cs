/*
 * Marks a class whose calls the interception extension handles.
 */
using System;

namespace GARRADEX.NeoCrossCutter.Logging
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class InsulateAttribute : Attribute
    {
    }
}
