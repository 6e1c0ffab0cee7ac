/*
 * Attached properties bind WPF elements to values in a COM data system. Setting any of them on a
 * FrameworkElement registers it in a static table and hooks Loaded, Unloaded and dispatcher
 * shutdown. On each Loaded, an adapter is built from the properties: a ToggleButton selects a
 * value, and a control with a uint or double Value property edits one. Each adapter resolves its
 * data system, store and value items through CommonDataSystemAP. It pushes the stored value into
 * the control, writes control changes back, and registers as a store monitor so store changes
 * reach the control through the dispatcher. Unloaded and shutdown detach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

namespace DataSystemCOMWPFAP
{
	class DataSystemExt
	{

        #region External Facing DependencyProperty

        //DSName, StoreName, ValueName, ValueList

        public static readonly DependencyProperty DSNameProperty = DependencyProperty.RegisterAttached(
			 "DSName",
			 typeof(string),
			 typeof(DataSystemExt),
			 new PropertyMetadata ( (string)null, DataSystemAttached));

		/// <summary>
		/// Read only on Loaded, by CreateAttachedControl. This name and StoreName must both be
		/// non-null, or no adapter is built.
		/// </summary>
		public static string GetDSName(DependencyObject obj)
		{
			return (string)obj.GetValue(DSNameProperty);
		}

		public static void SetDSName(DependencyObject obj, string value)
		{
			obj.SetValue(DSNameProperty, value);
		}


        /// <summary>
        /// Every one of these attached properties uses DataSystemAttached as its change callback.
        /// Setting any one of them registers the element, but the values are read only later, on
        /// Loaded.
        /// </summary>
        public static readonly DependencyProperty StoreNameProperty = DependencyProperty.RegisterAttached(
			 "StoreName",
			 typeof(string),
			 typeof(DataSystemExt),
			 new PropertyMetadata((string)null, DataSystemAttached));

		public static string GetStoreName(DependencyObject obj)
		{
			return (string)obj.GetValue(StoreNameProperty);
		}

		public static void SetStoreName(DependencyObject obj, string value)
		{
			obj.SetValue(StoreNameProperty, value);
		}


        /// <summary>
        /// Either this or ValueList must be set. When both are set, the ValueList items come first
        /// and this item last, and the adapters use only item 0.
        /// </summary>
        public static readonly DependencyProperty ValueNameProperty = DependencyProperty.RegisterAttached(
			"ValueName",
			typeof(string),
			typeof(DataSystemExt),
			new PropertyMetadata((string)null, DataSystemAttached));

		public static string GetValueName(DependencyObject obj)
		{
			return (string)obj.GetValue(ValueNameProperty);
		}

		public static void SetValueName(DependencyObject obj, string value)
		{
			obj.SetValue(ValueNameProperty, value);
		}

        /// <summary>
        /// Each entry's ValueName must exist in the store, or the CommonDataSystemAP constructor
        /// throws and no adapter is built.
        /// </summary>
        public static readonly DependencyProperty ValueListProperty = DependencyProperty.RegisterAttached(
			"ValueList",
			typeof(DataSystemValueList),
			typeof(DataSystemExt),
			new PropertyMetadata((DataSystemValueList)null, DataSystemAttached));

		public static DataSystemValueList GetValueList(DependencyObject obj)
		{
			return (DataSystemValueList)obj.GetValue(ValueListProperty);
		}

		public static void SetValueList(DependencyObject obj, DataSystemValueList value)
		{
			obj.SetValue(ValueListProperty, value);
		}

        /// <summary>
        /// For a ToggleButton, a non-null value makes the button a uint selector: it is checked
        /// when the stored uint equals this value. This property wins over FloatSelectedValue and
        /// BoolSelectedValue.
        /// </summary>
        public static readonly DependencyProperty UIntSelectedValueProperty = DependencyProperty.RegisterAttached(
			"UIntSelectedValue",
			typeof(uint?),
			typeof(DataSystemExt),
			new PropertyMetadata((uint?)null, DataSystemAttached));

		public static uint? GetUIntSelectedValue(DependencyObject obj)
		{
			return (uint?)obj.GetValue(UIntSelectedValueProperty);
		}

		public static void SetUIntSelectedValue(DependencyObject obj, uint? value)
		{
			obj.SetValue(UIntSelectedValueProperty, value);
		}

        /// <summary>
        /// Used only when UIntSelectedValue is null. It is compared with the stored float using a
        /// 0.0001 tolerance.
        /// </summary>
        public static readonly DependencyProperty FloatSelectedValueProperty = DependencyProperty.RegisterAttached(
			"FloatSelectedValue",
			typeof(float?),
			typeof(DataSystemExt),
            new PropertyMetadata((float?)null, DataSystemAttached));

		public static float? GetFloatSelectedValue(DependencyObject obj)
		{
			return (float?)obj.GetValue(FloatSelectedValueProperty);
		}

		public static void SetFloatSelectedValue(DependencyObject obj, float? value)
		{
			obj.SetValue(FloatSelectedValueProperty, value);
		}

        /// <summary>
        /// The default is true, so a ToggleButton with neither selected value set is checked when
        /// the stored bool is true. Checking it writes true and unchecking it writes false.
        /// </summary>
        public static readonly DependencyProperty BoolSelectedValueProperty = DependencyProperty.RegisterAttached(
			"BoolSelectedValue",
			typeof(bool),
			typeof(DataSystemExt),
			new PropertyMetadata(true, DataSystemAttached));

		public static bool GetBoolSelectedValue(DependencyObject obj)
		{
			return (bool)obj.GetValue(BoolSelectedValueProperty);
		}

		public static void SetBoolSelectedValue(DependencyObject obj, bool value)
		{
			obj.SetValue(BoolSelectedValueProperty, value);
		}
        #endregion

        #region Private Members
		/// <summary>
		/// A null entry means the element is registered but its adapter is not built yet. Entries
		/// are removed by Uninit, which runs from dispatcher shutdown, and by Unloaded, after which
		/// the next Loaded enters the element again.
		/// </summary>
		private static Dictionary<FrameworkElement, IAttachedControl> DSAttachedControls = new Dictionary<FrameworkElement, IAttachedControl>();
        #endregion

        #region Internal APIs
        /// <summary>
        /// Non-FrameworkElements are ignored. Only the first property change registers the element.
        /// Later changes after the adapter is built do not rebuild it, because
        /// CreateAttachedControl runs only on Loaded and skips non-null entries.
        /// </summary>
        private static void DataSystemAttached(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var fE = d as FrameworkElement;

			if (fE != null)
			{
				if (!IsInit(fE))
				{
					Init(fE);
				}
			}
		}

		/// <summary>
		/// The element must not already be in the table, or Add throws. DataSystemAttached guards
		/// this with IsInit.
		/// </summary>
		private static void Init(FrameworkElement obj)
		{
			DSAttachedControls.Add(obj, null);
			obj.Loaded += fE_Loaded;
			obj.Unloaded += fE_Unloaded;
			// The static shutdown handler is added once per registered element, so it may run
			// several times. After the first run empties the table, later runs find nothing to do.
			obj.Dispatcher.ShutdownStarted += fE_Dispatcher_ShutdownStarted;
		}

		private static void CreateAttachedControl(FrameworkElement obj)
		{
			if (DSAttachedControls.ContainsKey(obj))
			{
				// Builds the adapter once per load. Unloaded releases it, and an entry left
				// null is retried on the next Loaded.
				if (DSAttachedControls[obj] == null)
				{
					string szDS = GetDSName(obj);
					string szStore = GetStoreName(obj);
					string szValue = GetValueName(obj);
					DataSystemValueList valueList = GetValueList(obj);

                    uint? uintSelectedValue = GetUIntSelectedValue(obj);
					bool boolSelectedValue = GetBoolSelectedValue(obj);
					float? floatSelectedValue = GetFloatSelectedValue(obj);

					// Both names are required, plus at least one value source. The same rule is
					// checked again in the CommonDataSystemAP constructor.
					if (szDS != null && szStore != null)
					{
						if (szValue != null || valueList != null)
						{
							// Any exception from building CommonDataSystemAP or an adapter is
							// swallowed. The entry stays null, and the build is tried again on the
							// next Loaded.
							try
							{
                                // The store and value items are resolved before the element type
                                // is examined. For an element that gets no adapter, the result is
                                // discarded, the entry stays null, and this repeats on every
                                // Loaded.
                                var commonAP = new CommonDataSystemAP(szDS, szStore, szValue, valueList);
                               
                                IAttachedControl attachedControl = null;
                               

                                if (obj is ToggleButton)
                                {
                                    ToggleButton btnObj = obj as ToggleButton;
                                    attachedControl = new ToggleButtonDataSystemAP(btnObj, commonAP, floatSelectedValue, uintSelectedValue, boolSelectedValue);
                                }
                                else if (obj is Button)
								{

                                }
								else
								{
									//learn from taking value from Expression Blender2
									PropertyInfo pValue = obj.GetType().GetProperty("Value");
									// Non-toggle controls are matched by the type of their public
									// Value property. A uint property gets UIntValueDataSystemAP
									// and a double property gets FloatValueDataSystemAP. Any other
									// type, or no Value property, leaves attachedControl null.
									if (pValue != null)
									{
										if (pValue.PropertyType == typeof(uint))
										{
											attachedControl = new UIntValueDataSystemAP(obj, commonAP);
										}
										else if (pValue.PropertyType == typeof(double))
										{
											attachedControl = new FloatValueDataSystemAP(obj, commonAP);
										}
									}
								}


                                // May store null when no adapter matched the element.
                                DSAttachedControls[obj] = attachedControl;
							}
							catch
							{

							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Unhooks all three handlers that Init added. The entry is removed before Detached runs,
		/// so the element counts as unregistered even if Detached throws.
		/// </summary>
		private static void Uninit(FrameworkElement obj)
		{
			if (DSAttachedControls.ContainsKey(obj))
			{
				obj.Loaded -= fE_Loaded;
				obj.Unloaded -= fE_Unloaded;
				obj.Dispatcher.ShutdownStarted -= fE_Dispatcher_ShutdownStarted;

				var attachedControl = DSAttachedControls[obj];
				DSAttachedControls.Remove(obj);

				if (attachedControl != null)
				{
					attachedControl.Detached();
				}
			}
		}

		private static bool IsInit(FrameworkElement obj)
		{
			return DSAttachedControls.ContainsKey(obj);
		}

		private static void fE_Loaded(object sender, RoutedEventArgs e)
		{
			var obj = sender as FrameworkElement;

			if (obj != null)
			{
				// Unloaded took the element out; its Loaded and Unloaded hooks stayed.
				if (!IsInit(obj))
				{
					DSAttachedControls.Add(obj, null);
				}
				// Does nothing when an adapter already exists, so a second Loaded without an
				// Unloaded in between does not build a duplicate.
				CreateAttachedControl(obj);
			}
		}

		/// <summary>
		/// Releases the adapter and its store monitor, and lets go of the element, until it is
		/// loaded again.
		/// </summary>
		private static void fE_Unloaded(object sender, RoutedEventArgs e)
		{
			var obj = sender as FrameworkElement;
			IAttachedControl attachedControl;

			// TryGetValue fails for an element that is not registered, so a repeated Unloaded does
			// nothing.
			if (obj != null && DSAttachedControls.TryGetValue(obj, out attachedControl))
			{
				DSAttachedControls.Remove(obj);

				if (attachedControl != null)
				{
					attachedControl.Detached();
				}
			}
		}

		private static void fE_Dispatcher_ShutdownStarted(object sender, EventArgs e)
		{
			// The keys are copied first, because Uninit removes entries and enumerating the
			// dictionary directly while removing from it would throw.
			List<FrameworkElement> list = new List<FrameworkElement>(DataSystemExt.DSAttachedControls.Keys);

			foreach (var fE in list)
			{
				Uninit(fE);
			}

			DataSystemExt.DSAttachedControls.Clear();
		}
		#endregion

		#region Helper  Methor
		//make it difficult to split source code, considering easy to add new functions.
		private class CommonDataSystemAP
		{
			/// <summary>
			/// The data system's root store, returned by OpenDataSystem. The named store is looked
			/// up inside it.
			/// </summary>
			private DataSystem.IStore _dataSystemStore;

			//the Store which we need to monitor.
			private DataSystem.IStore _storeItem;
            /// <summary>
            /// Built in the constructor, with ValueList entries first and ValueName last. For
            /// example, ValueList [A, B] plus ValueName C gives [A, B, C], and every adapter reads
            /// item 0, which is A.
            /// </summary>
            private List<DataSystem.IItem> _valueItemList;

			//use to register and unregister monitor obj to DS_COM
			private DataSystem.IStoreMonitorCom _monitorObj;

            public List<DataSystem.IItem> ValueList
            {
                get { return _valueItemList; }
            }

            /// <summary>
            /// A field initializer, so a new enumerator exists before the constructor body calls
            /// OpenDataSystem on it.
            /// </summary>
            DataSystem.DataSystemEnumerator _dataSystemEnum = new DataSystem.DataSystemEnumeratorClass();

            public CommonDataSystemAP(string dsName, string storeName, string valueName, DataSystemValueList valueList)
            {
	            if( (dsName == null ||storeName == null) || (valueName == null && valueList == null))
	            {
		            throw new System.InvalidOperationException("invalid parameter ! ");
	            }

	            _dataSystemEnum.OpenDataSystem(dsName, out _dataSystemStore);
	            if(_dataSystemStore == null)
	            {
		            throw new System.InvalidOperationException("invalid parameter ! ");
	            }
	  
	            //Get Store
	            DataSystem.IItem item = null;
	            // Any failure from GetStoreItem is rethrown as InvalidOperationException. An item
	            // that is not an IStore becomes null and fails at the next check.
	            try
	            {
		            _dataSystemStore.GetStoreItem(storeName, out item);
		            _storeItem = item as DataSystem.IStore;
	            }
	            catch
	            {
		            throw new System.InvalidOperationException("invalid parameter ! ");
	            }
	  
	            if(_storeItem == null)
	            {
		            throw new System.InvalidOperationException("invalid parameter ! ");
	            }

               _valueItemList = new List<DataSystem.IItem>();

	            //The priorty of valueList is higher than ValueName.
	            //Get all Values.
	            if(valueList!= null)
                {
		            // One unknown name makes the whole construction throw. An empty ValueList with
		            // no ValueName leaves the list empty, and an adapter's later access to item 0
		            // then throws, which CreateAttachedControl swallows.
		            foreach (DataSystemValue valueInfo in valueList)
		            {
			            DataSystem.IItem curValueItem = null;
			            _storeItem.GetValueItem(valueInfo.ValueName, out curValueItem);
			            if(curValueItem == null)
			            {
				            throw new System.InvalidOperationException("invalid parameter ! ");
			            }

			            _valueItemList.Add (curValueItem);
		            }
	            }

	            if(valueName != null )
	            {
		            DataSystem.IItem curValueItem = null;
		            _storeItem.GetValueItem(valueName, out curValueItem);
		            if(curValueItem == null)
		            {
			            throw new System.InvalidOperationException("invalid parameter ! ");
		            }

		            _valueItemList.Add (curValueItem);
	            }
            }
            
			/// <summary>
			/// The monitor is kept so Unregister can pass the same object back to the store.
			/// </summary>
			public void Register(DataSystem.IStoreMonitorCom monitorObj)
			{
				if (_storeItem != null)
				{
					DataSystem.IStoreMonitorCom monitorRef = monitorObj;
					_storeItem.RegisterMonitor(ref monitorRef);
					this._monitorObj = monitorObj;
				}
			}

			/// <summary>
			/// Does nothing if Register never stored a monitor.
			/// </summary>
			public void Unregister()
			{
                if (_monitorObj != null)
                {
                    DataSystem.IStoreMonitorCom monitorRef = _monitorObj;
                    _storeItem.UnregisterMonitor(ref monitorRef);
                }
			}
		}

        /// <summary>
        /// Works in exactly one mode, chosen by the selected values: uint if set, else float, else
        /// bool. Only the matching item field is assigned, and StateChanged and OnValueChanged
        /// branch on it.
        /// </summary>
        class ToggleButtonDataSystemAP : DataSystem.IStoreMonitorCom, IAttachedControl
        {
            private ToggleButton _tbObj;

            private DataSystem.IValueBool _itemBool;
            private DataSystem.IValueU32 _itemU32;
            private DataSystem.IValueFloat _itemFloat;

            private CommonDataSystemAP _commonAP;

            //The Attached SelectedValue could be null, uint, float 
            private uint? _uintSelectedValue = null;
            private float? _floatSelectedValue = null;
            private bool _boolSelectedValue = true;

            public ToggleButtonDataSystemAP(ToggleButton tbObj, CommonDataSystemAP commonAP,  float? floatSelectedValue, uint? uintSelectedValue,bool boolSelectedValue)
            {
                this._tbObj = tbObj;
                this._commonAP = commonAP;

                this._boolSelectedValue = boolSelectedValue;
                this._floatSelectedValue = floatSelectedValue;
                this._uintSelectedValue = uintSelectedValue;

                //uint and bool data type is suppored beside float
                if (_uintSelectedValue != null)
                {
                    // Casts item 0 to the uint interface. A cast failure throws out of the
                    // constructor and the adapter is not built.
                    _itemU32 = (DataSystem.IValueU32)_commonAP.ValueList[0];
                    if (_itemU32 == null)
                    {
                        throw new System.InvalidOperationException("invalid parameter ! ");
                    }

                    uint itemValue = 0;
                    _itemU32.Get(out itemValue);
                    // A lifted comparison: true only when the stored value equals the selected
                    // value.
                    _tbObj.IsChecked = (itemValue == _uintSelectedValue);
                }
                else if(_floatSelectedValue != null)
                {
                    _itemFloat = (DataSystem.IValueFloat)_commonAP.ValueList[0];
                    if (_itemFloat == null)
                    {
                        throw new System.InvalidOperationException("invalid parameter ! ");
                    }

                    float itemValue = 0;
                    _itemFloat.Get(out itemValue);

                    // The check uses a tolerance, e.g. a stored 0.50003 checks a button whose
                    // selected value is 0.5. OnValueChanged uses the same tolerance.
                    double epsilon = 0.0001;
                    _tbObj.IsChecked = (Math.Abs(itemValue - ((float)_floatSelectedValue)) < epsilon);
                }
                else
                {
                    // In bool mode, a failing Get nulls _itemBool. The adapter then stays
                    // registered but inert, because StateChanged and OnValueChanged both skip it.
                    _itemBool = (DataSystem.IValueBool)_commonAP.ValueList[0];
                    try
                    {

                        bool itemValue = false;
                        _itemBool.Get(out itemValue);
                        _tbObj.IsChecked = (itemValue == _boolSelectedValue);
                    }
                    catch
                    {
                        _itemBool = null;
                    }
                }

                // Subscribed only after the initial IsChecked is set, so the first sync from the
                // store is not written back.
                _tbObj.Checked += StateChanged;
                _tbObj.Unchecked += StateChanged;

                commonAP.Register(this);
            }

            /// <summary>
            /// In uint and float modes, only checking writes, and unchecking leaves the store as it
            /// is. In bool mode both directions write: with BoolSelectedValue false, checking
            /// writes false and unchecking writes true.
            /// </summary>
            private void StateChanged(object sender, RoutedEventArgs e)
            {
                ToggleButton tbObj = sender as ToggleButton;

                if (_itemU32 != null)
                {
                    if (tbObj.IsChecked == true)
                    {
                        _itemU32.Set((uint)_uintSelectedValue);
                    }
                }
                else if (_itemFloat != null)
                {
                    if (tbObj.IsChecked == true)
                    {
                        _itemFloat.Set((float)_floatSelectedValue);
                    }
                }
                else if (_itemBool != null)
                {
                    if (tbObj.IsChecked == true)
                    {
                        _itemBool.Set(_boolSelectedValue);
                    }
                    else
                    {
                        _itemBool.Set(!_boolSelectedValue);
                    }
                }
            }

            /// <summary>
            /// The store monitor reports changes to any value in the store, so the path of the
            /// watched item filters out the rest. The value is read on the calling thread, and only
            /// the resulting IsChecked is posted to the dispatcher.
            /// </summary>
            void DataSystem.IStoreMonitorCom.OnValueChanged(string path)
            {
                if (_itemBool == null && _itemFloat == null && _itemU32 == null)
                    return;

                bool isChecked = false;
                string p;

                if (_itemBool != null)
                {
                    ((DataSystem.IItem)_itemBool).GetPath(out p);
                    if (p != path)
                        return;

                    bool value;
                    _itemBool.Get(out value);
                    isChecked = (value == _boolSelectedValue);
                }
                else if (_itemFloat != null)
                {
                    ((DataSystem.IItem)_itemFloat).GetPath(out p);
                    if (p != path)
                        return;

                    float value;
                    _itemFloat.Get(out value);
                    isChecked = (Math.Abs(value - (float)_floatSelectedValue) < 0.0001);
                }
                else if (_itemU32 != null)
                {
                    ((DataSystem.IItem)_itemU32).GetPath(out p);
                    if (p != path)
                        return;

                    uint value;
                    _itemU32.Get(out value);
                    isChecked = (value == _uintSelectedValue);
                }

                // If this changes IsChecked, Checked or Unchecked fires and StateChanged writes
                // back the value that was just read.
                _tbObj.Dispatcher.BeginInvoke( DispatcherPriority.DataBind, new Action(() => { _tbObj.IsChecked = isChecked; }));
            }

            /// <summary>
            /// Unhooks the button events and unregisters the store monitor. A new adapter is built
            /// on the next Loaded.
            /// </summary>
            public void Detached()
            {
                _tbObj.Checked -= StateChanged;
                _tbObj.Unchecked -= StateChanged;
                _commonAP.Unregister();
            }
        }

        /// <summary>
        /// Value reads and writes store item 0 on every access, with no cached copy.
        /// </summary>
        class UIntValueDataSystemAP : DataSystem.IStoreMonitorCom, IAttachedControl
        {
            private DependencyObject _Obj;
            private CommonDataSystemAP _commonAP;
            private Delegate _valueChangedHandler;

            public uint Value
            {
                get
                {
                    uint value;
                    DataSystem.IValueU32 item = (DataSystem.IValueU32)_commonAP.ValueList[0];
                    item.Get(out value);
                    return value;
                }
                set
                {
                    DataSystem.IValueU32 item = (DataSystem.IValueU32)_commonAP.ValueList[0];
                    item.Set(value);
                }
            }

            public UIntValueDataSystemAP(DependencyObject obj, CommonDataSystemAP commonAP)
            {
                this._Obj = obj;
                this._commonAP = commonAP;

                PropertyInfo pi = _Obj.GetType().GetProperty("Value");
                // The control gets the store's value before ValueChanged is hooked, so this first
                // sync is not written back to the store.
                pi.SetValue(_Obj, Value, null);

                EventInfo ei = _Obj.GetType().GetEvent("ValueChanged");
                // The handler type must match the control's ValueChanged delegate type, or
                // AddEventHandler throws and the adapter is not built.
                RoutedPropertyChangedEventHandler<uint> eh = ((object sender, RoutedPropertyChangedEventArgs<uint> e) => {
                Value = e.NewValue;
                });

                // The same delegate instance is kept so Detached can remove it.
                _valueChangedHandler = eh;
                ei.AddEventHandler(_Obj, eh);
                commonAP.Register(this);
            }

            /// <summary>
            /// Any change in the store triggers this, without a path check. Item 0 is read inside
            /// the dispatched action, on the UI thread.
            /// </summary>
            public void OnValueChanged(String szPath)
            {
                _Obj.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(
                    () =>
                    {
                        PropertyInfo pi = _Obj.GetType().GetProperty("Value");
                        pi.SetValue(_Obj, Value, null);
                    }
                ));
            }

            public void Detached()
            {
                _commonAP.Unregister();

                EventInfo ei = _Obj.GetType().GetEvent("ValueChanged");
                ei.RemoveEventHandler(_Obj, _valueChangedHandler);
            }
        }

        /// <summary>
        /// Bridges a control's double Value to a float store item. A control value of 0.1 is stored
        /// as 0.1f and reads back as about 0.100000001.
        /// </summary>
        class FloatValueDataSystemAP : DataSystem.IStoreMonitorCom, IAttachedControl
        {
            private DependencyObject _Obj;
            private CommonDataSystemAP _commonAP;

            Dictionary<Type, Type> _dsTypeMap = new Dictionary<Type, Type>()
		    {
			    { typeof(float), typeof(DataSystem.IValueFloat) },
		    };

            public float Value
            {
                get
                {
                    DataSystem.IValueFloat item = (DataSystem.IValueFloat)_commonAP.ValueList[0];
                    float value;
                    item.Get(out value);
                    return value;
                }
                set
                {
                    DataSystem.IValueFloat item = (DataSystem.IValueFloat)_commonAP.ValueList[0];
                    item.Set(value);
                }
            }

            /// <summary>
            /// Narrows the control's double to float before writing it to the store.
            /// </summary>
            public void OnControlValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
            {
                Value = (float)e.NewValue;
            }


            Delegate _valueChangedHandler;
            public FloatValueDataSystemAP(DependencyObject obj, CommonDataSystemAP commonAP)
            {
                _Obj = obj;
                _commonAP = commonAP;

                PropertyInfo pInfo = _Obj.GetType().GetProperty("Value");
                // Pushes the store's float into the control's double Value before ValueChanged is
                // hooked, so this first sync is not written back.
                pInfo.SetValue(_Obj, Value, null);

                EventInfo ei = _Obj.GetType().GetEvent("ValueChanged");
                _valueChangedHandler = new RoutedPropertyChangedEventHandler<double>(OnControlValueChanged);
                ei.AddEventHandler(_Obj, _valueChangedHandler);

                commonAP.Register(this);
            }

            /// <summary>
            /// Like the uint adapter, this re-reads item 0 on the UI thread for any change in the
            /// store.
            /// </summary>
            public void OnValueChanged(String szPath)
            {
                _Obj.Dispatcher.BeginInvoke(DispatcherPriority.DataBind, new Action(
                     () =>
                     {
                         PropertyInfo pInfo = _Obj.GetType().GetProperty("Value");
                         pInfo.SetValue(_Obj, Value, null);
                     }));
            }


            /// <summary>
            /// Unregisters from the store first, then removes the same delegate that the
            /// constructor added.
            /// </summary>
            public void Detached()
            {
                _commonAP.Unregister();

                EventInfo ei = _Obj.GetType().GetEvent("ValueChanged");
                ei.RemoveEventHandler(_Obj, _valueChangedHandler);
            }
        }

		/// <summary>
		/// Called by Uninit and by Unloaded after the element's entry is removed.
		/// </summary>
		interface  IAttachedControl
		{
			/// <summary>
			/// Implementations unhook their control events and unregister their store monitor, and
			/// the adapter is not used again afterwards.
			/// </summary>
			void Detached();
		}
		#endregion
	}
}
