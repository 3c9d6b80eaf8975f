using System;

namespace Core.Events
{
    public class OnMobilityReverificationCompleteEventArgs : EventArgs
    {
        public OnMobilityReverificationCompleteEventArgs(bool isSuccess)
        {
            IsSuccess = isSuccess;
        }

        public bool IsSuccess { get; }
    }
}
