/*
 * Adapts the modem connection loop to Android, where the system brings the data link up itself:
 * instead of dialling, it watches ConnectivityManager's active network. Unless the device is a
 * cloud app, the constructor turns Wi-Fi off, switches mobile data on and prefers mobile networks,
 * so the active network should be the cellular one. The base monitor thread calls
 * InitiateConnection to stamp a start time. WaitForGoodConnection then polls once a second until
 * the network is connected, is lost after having been connected, or 30 seconds pass.
 * WaitForGoodModem also clears airplane mode before the base modem check.
 */
using System;
using Android.Net;
using Android.Net.Wifi;
using Android.Content;
using Android.Provider;
using Zaltelio.Parameters;
using Zaltelio.OperatingSystems;
using Zaltelio.Devices;

namespace Comms
{
	internal class AndroidModemConnection : ModemConnection
	{
		/// <summary>
		/// Milliseconds allowed for the first connection, measured from iInitConnectionTime;
		/// exceeding it asks the base loop to reset the modem.
		/// </summary>
		private const int InitConnectionTimeout = 30000;
		private ConnectivityManager iConnectivityManager;
		/// <summary>
		/// Environment.TickCount taken by InitiateConnection; elapsed time is found by subtraction,
		/// which still gives the right difference when TickCount wraps.
		/// </summary>
		private int iInitConnectionTime;
		/// <summary>
		/// Set once the active network has been seen connected; after that, a poll that is not
		/// connected means the link was lost rather than still starting.
		/// </summary>
		private bool iWasConnected;
		
		public AndroidModemConnection( IModemConnectionObserver aObserver ) : base( aObserver )
		{
			iConnectivityManager = ( ConnectivityManager )AndroidAppContext.GetSystemService( Context.ConnectivityService );
			
			if ( !Device.Current.IsCloudApp )
			{
				try
				{
					// Each of the three radio steps has its own error handling, so a failure in
					// one still lets the later ones run.
					WifiManager wifiManager = ( WifiManager )AndroidAppContext.GetSystemService( Context.WifiService );
					if ( wifiManager != null )
					{
						// With Wi-Fi off, ActiveNetworkInfo should describe the mobile link that
						// this class waits on.
						wifiManager.SetWifiEnabled( false );
					}
				}
				catch ( Exception e )
				{
					iLogger.Log( "Disable wi-fi failed: " + e.Message );
				}
				
				EnableMobileData();
	
				try
				{
					iConnectivityManager.NetworkPreference = ConnectivityType.Mobile;
				}
				catch ( Exception e )
				{
					iLogger.Log( "Set network preference failed: " + e.Message );
				}
			}
		}
		
		protected override bool InitiateConnection()
		{
			// Only the status can be checked; this starts the timeout used in WaitForGoodConnection
			iObserver.OnConnectionStateChanged( GprsConnectionState.Running );
			// Resetting both fields here makes every attempt start its own 30 second window and
			// treat the link as not yet seen.
			iInitConnectionTime = Environment.TickCount;
			iWasConnected = false;
			return true;
		}
		
		protected override void CloseConnection()
		{
		}
		
		protected override bool WaitForGoodConnection()
		{
			string prevstate = string.Empty;
			while ( !iStopThread && !iInitiateVoiceCall )
			{
				using ( NetworkInfo network = iConnectivityManager.ActiveNetworkInfo )
				{
					if ( network != null )
					{
						if ( network.IsConnected )
						{
							iWasConnected = true;
							return true;
						}
						
						// The detailed state is logged only when it changes, so the once-a-second
						// poll does not flood the log.
						string state = network.GetDetailedState().ToString();
						if ( state != prevstate )
						{
							prevstate = state;
							iLogger.Log( "DetailedState = " + prevstate );
						}
					}
				}
				
				if ( iWasConnected )
				{
					// If we have connected before we report a connection failure
					iObserver.OnConnectionStateChanged( GprsConnectionState.ConnectionFailed );
					return false;
				}
				
				// For example, with a start at tick 1000, the poll at tick 31001 gives 30001 >
				// 30000 and times out.
				if ( Environment.TickCount - iInitConnectionTime > InitConnectionTimeout )
				{
					iLogger.Log( "Connection timeout" );
					
					// Something may have gone wrong so force a reboot
					iResetModem = true;
					
					iObserver.OnConnectionStateChanged( GprsConnectionState.ConnectionFailed );
					return false;
				}
	
				System.Threading.Thread.Sleep( 1000 );
			}
			
			// The loop ends without returning only when a stop or a voice call has been requested.
			iLogger.Log( "Connection attempt aborted" );
			// We have been aborted
			iObserver.OnConnectionStateChanged( GprsConnectionState.SwitchingToSim );
			return false;
		}
		
		protected override bool ConnectionStillActive()
		{
			// Loss of the link is detected by WaitForGoodConnection, which the base loop calls
			// before this every second.
			return true;
		}
		
		protected override bool WaitForGoodModem()
		{
			if ( !Device.Current.IsCloudApp )
			{
				TurnOffAirplaneMode();
			}
			
			// The base result is kept as a fallback; up to five one-second polls can still report
			// success if any active network becomes available.
			bool result = base.WaitForGoodModem();

			for ( int i=0; i < 5; ++i )
			{
				using ( NetworkInfo network = iConnectivityManager.ActiveNetworkInfo )
				{
					if ( network != null && network.IsAvailable )
					{
						iLogger.Log( "Active network type is " + network.TypeName );
						return true;
					}
				}
				
				System.Threading.Thread.Sleep( 1000 );
			}
			
			iLogger.Log( "No active network" );
			return result;
		}
		
		protected override bool NetworkConnectivityExists()
		{
			using ( NetworkInfo network = iConnectivityManager.ActiveNetworkInfo )
			{
				if ( network != null && network.IsConnected )
				{
					return true;
				}
			}
			
			// The system's own connected state counts as connectivity; otherwise the base answer
			// is used.
			return base.NetworkConnectivityExists();
		}
		
		private void TurnOffAirplaneMode()
		{
			ContentResolver resolver = AndroidAppContext.MainActivity.ContentResolver;
			
			if ( Settings.System.GetInt( resolver, Settings.System.AirplaneModeOn ) != 0 )
			{
				Settings.System.PutInt( resolver, Settings.System.AirplaneModeOn, 0 );
				
				try
				{
					// If the system refuses the broadcast with a SecurityException, the setting
					// written above still stands.
					using ( Intent intent = new Intent( Intent.ActionAirplaneModeChanged ) )
					{
						intent.PutExtra( "state", 0 );
						AndroidAppContext.MainActivity.SendBroadcast( intent );
					}
				}
				catch ( Java.Lang.SecurityException e )
				{
					string dummy = e.Message;
				}
			}
		}
		
		private void EnableMobileData()
		{
			try
			{
				// see http://groups.google.com/group/android-developers/browse_thread/thread/270e9d048325bf3b
			
				Java.Lang.Reflect.Field cmField = iConnectivityManager.Class.GetDeclaredField( "mService" );
				cmField.Accessible = true;
				Java.Lang.Object cm = cmField.Get( iConnectivityManager );
				Java.Lang.Reflect.Method method = cm.Class.GetDeclaredMethod( "setMobileDataEnabled", Java.Lang.Boolean.Type );
				method.Accessible = true;
				method.Invoke( cm, ( Java.Lang.Object )true );
			}
			catch ( Exception e )
			{
				string dummy = e.Message;
			}
		}
	}
}
