namespace Zaltelio.Devices
{
	/// <summary>
	/// The settings of the parameters that configure the device (Device.Configure)
	/// </summary>
	public class DeviceConfig
	{
		public string MeterComPort { get; set; }
		public Device.UsbOtgMode UsbMode { get; set; }
		public bool RadioEnabled { get; set; }
		public bool PanicEnabled { get; set; }
		public bool UsingMeterInput { get; set; }
		public bool EnableAndroidSimSwitch { get; set; }
	}
}
