using System;
using System.ComponentModel;
using System.Globalization;
using System.Management;
using System.Threading;

namespace ELBELIA.Devices
{
	/// <summary>
	///     Watches for the addition and removal of USB devices.
	/// </summary>
	public class ManagedDeviceChangeNotifier : IManagedDeviceChangeNotifier
	{
		private readonly ManagementEventWatcher _eventWatcher;
		private readonly IDeviceLogger _logger;

		/// <summary>
		///     Initializes a new instance of the ManagedDeviceChangeNotifier class
		/// </summary>
		/// <param name="logger">A logger for tracking device change events.</param>
		public ManagedDeviceChangeNotifier(IDeviceLogger logger)
			: this(true, logger)
		{
		}

		/// <summary>
		///     Initializes a new instance of the ManagedDeviceChangeNotifier class.
		/// </summary>
		/// <param name="startWatching">True to start watching for device changes right away.</param>
		/// <param name="logger">A logger for tracking device change events.</param>
		public ManagedDeviceChangeNotifier(bool startWatching, IDeviceLogger logger)
		{
			_logger = logger;
			// Query for Win32_USBControllerDevice will detect when USB device "Instance"s are attached and detached
			// This includes hubs and non-serial devices as well as removal of devices
			var queryString =
				new WqlEventQuery(@"__InstanceOperationEvent", @"TargetInstance ISA 'Win32_USBControllerDevice' ")
				{
					WithinInterval = TimeSpan.FromSeconds(0.5)
				};
			_eventWatcher = new ManagementEventWatcher(queryString);
			_eventWatcher.EventArrived += WhenEventArrives;

			if (startWatching)
			{
				Start();
			}
		}

		/// <summary>
		///     Stops the notifier from watching for device changes.
		/// </summary>
		public void Stop()
		{
			_logger.Debug(@"Stopping Device Change listener");
			_eventWatcher.Stop();
		}

		/// <summary>
		///     Starts the notifier to watch for device changes.
		/// </summary>
		public void Start()
		{
			var prevCulture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				_logger.Debug("Starting Device Change listener" + Environment.NewLine + _eventWatcher.Query.QueryString);

				_eventWatcher.Start();
			}
			finally
			{
				Thread.CurrentThread.CurrentCulture = prevCulture;
			}
		}

		/// <summary>
		///     Raised whenever a device changed event occurs.
		/// </summary>
		public event EventHandler<DeviceChangedEventArgs> DeviceChanged;

		/// <summary>
		///     Releases all managed resources.
		/// </summary>
		public void Dispose()
		{
			_eventWatcher.EventArrived -= WhenEventArrives;
			_eventWatcher.Dispose();
		}

		/// <summary>
		///     Raises the DeviceChanged event.
		/// </summary>
		/// <param name="e">EventArgs for the DeviceChanged event.</param>
		protected virtual void RaiseDeviceChanged(DeviceChangedEventArgs e)
		{
			DeviceChanged?.Invoke(this, e);
		}

		/// <summary>
		///     Callback event for when a device change event occurs. Only raises notification
		///     for FTDI device changes.
		/// </summary>
		/// <param name="sender">Operation sender.</param>
		/// <param name="e">Device change event arguments.</param>
		[Localizable(false)]
		private void WhenEventArrives(object sender, EventArrivedEventArgs e)
		{
			var targetInstance = e.NewEvent[@"TargetInstance"] as ManagementBaseObject;
			if (targetInstance == null) return;
			using (var usbDevice = new ManagementObject(targetInstance[@"Dependent"].ToString()))
			{
				try
				{
					var manufacturer = usbDevice.GetPropertyValue("Manufacturer")?.ToString();
					if (manufacturer != null && manufacturer.ToLower().Contains("ftdi"))
						RaiseDeviceChanged(new DeviceChangedEventArgs(true, false, usbDevice));
				}
				catch (ManagementException ex)
				{
					_logger.InfoFormatted("Device disconnected: {0}", usbDevice.Path);
					_logger.Info(ex.Message, ex);
					if (usbDevice.Path.Path.ToLower().Contains("ftdi"))
						RaiseDeviceChanged(new DeviceChangedEventArgs(false, true, usbDevice));
				}
			}
		}
	}
}
