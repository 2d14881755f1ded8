/*
 * Acts as the phone side of a headset link, driven by flags that callers set through the Start and
 * Stop methods and that a worker loop in ThreadFunction polls. While ringing, the loop opens a
 * port to the headset, switches it to command mode and sends RING about once a second. On each
 * pass it parses received text a line at a time: a button-press command gets OK and raises
 * HeadsetAnswered, and any other line gets ERROR. Once ringing stops, the voice phase starts
 * Bluetooth audio and routes sound to the headset until StopVoice is called.
 */
using System;
using System.Threading;
using Zaltelio.OperatingSystems;
using Zaltelio.Devices;

namespace Zaltelio.Core.Bluetooth
{
    public class BluetoothHeadset:BluetoothThread
    {
        public delegate void OnHeadsetAnsweredDelegate();
        /// <summary>
        /// Raised on the worker thread running ThreadFunction, right after OK has been sent for a
        /// button press, so handlers must not assume they run on the caller's thread.
        /// </summary>
        public event OnHeadsetAnsweredDelegate HeadsetAnswered;

        const int RingInterval            = 1000;
        const int MaxMilliSecsBetweenReceives = -1;

        const string ErrorResponse    = "\r\nERROR\r\n";
        const string RingResponse     = "\r\nRING\r\n";
        const string OkResponse       = "\r\nOK\r\n";

        /// <summary>
        /// Compared against a whole received line after its terminating CR has been removed, so
        /// trailing spaces or a different argument count as an unknown command.
        /// </summary>
        const string ButtonPressCommand   = "AT+CKPD=200";

        /// <summary>
        /// Set by StartRinging and StopRinging and polled by the ringing loops, which re-check it
        /// every 50 ms while connected.
        /// </summary>
        bool iRing;
        /// <summary>
        /// Checked once each ringing loop ends, and then polled every 100 ms while audio is active.
        /// </summary>
        bool iVoice;
        /// <summary>
        /// Makes the escape sequence run only once per connection; it is cleared when the port is
        /// closed.
        /// </summary>
        bool iInCommandMode;
        /// <summary>
        /// Holds received text between ProcessCommands calls until a CR completes a line, and is
        /// cleared when the port closes so no partial line leaks into the next connection.
        /// </summary>
        string iRxData = String.Empty;

        public BluetoothHeadset(BluetoothDevice aDevice):base(aDevice)
        {
        }

        public void StartRinging()
        {
            iRing = true;
        }

        public void StopRinging()
        {
            iRing = false;
        }

        public void StartVoice()
        {
            iVoice = true;
        }

        public void StopVoice()
        {
            iVoice = false;
        }

        /// <summary>
        /// Called right after the port opens, so the escape sequence is sent once for each
        /// successful connection.
        /// </summary>
        private void EnterCommandMode()
        {
            if ( !iInCommandMode )
            {
                EscapeToCommandMode();
            }

            iInCommandMode = true;
        }

        private void EscapeToCommandMode()
        {
            // Sends "^" three times, each after a 150 ms pause, then pauses again, so the worker
            // thread blocks for about 600 ms.
            for ( int sendCount = 0; 3 > sendCount; ++sendCount )
            {
                Thread.Sleep( 150 );
                TransmitToPort( "^" );
            }
            Thread.Sleep( 150 );
        }

        /// <summary>
        /// Handles at most one line per call, so extra lines wait for later passes. For example,
        /// "\nAT+CKPD=200\rAT" loses its leading LF, yields the command "AT+CKPD=200", and keeps
        /// "AT" for the next call.
        /// </summary>
        private void ProcessCommands()
        {
            iRxData += ReadFromPort();

            if (( iRxData.Length > 0 )
            &&  ( iRxData[0] == '\n' ))
            {
                // An extra CR has been sent at the start - ignore it.
                iRxData = iRxData.Substring( 1 );
            }

            int commandEnd = iRxData.IndexOf( "\r" );
            if ( -1 != commandEnd )
            {
                string rxCommand = iRxData.Substring( 0, commandEnd );
                iRxData = iRxData.Substring( commandEnd + 1 );

                // An empty line, such as the text between two CRs in a row, is consumed without
                // any reply.
                if ( 0 != rxCommand.Length )
                {
                    switch ( rxCommand )
                    {
                        case ButtonPressCommand:
                            // OK is sent before handlers run, so the headset gets its reply even
                            // if a handler is slow.
                            TransmitToPort( OkResponse );
                            if ( null != HeadsetAnswered )
                            {
                                HeadsetAnswered();
                            }
                            break;

                        default:
                            // Every other non-empty line, including a button press with another
                            // argument, is rejected.
                            TransmitToPort( ErrorResponse );
                            break;
                    }
                }
            }
        }

        protected override void ThreadFunction()
        {
            // The audio device address is set once, before either phase starts.
            OpSystem.Current.BtSetAudioDevice( Address );

            while ( !IsStop() )
            {
                while ( !IsStop() && iRing )
                {
                    // A new port is created on each connection attempt, because the port is closed
                    // at the end of every pass.
                    iBluetoothPort = Device.Current.Bluetooth.CreatePort( Type, Address, MaxMilliSecsBetweenReceives );

                    if ( iBluetoothPort.Open() )
                    {
                        // Starting the timer at connect time delays the first RING by just over
                        // RingInterval, which is 1000 ms.
                        int startTicks = Environment.TickCount;
                        OnConnected();
                        EnterCommandMode();

                        while ( !IsStop() && iRing )
                        {
                            int nowTicks = Environment.TickCount;
                            // Taking the difference of two TickCount values still gives the right
                            // interval when the counter wraps past int.MaxValue, because int
                            // subtraction is unchecked by default.
                            if (( nowTicks - startTicks ) > RingInterval )
                            {
                                TransmitToPort( RingResponse );
                                startTicks = nowTicks;
                            }

                            // A 50 ms pause bounds both how fast the loop spins and how soon a
                            // StopRinging call is noticed.
                            Thread.Sleep( 50 );
                            ProcessCommands();
                        }

                        // Allow any data in the output buffer to be transmitted
                        Thread.Sleep( RingInterval );
                    }

                    // Close runs even when Open failed, so each created port is released before
                    // the next attempt.
                    iBluetoothPort.Close();
                    // Resetting both values makes the next connection start with an empty buffer
                    // and send the escape sequence again.
                    iRxData = String.Empty;
                    iInCommandMode = false;

                    if ( iRing )
                    {
                        // Allow phone time to release the communication port
                        Thread.Sleep( 100 );
                    }
                }

                // The voice phase is reached only after the ringing loop has exited, so StartVoice
                // takes effect only while ringing is off.
                if ( iVoice )
                {
                    OpSystem.HResult result = OpSystem.Current.BtStartAudio();
                    Device.Current.AudioRouting.RouteToBluetoothHeadset( true );

                    while ( !IsStop() && iVoice )
                    {
                        // A failed start of audio is retried on each 100 ms pass for as long as
                        // voice stays on.
                        if ( OpSystem.HResult.Success != result )
                        {
                            result = OpSystem.Current.BtStartAudio();
                        }

                        Thread.Sleep( 100 );
                    }

                    // Routing is undone before audio stops, which reverses the order used at
                    // start.
                    Device.Current.AudioRouting.RouteToBluetoothHeadset( false );
                    OpSystem.Current.BtStopAudio();
                }

                if ( !IsStop() )
                {
                    // Idle pause between outer passes when neither flag is set; it is skipped when
                    // stopping so the thread exits at once.
                    Thread.Sleep( 100 );
                }
            }
        }
    }
}
