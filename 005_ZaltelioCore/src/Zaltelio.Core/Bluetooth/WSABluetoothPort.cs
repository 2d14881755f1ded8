/*
 * Wraps an operating-system port handle made in the constructor. A zero handle means the port
 * cannot be used, so Open returns false, Read and Write return ErrorPortClosed, and Close does
 * nothing. Close sets the handle back to zero, so calling it twice closes the handle only once.
 */
using System;
using Zaltelio.OperatingSystems;

namespace Zaltelio.Core.Bluetooth
{
    class WSABluetoothPort:BluetoothPort
    {
        private IntPtr iPortHandle = IntPtr.Zero;

        // Constructors
        public WSABluetoothPort( BluetoothDeviceType aDeviceType, string aDeviceAddress, int aMaxMillisecondsBetweenReceives )
        {
            // If creation fails and leaves the handle zero, every later call falls into its
            // zero-handle branch.
            iPortHandle = OpSystem.Current.BluetoothPortCreate( (int)aDeviceType, aDeviceAddress, aMaxMillisecondsBetweenReceives );
        }

        public override bool Open()
        {
            if ( IntPtr.Zero != iPortHandle )
            {
                OpSystem.HResult result = OpSystem.Current.BluetoothPortOpen( iPortHandle );
                // Any result other than Success counts as a failed open.
                return ( OpSystem.HResult.Success == result );
            }

            return false;
        }

        public override OpSystem.HResult Read( byte[] aBuffer, out uint aBytesRead )
        {
            // The out count is zeroed first because it must be assigned on every path, including
            // the closed-port return.
            aBytesRead = 0;

            if ( IntPtr.Zero != iPortHandle )
            {
                return OpSystem.Current.PortRead( iPortHandle, aBuffer, out aBytesRead );
            }

            return OpSystem.HResult.ErrorPortClosed;
        }

        public override OpSystem.HResult Write( byte[] aBuffer, out uint aBytesWritten )
        {
            aBytesWritten = 0;

            if ( IntPtr.Zero != iPortHandle )
            {
                return OpSystem.Current.PortWrite( iPortHandle, aBuffer, out aBytesWritten );
            }

            return OpSystem.HResult.ErrorPortClosed;
        }

        public override void Close()
        {
            if ( IntPtr.Zero != iPortHandle )
            {
                OpSystem.Current.PortClose( iPortHandle );
                // Zeroing the handle makes later reads and writes report a closed port, and
                // prevents a second close.
                iPortHandle = IntPtr.Zero;
            }
        }
    }
}
