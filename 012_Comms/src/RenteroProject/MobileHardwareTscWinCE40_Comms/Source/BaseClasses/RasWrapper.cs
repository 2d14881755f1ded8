using System.Runtime.InteropServices;
using System;

namespace Comms
{
	/// <summary>
	/// <para>
	/// Provides a wrapper for much of the Win32 Remote Access Service (RAS) API for use
	/// under Microsoft® Windows® 95, Windows 98, Windows NT® 4.0,
	/// Windows® 2000, and Windows CE.
	/// </para>
	/// <para>
	/// Unfortunately this does not currently provide any wrapping for the auto-dial service.
	/// </para>
	/// <para>
	/// As the wrapping functions for Win32 functions that require a buffer parameter
	/// are quite mental the main class also provides some higher level functions for
	/// the more complex actions (i.e. RasEnumConnections).
	/// </para>
	/// </summary>
	public class RasWrapper
	{
		#region RAS structures
		/// <summary>
		/// Used by RasEnumConnections to enumerate active RAS connections.
		/// Wraps Win32 RASCONN structure (unicode version).
		/// </summary>
		/// <remarks>
		/// This differs from RAS wrappers for other languages in that a local
		/// instance doesn't need to be pre-allocated to males sure the entire
		/// buffer is correctly allocated. A standard instance can be passed
		/// and the RAC enum function will much out an array of correctly
		/// allocated RASCONN structs (unlike win32 structs RASCONN is a fixed size).
		///
		/// You should ensure that the first element in the returned array has
		/// a dwSize field identical to the size in bytes of your C# RASCONN
		/// struct. THIS MEANS THAT RASCONN NEVER CHNAGES SIZE.
		/// This is an issue that could be addressed.
		///
		///</remarks>
		[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Auto)]
		public struct RASCONN
		{
			/// <summary>
			/// This must be set to the marshalled size of RASCONN before enumerating.
			/// GetAllConnections does this for element 0 only.
			/// </summary>
			public uint dwSize;
			public IntPtr hrasconn;
			/// <summary>
			/// CharSet.Auto marshals Unicode on Windows CE. The field holds RAS_MaxEntryName+1 = 21
			/// characters, including the terminator.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=(int)RasFieldSizeConstants.RAS_MaxEntryName+1)]
			public string szEntryName;
		}

		/// <summary>
		/// Provides extended dialling options for RAS calls.
		/// Wraps Win32 RASDIALEXTENSIONS structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class RASDIALEXTENSIONS
		{
			/// <summary>
			/// This is computed from the marshalled layout and is readonly, so it cannot drift from
			/// the structure when fields change.
			/// </summary>
			public readonly uint dwSize=(uint)Marshal.SizeOf(typeof(RASDIALEXTENSIONS));
			public uint dwfOptions;
			public IntPtr hwndParent=IntPtr.Zero;
			public int reserved=0;
			public int reserved1=0;
			public RASEAPINFO RasEapInfo=new RasWrapper.RASEAPINFO();
		}

		/// <summary>
		/// Provides status about the most recent stage of RasDial.
		/// Wraps Win32 RASCONNSTATUS structure (unicode version).
		/// </summary>
		[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Auto)]
		public class RASCONNSTATUS
		{
			/// <summary>
			/// As a class, this is passed by reference, so native code fills this instance
			/// directly.
			/// </summary>
			public readonly uint dwSize=(uint)Marshal.SizeOf(typeof(RASCONNSTATUS));
			public RASCONNSTATE rasconnstate;
			public uint dwError;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=(int)RasFieldSizeConstants.RAS_MaxDeviceType+1)]
			public string szDeviceType;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=(int)RasFieldSizeConstants.RAS_MaxDeviceName+1)]
			public string szDeviceName;
		}

		/// <summary>
		/// Provides parameters for a RAS connection.
		/// Wraps Win32 RASDIALPARAMS structure (unicode version).
		/// </summary>
		[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Auto)]
		public struct RASDIALPARAMS
		{
			/// <summary>
			/// A struct cannot initialise this field. Set it to
			/// Marshal.SizeOf(typeof(RASDIALPARAMS)) before passing it to RasDial.
			/// </summary>
			public uint dwSize;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=(int)RasFieldSizeConstants.RAS_MaxEntryName+1)]
			public string szEntryName;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=(int)RasFieldSizeConstants.RAS_MaxPhoneNumber+1)]
			public string szPhoneNumber;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=(int)RasFieldSizeConstants.RAS_MaxCallbackNumber+1)]
			public string szCallbackNumber;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=(int)RasFieldSizeConstants.UNLEN+1)]
			public string szUserName;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=(int)RasFieldSizeConstants.PWLEN+1)]
			public string szPassword;
			[MarshalAs(UnmanagedType.ByValTStr,SizeConst=(int)RasFieldSizeConstants.DNLEN+1)]
			public string szDomain;
		}
		
		/// <summary>
		/// A glossy interface for a Win32 GUID structure.
		/// </summary>
		[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Auto)]
		public struct GUID
		{
			public uint Data1;
			public ushort Data2;
			public ushort Data3;
			/// <summary>
			/// This array must hold exactly 8 bytes when marshalled.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray,SizeConst=8)]
			public byte[] Data4;
		}

		/// <summary>
		/// Used to pass PPP EAP parameters to a PPP peer during authentication.
		/// Wraps Win32 RASEAPINFO structure.
		/// </summary>
		public struct RASEAPINFO
		{
			public uint dwSizeofEapInfo;
			public int pbEapInfo;
		}

		/// <summary>
		/// Used by RasGetLinkStatistics to retrieve statistics about a RAS connection.
		/// Wraps the Win32 RAS_STATS structure (unicode version).
		/// </summary>
		[StructLayout(LayoutKind.Sequential,CharSet=CharSet.Auto)]
		public class RasStats
		{
			public uint dwSize = (uint)Marshal.SizeOf(typeof(RasStats));
	
			public uint dwBytesXmited;
			public uint dwBytesRcved;
			public uint dwFramesXmited;
			public uint dwFramesRcved;
			public uint dwCrcErr;
			public uint dwTimeoutErr;
			public uint dwAlignmentErr;
			public uint dwHardwareOverrunErr;
			public uint dwFramingErr;
			public uint dwBufferOverrunErr;

			public uint dwCompressionRatioIn; 
			public uint dwCompressionRatioOut;
			public uint dwBps;
	
			public uint dwConnectDuration;
		}
		#endregion

		#region RAS enums
		/// <summary>
		/// Indicates the state of a RAS connection. Wrapper for Win32 RASCONNSTATE enum.
		/// </summary>
		public enum RASCONNSTATE
		{
			// "3.5x" versions of rasdlg.h.
			RASCS_OpenPort	= 0,
			/// <summary>
			/// These values are implicit and positional, from 0 up to SubEntryDisconnected = 23.
			/// Inserting or removing a member shifts every later value away from the native codes.
			/// </summary>
			RASCS_PortOpened,
			RASCS_ConnectDevice,
			RASCS_DeviceConnected,
			RASCS_AllDevicesConnected,
			RASCS_Authenticate,
			RASCS_AuthNotify,
			RASCS_AuthRetry,
			RASCS_AuthCallback,
			RASCS_AuthChangePassword,
			RASCS_AuthProject,
			RASCS_AuthLinkSpeed,
			RASCS_AuthAck,
			RASCS_ReAuthenticate,
			RASCS_Authenticated,
			RASCS_PrepareForCallback,
			RASCS_WaitForModemReset,
			RASCS_WaitForCallback,
			RASCS_Projected,
			RASCS_StartAuthentication,
			RASCS_CallbackComplete,
			RASCS_LogonNetwork,
			RASCS_SubEntryConnected,
			RASCS_SubEntryDisconnected,
			/// <summary>
			/// This refers to a later member. Interactive is 0x1000, and the next four run from
			/// 0x1001 to 0x1004.
			/// </summary>
			RASCS_Interactive			= RASCS_PAUSED,
			RASCS_RetryAuthentication,
			RASCS_CallbackSetByCaller,
			RASCS_PasswordExpired,
			RASCS_InvokeEapUI,
			/// <summary>
			/// Connected is 0x2000 and Disconnected is 0x2001.
			/// </summary>
			RASCS_Connected				= RASCS_DONE,
			RASCS_Disconnected,
			RASCS_PAUSED				= 0x1000,
			RASCS_DONE					= 0x2000
		}

		/// <summary>
		/// Provides the maximum lengths of various fields in RAS structures.
		/// Wraps Win32 defined constant values.
		/// </summary>
		public enum RasFieldSizeConstants:int
		{
			/// <summary>
			/// These lengths exclude the terminator, which is why each marshalled string size adds
			/// 1.
			/// </summary>
			RAS_MaxDeviceType		=	16,
			RAS_MaxPhoneNumber		=	128,
			RAS_MaxIpAddress		=	15,
			RAS_MaxIpxAddress		=	21,
			RAS_MaxDeviceName		=	128,
			RAS_MaxEntryName		=	20,
			RAS_MaxCallbackNumber	=	48,
			RAS_MaxAreaCode			=	10,
			RAS_MaxPadType			=	32,
			RAS_MaxX25Address		=	200,
			RAS_MaxFacilities		=	200,
			RAS_MaxUserData			=	200,
			RAS_MaxReplyMessage		=	1024,
			RAS_MaxDnsSuffix		=	256,

			UNLEN = 256,	// Maximum user name length
			PWLEN = 256,	// Maximum password length
			DNLEN = 15		// Maximum domain name length
		}


		private const uint RASBASE = 600;
		/// <summary>
		/// 600 + 3 = 603.
		/// </summary>
		private const uint ERROR_BUFFER_TOO_SMALL = RASBASE+3;
		#endregion

	
		#region Wrapped RAS functions
		/// <summary>
		/// Win32 RasDial function Wrapper.
		/// </summary>
		/// <param name="lpRasDialExtensions">Pointer to a RASDIALEXTENSIONS structure. May be null.</param>
		/// <param name="lpszPhonebook">Pointer to the full path and fillename of the phonebook file to use. May be null.</param>
		/// <param name="lpRasDialParams">Pointer to a RASDIALPARAMS structure.</param>
		/// <param name="dwNotifierType">Specifies the type of notifier function to use. Not used unless hwnd or callback is specified.</param>
		/// <param name="lpvNotifier">Pointer to window or callback function. not used unless hwnd or callback is specified.</param>
		/// <param name="lphRasConn">Pointer to buffer that receives a connection handle.</param>
		/// <returns>0 if successful, error code otherwise.</returns>
		[DllImport("coredll.dll",CharSet=CharSet.Auto)]
		public static extern uint RasDial([In]RASDIALEXTENSIONS lpRasDialExtensions,
			[In]string lpszPhonebook,
			ref RASDIALPARAMS lpRasDialParams,
			uint dwNotifierType,
			IntPtr lpvNotifier,
			ref IntPtr lphRasConn);

		/// <summary>
		/// Win32 RasHangUp function wrapper.
		/// </summary>
		/// <param name="hrasconn">Windows CE connection handle.</param>
		/// <returns>0 if successful, error code otherwise.</returns>
		[DllImport("coredll.dll",CharSet=CharSet.Auto)]
		public static extern uint RasHangUp(IntPtr hrasconn); 

		/// <summary>
		/// Win32 RasEnumConnections function wrapper.
		/// </summary>
		/// <param name="lprasconn">Pointer to buffer to receive the entries.</param>
		/// <param name="lpcb">Size, in bytes, of the buffer pointed to by lprasconn. on return containes the number of bytes copied.</param>
		/// <param name="lpcConnections">Number of entries written to the buffer pointed to by lprasconn.</param>
		/// <returns>If the function succeeds, the return value is zero.
		/// If the buffer pointed to by lprasconn is not large enough, the function returns ERROR_BUFFER_TOO_SMALL and lpcb indicates the buffer size required.
		/// </returns>
		[DllImport("coredll.dll",CharSet=CharSet.Auto)]
		public static extern uint RasEnumConnections([In][Out] RASCONN[] lprasconn,ref uint lpcb,out uint lpcConnections); 

		/// <summary>
		/// Win32 RasGetConnectStatus function wrapper.
		/// </summary>
		[DllImport("coredll.dll",CharSet=CharSet.Auto)]
		public static extern uint RasGetConnectStatus(IntPtr hrasconn,[In][Out] RASCONNSTATUS lprasconnstatus); 

		/// <summary>
		/// Win32 RasGetLinkStatistics function wrapper.
		/// </summary>
		/// <param name="hRasConn">Connection handle.</param>
		/// <param name="dwSubEntry">Undocumented, but for normal circumstances should be 1.</param>
		/// <param name="lpStatistics">RasStats structure.</param>
		/// <returns>0 if function succeeds, error code otherwise.</returns>
		[DllImport("coredll.dll",CharSet=CharSet.Auto)]
		public static extern uint RasGetLinkStatistics(IntPtr hRasConn,uint dwSubEntry,[In][Out]RasStats lpStatistics);
		#endregion

		#region Upper Level/Convenience RAS functions

		/// <summary>
		/// Lists all current RAS connections (CE connections).
		/// </summary>
		/// <returns>An array of RASCONN structures - one structure for each active connection.</returns>
		private static RASCONN[] GetAllConnections()
		{
			//Start off with an array of 1 RASCONN. Initialize the first element of the
			//array by setting the dwSize member to the size, in bytes, of the RASCONN structure.
			RASCONN[] conns=new RASCONN[1];
			RASCONN[] initialConns=conns;
			// Native code reads the first element's dwSize to check the structure size, so it must
			// be set before every call.
			conns[0].dwSize=(uint)Marshal.SizeOf(typeof(RASCONN));
			// The buffer is sized for one entry. When it is too small, the call writes the
			// required size back here.
			uint bufferSize=conns[0].dwSize;
			uint connectionCount=0;
			uint result=RasEnumConnections(conns,ref bufferSize,out connectionCount);

			// The non-zero check stops a zero-length array from being allocated and then indexed
			// at [0].
			if(result==ERROR_BUFFER_TOO_SMALL && bufferSize != 0)
			{
				//Interpret the bufferSize returned to us and allocated enough
				//RASCONN structs to cover this.
				conns=new RASCONN[bufferSize/Marshal.SizeOf(typeof(RASCONN))];
			
				//Copy bytes from our existing struct into new array.
				conns[0]=initialConns[0];
				// If connections appear between the two calls, this fails again and the check
				// below returns an empty array.
				result=RasEnumConnections(conns,ref bufferSize,out connectionCount);
			}

			//make sure we actually got entries and the buffer is actually large enough to hold them...
			if(result != 0 || connectionCount>conns.Length || connectionCount==0)
				conns=new RASCONN[0];

			return conns;
		}

		/// <summary>
		/// Closes all the GPRS connections.
		/// Can only close if the connection has been established by us.
		/// Could cause unpredictable behaviour if we close someone elses connections.
		/// 
		/// To close a connection...
		/// 0. Make sure we've no data transfers in progress
		/// 1. Get current connections from the RAS subsystem.
		/// 2. Enum the current connections.
		/// 3. Find the connections with the GPRS entry name.
		/// 4. Close these connections.
		/// </summary>
		/// <param name="aEntryName">Entryname - likely from the Protocol2 application.</param>
		public static void CloseAllGprsConnections(string aEntryName)
		{
			RasWrapper.RASCONN[] cons=GetAllConnections();
			int i = 0;
			for(i=0 ; i<cons.Length ; i++)
			{
				// This is an exact, case-sensitive comparison, and every matching connection is
				// hung up, not just the first.
				if(cons[i].szEntryName == aEntryName)
				{
					// The return code is ignored, so a failed hang-up does not stop the remaining
					// matches from being closed.
					RasWrapper.RasHangUp(cons[i].hrasconn);
	
				}
			}
		}
		#endregion
	}
}
