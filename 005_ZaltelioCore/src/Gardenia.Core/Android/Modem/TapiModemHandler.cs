/*
 * Implements voice calls through native functions in Zaltelio.Win32.Pda.dll. The call's native
 * handle and a remembered volume sit under one lock, so dialing, hang-up, status and volume calls
 * never overlap. A zero handle means no call is in progress. Data setup does nothing here, and
 * status is refreshed only when GetVoiceCallStatus queries the native side.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Zaltelio.Devices.Modem
{
	public class TapiModemHandler : ModemHandler
	{
		#region PInvoke
		
		private class PInvoke
		{
			[DllImport(@"Zaltelio.Win32.Pda.dll", CharSet=CharSet.Unicode)]
			public static extern IntPtr MakeVoiceCall(string aPhoneNumber);
			
			[DllImport(@"Zaltelio.Win32.Pda.dll")]
			public static extern bool HangUpVoiceCall(IntPtr aHandle);
			
			[DllImport(@"Zaltelio.Win32.Pda.dll")]
			public static extern int GetVoiceCallStatus(IntPtr aHandle);
			
			[DllImport(@"Zaltelio.Win32.Pda.dll")]
			public static extern uint GetVoiceCallVolume(IntPtr aHandle);
			
			[DllImport(@"Zaltelio.Win32.Pda.dll")]
			public static extern void SetVoiceCallVolume(IntPtr aHandle, uint aPercentage);
		}
		
		#endregion
		
		// Lock to prevent multithreaded access of handle
		private object iLock = new object();
		
		private IntPtr iVoiceCallHandle = IntPtr.Zero;
		private uint iPercentageVolume = 50;
		
		public override void Setup(string aApn, string aUsername, string aPassword)
		{
		}
		
		public override bool CheckGsmSignalStrength(SignalInfo aInfo)
		{
			// Registration is forced to 255 before the base class check runs.
			aInfo.Registration = 255;
			
			return base.CheckGsmSignalStrength(aInfo);
		}
		
		public override bool MakeVoiceCall(string aPhoneNumber)
		{
			lock (iLock)
			{
				VoiceCallStatus = VoiceCallState.Dialing;
				
				iVoiceCallHandle = PInvoke.MakeVoiceCall(aPhoneNumber);
				
				// The stored volume is applied as soon as a call exists; a zero handle means the
				// dial failed.
				if (iVoiceCallHandle != IntPtr.Zero)
				{
					PInvoke.SetVoiceCallVolume(iVoiceCallHandle, iPercentageVolume);
					return true;
				}
				
				VoiceCallStatus = VoiceCallState.Failed;
				return false;
			}
		}
		
		public override bool HangUpVoiceCall()
		{
			lock (iLock)
			{
				// Handle and state are cleared before the native hang-up, so the state reads
				// NoCall even when that call returns false.
				IntPtr handle = iVoiceCallHandle;
				
				iVoiceCallHandle = IntPtr.Zero;
				VoiceCallStatus = VoiceCallState.NoCall;
				
				return PInvoke.HangUpVoiceCall(handle);
			}
		}
		
		public override VoiceCallState GetVoiceCallStatus()
		{
			lock (iLock)
			{
				int status = PInvoke.GetVoiceCallStatus(iVoiceCallHandle);
				
				// Needs a switch here as status values unlikely to be exactly what we expect them anyway
				switch (status)
				{
					// Native codes outside 1 to 4 leave the previous VoiceCallStatus in place.
					case 1:		VoiceCallStatus = VoiceCallState.Dialing;	break;
					case 2:		VoiceCallStatus = VoiceCallState.Active;	break;
					case 3:		VoiceCallStatus = VoiceCallState.Failed;	break;
					case 4:		VoiceCallStatus = VoiceCallState.Ended;		break;
				}
				
				return VoiceCallStatus;
			}
		}
		
		public override void UpdateVoiceCallStatus()
		{
		}
		
		public override uint GetVoiceCallVolume()
		{
			lock (iLock)
			{
				return iPercentageVolume;
			}
		}
		
		public override void SetVoiceCallVolume(uint aPercentage)
		{
			lock (iLock)
			{
				// The value is stored even when no call is active, and the next MakeVoiceCall
				// applies it.
				iPercentageVolume = aPercentage;
				
				if (iVoiceCallHandle != IntPtr.Zero)
				{
					PInvoke.SetVoiceCallVolume(iVoiceCallHandle, iPercentageVolume);
				}
			}
		}
	}
}
