/*
 * Keeps the event aggregator and second-desktop handle given at construction in read-only fields.
 */
using System;
using GARRADEX.NeoCrossCutter;

namespace Core
{
    public class AppsOnSecondDesktop : IAppsOnSecondDesktop
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IntPtr _hSecondDesktop;

        public AppsOnSecondDesktop(IEventAggregator eventAggregator, IntPtr hSecondDesktop)
        {
            _eventAggregator = eventAggregator;
            _hSecondDesktop = hSecondDesktop;
        }
    }
}
