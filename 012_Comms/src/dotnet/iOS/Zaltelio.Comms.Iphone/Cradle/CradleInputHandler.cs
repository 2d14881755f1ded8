/*
 * Maps a cradle GP input number to a bit of the 1-Wire inputs byte (3 to 4, 5 to 2, 6 to 1, any
 * other to 0, which always reads false) and passes each stored inputs byte through the base class
 * ReadState into the ReadInput override.
 */
namespace Zaltelio.Comms.Cradle
{
	/// <summary>
	/// CradleInputHandler
	/// </summary>
	class CradleInputHandler : Devices.HardwareInputHandler
	{
		private byte iMask;
		private byte iInputs;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public CradleInputHandler(int aGpIn)
		{
			switch (aGpIn)
			{
				case 3:
					iMask = 1 << 2;
					break;
				case 5:
					iMask = 1 << 1;
					break;
				case 6:
					iMask = 1 << 0;
					break;
			}				 
		}
		
		public bool ReadState(byte aInputs)
		{
			iInputs = aInputs;
			return ReadState();
		}
		
		/// <summary>
		/// read input
		/// </summary>
		protected override bool ReadInput()
		{
			return ((iMask & iInputs) != 0);
		}
	}
}
