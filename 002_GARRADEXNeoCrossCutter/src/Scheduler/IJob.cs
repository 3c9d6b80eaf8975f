/*
 * Contract for a job with an Id and enabled flag, a remaining-time query, two reset paths and Run.
 */
namespace GARRADEX.NeoCrossCutter.Scheduler
{
    public interface IJob 
    {
        string Id { get; set; }
        bool IsEnabled { get; set; }

        int GetRemainingTime();
        void Reset();
        void ResetOnTimeChange();
        /// <summary>
        /// The single object parameter matches the TimerCallback delegate signature.
        /// </summary>
        void Run(object state);
    }

    
}
