// Stand-in for the vendor's WPF settings-controls library (not available here): the shared settings
// engine and the observer hub its controls and callers use. Plain classes with no WPF base, so code
// that only touches these statics also runs where WPF does not.
using System;
using System.Collections.Generic;
using NahimicSettingsControlLib;

namespace NahimicSettingsWPFControls
{
    public interface INahimicSettingsObserver
    {
        bool IsBlind { get; }
        void SettingChanged(ENahimicSetting eSetting, Guid? appId, Guid? profileId);
        void StreamListChanged();
    }

    public class NahimicSettingsControl
    {
        public static readonly NSControl s_NahimicSettings = new NSControlClass();
        public static readonly NahimicSettingsObserverHandler s_NahimicSettingsObserverHandler = new NahimicSettingsObserverHandler();

        internal static INSProfile CurrentProfile()
        {
            INSApplication application;
            s_NahimicSettings.OpenDefaultApplication(out application);
            INSProfile profile;
            application.GetProfile(out profile);
            return profile;
        }

        /// <summary>
        /// The setting in the default application's current profile; null for a value that names no setting.
        /// </summary>
        internal static INSSetting OpenCurrentSetting(ENahimicSetting eSetting)
        {
            if (!Enum.IsDefined(typeof(ENahimicSetting), eSetting))
            {
                return null;
            }
            INSStore store;
            CurrentProfile().OpenStore(out store);
            INSSetting setting;
            store.OpenSetting(eSetting, out setting);
            return setting;
        }
    }

    /// <summary>
    /// Registered with the engine while it has observers; hands each setting or stream-list change to
    /// every observer that is not blind at that moment.
    /// </summary>
    public class NahimicSettingsObserverHandler : INSNotificationClient
    {
        readonly List<INahimicSettingsObserver> _observers = new List<INahimicSettingsObserver>();

        public void Subscribe(INahimicSettingsObserver observer)
        {
            lock (_observers)
            {
                if (_observers.Contains(observer))
                {
                    return;
                }
                _observers.Add(observer);
                if (_observers.Count > 1)
                {
                    return;
                }
            }
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.RegisterNotificationClient(ref client);
        }

        public void Unsubscribe(INahimicSettingsObserver observer)
        {
            lock (_observers)
            {
                if (!_observers.Remove(observer) || _observers.Count > 0)
                {
                    return;
                }
            }
            INSNotificationClient client = this;
            NahimicSettingsControl.s_NahimicSettings.UnregisterNotificationClient(ref client);
        }

        void Dispatch(Action<INahimicSettingsObserver> call)
        {
            INahimicSettingsObserver[] observers;
            lock (_observers)
            {
                observers = _observers.ToArray();
            }
            foreach (INahimicSettingsObserver observer in observers)
            {
                if (!observer.IsBlind)
                {
                    call(observer);
                }
            }
        }

        public void ApplicationSettingChanged(Guid appId, ENahimicSetting eSetting) { Dispatch(o => o.SettingChanged(eSetting, appId, null)); }
        public void GlobalSettingChanged(ENahimicSetting eSetting) { Dispatch(o => o.SettingChanged(eSetting, null, null)); }
        public void ProfileSettingChanged(Guid profileId, ENahimicSetting eSetting) { Dispatch(o => o.SettingChanged(eSetting, null, profileId)); }
        public void ApplicationStreamListChanged(Guid appId) { Dispatch(o => o.StreamListChanged()); }
        public void GlobalStreamListChanged() { Dispatch(o => o.StreamListChanged()); }
        public void ApplicationAdded(Guid appId) { }
        public void ApplicationChanged(Guid appId) { }
        public void ApplicationRemoved(Guid appId) { }
        public void ProfileAdded(Guid profileId) { }
        public void ProfileChanged(Guid profileId) { }
        public void ProfileRemoved(Guid profileId) { }
    }
}

namespace NahimicSettingsWPFControls.ProfileControls
{
    /// <summary>
    /// A view of one engine profile; two views are equal when they show the same profile ID.
    /// </summary>
    public class NSProfile
    {
        public NSProfile(INSProfile profile)
        {
            INSProfile = profile;
        }

        public INSProfile INSProfile { get; private set; }

        public Guid ID
        {
            get
            {
                Guid id;
                INSProfile.GetId(out id);
                return id;
            }
        }

        public string Name
        {
            get
            {
                string name;
                INSProfile.GetName(out name);
                return name;
            }
            set { INSProfile.SetName(value); }
        }

        public override bool Equals(object obj)
        {
            NSProfile other = obj as NSProfile;
            return other != null && other.ID == ID;
        }

        public override int GetHashCode() { return ID.GetHashCode(); }
    }
}
