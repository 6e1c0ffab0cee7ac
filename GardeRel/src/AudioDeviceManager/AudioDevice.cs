/*
 * Wraps one Windows Core Audio endpoint, obtained through NAudio, as a bindable WPF object. A
 * constructor picks the endpoint: the default one for a data flow, a given MMDevice, an endpoint
 * ID, or a hardware-ID search. Init then caches its name, state, flow, form factor, filter name
 * and jack location, and registers for endpoint, volume, session and per-part control-change
 * callbacks. Those callbacks come back through the interface methods near the end, update cached
 * fields (mostly on the WPF dispatcher) and raise PropertyChanged. Channel and mic-boost levels
 * are read and written live through IAudioVolumeLevel on topology parts found once in Init.
 * Dispose or the finalizer undoes each registration Init made.
 */
using NahimicSettingsControlLib;
using BriberoProtocol;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using System.Threading;
using NAudio.Wave;
using System.Runtime.InteropServices;
using NAudio.Dmo;
using PropVariant = BriberoProtocol.PropVariant;

namespace AudioDeviceManager
{
    /// <summary>
    /// Identity is the endpoint ID string: Equals, GetHashCode and CompareTo all use it, so two
    /// wrappers built for the same endpoint compare equal even though each holds its own
    /// registrations.
    /// </summary>
    public class AudioDevice : IMMNotificationClient, INotifyPropertyChanged, IDisposable, IAudioSessionNotificationNew, IControlChangeNotify, IComparable
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged on the calling thread. The endpoint, state, property and session
        /// callbacks marshal to the dispatcher before they get here, but OnNotify and UpdateMute
        /// call it directly on whatever thread delivers their callback.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Init registers the endpoint callback on this enumerator and Dispose unregisters it on
        /// the same one, so the instance is kept for the object's lifetime.
        /// </summary>
        MMDeviceEnumerator _mmEnumerator;
        MMDevice _mmDevice;
        /// <summary>
        /// Makes Dispose run its unregistration work once, whether it is reached from Dispose() or
        /// from the finalizer.
        /// </summary>
        bool _isDisposed;
        bool _isDefault;
        /// <summary>
        /// Set only after Init has a non-null ID and has registered the endpoint callback. Dispose
        /// also removes the volume handler inside this flag's branch.
        /// </summary>
        bool _bRegistered;
        bool _isUsb;
        String _name;
        String _description;
        String _filterName;
        String _hwid;
        String _id;
        DataFlow _dataFlow;
        /// <summary>
        /// Stays at its zero default when Init stops early because the ID could not be read, and
        /// IsDisabled counts that zero as disabled.
        /// </summary>
        DeviceState _state;
        EAudioDeviceType _type;
        /// <summary>
        /// Endpoint type after the stored form-factor override is applied. _type keeps the raw form
        /// factor that the endpoint reports.
        /// </summary>
        EAudioDeviceType _nahimicType;

        /// <summary>
        /// Stays NotPhysical unless GetGeoLocation reads a jack description during Init.
        /// </summary>
        GeoLocation _geoLocation = GeoLocation.NotPhysical;
        bool _isSessionManagerRegistered;
        /// <summary>
        /// Needed again in Dispose to unregister the session notification that Init registered on
        /// it.
        /// </summary>
        AudioSessionManager _sessionManager;
        /// <summary>
        /// Parallel to _localAudioMeterList: index i in both lists belongs to the same session.
        /// Both are null when Init got no session manager.
        /// </summary>
        List<AudioSessionControl> _sessionControlList;
        List<AudioMeterInformation> _localAudioMeterList;

        /// <summary>
        /// Endpoint-wide peak meter, read live from the device on each get. It is null when no
        /// endpoint was resolved, for example after the DataFlow constructor failed.
        /// </summary>
        public AudioMeterInformation GlobalVuMeterInfo
        {
            get
            {
                if (_mmDevice == null)
                {
                    return null;
                }
                return _mmDevice.AudioMeterInformation;
            }
        }

        /// <summary>
        /// The getter reads the live endpoint mute and reports true when there is no endpoint. The
        /// setter stores nothing and only raises the change, so bindings re-read the getter;
        /// UpdateMute triggers it from the volume callback.
        /// </summary>
        public bool IsMute
        {
            get
            {
                if (_mmDevice == null)
                {
                    return true;
                }
                return _mmDevice.AudioEndpointVolume.Mute;
            }
            set
            {
                this.NotifyPropertyChanged("IsMute");
            }
        }

        /// <summary>
        /// Builds a new one-element list on each call so callers can treat global and per-session
        /// meters alike. It is null when GlobalVuMeterInfo is null.
        /// </summary>
        public List<AudioMeterInformation> GlobalVuMeterInfos
        {
            get
            {
                if (GlobalVuMeterInfo == null)
                {
                    return null;
                }
                return new List<AudioMeterInformation> { GlobalVuMeterInfo };
            }
        }

        /// <summary>
        /// Returns the live list that OnSessionCreated appends to on the dispatcher, not a copy. It
        /// is null when Init found no session manager.
        /// </summary>
        public List<AudioMeterInformation> LocalVuMeterInfos
        {
            get
            {
                return _localAudioMeterList;
            }
        }

        /// <summary>
        /// Live list, parallel to LocalVuMeterInfos, that holds the sessions present at Init plus
        /// those added later by OnSessionCreated.
        /// </summary>
        public List<AudioSessionControl> Sessions
        {
            get
            {
                return _sessionControlList;
            }
        }

        /// <summary>
        /// Returns null when the DataFlow constructor could not resolve a default endpoint.
        /// </summary>
        public MMDevice GetMMDevice()
        {
            return _mmDevice;
        }

        public GeoLocation GeoLocation
        {
            get
            {
                return _geoLocation;
            }
        }

        /// <summary>
        /// The setter is used by OnDefaultDeviceChanged so that bindings see the device gain or
        /// lose default status.
        /// </summary>
        public bool IsDefault
        {
            get
            {
                return _isDefault;
            }
            set
            {
                _isDefault = value;
                this.NotifyPropertyChanged("IsDefault");
            }
        }

        public bool IsUsb
        {
            get
            {
                return _isUsb;
            }
            set
            {
                _isUsb = value;
                this.NotifyPropertyChanged("IsUsb");
            }
        }

        /// <summary>
        /// Uses the flow cached in Init, which falls back to DataFlow.All when reading it failed,
        /// so such a device is neither capture nor render here.
        /// </summary>
        public bool IsCapture
        {
            get
            {
                return _dataFlow == DataFlow.Capture;
            }
        }

        public bool IsActive
        {
            get
            {
                return _state == DeviceState.Active;
            }
        }

        /// <summary>
        /// Also true for state value 0, which is what _state keeps when Init returned before
        /// reading the device state.
        /// </summary>
        public bool IsDisabled
        {
            get
            {
                return _state == DeviceState.Disabled || _state == 0;
            }
        }

        public bool IsUnplugged
        {
            get
            {
                return _state == DeviceState.Unplugged;
            }
        }

        public String Name
        {
            get
            {
                return _name;
            }
        }

        public String Description
        {
            get
            {
                return _description;
            }
        }

        /// <summary>
        /// Returns the ID cached in Init. It is null when the device's ID could not be read, and
        /// Equals, CompareTo and the property-store helpers all depend on it.
        /// </summary>
        public String ID
        {
            get
            {
                try
                {
                    return _id;
                }
                catch (Exception)
                {
                }
                return null;
            }
        }

        /// <summary>
        /// Besides State, the setter raises the three derived flags, because their getters all read
        /// _state and bindings would otherwise keep stale values.
        /// </summary>
        public DeviceState State
        {
            get
            {
                return _state;
            }
            set
            {
                _state = value;
                this.NotifyPropertyChanged("State");
                this.NotifyPropertyChanged("IsDisabled");
                this.NotifyPropertyChanged("IsActive");
                this.NotifyPropertyChanged("IsUnplugged");
            }
        }

        public DataFlow DataFlow
        {
            get
            {
                return _dataFlow;
            }
        }

        public EAudioDeviceType Type
        {
            get
            {
                return _type;
            }
        }

        public String FilterName
        {
            get
            {
                return _filterName;
            }
        }

        public String Hwid
        {
            get
            {
                return _hwid;
            }
        }

        /// <summary>
        /// Written by OnPropertyValueChanged after the override property changes, so the raised
        /// name lets bindings follow an override made elsewhere.
        /// </summary>
        public EAudioDeviceType NahimicType
        {
            get
            {
                return _nahimicType;
            }
            set
            {
                _nahimicType = value;
                this.NotifyPropertyChanged("NahimicType");
            }
        }

        ENahimicFormFactorOverride _eFormFactorOverride;
        /// <summary>
        /// Cached in Init and refreshed in OnPropertyValueChanged. The setter does not write the
        /// override back to the device.
        /// </summary>
        public ENahimicFormFactorOverride FormFactorOverride
        {
            get
            {
                return _eFormFactorOverride;
            }
            set
            {
                _eFormFactorOverride = value;
                this.NotifyPropertyChanged("FormFactorOverride");
            }
        }

        /// <summary>
        /// Each forcing override value maps to one fixed type. kNotOverriden, or any value not
        /// listed, falls through to the endpoint's own form factor. Example: kForceSpk yields
        /// Speakers even when the endpoint itself reports Headphones.
        /// </summary>
        static EAudioDeviceType GetNahimicType(MMDevice mmDevice, ENahimicFormFactorOverride eFormFactor)
        {
            if (eFormFactor == NahimicSettingsControlLib.ENahimicFormFactorOverride.kForceHeadphone)
            {
                return EAudioDeviceType.Headphones;
            }
            if (eFormFactor == NahimicSettingsControlLib.ENahimicFormFactorOverride.kForceSpk)
            {
                return EAudioDeviceType.Speakers;

            }
            if (eFormFactor == NahimicSettingsControlLib.ENahimicFormFactorOverride.kForceInternalDeviceSpeaker)
            {
                return EAudioDeviceType.InternalSpeakers;

            }
            if (eFormFactor == NahimicSettingsControlLib.ENahimicFormFactorOverride.kForceMic)
            {
                return EAudioDeviceType.Microphone;

            }
            if (eFormFactor == NahimicSettingsControlLib.ENahimicFormFactorOverride.kForceInternalDeviceMic)
            {
                return EAudioDeviceType.InternalMicrophone;
            }

            if (eFormFactor == NahimicSettingsControlLib.ENahimicFormFactorOverride.kForceHiFiHpDAC)
            {
                return EAudioDeviceType.HiFiHeadphones;
            }

            if (eFormFactor == NahimicSettingsControlLib.ENahimicFormFactorOverride.kHiFiSpk)
            {
                return EAudioDeviceType.HiFiSpeakers;
            }

            if (eFormFactor == NahimicSettingsControlLib.ENahimicFormFactorOverride.kForceLine)
            {
                return EAudioDeviceType.LineLevel;
            }


            return GetAudioType(mmDevice);
        }

        /// <summary>
        /// Returns UnknownFormFactor when Init could not read an ID, so no property-store access is
        /// tried for such a device.
        /// </summary>
        EAudioDeviceType GetNahimicType()
        {

            if (_id == null)
            {
                return EAudioDeviceType.UnknownFormFactor;
            }

            ENahimicFormFactorOverride eFormFactor = this.GetFormFactorOverride();
            return GetNahimicType(_mmDevice, eFormFactor);
        }

        /// <summary>
        /// Reads a VT_UI4 value from the FX property store of this endpoint ID. A missing value, a
        /// different variant type or any exception all give kNotOverriden. The raw number is cast
        /// to the enum unchecked, so an unlisted number reaches GetNahimicType, which then falls
        /// back to GetAudioType.
        /// </summary>
        public static ENahimicFormFactorOverride GetFormFactorOverride(MMDevice mmDevice)
        {
            try
            {
                uint? value = GetPropertyUint(mmDevice.ID, CustomPropertyKeys.PKEY_NahimicFormFactor, true);
                if (value == null)
                {
                    return ENahimicFormFactorOverride.kNotOverriden;
                }
                return (ENahimicFormFactorOverride)(int)value;
            }
            catch
            {
            }
            return ENahimicFormFactorOverride.kNotOverriden;

        }

        /// <summary>
        /// Reads the stored override live on each call instead of returning _eFormFactorOverride.
        /// </summary>
        public ENahimicFormFactorOverride GetFormFactorOverride()
        {

            return GetFormFactorOverride(_mmDevice);
        }

        /// <summary>
        /// Returns null when the property is absent or unreadable. InitIsUsb relies on that null to
        /// mean a non-USB device.
        /// </summary>
        static string GetFilterName(MMDevice mmDevice)
        {
            try
            {
                PropertyStoreProperty prop = mmDevice.Properties[CustomPropertyKeys.PKEY_AudioEngine_FilterName];
                if (prop != null)
                {
                    return (string)prop.Value;
                }
                return null;
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Returns "unknown" when the property is absent, when reading it throws, or when its value
        /// is not a string (the cast throws and is caught).
        /// </summary>
        public static string GetDescription(MMDevice mmDevice)
        {
            string description = "unknown";

            try
            {
                PropertyStoreProperty prop = mmDevice.Properties[CustomPropertyKeys.PKEY_DeviceDescription];
                if (prop != null)
                {
                    description = (string)prop.Value;
                }

            }
            catch { }
            return description;
        }

        /// <summary>
        /// The constructors that search by hardware ID call this on every enumerated endpoint, and
        /// a null here simply excludes that endpoint from matching.
        /// </summary>
        public static string GetHardwareId(MMDevice mmDevice)
        {
            try
            {
                PropertyStoreProperty prop = mmDevice.Properties[CustomPropertyKeys.PKEY_DeviceHardwareId];
                if (prop != null)
                {
                    return (string)prop.Value;
                }
                return null;
            }
            catch
            {
                return null;
            }

        }

        /// <summary>
        /// Reads the endpoint form factor as a uint and casts its number to EAudioDeviceType. A
        /// missing property or a value of another type (the unboxing throws) gives
        /// UnknownFormFactor.
        /// </summary>
        public static EAudioDeviceType GetAudioType(MMDevice mmDevice)
        {
            try
            {
                PropertyStoreProperty prop = mmDevice.Properties[NAudio.CoreAudioApi.PropertyKeys.PKEY_AudioEndpoint_FormFactor];
                if (prop != null)
                {
                    uint val = (uint)prop.Value;
                    return (EAudioDeviceType)(int)val;

                }
                return EAudioDeviceType.UnknownFormFactor;
            }
            catch { }
            return EAudioDeviceType.UnknownFormFactor;

        }

        /// <summary>
        /// Decodes the stored device format blob into an NAudio WaveFormat. The UI format property
        /// is tried first and the audio-engine device format second. When the blob is null, a
        /// default of 48000 Hz, 16 bits and 2 channels is returned. The property is re-read on each
        /// get, and OnPropertyValueChanged raises MixerFormat so bindings fetch it again.
        /// </summary>
        public WaveFormat MixerFormat
        {
            get
            {
                PropertyStoreProperty prop = null;
                WaveFormat format = null;
                byte[] data = null;
                try
                {
                    // If this read or the cast throws, the catch tries the engine format instead.
                    // If the property exists but holds null, data is null and the default format
                    // is used.
                    prop = _mmDevice.Properties[PropertyKeys.PKEY_DeviceFormatForUI];
                    data = (byte[])prop.Value;

                }
                catch
                {
                    // The fallback is not guarded, so an exception here propagates out of the
                    // getter.
                    prop = _mmDevice.Properties[PropertyKeys.PKEY_AudioEngine_DeviceFormat];
                    data = (byte[])prop.Value;
                }

                if (data != null)
                {
                    // The blob is pinned so that its address stays fixed while Marshal copies the
                    // structure out of it. Free must follow, which happens before the return.
                    var ptr = GCHandle.Alloc(data, GCHandleType.Pinned);
                    format = (WaveFormat)Marshal.PtrToStructure(ptr.AddrOfPinnedObject(), typeof(WaveFormat));
                    // The basic header's encoding tag decides whether to marshal again as
                    // WaveFormatExtensible, so the extended fields are kept for extensible
                    // formats.
                    if (format.Encoding == WaveFormatEncoding.Extensible)
                    {
                        format = (WaveFormatExtensible)Marshal.PtrToStructure(ptr.AddrOfPinnedObject(), typeof(WaveFormatExtensible));
                    }

                    ptr.Free();
                    return format;

                }

                format = new WaveFormat(48000, 16, 2);
                return format;
            }
        }

        IImpedanceController _impedanceController;
        /// <summary>
        /// The setter raises both derived properties, because their getters delegate to the
        /// controller and change as soon as it is swapped.
        /// </summary>
        public IImpedanceController ImpedanceController
        {
            get
            {
                return _impedanceController;
            }
            set
            {
                this._impedanceController = value;
                this.NotifyPropertyChanged("IsImpedanceSupported");
                this.NotifyPropertyChanged("Impedance");
            }
        }

        /// <summary>
        /// False when no controller has been assigned. Otherwise the controller decides.
        /// </summary>
        public bool IsImpedanceSupported
        {
            get
            {
                if (_impedanceController == null)
                {
                    return false;
                }
                return _impedanceController.IsImpedanceSupported();
            }
        }

        /// <summary>
        /// Reports kImpedanceUnknown without a controller, and the setter then does nothing and
        /// raises nothing. With a controller, the setter writes first and then notifies.
        /// </summary>
        public EAudioDeviceImpedance Impedance
        {
            get
            {
                if (_impedanceController == null)
                {
                    return EAudioDeviceImpedance.kImpedanceUnknown;
                }
                return _impedanceController.GetImpedance();
            }
            set
            {
                if (_impedanceController == null)
                {
                    return;
                }
                _impedanceController.SetImpedance(value);
                this.NotifyPropertyChanged("Impedance");
            }
        }

        /// <summary>
        /// Wraps the current multimedia-role default endpoint for the flow. If the lookup or Init
        /// throws, _mmDevice is set to null and the object stays mostly at its defaults, with no ID
        /// and no registrations.
        /// </summary>
        public AudioDevice(DataFlow dataFlow)
        {
            _mmEnumerator = new MMDeviceEnumerator();

            try
            {
                _mmDevice = _mmEnumerator.GetDefaultAudioEndpoint(dataFlow, Role.Multimedia);
                Init();
            }
            catch
            {
                _mmDevice = null;
            }

        }

        /// <summary>
        /// Init is not guarded here, so any exception it lets through leaves this constructor.
        /// </summary>
        public AudioDevice(MMDevice mmDevice)
        {
            _mmEnumerator = new MMDeviceEnumerator();

            _mmDevice = mmDevice;

            Init();
        }


        /// <summary>
        /// Finds the first endpoint, in enumeration order, whose hardware ID contains hwid ignoring
        /// case and whose form factor and jack location also match. Example: hwid "abc" matches a
        /// stored ID "XABCY". Disabled, active and unplugged endpoints of both flows are searched.
        /// hwid must not be null. An exception is thrown when nothing matches.
        /// </summary>
        public AudioDevice(string hwid, EAudioDeviceType type, GeoLocation geoLocation)
        {
            _mmEnumerator = new MMDeviceEnumerator();

            // NotPresent endpoints are left out of the state mask, so they cannot be matched.
            MMDeviceCollection mmDeviceCollection = _mmEnumerator.EnumerateAudioEndPoints(DataFlow.All, NAudio.CoreAudioApi.DeviceState.Disabled | NAudio.CoreAudioApi.DeviceState.Active | NAudio.CoreAudioApi.DeviceState.Unplugged);
            foreach (var mmDevice in mmDeviceCollection)
            {
                string hwids = AudioDevice.GetHardwareId(mmDevice);
                EAudioDeviceType audioType = AudioDevice.GetAudioType(mmDevice);
                GeoLocation geoloc = AudioDevice.GetGeoLocation(mmDevice);

                // GetGeoLocation is computed for each candidate before the test, so every endpoint
                // in the collection has its topology walked even when the hardware ID already
                // fails.
                if (hwids != null && hwids.ToUpper().Contains(hwid.ToUpper()) && type == audioType && geoloc == geoLocation)
                {
                    _mmDevice = mmDevice;
                    Init();
                    return;
                }
            }
            throw new Exception("Cannot find the requested device");
        }

        /// <summary>
        /// Same search as the constructor above, but without the jack-location condition. The first
        /// endpoint matching both hardware ID and form factor wins.
        /// </summary>
        public AudioDevice(string hwid, EAudioDeviceType type)
        {
            _mmEnumerator = new MMDeviceEnumerator();

            MMDeviceCollection mmDeviceCollection = _mmEnumerator.EnumerateAudioEndPoints(DataFlow.All, NAudio.CoreAudioApi.DeviceState.Disabled | NAudio.CoreAudioApi.DeviceState.Active | NAudio.CoreAudioApi.DeviceState.Unplugged);
            foreach (var mmDevice in mmDeviceCollection)
            {
                string hwids = AudioDevice.GetHardwareId(mmDevice);
                EAudioDeviceType audioType = AudioDevice.GetAudioType(mmDevice);

                if (hwids != null && hwids.ToUpper().Contains(hwid.ToUpper()) && type == audioType)
                {
                    _mmDevice = mmDevice;
                    Init();
                    return;
                }
            }
            throw new Exception("Cannot find the requested device");
        }

        /// <summary>
        /// Looks the endpoint up directly by its ID string. Nothing here catches a failed lookup.
        /// </summary>
        public AudioDevice(string mmDeviceId)
        {
            MMDeviceEnumerator mmEnumerator = new MMDeviceEnumerator();
            MMDevice mmDevice = mmEnumerator.GetDevice(mmDeviceId);
            _mmEnumerator = mmEnumerator;
            _mmDevice = mmDevice;
            Init();
        }

        /// <summary>
        /// Caches the device data and registers every callback. The order matters: _id gates
        /// everything, _filterName must be set before InitIsUsb reads it, and GetNahimicType reads
        /// _id and _mmDevice.
        /// </summary>
        void Init()
        {

            try
            {
                // Reading the ID can throw, for example when _mmDevice is null. That case is
                // turned into a null ID.
                _id = _mmDevice.ID;
            }
            catch
            {
                _id = null;

            }

            // With no ID, Init stops before registering anything, so _bRegistered and
            // _isSessionManagerRegistered stay false and Dispose has nothing to undo.
            if (_id == null)
            {
                return;
            }

            // From here on, endpoint events for every device reach this object. The handlers
            // filter by _id.
            _mmEnumerator.RegisterEndpointNotificationCallback(this);
            _bRegistered = true;

            // The volume handler is attached only for present devices. Dispose detaches it inside
            // a try, so a device that never attached it is handled too.
            if (_mmDevice.State != DeviceState.NotPresent)
            {
                _mmDevice.AudioEndpointVolume.OnVolumeNotification += UpdateMute;
            }


            _isDefault = false;
            try
            {
                // Default status is taken for the multimedia role only, matching the role that
                // OnDefaultDeviceChanged reacts to.
                MMDevice defaultDevice = _mmEnumerator.GetDefaultAudioEndpoint(_mmDevice.DataFlow, Role.Multimedia);
                if (defaultDevice != null && _mmDevice != null)
                {
                    try
                    {
                        // Compares ID strings. Any failure in the lookup or the comparison leaves
                        // the device marked as not default.
                        _isDefault = (_mmDevice.ID == defaultDevice.ID);
                    }
                    catch (Exception)
                    {
                        _isDefault = false;
                    }
                }

            }
            catch (Exception)
            {
                _isDefault = false;
            }

            try
            {
                // Each of the following reads has its own fallback so that one unreadable property
                // does not stop the rest of Init.
                _name = _mmDevice.FriendlyName;
            }
            catch
            {
                _name = "unknown";
            }

            _description = GetDescription(_mmDevice);

            try
            {
                _state = _mmDevice.State;
            }
            catch
            {
                _state = DeviceState.NotPresent;
            }

            try
            {
                _dataFlow = _mmDevice.DataFlow;
            }
            catch
            {
                _dataFlow = DataFlow.All;
            }

            try
            {
                // A device whose session manager cannot be obtained gets null session and meter
                // lists and no session registration.
                _sessionManager = _mmDevice.AudioSessionManager;

            }
            catch
            {
                _sessionManager = null;
            }

            if (_sessionManager != null)
            {
                SessionCollection sessions = _sessionManager.Sessions;
                _sessionControlList = new List<AudioSessionControl>();
                _localAudioMeterList = new List<AudioMeterInformation>();

                // Takes a snapshot of the sessions that exist now. Later sessions arrive through
                // OnSessionCreated, which appends to the same two lists.
                for (int i = 0; i < sessions.Count; i++)
                {
                    AudioSessionControl session = sessions[i];

                    _sessionControlList.Add(session);
                    _localAudioMeterList.Add(session.AudioMeterInformation);
                }

                // The flag that follows lets Dispose know it must unregister from this manager.
                _sessionManager.RegisterSessionNotification(this);
                _isSessionManagerRegistered = true;
            }

            if (_mmDevice != null)
            {
                _geoLocation = GetGeoLocation(_mmDevice);
            }

            // _type keeps the raw form factor, while _nahimicType applies any stored override on
            // top of it. Both are read from the device here.
            _type = AudioDevice.GetAudioType(_mmDevice);
            _nahimicType = this.GetNahimicType();
            _eFormFactorOverride = AudioDevice.GetFormFactorOverride(_mmDevice);

            // The filter name is read before InitIsUsb, which derives the USB flag from it.
            _filterName = AudioDevice.GetFilterName(_mmDevice);
            _hwid = AudioDevice.GetHardwareId(_mmDevice);

            InitIsUsb();

            // Both calls search the device topology and register this object for control changes
            // on the parts they find, which then reach OnNotify.
            InitMicBoost();
            InitParts();
        }

        /// <summary>
        /// Runs on the thread that delivers the volume notification. The value is ignored by the
        /// IsMute setter, which only raises the change.
        /// </summary>
        void UpdateMute(AudioVolumeNotificationData data)
        {

            IsMute = data.Muted;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposing flag is not consulted, so the finalizer performs the same COM
        /// unregistrations as an explicit Dispose. Parts are released first, then the endpoint and
        /// volume callbacks, then the session notification.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }
            UninitMicBoost();
            UninitParts();

            // Entered only if Init registered the endpoint callback. The volume handler is removed
            // in a try because it was never attached to a NotPresent device.
            if (_bRegistered)
            {
                _mmEnumerator.UnregisterEndpointNotificationCallback(this);
                _bRegistered = false;
                try
                {
                    _mmDevice.AudioEndpointVolume.OnVolumeNotification -= UpdateMute;
                }
                catch (Exception)
                {
                }
            }

            // The flag is cleared before the call, so an exception from the unregistration does
            // not lead to a second attempt later.
            if (_isSessionManagerRegistered)
            {
                _isSessionManagerRegistered = false;
                _sessionManager.UnregisterSessionNotification(this);

            }

            _isDisposed = true;
        }

        /// <summary>
        /// Runs only when Dispose() was not called, since Dispose() suppresses finalization.
        /// </summary>
        ~AudioDevice()
        {
            Dispose(false);
        }

        /// <summary>
        /// Follows the endpoint's first connector to the connector it is wired to, treats that as a
        /// part, activates IKsJackDescription on it and returns the location of jack 0. Any missing
        /// link along the way, or any exception, gives NotPhysical.
        /// </summary>
        public static GeoLocation GetGeoLocation(MMDevice mmDevice)
        {
            try
            {
                IDeviceTopology deviceTopo = mmDevice.GetDeviceTopology();

                if (deviceTopo != null)
                {
                    IConnector plug = null;
                    int connectorCount = 0;
                    deviceTopo.GetConnectorCount(out connectorCount);

                    // Only connector 0 is examined, whatever count the line above returns.
                    deviceTopo.GetConnector(0, out plug);

                    if (plug != null)
                    {
                        IConnector jack = null;
                        plug.GetConnectedTo(out jack);

                        if (jack != null)
                        {
                            IPart part = jack as IPart;
                            if (part != null)
                            {
                                IKsJackDescription jackAttribute;
                                Guid guid = typeof(IKsJackDescription).GUID;

                                object o;
                                // The activation result is cast directly to IKsJackDescription. If
                                // the object does not support it, the cast throws and the method
                                // returns NotPhysical.
                                part.Activate(1, ref guid, out o);
                                jackAttribute = (IKsJackDescription)o;


                                if (jackAttribute != null)
                                {
                                    KSJACK_DESCRIPTION jackDescription;
                                    // Only the first jack's description is read, so a connector
                                    // with several jacks reports the first one's location.
                                    jackAttribute.GetJackDescription(0, out jackDescription);

                                    return jackDescription.GeoLocation;
                                }
                            }
                        }
                    }
                }
            }
            catch { }

            return GeoLocation.NotPhysical;
        }

        /// <summary>
        /// True only when the filter name contains the exact lowercase text "usb#". The test is
        /// case-sensitive, and a null filter name counts as not USB.
        /// </summary>
        private void InitIsUsb()
        {
            _isUsb = false;
            if (_filterName != null)
            {
                if (_filterName.Contains("usb#"))
                {
                    _isUsb = true;
                }
            }
        }

        IPart _micBoostPart;
        /// <summary>
        /// Selects the second part in the search order that exposes IAudioVolumeLevel: index 0
        /// would be the first such part, and 1 skips it.
        /// </summary>
        static readonly int MicBoostLevel_IAudioVolumeLevelIndex = 1;

        /// <summary>
        /// The search starts at the part found by GetIPart. When that is null, the search throws
        /// inside its try and _micBoostPart stays null, so nothing is registered.
        /// </summary>
        void InitMicBoost()
        {
            _micBoostPart = GetMicBoostPart(GetIPart(), MicBoostLevel_IAudioVolumeLevelIndex);
            if (_micBoostPart != null)
            {
                _micBoostPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }
        }

        IPart _FrontPart;
        IPart _RearPart;
        IPart _SubwooferPart;
        IPart _CenterPart;
        IPart _SidePart;

        /// <summary>
        /// Each channel group is searched separately, and GetIPart walks the topology afresh for
        /// each call. A group stays null when no matching part exists, and its Has…Level method
        /// then reports false.
        /// </summary>
        void InitParts()
        {
            _FrontPart = GetParts(GetIPart(), "Front");
            if (_FrontPart != null)
            {
                _FrontPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }

            _RearPart = GetParts(GetIPart(), "Rear");
            if (_RearPart != null)
            {
                _RearPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }

            _SubwooferPart = GetParts(GetIPart(), "Subwoofer");
            if (_SubwooferPart != null)
            {
                _SubwooferPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }

            _CenterPart = GetParts(GetIPart(), "Center");
            if (_CenterPart != null)
            {
                _CenterPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }

            _SidePart = GetParts(GetIPart(), "Side");
            if (_SidePart != null)
            {
                _SidePart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
            }
        }

        /// <summary>
        /// Unregistration failures are swallowed, and the field is cleared either way so that later
        /// level reads take their fallback values.
        /// </summary>
        void UninitMicBoost()
        {
            if (_micBoostPart != null)
            {
                try
                {
                    _micBoostPart.UnregisterControlChangeCallback(this);

                }
                catch { }
                _micBoostPart = null;
            }
        }

        /// <summary>
        /// Same pattern as UninitMicBoost for each of the five channel parts. Each part is released
        /// on its own, so one failing part does not stop the others.
        /// </summary>
        void UninitParts()
        {
            if (_FrontPart != null)
            {
                try
                {
                    _FrontPart.UnregisterControlChangeCallback(this);
                }
                catch { }
                _FrontPart = null;
            }

            if (_RearPart != null)
            {
                try
                {
                    _RearPart.UnregisterControlChangeCallback(this);
                }
                catch { }
                _RearPart = null;
            }

            if (_SubwooferPart != null)
            {
                try
                {
                    _SubwooferPart.UnregisterControlChangeCallback(this);
                }
                catch { }
                _SubwooferPart = null;
            }
            if (_CenterPart != null)
            {
                try
                {
                    _CenterPart.UnregisterControlChangeCallback(this);
                }
                catch { }
                _CenterPart = null;
            }
            if (_SidePart != null)
            {
                try
                {
                    _SidePart.UnregisterControlChangeCallback(this);
                }
                catch { }
                _SidePart = null;
            }

        }

        /// <summary>
        /// Kept as a static, non-readonly field because it is passed by ref to Activate and
        /// RegisterControlChangeCallback.
        /// </summary>
        static Guid IID_IAudioVolumeLevel = typeof(IAudioVolumeLevel).GUID;
        /// <summary>
        /// Depth-first search along outgoing parts. Each part that activates IAudioVolumeLevel
        /// either is the target, when index has reached 0, or lowers index by one. Because index is
        /// passed by value, each sibling branch starts from the same remaining count. Example: with
        /// index 1, the first volume part is skipped and the next one found beneath it is returned.
        /// Any exception makes this part and its subtree yield null.
        /// </summary>
        IPart GetMicBoostPart(IPart part, int index)
        {

            try
            {
                object o;

                part.Activate(1, ref IID_IAudioVolumeLevel, out o);
                if (o != null)
                {
                    if (index == 0)
                    {
                        return part;
                    }
                    index--;
                }

                IPartsList partList;
                part.EnumPartsOutgoing(out partList);

                if (partList != null)
                {
                    uint count;
                    partList.GetCount(out count);
                    for (uint i = 0; i < count; i++)
                    {
                        IPart child;
                        partList.GetPart(i, out child);
                        IPart foundPart = GetMicBoostPart(child, index);
                        if (foundPart != null)
                        {
                            return foundPart;
                        }
                    }
                }
            }
            catch
            {
            }

            return null;

        }



        /// <summary>
        /// Walks incoming parts upstream from the given part. At a part named "Sum" it checks that
        /// part's direct inputs for one named name that activates IAudioVolumeLevel. Elsewhere it
        /// recurses into every input. The first match wins. An exception at any level makes that
        /// branch return null.
        /// </summary>
        IPart GetParts(IPart part, String name)
        {
            IPartsList partList;

            try
            {
                object o;

                // This activation result is overwritten before it is used. Only the child
                // activation below decides a match.
                part.Activate(1, ref IID_IAudioVolumeLevel, out o);

                part.EnumPartsIncoming(out partList);
                if (partList != null)
                {
                    uint count;
                    partList.GetCount(out count);
                    string szName;
                    part.GetName(out szName);
                    // Only a "Sum" part's inputs are tested by name. A part named, for example,
                    // "Front" elsewhere in the graph is recursed through but never returned.
                    if (szName == "Sum")
                    {
                        for (uint i = 0; i < count; i++)
                        {
                            IPart child;
                            partList.GetPart(i, out child);
                            string foundName;
                            child.GetName(out foundName);
                            if (foundName == name)
                            {
                                child.Activate(1, ref IID_IAudioVolumeLevel, out o);
                                if (o != null)
                                {
                                    return child;
                                }
                            }
                        }
                    }
                    else
                    {

                        for (uint i = 0; i < count; i++)
                        {
                            IPart child;
                            partList.GetPart(i, out child);
                            IPart found = GetParts(child, name);
                            if (found != null)
                            {
                                return found;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        /// <summary>
        /// Converts a dB level into a linear ratio relative to the part's maximum. Example: value
        /// -6 with MaxValue 0 gives 10^(-0.3), about 0.501. A value equal to MaxValue gives 1.
        /// </summary>
        static double Scale(float value, float MaxValue)
        {
            return Math.Pow(10, (value - MaxValue) / 20);
        }


        /// <summary>
        /// True only if InitParts found a front part. The level getter then returns the part's real
        /// value instead of 0.
        /// </summary>
        public bool HasFrontLevel()
        {
            return _FrontPart != null;
        }

        public float FrontLevel
        {
            get
            {
                return GetFrontLevel();
            }
            set
            {
                SetFrontLevel(value);
            }
        }


        /// <summary>
        /// Reads the dB level of channel 0 only and scales it against the range maximum, so 1.0
        /// means full level. Returns 0 when there is no front part or any call throws.
        /// </summary>
        float GetFrontLevel()
        {
            float dB = 0;
            float normalized_volume = 0;

            float minLevel = 0;
            float maxLevel = 100;
            float stepping = 1;

            try
            {
                if (_FrontPart != null)
                {
                    object o;
                    _FrontPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                    if (o != null)
                    {
                        IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                        // The range is re-read on each get, because the maximum is the reference
                        // for the scaling.
                        channelLevel.GetLevelRange(0, out minLevel, out maxLevel, out stepping);
                        channelLevel.GetLevel(0, out dB);
                        normalized_volume = (float)Scale(dB, maxLevel);
                    }
                }
            }
            catch
            {
            }

            return normalized_volume;
        }


        /// <summary>
        /// Turns a linear ratio into dB relative to the part's maximum and writes it to every
        /// channel. Example: ratio 0.5 with a maximum of 0 dB gives about -6.02 dB. ratio must be
        /// positive for the logarithm to be finite. Failures, including a missing part, are
        /// swallowed.
        /// </summary>
        void SetFrontLevel(float ratio)
        {
            float minLevel = 0;
            float maxLevel = 100;
            float stepping = 1;
            double level = 0;
            try
            {
                object o;

                _FrontPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                if (o != null)
                {
                    IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                    channelLevel.GetLevelRange(0, out minLevel, out maxLevel, out stepping);
                    // Inverse of Scale, so reading back a level just set returns about the same
                    // ratio, apart from any rounding the driver applies to the level.
                    level = maxLevel + 20 * Math.Log10(ratio);
                    channelLevel.SetLevelUniform((float)level, Guid.Empty);

                }
            }
            catch
            {
            }
        }


        public bool HasRearLevel()
        {
            return _RearPart != null;
        }

        public float RearLevel
        {
            get
            {
                return GetRearLevel();
            }
            set
            {
                SetRearLevel(value);
            }
        }


        /// <summary>
        /// Same conversion as GetFrontLevel, applied to the rear part found by InitParts.
        /// </summary>
        float GetRearLevel()
        {
            float dB = 0;
            float normalized_volume = 0;

            float minLevel = 0;
            float maxLevel = 100;
            float stepping = 1;

            try
            {
                if (_RearPart != null)
                {
                    object o;
                    _RearPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                    if (o != null)
                    {
                        IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                        channelLevel.GetLevelRange(0, out minLevel, out maxLevel, out stepping);
                        channelLevel.GetLevel(0, out dB);
                        normalized_volume = (float)Scale(dB, maxLevel);
                    }
                }
            }
            catch
            {
            }

            return normalized_volume;
        }


        /// <summary>
        /// Same dB conversion as SetFrontLevel, writing all channels of the rear part.
        /// </summary>
        void SetRearLevel(float ratio)
        {
            float minLevel = 0;
            float maxLevel = 100;
            float stepping = 1;
            double level = 0;
            try
            {
                object o;

                _RearPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                if (o != null)
                {
                    IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                    channelLevel.GetLevelRange(0, out minLevel, out maxLevel, out stepping);
                    level = maxLevel + 20 * Math.Log10(ratio);
                    channelLevel.SetLevelUniform((float)level, Guid.Empty);
                }
            }
            catch
            {
            }
        }

        public bool HasSubwooferLevel()
        {
            return _SubwooferPart != null;
        }

        public float SubwooferLevel
        {
            get
            {
                return GetSubwooferLevel();
            }
            set
            {
                SetSubLevel(value);
            }
        }


        /// <summary>
        /// Same conversion as GetFrontLevel, applied to the subwoofer part.
        /// </summary>
        float GetSubwooferLevel()
        {
            float dB = 0;
            float normalized_volume = 0;

            float minLevel = 0;
            float maxLevel = 100;
            float stepping = 1;

            try
            {
                if (_SubwooferPart != null)
                {
                    object o;
                    _SubwooferPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                    if (o != null)
                    {
                        IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                        channelLevel.GetLevelRange(0, out minLevel, out maxLevel, out stepping);
                        channelLevel.GetLevel(0, out dB);
                        normalized_volume = (float)Scale(dB, maxLevel);
                    }
                }
            }
            catch
            {
            }

            return normalized_volume;
        }


        /// <summary>
        /// Backs the SubwooferLevel setter, using the same dB conversion as SetFrontLevel on the
        /// subwoofer part.
        /// </summary>
        void SetSubLevel(float ratio)
        {
            float minLevel = 0;
            float maxLevel = 100;
            float stepping = 1;
            double level = 0;
            try
            {
                object o;

                _SubwooferPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                if (o != null)
                {
                    IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                    channelLevel.GetLevelRange(0, out minLevel, out maxLevel, out stepping);
                    level = maxLevel + 20 * Math.Log10(ratio);
                    channelLevel.SetLevelUniform((float)level, Guid.Empty);
                }
            }
            catch
            {
            }
        }


        public bool HasCenterLevel()
        {
            return _CenterPart != null;
        }

        public float CenterLevel
        {
            get
            {
                return GetCenterLevel();
            }
            set
            {
                SetCenterLevel(value);
            }
        }


        /// <summary>
        /// Same conversion as GetFrontLevel, applied to the center part.
        /// </summary>
        float GetCenterLevel()
        {
            float dB = 0;
            float normalized_volume = 0;

            float minLevel = 0;
            float maxLevel = 100;
            float stepping = 1;

            try
            {
                if (_CenterPart != null)
                {
                    object o;
                    _CenterPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                    if (o != null)
                    {
                        IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                        channelLevel.GetLevelRange(0, out minLevel, out maxLevel, out stepping);
                        channelLevel.GetLevel(0, out dB);
                        normalized_volume = (float)Scale(dB, maxLevel);
                    }
                }
            }
            catch
            {
            }

            return normalized_volume;
        }


        /// <summary>
        /// Same dB conversion as SetFrontLevel, writing all channels of the center part.
        /// </summary>
        void SetCenterLevel(float ratio)
        {
            float minLevel = 0;
            float maxLevel = 100;
            float stepping = 1;
            double level = 0;
            try
            {
                object o;

                _CenterPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                if (o != null)
                {
                    IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                    channelLevel.GetLevelRange(0, out minLevel, out maxLevel, out stepping);
                    level = maxLevel + 20 * Math.Log10(ratio);
                    channelLevel.SetLevelUniform((float)level, Guid.Empty);
                }
            }
            catch
            {
            }
        }

        public bool HasSideLevel()
        {
            return _SidePart != null;
        }

        public float SideLevel
        {
            get
            {
                return GetSideLevel();
            }
            set
            {
                SetSideLevel(value);
            }
        }

        /// <summary>
        /// Same conversion as GetFrontLevel, applied to the side part.
        /// </summary>
        float GetSideLevel()
        {

            float dB = 0;
            float normalized_volume = 0;

            float minLevel = 0;
            float maxLevel = 100;
            float stepping = 1;

            try
            {
                if (_SidePart != null)
                {
                    object o;
                    _SidePart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                    if (o != null)
                    {
                        IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                        channelLevel.GetLevelRange(0, out minLevel, out maxLevel, out stepping);
                        channelLevel.GetLevel(0, out dB);
                        normalized_volume = (float)Scale(dB, maxLevel);
                    }
                }
            }
            catch
            {
            }

            return normalized_volume;
        }

        /// <summary>
        /// Same dB conversion as SetFrontLevel, writing all channels of the side part.
        /// </summary>
        void SetSideLevel(float ratio)
        {
            float minLevel = 0;
            float maxLevel = 100;
            float stepping = 1;
            double level = 0;
            try
            {
                object o;

                _SidePart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                if (o != null)
                {
                    IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                    channelLevel.GetLevelRange(0, out minLevel, out maxLevel, out stepping);
                    level = maxLevel + 20 * Math.Log10(ratio);
                    channelLevel.SetLevelUniform((float)level, Guid.Empty);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Unlike the channel levels, this value is the raw dB level of the boost part, with no
        /// ratio scaling, and it should fall within MicBoostLevelMin and MicBoostLevelMax.
        /// </summary>
        public float MicBoostLevel
        {
            get
            {
                return GetMicBoostLevel();
            }
            set
            {
                SetMicBoostLevel(value);
            }
        }

        /// <summary>
        /// GetIPart only checks that a topology exists; the range itself comes from _micBoostPart.
        /// When that part is missing, GetMicBoostLevelRange keeps its defaults, so the minimum is 0
        /// either way.
        /// </summary>
        public float MicBoostLevelMin
        {
            get
            {
                IPart part = GetIPart();
                if (part != null)
                {
                    float min, max, stepping;
                    GetMicBoostLevelRange(out min, out max, out stepping);
                    return min;

                }

                return 0.0f;
            }
        }

        /// <summary>
        /// Falls back to 100 without a topology or boost part, matching the default in
        /// GetMicBoostLevelRange.
        /// </summary>
        public float MicBoostLevelMax
        {
            get
            {
                IPart part = GetIPart();
                if (part != null)
                {
                    float min, max, stepping;
                    GetMicBoostLevelRange(out min, out max, out stepping);
                    return max;

                }

                return 100.0f;
            }
        }


        /// <summary>
        /// Falls back to 10 in both fallback cases, like the range helper.
        /// </summary>
        public float MicBoostLevelStepping
        {
            get
            {
                IPart part = GetIPart();
                if (part != null)
                {
                    float min, max, stepping;
                    GetMicBoostLevelRange(out min, out max, out stepping);
                    return stepping;

                }

                return 10.0f;
            }
        }

        /// <summary>
        /// Returns the connector wired to the endpoint's first connector, cast to IPart. This is
        /// where the mic-boost and channel-part searches start. Null on any missing link or
        /// exception.
        /// </summary>
        public IPart GetIPart()
        {
            try
            {
                IDeviceTopology deviceTopo = _mmDevice.GetDeviceTopology();
                if (deviceTopo != null)
                {
                    IConnector plug = null;

                    deviceTopo.GetConnector(0, out plug);

                    if (plug != null)
                    {
                        IConnector jack = null;
                        plug.GetConnectedTo(out jack);

                        if (jack != null)
                        {
                            return jack as IPart;
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }


        /// <summary>
        /// Writes the same dB value to all channels of the boost part. When no boost part was
        /// found, the call throws inside the try and nothing is written.
        /// </summary>
        void SetMicBoostLevel(float dB)
        {
            try
            {
                object o;

                _micBoostPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                if (o != null)
                {
                    IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                    channelLevel.SetLevelUniform(dB, Guid.Empty);
                }
            }
            catch
            {
            }


        }

        /// <summary>
        /// Reads channel 0 of the boost part in dB. Returns 0 when there is no boost part or the
        /// read fails.
        /// </summary>
        float GetMicBoostLevel()
        {
            float level = 0.0f;
            try
            {
                object o;

                _micBoostPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                if (o != null)
                {
                    IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                    channelLevel.GetLevel(0, out level);
                }
            }
            catch
            {
            }

            return level;

        }

        /// <summary>
        /// The defaults 0, 100 and 10 are set first, so they remain the output whenever the part is
        /// missing or a call fails.
        /// </summary>
        void GetMicBoostLevelRange(out float min, out float max, out float stepping)
        {
            min = 0;
            max = 100;
            stepping = 10;
            try
            {
                object o;

                _micBoostPart.Activate(1, ref IID_IAudioVolumeLevel, out o);
                if (o != null)
                {
                    IAudioVolumeLevel channelLevel = o as IAudioVolumeLevel;
                    channelLevel.GetLevelRange(0, out min, out max, out stepping);
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Stored as a GUID string in the FX property store of this endpoint ID. Setting null is
        /// ignored, so this property cannot clear a stored value.
        /// </summary>
        public Guid? DeviceProfileHpId
        {
            get
            {
                return GetPropertyGuid(CustomPropertyKeys.PKEY_NahimicDeviceProfileHpId, true);

            }
            set
            {
                if (value == null)
                {
                    return;
                }
                SetPropertyGuid(CustomPropertyKeys.PKEY_NahimicDeviceProfileHpId, true, (Guid)value);

            }
        }

        /// <summary>
        /// Same storage as DeviceProfileHpId, under the speaker profile key.
        /// </summary>
        public Guid? DeviceProfileSpkId
        {
            get
            {
                return GetPropertyGuid(CustomPropertyKeys.PKEY_NahimicDeviceProfileSpkId, true);

            }
            set
            {
                if (value == null)
                {
                    return;
                }
                SetPropertyGuid(CustomPropertyKeys.PKEY_NahimicDeviceProfileSpkId, true, (Guid)value);

            }
        }

        /// <summary>
        /// Returns the friendly name, which is "unknown" when it could not be read, or null if Init
        /// stopped early.
        /// </summary>
        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Requires the exact runtime type AudioDevice, so an instance of a derived type never
        /// equals one. Two devices whose IDs could not be read (both null) compare equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || obj.GetType() != typeof(AudioDevice))
            {
                return false;
            }
            try
            {
                AudioDevice device = (AudioDevice)obj;
                return this.ID == device.ID;
            }
            catch { }

            return false;
        }
        /// <summary>
        /// Returns -1 when _id is null, which keeps equal null-ID devices on the same hash.
        /// </summary>
        public override int GetHashCode()
        {
            try
            {
                return this._id.GetHashCode();
            }
            catch { }
            return -1;
        }

        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // Default changes for other roles or for the other data flow are ignored. The
            // comparison runs on the UI dispatcher at DataBind priority, so IsDefault listeners
            // are notified on that thread. It is dropped when there is no WPF Application.
            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
       new Action(() =>
       {
           if (role == Role.Multimedia && flow == this._dataFlow)
           {
               // Example: a capture device ignores a render default change, and among capture
               // devices only the one whose ID matches becomes default while all others become not
               // default.
               IsDefault = (defaultDeviceId == _id);
           }

       }));
        }

        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        public void OnDeviceRemoved(string deviceId)
        {

        }

        /// <summary>
        /// Events for other endpoints are filtered out by ID. The new state is applied on the
        /// dispatcher, where the State setter raises the four dependent names.
        /// </summary>
        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            if (deviceId != _id)
            {
                return;
            }

            if (Application.Current == null)
            {
                return;
            }
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
              new Action(() =>
              {
                  this.State = newState;

              }));
        }

        /// <summary>
        /// Only changes to this endpoint's properties are handled. A new thread is started that
        /// posts the handling to the UI dispatcher, and the Application check runs on that thread.
        /// </summary>
        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {

            if (pwstrDeviceId != _id)
            {
                return;
            }

            var thread = new Thread(() =>
            {
                if (Application.Current == null)
                {
                    return;
                }

                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
                new Action(() =>
                {
                    // Re-reads the stored override and then derives the type from the value just
                    // assigned, so the override must be set before the type.
                    if (key.Equals(CustomPropertyKeys.PKEY_NahimicFormFactor))
                    {
                        this.FormFactorOverride = AudioDevice.GetFormFactorOverride(_mmDevice);
                        this.NahimicType = AudioDevice.GetNahimicType(_mmDevice, this.FormFactorOverride);
                    }
                    // MixerFormat has no cache, so raising the name is enough for bindings to
                    // re-read the new format.
                    if (key.Equals(PropertyKeys.PKEY_AudioEngine_DeviceFormat))
                    {
                        this.NotifyPropertyChanged("MixerFormat");
                    }
                }));

            });
            thread.Start();
        }

        /// <summary>
        /// Keeps the two lists parallel, with each new session adding both its control and its
        /// meter. The lists are null when Init found no session manager, and entries are never
        /// removed. The session is added on the UI dispatcher, where the lists are read, and it is
        /// dropped when there is no WPF Application.
        /// </summary>
        public int OnSessionCreated(AudioSessionControl session)
        {
            if (session == null || Application.Current == null)
            {
                return 0;
            }

            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.DataBind,
              new Action(() =>
              {
                  if (_sessionControlList != null)
                  {
                      _sessionControlList.Add(session);
                  }
                  if (_localAudioMeterList != null)
                  {
                      _localAudioMeterList.Add(session.AudioMeterInformation);
                  }
              }));

            return 0;
        }

        /// <summary>
        /// True only when the property holds a uint equal to 1. A missing property, another value
        /// type or any failure gives false.
        /// </summary>
        public bool isProductDevice(PropertyKey PKEY_ProductDevice)
        {
            bool bProduct = false;
            try
            {
                PropertyStoreProperty prop = _mmDevice.Properties[PKEY_ProductDevice];
                if (prop != null)
                {
                    bProduct = ((uint)prop.Value == 1);
                }
            }
            catch
            { }
            return bProduct;
        }

        /// <summary>
        /// Called for control changes on any part registered in InitMicBoost or InitParts. Capture
        /// devices announce the boost level, render devices announce all five channel levels
        /// whether or not each part exists. The getters re-read live values.
        /// </summary>
        public int OnNotify(uint processId, Guid eventContext = default(Guid))
        {

            if (this.IsCapture)
            {
                this.NotifyPropertyChanged("MicBoostLevel");
            }
            else
            {
                this.NotifyPropertyChanged("FrontLevel");
                this.NotifyPropertyChanged("CenterLevel");
                this.NotifyPropertyChanged("SubwooferLevel");
                this.NotifyPropertyChanged("RearLevel");
                this.NotifyPropertyChanged("SideLevel");

            }

            return 1;
        }

        /// <summary>
        /// A null or non-AudioDevice argument sorts as -1. Otherwise the IDs are upper-cased and
        /// compared with the culture-sensitive string CompareTo. A null ID on either side throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            AudioDevice device = obj as AudioDevice;
            if (device == null)
            {
                return -1;
            }
            return this.ID.ToUpper().CompareTo(device.ID.ToUpper());
        }


        /// <summary>
        /// Stores the GUID as its string form in the FX property store through SafePolicyConfig,
        /// keyed by this endpoint's ID. The variant is cleared after the call.
        /// </summary>
        void SetPropertyGuid(PropertyKey key, bool bFxStore, Guid guid)
        {
            SafePolicyConfig pPSC = new SafePolicyConfig();
            PropVariant propVar;
            propVar = new PropVariant();
            propVar.Init(guid.ToString());
            int hresult = pPSC.SetPropertyValue(ID, bFxStore, ref key, ref propVar);
            propVar.Clear();
        }

        /// <summary>
        /// Returns null unless the read succeeds with result 0 and the value is a wide string. The
        /// string must parse as a Guid, otherwise the constructor throws out of this method.
        /// </summary>
        Guid? GetPropertyGuid(PropertyKey key, bool bFxStore)
        {

            SafePolicyConfig pPSC = new SafePolicyConfig();
            PropVariant value;
            int hresult = pPSC.GetPropertyValue(ID, bFxStore, ref key, out value);
            if (hresult != 0 || value.varType != PropVariant.VT_LPWSTR)
            {
                return null;
            }

            // The string is copied out of the variant before Clear releases it.
            string val = Marshal.PtrToStringUni(value.pwszVal);
            Guid g = new Guid(val);

            value.Clear();
            return g;
        }

        /// <summary>
        /// Returns null unless the read succeeds with result 0 and the variant is a 32-bit unsigned
        /// integer. It is static so the static GetFormFactorOverride can use it with any endpoint
        /// ID.
        /// </summary>
        static uint? GetPropertyUint(string ID, PropertyKey key, bool bFxStore)
        {
            SafePolicyConfig pPSC = new SafePolicyConfig();
            PropVariant value;
            int hresult = pPSC.GetPropertyValue(ID, bFxStore, ref key, out value);
            if (hresult != 0 || value.varType != PropVariant.VT_UI4)
            {
                return null;
            }

            uint val = value.uintVal;

            value.Clear();
            return val;
        }


    }

}
