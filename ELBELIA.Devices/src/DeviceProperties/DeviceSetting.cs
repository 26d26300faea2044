namespace ELBELIA.Devices.DeviceProperties
{
    using System;
    using System.Threading.Tasks;

    using Commands;

    /// This class represents a setting which is to be downloaded to the device after
    /// some preconditions are met
	public class DeviceSetting<T> : DeviceProperty<T>, IDevicePropertySetting
	{
		public DeviceSetting(string name, string displayName, string description, DevicePropertyGrouping propertyGroup,
			Func<IDeviceCommandResult> queryFunc, Func<IDeviceCommandResult> storeFunc, bool advanced,
			DevicePropertyValueValidator validator, IDevicePropertyValueFormatter formatter, DevicePropertyUnits units, T defaultValue)
			: base(name, displayName, description, advanced, queryFunc, validator ?? new DefaultPropertyValueValidator(typeof(T)), formatter, units, defaultValue)
		{
			PropertyGroup = propertyGroup;
			StoreFunc = storeFunc;
		}

        protected Func<IDeviceCommandResult> StoreFunc { get; private set; }

		protected internal DeviceSetting<T> SetStoreFunction(Func<IDeviceCommandResult> storeFunc)
		{
			StoreFunc = storeFunc;
			return this;
		}

		public DevicePropertyGrouping PropertyGroup { get; }

		protected override void OnContainerSet(ComponentContainer owner)
		{
			base.OnContainerSet(owner);

			if (StoreFunc == null || QueryFunc == null)
				throw new InvalidOperationException(
					"Device settings must have store/query functions by the time the container is set");

			if (PropertyGroup != null)
			{
				this.AsSetting(PropertyGroup);
			}
		}

		#region IDeviceSetting Implementation

		public bool IsStored { get; set; }

		object IDevicePropertySetting.RawValue { get { return RawValue; } }

        /// <summary>
        /// Executes the store operation for this setting
        /// </summary>
		public virtual IDeviceCommandResult StorePropertyValue()
		{
		    var ret = StoreFunc?.Invoke();
		    IsStored = true;
			return ret;
		}

	    /// <summary>
		/// Store device setting asynchronous.
		/// </summary>
		/// <returns>IDeviceCommandResult</returns>
		public async Task<IDeviceCommandResult> StoreAsync()
		{
			var task = Task.Run(() =>
			{
                var ret = StorePropertyValue();
				Commands.CommandHandler.WaitOnResult(ret, false, 5000);
				return ret;
			});

            // await for action to complete so we know it's finished
			await task;
			return task.Result;
		}

	    #endregion

		/// <summary>
		/// Changing setting value, sets it to NOT stored
		/// </summary>
		/// <param name="value"></param>
		/// <param name="diagnostic"></param>
		public override void SetValue(object value, bool diagnostic)
		{
			if (!Equals(value, Value))
			{
				IsStored = false;
			}

		    base.SetValue(value, diagnostic);
		}
	}
}
