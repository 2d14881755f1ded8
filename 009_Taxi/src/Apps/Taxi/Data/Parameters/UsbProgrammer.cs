/*
 * Exchanges programming lines as UDP datagrams. The constructor binds two sockets. A thread
 * started by Start polls the receiving socket every 10 ms, strips a three-character prefix and NUL
 * characters from each datagram, and passes the line to HandleProgramStringReceived, finishing
 * when that returns true. Every reply, including ACK and NAK, goes out as text prefixed with RRP
 * to a fixed host. When the loop ends or an exception escapes it, both sockets close and failure
 * is reported unless programming completed.
 */
using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using Zaltelio.Core.Protocol;
using Zaltelio.Taxi.Application;

namespace Zaltelio.Taxi.Data.Parameters
{
	public class UsbProgrammer : Programmer
	{
		const int HostUdpPortNumber = 43211;
		const int UdpPortNumber = 43210;
		const string HostPcOverActiveSync = "169.254.2.2";
		Thread iProgramThread;
		Socket iUdpSocket;
		Socket iHostUdpSocket;

		public UsbProgrammer() : base()
		{
			iUdpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			var myEP = new IPEndPoint(IPAddress.Any, UdpPortNumber);
			iUdpSocket.Bind(myEP);

			iHostUdpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
			var hostEP = new IPEndPoint(IPAddress.Any, HostUdpPortNumber);
			iHostUdpSocket.Bind(hostEP);
		}

		public override void Start()
		{
			base.Start();
			iProgramThread = new Thread(ProgramThreadProc);
			iProgramThread.Start();
		}

		protected override void SendACK()
		{
			byte[] ack = { Ascii.ACK };
			UdpSend(Encoding.GetString(ack, 0, ack.Length));
		}

		protected override void SendNAK()
		{
			byte[] ack = { Ascii.NAK };
			UdpSend(Encoding.GetString(ack, 0, ack.Length));
		}

        protected override void SendMdtResponse(string aResponse)
		{
			UdpSend(aResponse);
		}

		private void UdpSend(string aData)
		{
			string data = String.Format("RRP{0}", aData);
			byte[] dataBytes = Encoding.GetBytes(data);
			var ep = new IPEndPoint(IPAddress.Parse(HostPcOverActiveSync), UdpPortNumber);
			iUdpSocket.SendTo(dataBytes, dataBytes.Length, SocketFlags.None, ep);
		}

		private void ProgramThreadProc()
		{
			try
			{
				while (!iStop)
				{
					var available = iHostUdpSocket.Available;
					if (available > 0)
					{
						EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
						// The buffer is one byte larger than Available. Its unused tail stays
						// zero, and those NULs are removed after decoding.
						byte[] bytes = new byte[available+1];
						iHostUdpSocket.ReceiveFrom(bytes, bytes.Length, 0, ref ep);
						string s = Encoding.GetString(bytes, 0, bytes.Length);
						string line = s.Substring(3);
                        line = line.Replace("\0", String.Empty);
						if (HandleProgramStringReceived(line))
							FinishedProgramming();
					}
					Thread.Sleep(10);
				}
			}
			catch
			{
			}

			iUdpSocket.Close();
			iHostUdpSocket.Close();

			if (!iProgramComplete)
			{
				OnProgramFailed();
			}
		}
	}
}
