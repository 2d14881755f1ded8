// Stands in for the taxi company's dispatch base: a UDP server on 127.0.0.1 that speaks the terminal's wire protocol.
using System.Net;
using System.Net.Sockets;
using System.Text;
using Comms;
using Zaltelio.Parameters;

static class DispatchBase
{
    const int HeaderSize = 8;       // Comm.ProtocolMode 0
    const byte Stx = 0x02, Ping = 0x40, PingWithData = 0x50, ImsiPing = (byte)'$';

    static UdpClient iSocket;
    static readonly CommsSecurity iSecurity = CommsSecurity.Create(0);
    static readonly Dictionary<uint, IPEndPoint> iMdts = new Dictionary<uint, IPEndPoint>();
    static uint iLastMdt;
    static int iJobNumber;
    static volatile byte iAutoPlot;     // ExpectAutoAck while autoplot is on: the terminal keeps autoplotting

    static int Main(string[] aArgs)
    {
        if (aArgs.Length != 1 || !int.TryParse(aArgs[0], out int port))
        {
            Console.Error.WriteLine("usage: DispatchBase PORT");
            return 1;
        }
        iSocket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        Console.WriteLine("Dispatch base listening on 127.0.0.1:{0}", port);
        new Thread(ReceiveLoop) { IsBackground = true }.Start();

        string line;
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            try
            {
                Command(line.Trim());
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        return 0;
    }

    static void ReceiveLoop()
    {
        while (true)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            byte[] d;
            try
            {
                d = iSocket.Receive(ref from);
            }
            catch (SocketException)
            {
                continue;
            }
            if (d.Length < 5)
            {
                continue;
            }

            // Reply to where the MDT last sent from: its source port changes.
            uint mdt = (uint)(d[0] << 24 | d[1] << 16 | d[2] << 8 | d[3]);
            lock (iMdts)
            {
                iMdts[mdt] = from;
                iLastMdt = mdt;
            }
            string who = string.Format("MDT {0}/{1}", mdt >> 16, mdt & 0xFFFF);

            if (d[4] == Ping || d[4] == PingWithData || d[4] == ImsiPing)
            {
                Console.WriteLine("{0}: ping {1}", who, Hex(d, 4));
                iSocket.Send(new byte[] { Ping }, 1, from);
            }
            else if (d[4] == Stx)
            {
                byte[] packet = PacketCoder.Decode(d[4..], iSecurity);
                if (packet == null || packet.Length < HeaderSize)
                {
                    Console.WriteLine("{0}: bad frame {1}", who, Hex(d, 4));
                }
                else if ((packet[6] << 8 | packet[7]) == 0)
                {
                    Console.WriteLine("{0}: ack", who);
                }
                else
                {
                    var id = (Globals.MobileToBaseMessage)packet[HeaderSize];
                    Console.WriteLine("{0}: {1} (0x{2:X2}) {3}", who, id, packet[HeaderSize], Hex(packet, HeaderSize + 1));
                    if ((packet[5] & (byte)Packet.HeaderControlBits.Ack) != 0)
                    {
                        Send(mdt, BuildPacket(mdt, 0, null));
                    }
                    if (id == Globals.MobileToBaseMessage.Activate)
                    {
                        // Authorised
                        SendMessage(mdt, (byte)Globals.BaseToMobileMessage.ActivationHello, new byte[] { 0x00 });
                    }
                }
            }
            else
            {
                Console.WriteLine("{0}: unknown datagram {1}", who, Hex(d, 4));
            }
        }
    }

    static void Command(string aLine)
    {
        string[] words = aLine.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
            return;
        }
        string rest = words.Length > 1 ? words[1] : string.Empty;
        if (words[0] == "autoplot")
        {
            // on|off: ExpectAutoAck in the control byte of all the base sends
            iAutoPlot = rest == "on" ? (byte)BaseToMobileControlFlags.ExpectAutoAck : (byte)0;
            Console.WriteLine("autoplot {0}", iAutoPlot != 0 ? "on" : "off");
            return;
        }
        uint mdt;
        lock (iMdts)
        {
            mdt = iLastMdt;
        }
        if (mdt == 0)
        {
            Console.WriteLine("no MDT has called yet");
            return;
        }

        switch (words[0])
        {
            case "job":
                // type, text, 0, sequence number (LE), pickup and destination (none)
                iJobNumber++;
                SendMessage(mdt, (byte)Globals.BaseToMobileMessage.JobMessage,
                    Concat(new byte[] { (byte)Globals.JobMessageTypes.OldFormatShowDetails }, Text(rest.Replace("\\n", "\n")),
                        new byte[] { 0, (byte)iJobNumber, (byte)(iJobNumber >> 8) }, new byte[16]));
                break;
            case "text":
                SendMessage(mdt, (byte)Globals.BaseToMobileMessage.UserMessageNoHashCode, Text(rest));
                break;
            case "urgent":
                SendMessage(mdt, (byte)Globals.BaseToMobileMessage.UrgentMessage,
                    Concat(new byte[] { (byte)Globals.UrgentMessageTypes.SpecialJobMessageTransfer }, Text(rest)));
                break;
            case "status":
            {
                // busy|clear ZONE: time now, meter enabled, no queue position
                string[] a = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                int zone = int.Parse(a[1]);
                DateTime now = DateTime.Now;
                SendMessage(mdt, (byte)(a[0] == "busy" ? Globals.BaseToMobileMessage.NewStatus : Globals.BaseToMobileMessage.DefinedNewStatus),
                    new byte[] { (byte)(0x80 | now.Hour), (byte)(now.Minute << 1 | (zone >> 8 & 1)), (byte)zone, 0x3F });
                break;
            }
            case "zone":
            {
                // ZONE CARS JOBS (long format: one zone, no advance bookings)
                int[] a = Array.ConvertAll(rest.Split(' ', StringSplitOptions.RemoveEmptyEntries), int.Parse);
                SendMessage(mdt, (byte)Globals.BaseToMobileMessage.ZoneUpdate,
                    new byte[] { 1, (byte)a[0], (byte)(a[1] << 4 | a[2] & 0x0F), 0 });
                break;
            }
            case "login":
                SendMessage(mdt, (byte)Globals.BaseToMobileMessage.LoginResponse, new byte[] { byte.Parse(rest) });
                break;
            case "send":
            {
                // ID [HEX...]: any base message by name or number
                string[] a = rest.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
                byte id = a[0].StartsWith("0x") ? Convert.ToByte(a[0], 16) : (byte)Enum.Parse<Globals.BaseToMobileMessage>(a[0]);
                SendMessage(mdt, id, a.Length > 1 ? Convert.FromHexString(a[1].Replace(" ", "")) : new byte[0]);
                break;
            }
            default:
                Console.WriteLine("commands: job TEXT | text TEXT | urgent TEXT | status busy|clear ZONE | zone ZONE CARS JOBS | login COUNT | send ID [HEX] | autoplot on|off | quit");
                break;
        }
    }

    static void SendMessage(uint aMdt, byte aId, byte[] aPayload)
    {
        Send(aMdt, BuildPacket(aMdt, (byte)Packet.HeaderControlBits.Ack, Concat(new byte[] { aId }, aPayload)));
        Console.WriteLine("sent {0} (0x{1:X2}) {2}", (Globals.BaseToMobileMessage)aId, aId, Hex(aPayload, 0));
    }

    /// Header: sysId, mdtId, attempts, control, length (big-endian), then the data.
    static byte[] BuildPacket(uint aMdt, byte aControl, byte[] aData)
    {
        int length = aData != null ? aData.Length : 0;
        byte[] packet = new byte[HeaderSize + length];
        packet[0] = (byte)(aMdt >> 24);
        packet[1] = (byte)(aMdt >> 16);
        packet[2] = (byte)(aMdt >> 8);
        packet[3] = (byte)aMdt;
        packet[5] = (byte)(aControl | iAutoPlot);
        packet[6] = (byte)(length >> 8);
        packet[7] = (byte)length;
        aData?.CopyTo(packet, HeaderSize);
        return packet;
    }

    static void Send(uint aMdt, byte[] aPacket)
    {
        IPEndPoint to;
        lock (iMdts)
        {
            to = iMdts[aMdt];
        }
        byte[] frame = PacketCoder.Encode(aPacket, iSecurity);
        iSocket.Send(frame, frame.Length, to);
    }

    static byte[] Text(string aText)
    {
        return Encoding.ASCII.GetBytes(aText);
    }

    static byte[] Concat(params byte[][] aParts)
    {
        return aParts.SelectMany(p => p).ToArray();
    }

    static string Hex(byte[] aData, int aOffset)
    {
        return aOffset >= aData.Length ? string.Empty : BitConverter.ToString(aData, aOffset).Replace('-', ' ');
    }
}
