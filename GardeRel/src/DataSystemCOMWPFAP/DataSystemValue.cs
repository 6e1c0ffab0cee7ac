using System.Collections.ObjectModel;

namespace DataSystemCOMWPFAP
{
	/// <summary>
	/// Collection class used by AttachedProperty.
	/// </summary>
	public class DataSystemValueList : ObservableCollection<DataSystemValue>
	{
		/// <summary>
		/// Parameterless constructors let XAML create the list and its items.
		/// </summary>
		public DataSystemValueList()
		{
		}
	}
	
	/// <summary>
	/// Model class used by AttachedProperty.
	/// </summary>
	public class DataSystemValue
	{
		public string ValueName { get; set; }

		public DataSystemValue()
		{
			// Keeps ValueName non-null for items built from XAML.
			ValueName = "";
		}

		public DataSystemValue(string valueName)
		{
			this.ValueName = valueName;
		}
	}
}
