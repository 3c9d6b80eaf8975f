/*
 * Contract exposing read-only mode flags, one settable mobility persistence flag, and a
 * PropertyChanged event for change notification.
 */
using System.ComponentModel;

namespace GARRADEX.NeoCrossCutter
{
    public interface IMode
    {
        bool IsNormalMode { get; }
        bool IsSessionPersistenceEnabled { get; }
        bool IsMobilityPersistenceEnabled { get; set; }

        event PropertyChangedEventHandler PropertyChanged;
    }
}
