/*
 * Marks a member whose calls the interception extension logs.
 */
using System;

namespace GARRADEX.NeoCrossCutter.Logging
{
    [AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property, Inherited = true)]
    public sealed class LogInterceptorAttribute : Attribute
    {
    }
}
