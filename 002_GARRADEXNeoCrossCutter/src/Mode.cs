/*
 * Works out the session's mode from one runtime flag and two configuration booleans. Mobility
 * persistence outranks session persistence, which outranks enhanced normal, and normal mode is
 * whatever is left. Only the mobility flag raises PropertyChanged, and the derived mode properties
 * raise no notifications of their own.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GARRADEX.NeoCrossCutter
{
    public class Mode : IMode
    {
        private bool _isMobilityPersistenceEnabled;

        public const string IsMobilityPersistenceEnabledPropertyName = "IsMobilityPersistenceEnabled";

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsNormalMode
        {
            get
            {
                // Because each higher mode also switches off the lower ones, exactly one of the
                // four mode properties is true for a given configuration.
                if (IsSessionPersistenceEnabled || IsMobilityPersistenceEnabled || IsEnhancedNormalMode)
                {
                    return false;
                }
                return true;
            }
        }

        public bool IsEnhancedNormalMode
        {
            get
            {
                if (IsSessionPersistenceEnabled || IsMobilityPersistenceEnabled)
                {
                    return false;
                }
                return ConfigReader.Instance.GetBool(ConfigurationKeys.EnhancedNormalMode);
            }
        }

        public bool IsSessionPersistenceEnabled
        {
            get
            {
                if (IsMobilityPersistenceEnabled)
                {
                    return false;
                }
                return ConfigReader.Instance.GetBool(ConfigurationKeys.SessionLockPersistence_Enabled);
            }
        }

        public bool IsMobilityPersistenceEnabled
        {
            get { return _isMobilityPersistenceEnabled; }
            set
            {
                // Assigning the current value again raises no event.
                if (_isMobilityPersistenceEnabled != value)
                {
                    _isMobilityPersistenceEnabled = value;
                    OnPropertyChanged(IsMobilityPersistenceEnabledPropertyName);
                }
            }
        }

        protected void OnPropertyChanged(string name)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot cause a NullReferenceException.
            PropertyChangedEventHandler eventHandler = PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
