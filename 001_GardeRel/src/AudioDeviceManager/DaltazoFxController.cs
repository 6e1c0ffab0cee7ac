/*
 * Exposes three on/off microphone effect settings of one audio device as bindable properties. Each
 * value is read or written through a policy-config wrapper as a 0 or 1 stored in the effects
 * store. The constructor checks once whether the device qualifies and keeps the result in IsValid.
 * While IsValid is false, every getter returns false and every setter does nothing. Setters write
 * the value and then raise PropertyChanged so bound views refresh.
 */
using System;
using System.ComponentModel;
using NAudio.CoreAudioApi;

namespace AudioDeviceManager
{
    public class DaltazoFxController : INotifyPropertyChanged
    {
        #region Properties
        private AudioDevice _device;
        public bool IsValid { get; private set; }

        private SafePolicyConfig _safePolicyConfig = new SafePolicyConfig();
        #endregion

        #region Property Keys
        /// <summary>
        /// All three keys share one property-set GUID and differ only by their index: 0, 1 and 2.
        /// </summary>
        private PropertyKey _noiseSuppressionPropKey = new PropertyKey(new Guid("911DFF54-0B79-4e96-B3DE-577F235B619B"), 0);
        private PropertyKey _beamFormingPropKey = new PropertyKey(new Guid("911DFF54-0B79-4e96-B3DE-577F235B619B"), 1);
        private PropertyKey _aecPropKey = new PropertyKey(new Guid("911DFF54-0B79-4e96-B3DE-577F235B619B"), 2);
        #endregion

        public DaltazoFxController(AudioDevice device)
        {
            _device = device;
            Initialize();
        }

        private void Initialize()
        {
            // A null device leaves IsValid false, so every property falls back to its guarded
            // default.
            if (_device == null)
            {
                IsValid = false;
                return;
            }

            // The device qualifies only when its lowercased hardware ID contains this text and it
            // is classed as a microphone or an internal microphone.
            bool isDaltazo = _device.Hwid.ToLower().Contains("ven_10ec");
            bool isMicrophone = _device.NahimicType == EAudioDeviceType.Microphone ||
                                _device.NahimicType == EAudioDeviceType.InternalMicrophone;

            IsValid = isDaltazo && isMicrophone;
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Helper methods
        private bool GetBoolPropertyValue(string deviceID, bool FxStore, PropertyKey propKey)
        {
            // The variant starts at 0 before the call. Only an intVal of exactly 1 reads as true,
            // so a stored 2 or any other value gives false.
            var emptyVal = (uint)0;
            var pv = new PropVariant();
            pv.Init(emptyVal);
            _safePolicyConfig.GetPropertyValue(deviceID, FxStore, ref propKey, out pv);

            return pv.intVal == 1;
        }

        private void SetBoolPropertyValue(string deviceID, bool FxStore, PropertyKey propKey, bool value)
        {
            // True is stored as 1 and false as 0, which matches the getter's check for exactly 1.
            var newValue = (uint)0;
            if (value) newValue = 1;

            var pv = new PropVariant();
            pv.Init(newValue);

            _safePolicyConfig.SetPropertyValue(deviceID, FxStore, ref propKey, ref pv);
        }
        #endregion

        #region Public Properties
        public bool NoiseSuppressionState
        {
            get
            {
                if (!IsValid) return false;
                // The store flag is passed as true at every call site in this class.
                return GetBoolPropertyValue(_device.ID, true, _noiseSuppressionPropKey);
            }
            set
            {
                if (!IsValid) return;
                SetBoolPropertyValue(_device.ID, true, _noiseSuppressionPropKey, value);
                NotifyPropertyChanged("NoiseSuppressionState");
            }
        }

        public bool BeamFormingState
        {
            get
            {
                if (!IsValid) return false;
                // Beamforming is read only for built-in microphones. An external microphone that
                // passes IsValid still reports false here.
                if (_device.NahimicType == EAudioDeviceType.InternalMicrophone)
                {
                    return GetBoolPropertyValue(_device.ID, true, _beamFormingPropKey);
                }
                return false;
            }
            set
            {
                if (!IsValid) return;
                if (_device.NahimicType == EAudioDeviceType.InternalMicrophone)
                {
                    SetBoolPropertyValue(_device.ID, true, _beamFormingPropKey, value);
                }
                // Raised even when the write was skipped for a valid microphone not built in.
                NotifyPropertyChanged("BeamFormingState");
            }
        }

        public bool AECState
        {
            get
            {
                if (!IsValid) return false;
                return GetBoolPropertyValue(_device.ID, true, _aecPropKey);
            }
            set
            {
                if (!IsValid) return;
                SetBoolPropertyValue(_device.ID, true, _aecPropKey, value);
                NotifyPropertyChanged("AECState");
            }
        }
        #endregion
    }
}
