/*
 * Wraps one Windows Core Audio endpoint, held as an NAudio MMDevice, as an object a WPF UI can
 * bind to. Each constructor first finds an endpoint: the default one for a data flow, one passed
 * in, one matched by hardware ID and form factor (and optionally jack location), or one looked up
 * by endpoint ID. It then runs Init, which caches identity, state and form factor, copies existing
 * audio sessions and registers this object for endpoint, volume, session and topology control
 * callbacks. Channel level and mic boost properties walk the device topology for IPart nodes
 * exposing IAudioVolumeLevel, and convert between a linear ratio and decibels. Endpoint and
 * session callbacks are queued to the WPF dispatcher before they touch bound state, while volume
 * and control change callbacks raise PropertyChanged directly. Dispose(true) undoes every
 * registration Init made; the finalizer undoes only the endpoint, volume and session ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Windows;

using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using NAudio.Wave;
using NahimicSettingsControlLib;
using System.Runtime.InteropServices;

namespace AudioDeviceManager
{
    /// <summary>
    /// Each instance registers itself as the callback for endpoint changes (IMMNotificationClient),
    /// new sessions (IAudioSessionNotificationNew) and part level changes (IControlChangeNotify),
    /// so it must be disposed to release those registrations.
    /// </summary>
    public class AudioDevice : IMMNotificationClient, INotifyPropertyChanged, IDisposable, IAudioSessionNotificationNew, IControlChangeNotify
    {
        /// <summary>
        /// One NSControl instance is shared by every AudioDevice; GetNahimicType and
        /// GetFormFactorOverride cast it to INSControl and query it with this endpoint's ID.
        /// </summary>
        private static NSControl _nsControl = new NSControl();

        /// <summary>
        /// Kept for the object's lifetime because the endpoint notification callback is registered
        /// in Init and unregistered in Dispose through this same enumerator.
        /// </summary>
        private MMDeviceEnumerator _mmEnumerator = null;
        /// <summary>
        /// Null when the default-endpoint constructor fails; GlobalVuMeterInfo and IsMute check for
        /// that before touching it.
        /// </summary>
        private MMDevice _mmDevice = null;
        private bool _isDisposed = false;

        private bool _isDefault = false;
        /// <summary>
        /// Set only after Init has registered the endpoint and volume callbacks, so Dispose undoes
        /// them only when they exist; it stays false when the device's ID could not be read.
        /// </summary>
        private bool _bRegistered = false;
        private bool _isUsb = false;
        private string _name = null;
        private string _description = null;
        /// <summary>
        /// Read from the endpoint property store in Init; InitIsUsb decides IsUsb from it.
        /// </summary>
        private string _filterName = null;
        private string _hwid = null;
        private string _id = null;
        /// <summary>
        /// These defaults remain when Init returns early for a device without a readable ID, or
        /// when reading the matching device property throws.
        /// </summary>
        private DataFlow _dataFlow = DataFlow.All;
        private DeviceState _state = DeviceState.NotPresent;
        private EAudioDeviceType _type = EAudioDeviceType.UnknownFormFactor;
        private EAudioDeviceType _nahimicType = EAudioDeviceType.UnknownFormFactor;
        private GeoLocation _geoLocation = GeoLocation.NotSet;

        /// <summary>
        /// Guards the session notification unregister in Dispose so it runs only after a successful
        /// RegisterSessionNotification.
        /// </summary>
        private bool _isSessionManagerRegistered = false;
        private AudioSessionManager _sessionManager = null;
        /// <summary>
        /// The two lists are created together and kept in step: entry i of the meter list is the
        /// meter of session i. Both stay null when the device has no session manager, and
        /// OnSessionCreated appends to both.
        /// </summary>
        private List<AudioSessionControl>  _sessionControlList = null;
        private List<AudioMeterInformation> _localAudioMeterList = null;

        //INotifyPropertyChanged fields
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Callers also pass names of computed properties such as IsActive, so bindings re-read
        /// values that have no setter of their own.
        /// </summary>
        void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        //Global VU Meter
        public AudioMeterInformation GlobalVuMeterInfo
        {
            // Peak meter for the whole endpoint, read from the device on each access rather than
            // cached.
            get
            {
                if (_mmDevice == null)
                    return null;

                return _mmDevice.AudioMeterInformation;
            }
        }

        //Mute
        public bool IsMute
        {
            // Reports muted when there is no device; otherwise the mute flag is read live from the
            // endpoint volume.
            get
            {
                if (_mmDevice == null)
                    return true;

                return _mmDevice.AudioEndpointVolume.Mute; ;
            }

            // The assigned value is not stored because the getter reads the device; the setter
            // only raises the IsMute change so bindings re-read it. UpdateMute calls it from the
            // volume callback.
            set
            {
                NotifyPropertyChanged("IsMute");
            }
        }

        public List<AudioMeterInformation> GlobalVuMeterInfos
        {
            get
            {
                // A new one-item list is built on every read, giving the endpoint meter the same
                // list shape as LocalVuMeterInfos; null when there is no device.
                if (GlobalVuMeterInfo == null)
                    return null;
                return new List<AudioMeterInformation> { GlobalVuMeterInfo };
            }
        }

        public List<AudioMeterInformation> LocalVuMeterInfos
        {
            get
            {
                // Returns the live list, so holders of the reference see sessions appended later
                // by OnSessionCreated.
                return _localAudioMeterList;
            }
        }

        public List<AudioSessionControl> Sessions
        {
            get
            {
                return _sessionControlList;
            }
        }

        public MMDevice GetMMDevice()
        {
            // May return null when the default-endpoint constructor failed.
            return _mmDevice;
        }

        public GeoLocation GeoLocation
        {
            get
            {
                return _geoLocation;
            }
        }

        public bool IsDefault
        {
            // Set in Init by comparing against the Multimedia default endpoint, and updated later
            // by OnDefaultDeviceChanged.
            get
            {
                return _isDefault;
            }
            set
            {
                _isDefault = value;
                NotifyPropertyChanged("IsDefault");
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
                NotifyPropertyChanged("IsUsb");
            }
        }

        public bool IsCapture
        {
            // A device whose flow could not be read keeps DataFlow.All and reports false here, so
            // OnNotify treats it as a render device.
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

        public bool IsDisabled
        {
            get
            {
                // Also true when the state value is zero, which matches none of the named
                // DeviceState values.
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

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
        }

        public string ID
        {
            get
            {
                // Returns the ID cached by Init, which is null when the device's ID could not be
                // read; Equals and GetHashCode compare and hash this same value.
                try
                {
                    return _id;
                }
                catch
                {
                    return null;
                }
            }
        }

        public DeviceState State
        {
            get
            {
                return _state;
            }
            set
            {
                // Besides State, the three computed properties IsDisabled, IsActive and
                // IsUnplugged are notified because they are all derived from _state.
                _state = value;
                NotifyPropertyChanged("State");
                NotifyPropertyChanged("IsDisabled");
                NotifyPropertyChanged("IsActive");
                NotifyPropertyChanged("IsUnplugged");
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

        public string FilterName
        {
            get
            {
                return _filterName;
            }
        }

        public string Hwid
        {
            get
            {
                return _hwid;
            }
        }

        public EAudioDeviceType NahimicType
        {
            // Form factor after any override from the shared NSControl; Init and
            // OnPropertyValueChanged assign it from GetNahimicType.
            get
            {
                return _nahimicType;
            }
            set
            {
                _nahimicType = value;
                NotifyPropertyChanged("NahimicType");
            }
        }

        public ENahimicFormFactorOverride FormFactorOverride
        {
            // Raw override value, cached in Init and refreshed by OnPropertyValueChanged when the
            // form factor property changes.
            get
            {
                return _eFormFactorOverride;
            }
            set
            {
                _eFormFactorOverride = value;
                NotifyPropertyChanged("FormFactorOverride");
            }
        }

        //Nahimic specific device types
        private EAudioDeviceType GetNahimicType()
        {
            // Without an ID there is nothing to query the override with, so the type is reported
            // as unknown.
            if (_id == null)
                return EAudioDeviceType.UnknownFormFactor;

            ENahimicFormFactorOverride eOverride;
            INSControl nsControl = (INSControl)_nsControl;
            // Each REDIRECT_TO_ value maps to exactly one EAudioDeviceType. Any other value,
            // including REDIRECT_TO_NONE, falls through to the endpoint's own form factor.
            nsControl.GetNahimicFormFactorOverride(_id, out eOverride);
            if (eOverride == ENahimicFormFactorOverride.REDIRECT_TO_HEADPHONES)
                return EAudioDeviceType.Headphones;
            else if (eOverride == ENahimicFormFactorOverride.REDIRECT_TO_SPEAKERS)
                return EAudioDeviceType.Speakers;
            else if (eOverride == ENahimicFormFactorOverride.REDIRECT_TO_INTERNAL_SPEAKERS)
                return EAudioDeviceType.InternalSpeakers;
            else if (eOverride == ENahimicFormFactorOverride.REDIRECT_TO_MICROPHONE)
                return EAudioDeviceType.Microphone;
            else if (eOverride == ENahimicFormFactorOverride.REDIRECT_TO_INTERNAL_MICROPHONE)
                return EAudioDeviceType.InternalMicrophone;
            else if (eOverride == ENahimicFormFactorOverride.REDIRECT_TO_FULLRANGE_HEADPHONES)
                return EAudioDeviceType.HiFiHeadphones;
            else if (eOverride == ENahimicFormFactorOverride.REDIRECT_TO_FULLRANGE_SPEAKERS)
                return EAudioDeviceType.HiFiSpeakers;
            else if (eOverride == ENahimicFormFactorOverride.REDIRECT_TO_LINE_LEVEL)
                return EAudioDeviceType.LineLevel;

            // Fallback: the form factor stored on the endpoint, the same value Init caches as
            // Type.
            return GetAudioType(_mmDevice);
        }

        //This function check if the device's form factor is overridden
        //Used to check ENahimicFormFactorOverride.REDIRECT_TO_NONE 
        public ENahimicFormFactorOverride GetFormFactorOverride()
        {
            ENahimicFormFactorOverride eOverride;
            INSControl nsControl = (INSControl)_nsControl;
            // Returns the override exactly as NSControl reports it, with no mapping; callers
            // compare it against REDIRECT_TO_NONE to see whether the form factor is overridden.
            nsControl.GetNahimicFormFactorOverride(_id, out eOverride);
            return eOverride;
        }

        //Audio Endpoint specific device types
        private static string GetFilterName(MMDevice mmDevice)
        {
            try
            {
                // A missing property, a value that is not a string or any exception while reading
                // gives null; InitIsUsb then leaves the device non-USB.
                PropertyStoreProperty property = mmDevice.Properties[CustomPropertyKeys.PKEY_AudioEngine_FilterName];
                if (property != null)
                    return (string)property.Value;
                return null;
            }
            catch
            {
                return null;
            }
        }

        private static string GetHardwareId(MMDevice mmDevice)
        {
            try
            {
                // Same pattern as GetFilterName; the constructors that search by hardware ID skip
                // endpoints for which this returns null.
                PropertyStoreProperty property = mmDevice.Properties[CustomPropertyKeys.PKEY_DeviceHardwareId];
                if (property != null)
                    return (string)property.Value;
                return null;
            }
            catch
            {
                return null;
            }
        }

        private static EAudioDeviceType GetAudioType(MMDevice mmDevice)
        {
            try
            {
                // The property holds an unsigned integer that is cast straight to
                // EAudioDeviceType, so the enum values have to follow the endpoint form factor
                // numbering. An absent property or any failure, including a value of another type,
                // gives UnknownFormFactor.
                PropertyStoreProperty property = mmDevice.Properties[PropertyKeys.PKEY_AudioEndpoint_FormFactor];
                if (property != null)
                {
                    uint eType = (uint)property.Value;
                    return (EAudioDeviceType)eType;
                }
                return EAudioDeviceType.UnknownFormFactor;
            }
            catch
            {
                return EAudioDeviceType.UnknownFormFactor;
            }
        }

        //Format
        public WaveFormat MixerFormat
        {
            get
            {
                // Prefers the format shown in the UI; only if reading it throws does it fall back
                // to the audio engine device format, and an exception in that fallback reaches the
                // caller.
                PropertyStoreProperty property = null;
                WaveFormat waveFormat;
                byte[] bFormat = null;
                try
                {
                    // try show the format for UI
                    property = _mmDevice.Properties[PropertyKeys.PKEY_DeviceFormatForUI];
                    bFormat = (byte[])property.Value;
                }
                catch
                {
                    // fail back to original
                    property = _mmDevice.Properties[PropertyKeys.PKEY_AudioEngine_DeviceFormat];
                    bFormat = (byte[])property.Value;
                }

                if (bFormat != null)
                {
                    // The byte blob is pinned so its address stays fixed while
                    // Marshal.PtrToStructure copies a WaveFormat header out of it. When that
                    // header's encoding is Extensible, the same bytes are read again as the larger
                    // WaveFormatExtensible. The handle is freed after both reads.
                    GCHandle handle = GCHandle.Alloc(bFormat, GCHandleType.Pinned);
                    waveFormat = (WaveFormat)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(WaveFormat));
                    if (waveFormat.Encoding == WaveFormatEncoding.Extensible)
                    {
                        waveFormat = (WaveFormatExtensible)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(WaveFormatExtensible));
                    }
                    handle.Free();
                    return waveFormat;
                }

                // Reached when the property exists but holds no bytes: a 48000 Hz, 16-bit,
                // two-channel format is returned.
                waveFormat = new WaveFormat(48000, 16, 2);
                return waveFormat;
            }
        }

        //Impedance
        //This steults makes us always assume the default value of impedance programmed in EEPROM
        //1. Restoring to the default doesn't need the impedance info, set EEPROM default;
        //2. For those who don't have impedance control, we can't change and get correct impedance.
        public IImpedanceController ImpedanceController
        {
            get
            {
                return _impedanceController;
            }
            set
            {
                // Setting a controller also changes the two computed properties
                // IsImpedanceSupported and Impedance, so both are notified.
                _impedanceController = value;
                NotifyPropertyChanged("IsImpedanceSupported");
                NotifyPropertyChanged("Impedance");
            }
        }

        public bool IsImpedanceSupported
        {
            get
            {
                // Without a controller, impedance is reported as unsupported.
                if (_impedanceController == null)
                    return false;

                return _impedanceController.IsImpedanceSupported();
            }
        }

        public EAudioDeviceImpedance Impedance
        {
            get
            {
                // Without a controller the value is unknown, and the setter below returns without
                // a change notification.
                if (_impedanceController == null)
                    return EAudioDeviceImpedance.kImpedanceUnknown;
                return _impedanceController.GetImpedance();
            }
            set
            {
                if (_impedanceController == null)
                    return;

                _impedanceController.SetImpedance(value);
                NotifyPropertyChanged("Impedance");
            }
        }
        
        //Audio Endpoint Device
        public AudioDevice(DataFlow dataFlow)
        {
            // Takes the default endpoint of the given flow for the Multimedia role. If fetching it
            // or Init throws, the exception is swallowed and _mmDevice is set to null, leaving an
            // object with no underlying endpoint.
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

        public AudioDevice(MMDevice mmDevice)
        {
            // A fresh enumerator is still created because Init registers the endpoint notification
            // callback through it.
            _mmEnumerator = new MMDeviceEnumerator();
            _mmDevice = mmDevice;
            Init();
        }

        //Pass Multiple parameters to make sure we can find the right item
        public AudioDevice(string hwid, EAudioDeviceType type, GeoLocation geoLocation)
        {
            _mmEnumerator = new MMDeviceEnumerator();
            // Searches active, disabled and unplugged endpoints of both flows, excluding
            // not-present ones. The first endpoint is used whose hardware ID contains hwid
            // ignoring case (both are upper-cased), whose form factor equals type and whose jack
            // location equals geoLocation. Example: hwid "abc" matches a hardware ID "XYZ\ABC_1".
            // If none matches, the constructor throws.
            MMDeviceCollection collection = _mmEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active | DeviceState.Disabled | DeviceState.Unplugged);
            foreach (MMDevice item in collection)
            {
                string hardwareid = GetHardwareId(item);
                EAudioDeviceType eType = GetAudioType(item);
                GeoLocation gLocation = GetGeoLocation(item);
                if (hardwareid != null && hardwareid.ToUpper().Contains(hwid.ToUpper()) && type == eType && gLocation == geoLocation)
                {
                    _mmDevice = item;
                    Init();
                    return;
                }
            }
            throw new Exception("Cannot find the requested device");
        }

        public AudioDevice(string hwid, EAudioDeviceType type)
        {
            _mmEnumerator = new MMDeviceEnumerator();
            // Same search without the jack location test, so when several endpoints share the
            // hardware ID and form factor, the first in enumeration order wins.
            MMDeviceCollection collection = _mmEnumerator.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active | DeviceState.Disabled | DeviceState.Unplugged);
            foreach (MMDevice item in collection)
            {
                string hardwareid = GetHardwareId(item);
                EAudioDeviceType eType = GetAudioType(item);
                if (hardwareid != null && hardwareid.ToUpper().Contains(hwid.ToUpper()) && type == eType)
                {
                    _mmDevice = item;
                    Init();
                    return;
                }
            }
            throw new Exception("Cannot find the requested device");
        }

        public AudioDevice(string mmDeviceId)
        {
            // Looks the endpoint up by its exact ID; failures from GetDevice are not caught here
            // and reach the caller.
            MMDeviceEnumerator enumerator = new MMDeviceEnumerator();
            MMDevice device = enumerator.GetDevice(mmDeviceId);
            _mmEnumerator = enumerator;
            _mmDevice = device;
            Init();
        }

        private void Init()
        {
            try
            {
                _id = _mmDevice.ID; //some of the devices once found, will cause exception while accessing property, hence handled this case
            }
            catch
            {
                _id = null;
            }
            //Do not do any initialization of the device if id is null i.e the device is faulty
            if (_id == null)
                return;
            // Registration happens before the remaining properties are read, and _bRegistered
            // records it so Dispose can undo it even if a later step fails.
            _mmEnumerator.RegisterEndpointNotificationCallback(this);
            _mmDevice.AudioEndpointVolume.OnVolumeNotification += new AudioEndpointVolumeNotificationDelegate(UpdateMute);
            _bRegistered = true;

            _isDefault = false;
            try
            {
                // The endpoint counts as default only when its ID equals the Multimedia default
                // endpoint of its own flow; any failure leaves it non-default.
                MMDevice device = _mmEnumerator.GetDefaultAudioEndpoint(_mmDevice.DataFlow, Role.Multimedia);
                if (device != null && _mmDevice != null)
                    _isDefault = (_mmDevice.ID == device.ID);
            }
            catch
            {
                _isDefault = false;
            }

            try
            {
                _name = _mmDevice.FriendlyName;
            }
            catch
            {
                // The friendly name falls back to "unknown", so Name and ToString are not null
                // when only this read fails.
                _name = "unknown";
            }

            try
            {
                // Description stays null when the property is absent and becomes "unknown" only
                // when the read throws.
                PropertyStoreProperty productDescriptionProperty = _mmDevice.Properties[CustomPropertyKeys.PKEY_DeviceDescription];
                if (productDescriptionProperty != null)
                    _description = (string)productDescriptionProperty.Value;
            }
            catch
            {
                _description = "unknown";
            }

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
                // A device that cannot supply a session manager skips session tracking, and both
                // session lists stay null.
                _sessionManager = _mmDevice.AudioSessionManager;
            }
            catch
            {
                _sessionManager = null;
            }

            // Existing sessions are copied into the two parallel lists before registering for new
            // ones; sessions created afterwards arrive through OnSessionCreated.
            if (_sessionManager != null)
            {
                SessionCollection col = _sessionManager.Sessions;
                _sessionControlList = new List<AudioSessionControl>();
                _localAudioMeterList = new List<AudioMeterInformation>();
                for (int i = 0; i < col.Count; i++)
                {
                    AudioSessionControl session = col[i];
                    _sessionControlList.Add(session);
                    _localAudioMeterList.Add(session.AudioMeterInformation);
                }
                _sessionManager.RegisterSessionNotification(this);
                _isSessionManagerRegistered = true;
            }

            // Reads the jack location through the device topology; NotSet when the topology has no
            // jack description.
            if (_mmDevice != null)
                _geoLocation = GetGeoLocation(_mmDevice);

            // Order matters here: GetNahimicType needs _id, which was set above, and InitIsUsb
            // reads _filterName, so GetFilterName has to run before it.
            _type = GetAudioType(_mmDevice);
            _nahimicType = GetNahimicType();
            _eFormFactorOverride = GetFormFactorOverride();

            _filterName = GetFilterName(_mmDevice);
            _hwid = GetHardwareId(_mmDevice);

            InitIsUsb();
            // Both calls register this object as control change callback on topology parts; only
            // Dispose(true) unregisters them.
            InitMicBoost();
            InitParts();
        }

        private void UpdateMute(AudioVolumeNotificationData data)
        {
            // Called directly from the endpoint volume notification without going through the
            // dispatcher. The setter ignores the value and only raises the IsMute change.
            IsMute = data.Muted;
        }

        //IDisposable
        public void Dispose()
        {
            // Finalization is suppressed because Dispose(true) has already released everything the
            // finalizer would.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Part callbacks are released only on explicit disposal. Each Uninit method nulls its
            // fields, so running this branch again after _isDisposed is set does nothing.
            if (disposing)
            {
                UninitMicBoost();
                UninitParts();
            }
            if (_isDisposed)
                return;

            // The same enumerator and handler that Init used are passed, so the registration made
            // there is the one removed.
            if (_bRegistered)
            {
                _mmEnumerator.UnregisterEndpointNotificationCallback(this);
                _mmDevice.AudioEndpointVolume.OnVolumeNotification -= new AudioEndpointVolumeNotificationDelegate(UpdateMute);
                _bRegistered = false;
            }

            // The flag is cleared first, so the unregister is attempted at most once.
            if (_isSessionManagerRegistered)
            {
                _isSessionManagerRegistered = false;
                _sessionManager.UnregisterSessionNotification(this);
            }

            _isDisposed = true;
        }

        ~AudioDevice()
        {
            // Runs Dispose(false), which leaves the topology part callbacks alone and undoes only
            // the endpoint, volume and session registrations.
            Dispose(false);
        }

        //Helper Function
        private static GeoLocation GetGeoLocation(MMDevice mmDevice)
        {
            try
            {
                // Follows connector 0 of the endpoint's topology to the part it is connected to,
                // activates IKsJackDescription on that part and returns the location of jack 0. A
                // missing link at any step, or any exception, gives GeoLocation.NotSet.
                IDeviceTopology topology = mmDevice.DeviceTopology;

                //Is the active device on display an input device and has at least one pin
                if (topology != null)
                {
                    IConnector pConnector = null;
                    int nCountPins = 0;
                    topology.GetConnectorCount(out nCountPins);
                    topology.GetConnector(0, out pConnector); //get first pin

                    if (pConnector != null)
                    {
                        //Connector must be connected to a part
                        IConnector pConnectedTo = null;
                        pConnector.GetConnectedTo(out pConnectedTo);
                        if (pConnectedTo != null)
                        {
                            // get the part that the pin is connected to
                            IPart pPart = (IPart)pConnectedTo;
                            IKsJackDescription pJackDesc;
                            // The interface ID comes from the GUID attribute on the
                            // IKsJackDescription interop type.
                            Guid IID_IKsJackDescription = typeof(IKsJackDescription).GUID;
                            Object intf;
                            pPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IKsJackDescription, out intf);
                            pJackDesc = (IKsJackDescription)intf;
                            if (pJackDesc != null)
                            {
                                //Collect jack info
                                KSJACK_DESCRIPTION jackDesc;
                                pJackDesc.GetJackDescription(0, out jackDesc);

                                return jackDesc.GeoLocation;
                            }
                        }
                    }
                }
            }
            catch
            {
            }
            return GeoLocation.NotSet;
        }

        //Init IsUsb
        private void InitIsUsb()
        {
            // The device counts as USB only when its filter name contains the lowercase text
            // "usb#". The match is case-sensitive, and a null filter name leaves the flag false.
            _isUsb = false;
            if (_filterName != null && _filterName.Contains("usb#"))
                _isUsb = true;
        }

        //Init Microphone Boost
        //Microphone Boost
        public float MicBoostLevel
        {
            get
            {
                // The boost is read and written in decibels as the part reports them, with no
                // conversion to a ratio, unlike the channel levels below.
                return GetMicBoostLevel();
            }
            set
            {
                SetMicBoostLevel(value);
            }
        }

        public float MicBoostLevelMin
        {
            get
            {
                // The presence check walks the topology with GetIPart, while the range itself
                // comes from _micBoostPart. Without a part this reports 0, and
                // GetMicBoostLevelRange falls back to the same 0, 100 and 10 defaults when its own
                // query fails.
                IPart ppart = GetIPart();
                if (ppart != null)
                {
                    float fMin, fMax, fMinStepping;
                    GetMicBoostLevelRange(out fMin, out fMax, out fMinStepping);
                    return fMin;
                }  
                return 0;
            }
        }

        public float MicBoostLevelMax
        {
            get
            {
                IPart ppart = GetIPart();
                if (ppart != null)
                {
                    float fMin, fMax, fMinStepping;
                    GetMicBoostLevelRange(out fMin, out fMax, out fMinStepping);
                    return fMax;
                }
                // Default maximum when the endpoint has no topology part.
                return 100;
            }
        }

        public float MicBoostLevelStepping
        {
            get
            {
                IPart ppart = GetIPart();
                if (ppart != null)
                {
                    float fMin, fMax, fMinStepping;
                    GetMicBoostLevelRange(out fMin, out fMax, out fMinStepping);
                    return fMinStepping;
                }
                // Default stepping when the endpoint has no topology part.
                return 10;
            }
        }
       
        public IPart GetIPart()
        {
            try
            {
                // Returns the part behind connector 0 of the endpoint topology, or null when any
                // link is missing or a call throws. The topology is walked again on every call, so
                // InitParts performs five separate walks.
                IDeviceTopology topology = _mmDevice.DeviceTopology;
                if (topology != null)
                {
                    IConnector pConnector = null;
                    topology.GetConnector(0, out pConnector);
                    if (pConnector != null)
                    {
                        //Connector must be connected to a part
                        IConnector pConnectedTo = null;
                        pConnector.GetConnectedTo(out pConnectedTo);
                        if (pConnectedTo != null)
                        {
                            // get the part that the pin is connected to
                            IPart pPart = (IPart)pConnectedTo;
                            return pPart;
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
        /// GetMicBoostPart decrements this count for each part exposing IAudioVolumeLevel on the
        /// path it follows. With 1, the first volume part on a path is skipped and the second one
        /// found, depth first, is returned.
        /// </summary>
        private static readonly int MicBoostLevel_IAudioVolumeLevelIndex = 1;

        /// <summary>
        /// Taken from the GUID attribute on the IAudioVolumeLevel interop type and passed by ref to
        /// every Activate and RegisterControlChangeCallback call in this class.
        /// </summary>
        private static Guid IID_IAudioVolumeLevel = typeof(IAudioVolumeLevel).GUID;

        /// <summary>
        /// Set from outside through ImpedanceController; null means impedance is unsupported.
        /// </summary>
        private IImpedanceController _impedanceController = null;

        private ENahimicFormFactorOverride _eFormFactorOverride = ENahimicFormFactorOverride.REDIRECT_TO_NONE;

        /// <summary>
        /// Set by InitMicBoost and InitParts and cleared by the Uninit methods. A null channel
        /// field means no such control was found, and the matching Has...Level method returns
        /// false.
        /// </summary>
        private IPart _micBoostPart = null;
        private IPart _FrontPart = null;
        private IPart _RearPart = null;
        private IPart _SubwooferPart = null;
        private IPart _CenterPart = null;
        private IPart _SidePart = null;

        private void InitMicBoost()
        {
            // GetIPart may return null; GetMicBoostPart then throws inside its own catch on the
            // null part and returns null, so no callback is registered.
            _micBoostPart = GetMicBoostPart(GetIPart(), MicBoostLevel_IAudioVolumeLevelIndex);
            if (_micBoostPart != null)
                _micBoostPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
        }

        private void InitParts()
        {
            // Each channel group is looked up by its exact part name. Only parts found are
            // registered, so OnNotify fires when any of their levels change.
            _FrontPart = GetParts(GetIPart(), "Front");
            if (_FrontPart != null)
                _FrontPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);

            _RearPart = GetParts(GetIPart(), "Rear");
            if (_RearPart != null)
                _RearPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);

            _SubwooferPart = GetParts(GetIPart(), "Subwoofer");
            if (_SubwooferPart != null)
                _SubwooferPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);

            _CenterPart = GetParts(GetIPart(), "Center");
            if (_CenterPart != null)
                _CenterPart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);

            _SidePart = GetParts(GetIPart(), "Side");
            if (_SidePart != null)
                _SidePart.RegisterControlChangeCallback(ref IID_IAudioVolumeLevel, this);
        }

        private void UninitMicBoost()
        {
            // Unregisters with the same object that was registered, then nulls the field so a
            // second call does nothing.
            if (_micBoostPart != null)
            {
                _micBoostPart.UnregisterControlChangeCallback(this);
                _micBoostPart = null;
            }
        }

        private void UninitParts()
        {
            // Mirrors InitParts channel by channel; a part that was never found is skipped.
            if (_FrontPart != null)
            {
                _FrontPart.UnregisterControlChangeCallback(this);
                _FrontPart = null;
            }

            if (_RearPart != null)
            {
                _RearPart.UnregisterControlChangeCallback(this);
                _RearPart = null;
            }

            if (_SubwooferPart != null)
            {
                _SubwooferPart.UnregisterControlChangeCallback(this);
                _SubwooferPart = null;
            }

            if (_CenterPart != null)
            {
                _CenterPart.UnregisterControlChangeCallback(this);
                _CenterPart = null;
            }

            if (_SidePart != null)
            {
                _SidePart.UnregisterControlChangeCallback(this);
                _SidePart = null;
            }
        }

        private IPart GetMicBoostPart(IPart part, int index)
        {
            Object intf;
            IPartsList pParts;
            uint nParts;
            IPart ipart = null;
            try
            {
                // If this part exposes IAudioVolumeLevel, it is counted. When the remaining index
                // is already 0 it is the result; otherwise the index is lowered for the search
                // below it. If the activation throws, the catch returns null for this part and its
                // whole subtree.
                part.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                if (intf != null)
                {
                    if (index == 0)
                        return part;
                    else
                        --index;
                }

                // Recurses into each outgoing part in order with the index already lowered for
                // this part. The index is passed by value, so sibling branches each start from the
                // same remaining count.
                part.EnumPartsOutgoing(out pParts);
                if (pParts != null)
                {
                    pParts.GetCount(out nParts);
                    for (uint n = 0; n < nParts; n++)
                    {
                        // ipart is reused across iterations and filled through ref by GetPart
                        // before each recursive call.
                        pParts.GetPart(n, ref ipart);
                        IPart ipart2 = GetMicBoostPart(ipart, index);
                        if (ipart2 != null)
                            return ipart2;
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        //Helper function to assign the IPart pointer to Front since we are looking for Front, Rear , Subwoofer parts
        private IPart GetParts(IPart part, string name)
        {
            Object intf;
            IPartsList pParts;
            uint nParts;
            string sName;
            
            try
            {
               // Activating IAudioVolumeLevel on the part itself comes first; if that throws, the
               // catch returns null and the part's inputs are not searched.
               part.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
               
               part.EnumPartsIncoming(out pParts);
               if (pParts != null)
               {
                    pParts.GetCount(out nParts);
                    part.GetName(out sName);

                    // Recursion follows incoming parts until it reaches a part named "Sum". There,
                    // only that part's direct inputs are checked: the first whose name equals name
                    // and that yields IAudioVolumeLevel is returned. Example: for name "Rear", a
                    // Sum part with inputs named Front and Rear returns the Rear input, provided
                    // it has a volume control.
                    if (sName == "Sum")
                    {
                        for (uint n = 0; n < nParts; n++)
                        {
                            IPart ipart = null;
                            pParts.GetPart(n, ref ipart);
                            ipart.GetName(out sName);
                            // Names are compared exactly and case-sensitively, so "front" would
                            // not match a part named Front.
                            if (sName == name)
                            {
                                ipart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                                if (intf != null)
                                    return ipart;
                            }
                        }
                    }
                    else
                    {
                        // Any other part is searched depth first through its incoming parts, and
                        // the first match found in any branch wins.
                        for (uint n = 0; n < nParts; n++)
                        {
                            IPart ipart = null;
                            pParts.GetPart(n, ref ipart);
                            IPart ipart2 = GetParts(ipart, name);
                            if (ipart2 != null)
                                return ipart2;
                        }
                    }
                }
            }
            catch
            {
            }
            return null;
        }

        private static double Scale(float value, float MaxValue)
        {
            // Converts a level in decibels to a linear ratio relative to the top of the range,
            // 10^((value - MaxValue)/20). Example: value -6 with MaxValue 0 gives 10^-0.3, about
            // 0.501; a value equal to MaxValue gives 1.
            return Math.Pow(10.0, (value - MaxValue) / 20f);
        }

        public bool HasFrontLevel()
        {
            // True only when InitParts found a Front part with a volume control.
            return (_FrontPart != null) ? true : false;
        }

        //Front Level
        public float FrontLevel
        {
            get
            {
                // Exposes the Front level as a linear ratio; bindings are told to re-read it by
                // OnNotify.
                return GetFrontLevel();
            }
            set
            {
                SetFrontLevel(value);
            }
        }

        private float GetFrontLevel()
        {
            // Each read activates IAudioVolumeLevel on the part again, takes channel 0's range and
            // level, and converts with Scale against the range maximum. A level at the top reads
            // 1, and every 20 dB below divides the result by ten: with fMax 0, a level of -20 dB
            // reads 0.1. It returns 0 when the part is missing or any call throws.
            float fdB = 0;
            float fLevel = 0;
            float fMin = 0;
            float fMax = 100;
            float fMinStepping = 1;
            try
            {
                if (_FrontPart != null)
                {
                    Object intf;
                    _FrontPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                    if (intf != null)
                    {
                        IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                        itf.GetLevelRange(0, ref fMin, ref fMax, ref fMinStepping);
                        itf.GetLevel(0, ref fdB);
                        fLevel = (float)Scale(fdB, fMax);
                    }
                    intf = null;
                }
            }
            catch
            {
            }
            return fLevel;
        }

        private void SetFrontLevel(float ratio)
        {
            // Inverse of Scale: the ratio becomes fMax + 20·log10(ratio) decibels. Example: ratio
            // 0.1 with fMax 0 gives -20 dB, and ratio 1 gives fMax. The value is written as
            // computed, so a ratio above 1 gives a position above fMax. Failures are swallowed.
            float fMin = 0;
            float fMax = 100;
            float fMinStepping = 1;
            double iPos = 0;
            try
            {
                if (_FrontPart != null)
                {
                    Object intf;
                    _FrontPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                    if (intf != null)
                    {
                        IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                        itf.GetLevelRange(0, ref fMin, ref fMax, ref fMinStepping);

                        iPos = (fMax + (20 * Math.Log10(ratio)));
                        // The same position is written to every channel of the part, with an empty
                        // event context.
                        itf.SetLevelUniform((float)iPos, Guid.Empty);
                    }
                }
            }
            catch
            {
            }
        }

        public bool HasRearLevel()
        {
            // True only when InitParts found a Rear part with a volume control.
            return (_RearPart != null) ? true : false;
        }
        
        //Rear Level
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

        private float GetRearLevel()
        {
            // Same decibel-to-ratio read as GetFrontLevel, on the Rear part; returns 0 when the
            // part is missing or a call fails.
            float fdB = 0;
            float fLevel = 0;
            float fMin = 0;
            float fMax = 100;
            float fMinStepping = 1;
            try
            {
                if (_RearPart != null)
                {
                    Object intf;
                    _RearPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                    if (intf != null)
                    {
                        IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                        itf.GetLevelRange(0, ref fMin, ref fMax, ref fMinStepping);
                        itf.GetLevel(0, ref fdB);
                        fLevel = (float)Scale(fdB, fMax);
                    }
                    intf = null;
                }
            }
            catch
            {
            }
            return fLevel;
        }

        private void SetRearLevel(float ratio)
        {
            // Same ratio-to-decibel write as SetFrontLevel, applied uniformly to every channel of
            // the Rear part.
            float fMin = 0;
            float fMax = 100;
            float fMinStepping = 1;
            double iPos = 0;
            try
            {
                if (_RearPart != null)
                {
                    Object intf;
                    _RearPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                    if (intf != null)
                    {
                        IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                        itf.GetLevelRange(0, ref fMin, ref fMax, ref fMinStepping);

                        iPos = (fMax + (20 * Math.Log10(ratio)));
                        itf.SetLevelUniform((float)iPos, Guid.Empty);
                    }
                }
            }
            catch
            {
            }
        }

        public bool HasSubwooferLevel()
        {
            // True only when InitParts found a Subwoofer part with a volume control.
            return (_SubwooferPart != null) ? true : false;
        }
        
        //Subwoofer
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

        private float GetSubwooferLevel()
        {
            // Same decibel-to-ratio read as GetFrontLevel, on the Subwoofer part.
            float fdB = 0;
            float fLevel = 0;
            float fMin = 0;
            float fMax = 100;
            float fMinStepping = 1;
            try
            {
                if (_SubwooferPart != null)
                {
                    Object intf;
                    _SubwooferPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                    if (intf != null)
                    {
                        IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                        itf.GetLevelRange(0, ref fMin, ref fMax, ref fMinStepping);
                        itf.GetLevel(0, ref fdB);
                        fLevel = (float)Scale(fdB, fMax);
                    }
                    intf = null;
                }
            }
            catch
            {
            }
            return fLevel;
        }

        private void SetSubLevel(float ratio)
        {
            // Same ratio-to-decibel write as SetFrontLevel, on the Subwoofer part; exceptions are
            // swallowed.
            float fMin = 0;
            float fMax = 100;
            float fMinStepping = 1;
            double iPos = 0;
            try
            {
                if (_SubwooferPart != null)
                {
                    Object intf;
                    _SubwooferPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                    if (intf != null)
                    {
                        IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                        itf.GetLevelRange(0, ref fMin, ref fMax, ref fMinStepping);

                        iPos = (fMax + (20 * Math.Log10(ratio)));
                        itf.SetLevelUniform((float)iPos, Guid.Empty);
                    }
                }
            }
            catch
            {
            }
        }

        public bool HasCenterLevel()
        {
            // True only when InitParts found a Center part with a volume control.
            return (_CenterPart != null) ? true : false;
        }

        //Center Level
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

        private float GetCenterLevel()
        {
            // Same decibel-to-ratio read as GetFrontLevel, on the Center part.
            float fdB = 0;
            float fLevel = 0;
            float fMin = 0;
            float fMax = 100;
            float fMinStepping = 1;
            try
            {
                if (_CenterPart != null)
                {
                    Object intf;
                    _CenterPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                    if (intf != null)
                    {
                        IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                        itf.GetLevelRange(0, ref fMin, ref fMax, ref fMinStepping);
                        itf.GetLevel(0, ref fdB);
                        fLevel = (float)Scale(fdB, fMax);
                    }
                    intf = null;
                }
            }
            catch
            {
            }
            return fLevel;
        }

        private void SetCenterLevel(float ratio)
        {
            // Same ratio-to-decibel write as SetFrontLevel, on the Center part.
            float fMin = 0;
            float fMax = 100;
            float fMinStepping = 1;
            double iPos = 0;
            try
            {
                if (_CenterPart != null)
                {
                    Object intf;
                    _CenterPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                    if (intf != null)
                    {
                        IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                        itf.GetLevelRange(0, ref fMin, ref fMax, ref fMinStepping);

                        iPos = (fMax + (20 * Math.Log10(ratio)));
                        itf.SetLevelUniform((float)iPos, Guid.Empty);
                    }
                }
            }
            catch
            {
            }
        }

        public bool HasSideLevel()
        {
            // True only when InitParts found a Side part with a volume control.
            return (_SidePart != null) ? true : false;
        }
       
        //Side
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

        private float GetSideLevel()
        {
            // Same decibel-to-ratio read as GetFrontLevel, on the Side part; 0 when absent.
            float fdB = 0;
            float fLevel = 0;
            float fMin = 0;
            float fMax = 100;
            float fMinStepping = 1;
            try
            {
                if (_SidePart != null)
                {
                    Object intf;
                    _SidePart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                    if (intf != null)
                    {
                        IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                        itf.GetLevelRange(0, ref fMin, ref fMax, ref fMinStepping);
                        itf.GetLevel(0, ref fdB);
                        fLevel = (float)Scale(fdB, fMax);
                    }
                    intf = null;
                }
            }
            catch
            {
            }
            return fLevel;
        }

        private void SetSideLevel(float ratio)
        {
            // Same ratio-to-decibel write as SetFrontLevel, on the Side part.
            float fMin = 0;
            float fMax = 100;
            float fMinStepping = 1;
            double iPos = 0;
            try
            {
                if (_SidePart != null)
                {
                    Object intf;
                    _SidePart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                    if (intf != null)
                    {
                        IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                        itf.GetLevelRange(0, ref fMin, ref fMax, ref fMinStepping);

                        iPos = (fMax + (20 * Math.Log10(ratio)));
                        itf.SetLevelUniform((float)iPos, Guid.Empty);
                    }
                }
            }
            catch
            {
            }
        }

        private void SetMicBoostLevel(float dB)
        {
            // Writes the value as decibels to every channel of the boost part. When no boost part
            // was found, the call on the null field throws inside the try and the write is
            // dropped.
            try
            {
                Object intf;
                _micBoostPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                if (intf != null)
                {
                    IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                    itf.SetLevelUniform(dB, Guid.Empty);
                }
            }
            catch
            {
            }
        }

        private float GetMicBoostLevel()
        {
            // Reads channel 0 of the boost part in decibels; 0 when there is no boost part or the
            // read fails.
            float dB = 0;
            try
            {
                Object intf;
                _micBoostPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                if (intf != null)
                {
                    IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                    itf.GetLevel(0, ref dB);
                }
            }
            catch
            {
            }
            return dB;
        }

        private void GetMicBoostLevelRange(out float min, out float max, out float stepping)
        {
            // These defaults are kept when there is no boost part or the query throws; on success
            // GetLevelRange overwrites all three through ref.
            min = 0;
            max = 100;
            stepping = 10;
            try
            {
                Object intf;
                _micBoostPart.Activate(1/*CLSCTX_INPROC_SERVER*/, ref IID_IAudioVolumeLevel, out intf);
                if (intf != null)
                {
                    IAudioVolumeLevel itf = intf as IAudioVolumeLevel;
                    itf.GetLevelRange(0, ref min, ref max, ref stepping);
                }
            }
            catch
            {
            }
        }

        public override string ToString()
        {
            // Returns the cached friendly name, which is "unknown" if that read failed and null if
            // Init returned early for a device without an ID.
            return Name;
        }

        //Function to check the equality of  AudioDevice item based upon mmDevice object's
        //ID this gets trigerred from Activeaudiodevicelist when removing the mmDevice right now
        //added in AudioDevice class to be in more generic usage
        public override bool Equals(object obj)
        {
            // An exact type match is required, so a subclass instance never equals an AudioDevice.
            // Two devices are equal when their cached IDs are equal, which includes two devices
            // whose IDs are both null.
            if (null == obj || obj.GetType() != typeof(AudioDevice))
                return false;
            try
            {
                AudioDevice device = (AudioDevice)obj;
                return (ID == device.ID);
            }
            catch
            {

            }
            return false;
        }

        //Function to return the hash code of  AudioDevice item based upon mmDevice object's
        //ID this gets trigerred from Activeaudiodevicelist when removing the mmDevice right now
        //added in AudioDevice class to be in more generic usage
        public override int GetHashCode()
        {
            try
            {
                // Hashes the cached ID. A null ID throws inside the try and yields -1, so all
                // devices with a null ID share a hash code, in line with Equals treating them as
                // equal.
                return _id.GetHashCode();
            }
            catch
            {

            }
            return -1;
        }

        //Notification
        //IMMNotificationClient
        public void OnDefaultDeviceChanged(DataFlow flow, Role role, string defaultDeviceId)
        {
            // The handler is queued to the WPF dispatcher at DataBind priority so bindings update
            // on the UI thread. Only the Multimedia role and this device's data flow count, and
            // any other ID clears IsDefault. When Application.Current is null, for example during
            // shutdown, the change is dropped.
            Application aCurrent = Application.Current;
            if (aCurrent == null)
                return;
            aCurrent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {

                // Both the role and flow test and the ID comparison run inside the queued action,
                // on the UI thread.
                if (role == Role.Multimedia && flow == _dataFlow)
                    IsDefault = (defaultDeviceId == _id);
            }));
        }

        /// <summary>
        /// No action: the object follows only its own endpoint's state and default status.
        /// </summary>
        public void OnDeviceAdded(string pwstrDeviceId)
        {
        }

        /// <summary>
        /// No action; removal of this endpoint is not reflected here.
        /// </summary>
        public void OnDeviceRemoved(string deviceId)
        {
        }

        public void OnDeviceStateChanged(string deviceId, DeviceState newState)
        {
            // Other endpoints are filtered out on the callback thread before anything is queued.
            // The State setter then notifies all state-derived properties.
            if (deviceId != _id)
                return;
            Application aCurrent = Application.Current;
            if (aCurrent == null)
                return;
            aCurrent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {
                State = newState; //Notify property changed will occur when the state changes
            }));
        }

        public void OnPropertyValueChanged(string pwstrDeviceId, PropertyKey key)
        {
            // Filters by ID on the callback thread. On the UI thread, a change of the form factor
            // override key re-reads NahimicType and FormFactorOverride, and a change of the engine
            // device format makes bindings re-read MixerFormat; other keys do nothing.
            if (pwstrDeviceId != _id)
                return;
            Application aCurrent = Application.Current;
            if (aCurrent == null)
                return;
            aCurrent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {

                if (key.Equals(CustomPropertyKeys.PKEY_NahimicFormFactor))
                {
                    NahimicType = GetNahimicType();
                    FormFactorOverride = GetFormFactorOverride();
                }
                //Notifying for MixerFormat property change
                if (key.Equals(PropertyKeys.PKEY_AudioEngine_DeviceFormat))
                {
                    NotifyPropertyChanged("MixerFormat");
                }
           }));
        }

        //IAudioSessionNotification
        public int OnSessionCreated(AudioSessionControl session)
        {
            // A null session is ignored. The method always returns 0. The lists are read on the
            // UI thread, so the session is added there; when Application.Current is null, it is
            // dropped.
            if (session == null)
                return 0;
            Application aCurrent = Application.Current;
            if (aCurrent == null)
                return 0;
            aCurrent.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.DataBind, new System.Action(() =>
            {
                // The null checks cover devices without a session manager, where the lists were
                // never created. Both lists are appended together, so their entries stay paired.
                if (_sessionControlList != null)
                    _sessionControlList.Add(session);

                if (_localAudioMeterList != null)
                    _localAudioMeterList.Add(session.AudioMeterInformation);
            }));

            return 0;
        }

        public bool isProductDevice(PropertyKey PKEY_ProductDevice)
        {
            bool bProduct = false;
            try
            {
                // Reads the given key from the endpoint property store. The result is true only
                // when the key holds an unsigned integer equal to 1; an absent key, a value of
                // another type or any failure gives false.
                PropertyStoreProperty property = _mmDevice.Properties[PKEY_ProductDevice];
                if (property != null)
                {
                    bProduct = ((uint)property.Value == 1);
                }
            }
            catch
            {
            }
            return bProduct;
        }

        public int OnNotify(
           
           UInt32 processId,             
           System.Guid eventContext = new System.Guid())
        { 
           // Called by the parts registered in InitMicBoost and InitParts. The arguments are not
           // used to tell which part changed, so a capture device refreshes the mic boost binding
           // and any other device refreshes all five channel levels. PropertyChanged is raised on
           // the calling thread, and the method returns 1.
           if(IsCapture)
              NotifyPropertyChanged("MicBoostLevel");
           else
           {
              NotifyPropertyChanged("FrontLevel");
              NotifyPropertyChanged("CenterLevel");
              NotifyPropertyChanged("SubwooferLevel");
              NotifyPropertyChanged("RearLevel");
              NotifyPropertyChanged("SideLevel");
           }
           return 1;
        }

        private int callCounter = 0;
    }
}
