/*
 * Runs a background thread that brings up a GPRS data connection, watches it and recovers from
 * failures, reporting each state to an observer. Initialise chooses the SIM and modem channel and
 * starts the thread. MonitorConnection waits for a GPS fix, powers the modem on, waits for Start,
 * then loops over EstablishConnection and the subclass hooks InitiateConnection,
 * WaitForGoodConnection, ConnectionStillActive and CloseConnection. Repeated failures set
 * iResetModem, which moves to the next valid SIM and may reboot the modem. A voice call request
 * interrupts data and is served by MakeVoiceCall. Public methods talk to the thread only through
 * flag fields, and Stop joins the thread.
 */
using System;
using System.Threading;
using Zaltelio.Comms.Protocol;
using Zaltelio.Comms.EventLog;
using Zaltelio.Core.Threading;
using Zaltelio.Devices;
using Zaltelio.Debug;
using Zaltelio.Devices.Modem;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;

namespace Comms
{
	internal abstract class ModemConnection
	{
		/// <summary>
		/// Failure record for one SIM. The registration wait grows with failures: 0 gives 90 s, 1
		/// gives 180 s, 2 or more give 300 s. Counts go back to zero for every SIM after any
		/// successful connection.
		/// </summary>
		private class GprsStatus
		{
			private int iConnectionFailures;
			
			public int RegistrationTimeout
			{
				get
				{
					switch (iConnectionFailures)
					{
						case 0:  return 90000;
						case 1:  return 180000;
						default: return 300000;
					}
				}
			}
			
			public int ConnectionFailures
			{
				get { return iConnectionFailures; }
				set { iConnectionFailures = value; }
			}
		}
		
		protected IModemConnectionObserver iObserver;
		protected GprsContext iContext;
		private ZaltelioThread iMonitorConnectionThread;
		/// <summary>
		/// Set by Stop from another thread; every wait loop checks it so the thread can finish.
		/// </summary>
		protected bool iStopThread;
		protected bool iResetConnection;
		/// <summary>
		/// Set after too many failures or by a subclass on timeout; acted on at the end of each
		/// monitor iteration, which moves to another SIM or reboots.
		/// </summary>
		protected bool iResetModem;
		protected bool iInitiateVoiceCall;
		protected int iBytesReceived;
		protected int iBytesSent;
		/// <summary>
		/// SIM chosen for the next data attempt, while iSimIndex is the SIM the modem is currently
		/// using.
		/// </summary>
		protected int iGprsSimIndex;
		private SimSettings iSimSettings;
		private SubscriberIdentity iSubscriberIdentity = new SubscriberIdentity();
		private SignalInfo iLastSignalInfo;
		private GprsStatus[] iGprsStatus;
		private string iVoicePhoneNumber = string.Empty;
		private int iSimIndex;
		private bool iSwitchSim;
		private bool iStarted;
		/// <summary>
		/// Consecutive failures, compared with MaxGprsFailsBeforeReset; iOverallConnectionFails
		/// keeps counting across modem resets and forces a reboot once it exceeds 4.
		/// </summary>
		private byte iConnectionFails;
		private byte iOverallConnectionFails;
		protected DebugLogger iLogger = new DebugLogger();
		protected AddressLookup.WinMessageHandler iMsgWindow;
		
		protected abstract bool InitiateConnection();
		protected abstract void CloseConnection();
		protected abstract bool WaitForGoodConnection();
		protected abstract bool ConnectionStillActive();
		
		public ModemConnection( IModemConnectionObserver aObserver )
		{
			iObserver = aObserver;
			iMsgWindow = OpSystem.Current.CreateMessageHandler();
			
			// One status entry per SIM slot, indexed by SIM index.
			iGprsStatus = new GprsStatus[ Device.Current.NumberOfSimCards() ];
			
			for ( int i=0; i < iGprsStatus.Length; i++ )
			{
				iGprsStatus[ i ] = new GprsStatus();
			}
		}
		
		public SubscriberIdentity GetSubscriberIdentity()
		{
			return iSubscriberIdentity;
		}
		
		public void Initialise( GprsContext aContext )
		{
			iContext = aContext;
			
			// Internal uses SIM 0 and External uses SIM 1, both without switching; AllModems
			// starts on the external modem's SIM when one is present and allows rotation between
			// SIMs.
			switch ( aContext.Channel )
			{
				case GprsConnectionChannel.Internal:
					iSimIndex = 0;
					iSwitchSim = false;
					iLogger.Open( @"\InternalModemHandler.log" );
					Device.Current.SetModemLogger( true, false, iLogger );
					break;
					
				case GprsConnectionChannel.External:
					iSimIndex = 1;
					iSwitchSim = false;
					iLogger.Open( @"\ExternalModemHandler.log" );
					Device.Current.SetModemLogger( false, true, iLogger );
					break;
					
				case GprsConnectionChannel.AllModems:
					iSimIndex = Device.Current.ExternalModemAvailable ? 1 : 0;
					iSwitchSim = true;
					iLogger.Open( @"\ModemHandler.log" );
					Device.Current.SetModemLogger( true, true, iLogger );
					break;
					
				default:
					throw new Exception( "ModemConnection: Invalid channel" );
			}
				
			// The thread starts at once, but it idles after powering the modem until Start sets
			// iStarted.
			iMonitorConnectionThread = new ZaltelioThread( "ModemConnection", MonitorConnection );
			iMonitorConnectionThread.Start();
		}
		
		public void Start()
		{
			iStarted = true;
		}
		
		public void Stop()
		{
			iStopThread = true;
			// Join blocks until MonitorConnection returns; on its main path the modem is powered
			// off first.
			iMonitorConnectionThread.Join();
		}
		
		public void ResetConnection()
		{
			iLogger.Log( "Soft reset requested" );
			iResetConnection = true;
		}
		
		public void ResetConnectionFailCount()
		{
			// Both counters are cleared only when the consecutive count is above zero.
			if ( iConnectionFails > 0 )
			{
				iLogger.Log( "ResetConnectionFailCount" );
				
				iConnectionFails = 0;
				iOverallConnectionFails = 0;
			}
		}
		
		public void StartVoiceCall( string aVoicePhoneNumber )
		{
			// A second request while one is pending is ignored, so the first number is kept.
			if ( !iInitiateVoiceCall )
			{
				iLogger.Log( "Start voice call requested: Number = {0}", aVoicePhoneNumber );
				iVoicePhoneNumber = aVoicePhoneNumber;
				iInitiateVoiceCall = true;
			}
		}
		
		public void EndVoiceCall()
		{
			iLogger.Log( "End voice call requested" );
			iInitiateVoiceCall = false;
		}
		
		protected ModemHandler Modem
		{
			// Looked up on each access, so after a SIM switch it follows the new iSimIndex.
			get { return Device.Current.GetModem( iSimIndex ); }
		}
		
		protected virtual void CloseExistingConnections()
		{
		}
		
		protected virtual void InitialiseConnection( SimSettings aSimSettings )
		{
			Modem.Setup( aSimSettings.Apn, aSimSettings.Username, aSimSettings.Password );
		}
		
		protected virtual bool WaitForGoodModem()
		{
			iLogger.Log( "Waiting for modem to respond ( SIM {0} )", iSimIndex );
			
			// Tries each SIM in turn until one yields an IMSI. For example, with SIMs 0 and 1
			// valid and a start on 0: a failure moves to 1, and a further failure makes
			// GetNextGprsSim return 0, which equals initialIndex, so it gives up.
			int initialIndex = iGprsSimIndex;
			
			while ( true )
			{
				iObserver.OnConnectionStateChanged( GprsConnectionState.WaitingModem );
			
				if ( Modem.Autobaud() )
				{
					iLogger.Log( "Auto baud OK" );
				}
				
				if ( Modem.GetSubscriberIdentity( out iSubscriberIdentity ) )
				{
					iLogger.Log( "Obtained IMSI={0} ICCID={1}", iSubscriberIdentity.Imsi, iSubscriberIdentity.IccId );
					return true;
				}
				
				iLogger.Log( "Failed to obtain IMSI number" );
				
				int index = GetNextGprsSim();
				
				if ( index == initialIndex )
				{
					iLogger.Log( "Cannot get IMSI from any SIM; giving up at SIM {0}", iGprsSimIndex );
					return false;
				}
				
				iObserver.OnConnectionStateChanged( GprsConnectionState.SwitchingToSim );
				
				iGprsSimIndex = index;
				ChangeSimCard( iGprsSimIndex, false );
			}
		}
		
		protected virtual bool NetworkConnectivityExists()
		{
			return false;
		}
		
		protected void ReportConnectionFailed( bool aNoCarrier )
		{
			// A stop or voice call request is a deliberate end, so it is reported as Disconnected
			// rather than as a failure.
			if ( iInitiateVoiceCall || iStopThread )
			{
				iObserver.OnConnectionStateChanged( GprsConnectionState.Disconnected );
			}
			else
			{
				if ( aNoCarrier )
				{
					iObserver.OnConnectionStateChanged( GprsConnectionState.NetworkDenied );
				}
				else
				{
					iObserver.OnConnectionStateChanged( GprsConnectionState.ConnectionFailed );
				}
			}
		}
		
		private bool EstablishConnection( bool aGprsEstablished )
		{
			// Moves the modem onto the SIM chosen for this attempt before it is probed.
			ChangeSimCard( iGprsSimIndex, false );
		
			if ( !WaitForGoodModem() )
			{
				iObserver.OnConnectionStateChanged( GprsConnectionState.NoResponse );
				Thread.Sleep( 5000 );
				return false;
			}
			
			SetGsmFrequencyBand( Configuration.Current.Comm.GsmFrequencyBand );
			
			bool selected = Modem.SelectOperator( iSimSettings.Operator );
			iLogger.Log( "SelectOperator( {0} ) {1}", iSimSettings.Operator, selected ? "OK" : "Failed" );
			
			if ( !Modem.SetPdpContext( iSimSettings.Apn ) )
			{
				iLogger.Log( "Failed to set PDP context" );
				Thread.Sleep( 1000 );
				return false;
			}
			
			iLastSignalInfo = null;
				
			if ( Configuration.Current.Comm.WaitForRegistrationBeforeDialling )
			{
				int tickCount = Environment.TickCount;
				// Re-registration after an earlier success is allowed only 30 s; otherwise the
				// per-SIM timeout, which grows with failures, applies.
				int timeOut = aGprsEstablished ? 30000 : iGprsStatus[ iGprsSimIndex ].RegistrationTimeout;
				
				iLogger.Log( "Registration timeout {0}ms", timeOut );
				
				iObserver.OnConnectionStateChanged( GprsConnectionState.WaitingNetwork );
	
				// The wait ends on registration, on connectivity the subclass reports, or on a
				// stop or voice request. A timeout returns false at once.
				while ( !CheckGsmSignalStrength() && !NetworkConnectivityExists() && !iStopThread && !iInitiateVoiceCall )
				{
					if ( Environment.TickCount - tickCount > timeOut )
					{
						return false;
					}
					
					Thread.Sleep( 3000 );
				}
			}
			else
			{
				CheckGsmSignalStrength();
			}
			
			if ( iStopThread || iInitiateVoiceCall )
			{
				return false;
			}
			
			iLogger.Log( "EstablishConnection ( SIM {0} )", iSimIndex );
			
			if ( InitiateConnection() )
			{
				iBytesReceived = 0;
				
				if ( WaitForGoodConnection() )
				{
					iObserver.OnConnectionStateChanged( GprsConnectionState.Connected );
					iLogger.Log( "Connected On GPRS" );
					return true;
				}
			}
			
			CloseConnection();
			return false;
		}
		
		private void MonitorConnection()
		{
			iConnectionFails = 0;
			iOverallConnectionFails = 0;
				
			iObserver.OnConnectionStateChanged( GprsConnectionState.SwitchingToSim );
			iContext.OnBytesReceivedChanged( 0 );

			int timeout = Configuration.Current.Gps.WaitFixBeforeGsmPowerOn;
			
			while ( Device.Current.WaitingForGpsFix( timeout ) )
			{
				Thread.Sleep( 250 ); 
				
				if ( iStopThread )
				{
					return;
				}
			}
			
			if ( !Configuration.Current.Comm.IsValidSim( iSimIndex ) )
			{
				if ( !iSwitchSim )
				{
					return;
				}
				
				iSimIndex = GetNextGprsSim();
			}
			
			iGprsSimIndex = iSimIndex;
			
			iLogger.Log( "Powering on modem for SIM card {0}", iGprsSimIndex );
			
			Modem.PowerOn( iGprsSimIndex );
				
			InitialiseForSimCard( iGprsSimIndex );
				
			CloseExistingConnections();
				
			while ( !iStarted && !iStopThread )
			{
				Thread.Sleep( 100 );
			}
			
			bool gprsEstablished = false;
			
			while ( !iStopThread )
			{
				// gprsEstablished stays true after a dropped link unless the modem is reset, so
				// the next attempt uses the short 30 s registration wait.
				gprsEstablished = EstablishConnection( gprsEstablished );
				
				if ( gprsEstablished )
				{
					int goodConnectionChecks = 0;
					
					for ( int i=0; i < iGprsStatus.Length; i++ )
					{
						iGprsStatus[ i ].ConnectionFailures = 0;
					}
					
					// WaitForGoodConnection doubles as a health check once a second while the link
					// is up.
					while ( WaitForGoodConnection() )
					{
						if ( iStopThread || iResetConnection || iResetModem || !ConnectionStillActive() || iInitiateVoiceCall )
						{
							ReportConnectionFailed( false );
							break;
						}
						
						if ( Modem.CommandsPossibleWhenConnected )
						{
							// Signal strength is read on every fifth good check, for modems that
							// accept commands while connected.
							if ( ++goodConnectionChecks >= 5 )
							{
								CheckGsmSignalStrength();
								goodConnectionChecks = 0;
							}
						}

						Thread.Sleep( 1000 );
					}
				
					CloseConnection();
					iResetConnection = false;
				}
				
				if ( iStopThread )
				{
					break;
				}
				
				if ( iInitiateVoiceCall )
				{
					MakeVoiceCall();
				}
				else
				{
					// GSM signal strength
					iLastSignalInfo = null;
					CheckGsmSignalStrength();
					
					++iConnectionFails;
					++iOverallConnectionFails;
					
					iLogger.Log( "Connection failure count = {0}", iConnectionFails );
					
					// For example, with a limit of 3, the third consecutive failure requests a
					// modem reset and the count restarts at 0.
					if ( iConnectionFails >= Configuration.Current.Comm.MaxGprsFailsBeforeReset )
					{
						iResetModem = true;
						iLogger.Log( "Too many connection failures - Rebooting modem" );
						iConnectionFails = 0;
					}
				}
				
				if ( iResetModem && !iStopThread )
				{
					iGprsStatus[ iGprsSimIndex ].ConnectionFailures += 1;
					
					iGprsSimIndex = GetNextGprsSim();
	
					// A reboot is forced when rotation stays on the same SIM, when more than 4
					// overall failures have built up, or when fast SIM switching is off. For
					// example, an overall count of 5 reboots the modem and clears the count.
					bool forceReboot = iSimIndex == iGprsSimIndex || iOverallConnectionFails > 4 || !Configuration.Current.Comm.EnableFastSimSwitch;
					if ( forceReboot )
					{
						iOverallConnectionFails = 0;
					}
					ChangeSimCard( iGprsSimIndex, forceReboot );
						
					iResetModem = false;
					gprsEstablished = false;
				}
			}
			
			Modem.PowerOff();
		}
		
		private bool CheckGsmSignalStrength()
		{
			SignalInfo info = new SignalInfo();
			bool success = Modem.CheckGsmSignalStrength( info );
			
			if ( success )
			{
				iLogger.Log( "GSM signal strength ( RSSI={0}, BER={1} )", info.SignalStrength, info.BitErrorRate );
				iContext.OnSignalStrengthMeasured( info );
			}
			else
			{
				iLogger.Log( "Failed to retrieve GSM signal strength" );
			}
			
			// An event is logged on the first reading after iLastSignalInfo is cleared, or when
			// registration, network type or operator changes; a change in strength alone is not
			// logged.
			if ( iLastSignalInfo == null || 
				 info.Registration != iLastSignalInfo.Registration ||
				 info.NetworkType != iLastSignalInfo.NetworkType ||
				 info.Operator != iLastSignalInfo.Operator )
			{
				EventLogger.Instance.Log( new SignalStrengthEvent( iContext.Channel, (byte)info.SignalStrength, info.Registration, (byte)info.NetworkType, info.Operator ) );
			}

			iLastSignalInfo = info;
			
			// A Registration value of 255 is accepted the same as being registered.
			return info.Registered || info.Registration == 255;
		}
		
		private bool SetGsmFrequencyBand( int aGsmFrequencyBandId )
		{
			if ( Modem.SetGsmFrequencyBand( aGsmFrequencyBandId ) )
			{
				iLogger.Log( "SetGsmFrequencyBand( {0} ) Ok", aGsmFrequencyBandId );
				return true;
			}
			else
			{
				iLogger.Log( "SetGsmFrequencyBand( {0} ) Failed", aGsmFrequencyBandId );
				return false;
			}
		}
		
		private void MakeVoiceCall()
		{
			// Falls back to SIM 0 when the configured voice SIM does not exist on this device.
			int simIndex = Configuration.Current.Comm.VoiceSim;
			if ( simIndex >= Device.Current.NumberOfSimCards() )
			{
				simIndex = 0;
			}
			
			iObserver.OnConnectionStateChanged( GprsConnectionState.SwitchingToSim );
			
			ChangeSimCard( simIndex, Configuration.Current.Comm.RebootModemBeforeVoice );
			
			if ( Modem.Autobaud() )
			{
				iLogger.Log( "Auto baud OK" );
			}

			iLogger.Log( "Dialing voice call. Number = {0}", iVoicePhoneNumber );
		
			if ( Modem.MakeVoiceCall( iVoicePhoneNumber ) )
			{
				int tickCount = Environment.TickCount;
				
				iLogger.Log( "Voice call started" );
				
				while ( iInitiateVoiceCall && !iStopThread )
				{
					// The call status is refreshed at most about once a second, while the loop
					// checks for an end request every 50 ms.
					int tick = Environment.TickCount;
					
					// refresh idle timeout
					if ( tick - tickCount > 1000 )
					{
						Modem.UpdateVoiceCallStatus();
						tickCount = tick;
					}
					
					Thread.Sleep( 50 );
				}
			}
			else
			{
				iLogger.Log( "Failed to make voice call" );
				
				// Even after a failed dial, the thread waits for EndVoiceCall or Stop, so data
				// resumes only when the call request is cleared.
				while ( iInitiateVoiceCall && !iStopThread )
				{
					Thread.Sleep( 50 );
				}
			}
			
			// Hang-up is attempted whether or not the dial succeeded.
			if ( Modem.HangUpVoiceCall() )
			{
				iLogger.Log( "Voice call hung up" );
			}
			else
			{
				iLogger.Log( "Failed to hang up voice call" );
			}
		}
		
		private int GetNextGprsSim()
		{
			int sim = iSimIndex;
			
			if ( iSwitchSim )
			{
				// Round robin from the current SIM, skipping invalid ones. For example, with 3
				// SIMs, current 1 and SIM 2 invalid: 2 is skipped and 0 is returned. If no other
				// SIM is valid, the loop wraps back to iSimIndex.
				int simCount = Device.Current.NumberOfSimCards();
				
				do
				{
					sim = ( sim + 1 ) % simCount;
				}
				while ( !Configuration.Current.Comm.IsValidSim( sim ) && sim != iSimIndex );
			}
			
			return sim;
		}
		
		private void ChangeSimCard( int aSimIndex, bool aForceReboot )
		{
			// A real switch needs switching enabled, a different SIM and an index within range.
			// With an external modem present, the old modem is powered off and the new one powered
			// on; otherwise the same modem switches SIM. If no switch happens, the modem is
			// rebooted only when forced.
			if ( iSwitchSim && iSimIndex != aSimIndex && aSimIndex < Device.Current.NumberOfSimCards() )
			{
				iObserver.OnConnectionStateChanged( GprsConnectionState.SwitchingToSim );
				
				iLogger.Log( "Switching to SIM card {0}", aSimIndex );
				if ( Device.Current.ExternalModemAvailable )
				{
					Modem.PowerOff();
					iSimIndex = aSimIndex;
					Modem.PowerOn( iSimIndex );
				}
				else
				{
					iSimIndex = aSimIndex;
					Modem.SwitchSimCard( iSimIndex, aForceReboot );
				}

				// Reloads APN settings for the new SIM and tells the observer.
				InitialiseForSimCard( aSimIndex );
			}
			else if ( aForceReboot )
			{
				iObserver.OnConnectionStateChanged( GprsConnectionState.SwitchingToSim );

				iLogger.Log( "Rebooting modem..." );
				Modem.Reboot();
				iLogger.Log( "Rebooted modem" );
			}
		}
				
		private void InitialiseForSimCard( int aSimIndex )
		{
			iSimSettings = Configuration.Current.Comm.GetSimSettings( aSimIndex );

			iLogger.Log( "Initialise APN {0}", iSimSettings.Apn );
			
			InitialiseConnection( iSimSettings );
			iObserver.OnSimIndexChanged( aSimIndex );
		}
	}
}
