/*
 * Defines NAudio PropertyKey values, each a GUID plus a property id, for reading entries from a
 * device's property store. Some keys share a GUID and differ only by id.
 */
using NAudio.CoreAudioApi;
using System;
namespace AudioDeviceManager
{
	/// <summary>
	/// Contains the standard property keys that can be used with the IPropertyStore belonging to a MMDevice
	/// </summary>
	public static class CustomPropertyKeys
	{
		/// <summary>
		/// {233164C8-1B2C-4C7D-BC68-B671687A2567}
		/// </summary>
		public static readonly PropertyKey PKEY_AudioEngine_FilterName = new PropertyKey(new Guid(0x233164C8, 0x1B2C, 0x4C7D, 0xBC, 0x68, 0xB6, 0x71, 0x68, 0x7A, 0x25, 0x67), 1);

		public static readonly PropertyKey PKEY_NahimicFormFactor = new PropertyKey(new Guid("BE8DB2AA-0E62-4E79-8279-992034e0308b"), 0);
		/// <summary>
		/// Shares its GUID with the next key. Only the property id, 6 here and 2 there, tells the
		/// two apart.
		/// </summary>
		public static readonly PropertyKey PKEY_DeviceDescription = new PropertyKey(new Guid("b3f8fa53-0004-438e-9003-51a46e139bfc"), 6);
		public static readonly PropertyKey PKEY_DeviceHardwareId = new PropertyKey(new Guid("b3f8fa53-0004-438e-9003-51a46e139bfc"), 2);
		/// <summary>
		/// The next key uses the same GUID with id 1, so this pair is told apart only by the
		/// trailing 0 or 1.
		/// </summary>
		public static readonly PropertyKey PKEY_NahimicDeviceProfileHpId = new PropertyKey(new Guid("1F6FECBA-CDE8-4894-B601-4DBC6AB57135"), 0);
		public static readonly PropertyKey PKEY_NahimicDeviceProfileSpkId = new PropertyKey(new Guid("1F6FECBA-CDE8-4894-B601-4DBC6AB57135"), 1);
	}
}
