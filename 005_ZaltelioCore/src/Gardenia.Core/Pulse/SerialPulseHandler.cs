namespace Zaltelio.Devices.Pulse
{	
	/// <summary>
	/// Counts pulses through the radio serial port; Start and Stop do nothing.
	/// </summary>
	public class SerialPulseHandler : PulseHandler
	{	
		public SerialPulseHandler()
		{
			// By default we turn on the serial radio line which is required by modems
			Zaltelio.Core.Ports.MySerialPort radioSerial = Device.Current.RadioSerialPort;
						
			if (radioSerial != null)
			{
				radioSerial.SetRts(1);
			}
		}
		
		public override void Start()
		{
		}
		
		public override void Stop()
		{
		}
		
		public override ulong Count()
		{
			// Stays 0 when the device has no radio serial port.
			ulong aCount = 0;
						
			Zaltelio.Core.Ports.MySerialPort radioSerial = Device.Current.RadioSerialPort;
						
			if (radioSerial != null)
			{
				// Radio pulse count
				aCount = radioSerial.GetPulseCount();
			}
			
			return aCount;
		}
	}
}
