/*
 * What a background task hands to its completion callback: its result, or the error it caught.
 */
using System;

namespace GARRADEX.NeoCrossCutter.Threading
{
    public class TaskResult<T>
    {
        public T Result { get; set; }

        public Exception Error { get; set; }
    }
}
