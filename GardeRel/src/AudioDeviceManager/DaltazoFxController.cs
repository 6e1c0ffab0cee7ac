using System;
using BriberoProtocol;
using NAudio.CoreAudioApi;

namespace AudioDeviceManager
{
    /// <summary>
    /// Controls the effect properties of a daltazo device
    /// through its policy fx store
    /// </summary>
    public class DaltazoFxController
    {
        #region Properties Fx Box
        /// <summary>
        /// GUID: {911DFF54-0B79-4e96-B3DE-577F235B619B}<br/>
        /// PID: 0x0000000000000000 / 0                     <br/>
        /// Index: 0                                        <br/>
        /// Effect: Noise Suppression                       <br/>
        /// </summary>
        private PropertyKey _noiseSuppressionPropKey = new PropertyKey(new Guid("911DFF54-0B79-4e96-B3DE-577F235B619B"), 0);

        /// <summary>
        /// GUID: {911DFF54-0B79-4e96-B3DE-577F235B619B}<br/>
        /// PID: 0x0000000000000001 / 1                     <br/>
        /// Index: 0                                        <br/>
        /// Effect: Beam forming                            <br/>
        /// </summary>
        private PropertyKey _beamFormingPropKey = new PropertyKey(new Guid("911DFF54-0B79-4e96-B3DE-577F235B619B"), 1);
        
        /// <summary>
        /// GUID: {911DFF54-0B79-4e96-B3DE-577F235B619B}<br/>
        /// PID: 0x0000000000000002 / 2                     <br/>
        /// Index: 0                                        <br/>
        /// Effect: AEC                                     <br/>
        /// </summary>
        private PropertyKey _aecPropKey = new PropertyKey(new Guid("911DFF54-0B79-4e96-B3DE-577F235B619B"), 2);
        #endregion

        /// <summary>
        /// Internal safe policy config to access policy fx store
        /// </summary>
        private SafePolicyConfig _safePolicyConfig = new SafePolicyConfig();


        /// <summary>
        /// private constructor, with a device as argument
        /// This constructor is used to init a AudioDevice with daltazo fx commands
        /// </summary>
        /// <param name="device">a "daltazo" audio device</param>
        private DaltazoFxController(AudioDevice device)
        {
            _device = device;

            // Must run after _device is assigned, since validation reads it.
            Initialize();
        }
        /// <summary>
        /// Factory method to generate controller if a device is valid
        /// </summary>
        /// <param name="device">device to build a controller</param>
        /// <returns>a daltazo controller or null if an error has been detected</returns>
        public static DaltazoFxController BuildController(AudioDevice device)
        {
            DaltazoFxController controller = new DaltazoFxController(device);
            // Callers get null, never an unusable controller; a null device also ends up here as
            // null.
            return controller.IsValid ? controller : null;
        }

        /// <summary>
        /// The device itself
        /// No public setter able, we're construct controller with a valid one !
        /// </summary>
        private AudioDevice _device;
        /// <summary>
        /// Inform you if a device is a valid daltazo device
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Inialize the controller
        /// </summary>
        private void Initialize()
        {
            if (_device == null)
            {
                this.IsValid = false;
                return;
            }

            // The match is case-insensitive because the hardware ID is lower-cased first; the
            // vendor ID may appear anywhere in the string.
            bool isDaltazo = _device.Hwid.ToLower().Contains("ven_10ec");
            IsValid = isDaltazo;
        }

        #region Private Helpers

        /// <summary>
        /// return a bool from an internal store property
        /// </summary>
        /// <param name="deviceID">a valid device id</param>
        /// <param name="FxStore">True : get from Fx Store</param>
        /// <param name="propKey">the associated property key</param>
        /// <returns>true if the stored value is 1</returns>
        private bool GetBoolPropertyValue(string deviceID, bool FxStore, PropertyKey propKey)
        {
            const UInt32 defaultValue = 0;
            PropVariant value = default(PropVariant);
            // Starts at 0, the same encoding as off, before the store call fills it.
            value.Init(defaultValue);

            _safePolicyConfig.GetPropertyValue(deviceID, FxStore, ref propKey, out value);

            // Only a stored value of exactly 1 counts as on; 0 or any other value reads as off.
            return value.intVal == 1;
        }

        /// <summary>
        /// Set a bool to an internal Store Value
        /// </summary>
        /// <param name="deviceID">a valid device id</param>
        /// <param name="FxStore">True : set to Fx Store</param>
        /// <param name="propKey">the associated property key</param>
        /// <param name="value">the value to save</param>
        private void SetBoolPropertyValue(string deviceID, bool FxStore, PropertyKey propKey, bool value)
        {
            UInt32 valueToSave = 0;
            // Booleans are written as UInt32 0 or 1, the encoding the read side tests against.
            if (value) { valueToSave = 1; }

            PropVariant propValue = default(PropVariant);
            propValue.Init(valueToSave);

            _safePolicyConfig.SetPropertyValue(deviceID, FxStore, ref propKey, ref propValue);
        }

        #endregion

        #region Public Properties
        /// <summary>
        /// Noise suppression flag in the fx store, stored as 0 or 1.
        /// </summary>
        public bool NoiseSuppressionState
        {
            get
            {
                // An invalid controller reads as off without touching the store.
                if (IsValid == false) { return false; }

                // true selects the fx store rather than the device's regular property store.
                return GetBoolPropertyValue(_device.ID, true, _noiseSuppressionPropKey);
            }
            set
            {
                // Writes on an invalid controller are ignored.
                if (IsValid == false) { return; }

                SetBoolPropertyValue(_device.ID, true, _noiseSuppressionPropKey, value);
            }
        }

        public bool BeamFormingState         
        {
            get
            {
                // Beam forming only applies to internal microphones. Other device types always
                // read as off, and the short-circuit skips the store read.
                return _device.NahimicType == EAudioDeviceType.InternalMicrophone &&
                    GetBoolPropertyValue(_device.ID, true, _beamFormingPropKey);
            }
            set
            {
                // Writes for non-internal microphones are silently dropped.
                if (_device.NahimicType == EAudioDeviceType.InternalMicrophone) {
                    SetBoolPropertyValue(_device.ID, true, _beamFormingPropKey, value);
                }
            }
        }

        /// <summary>
        /// Echo cancellation flag in the fx store, same 0/1 encoding as the other effects.
        /// </summary>
        public bool AECState
        {
            get
            {
                if (IsValid == false) { return false; }

                return GetBoolPropertyValue(_device.ID, true, _aecPropKey);
            }
            set
            {
                if (IsValid == false) { return; }

                SetBoolPropertyValue(_device.ID, true, _aecPropKey, value);
            }
        }
        #endregion
    }
}
