using System.Net;
using Xunit;
using System.Net.Sockets;
using Comms;
using Zaltelio.Comms.Ping;
using Zaltelio.Comms.Protocol;
using Zaltelio.Core.Gps;
using Zaltelio.Core.Protocol;
using Zaltelio.Devices.Modem;
using Zaltelio.Parameters;
using Zaltelio.Parameters.Registration;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.UI.Controls;

namespace Zaltelio.Tests;

// The parameters are sorted by their translated names: Locale.Current.
[Collection("Locale.Current")]
public class CommsTests
{
    const ushort SysId = 1, MdtId = 9999;

    public CommsTests()
    {
        // Runs for every test instance; the lock and the null checks inside make repeat calls
        // cheap.
        CommsTestHost.Init();
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void PacketCoderRoundTripsAFrameAndRefusesABadCrc(byte aLevel)
    {
        // Starts with system 1 (0,1) and terminal 9999 (0x27,0x0F) as big-endian pairs.
        byte[] packet = { 0, 1, 0x27, 0x0F, 0, 0x01, 0, 5, 0x80, 0x02, 0x03, 0x04, 0xEF };

        byte[] frame = PacketCoder.Encode(packet, CommsSecurity.Create(aLevel));

        Assert.Equal(0x02, frame[0]);
        Assert.Equal(packet, PacketCoder.Decode(frame, CommsSecurity.Create(aLevel)));
        if (aLevel != 0)
        {
            // At a non-zero level, decoding as level 0 does not give back the packet, so the
            // frame's content depends on the level.
            Assert.NotEqual(packet, PacketCoder.Decode(frame, CommsSecurity.Create(0)));
        }
        // Inverting the frame's last byte must make Decode return null rather than wrong data.
        frame[^1] ^= 0xFF;
        Assert.Null(PacketCoder.Decode(frame, CommsSecurity.Create(aLevel)));
    }

    [Fact]
    public void PingCarriesGpsRecordsAndItsAckSetsThePingInterval()
    {
        var cache = new LocationCache();
        var start = new DateTime(2026, 12, 10, 12, 0, 0, DateTimeKind.Utc);
        // The two fixes are 10 s apart; the later 2D fix is the one the ping puts first.
        cache.Add(new AutoPlotPosition(AutoPlotPosition.FixType.Fix3D, start, true, 186_000_000, -360_000, 90, 10, 1, 0));
        cache.Add(new AutoPlotPosition(AutoPlotPosition.FixType.Fix2D, start.AddSeconds(10), true, 186_010_000, -350_000, 180, 5, 1, 0));
        var builder = new PingBuilder(cache);

        byte[] ping = builder.BuildPingPacket(new SubscriberIdentity());

        Assert.Equal(new byte[] { 0, 1, 0x27, 0x0F, 0x50, 1, 0, 0 }, ping[..8]);
        Assert.Equal((byte)DataTypes.WapPingData, ping[8]);
        Assert.Equal(2, ping[9]);                                                 // newest first: 2D fix
        // Seconds since midnight as 3 little-endian bytes: 12:00:10 gives 43210.
        Assert.Equal(12 * 3600 + 10, ping[10] | ping[11] << 8 | ping[12] << 16);  // time of day
        Assert.Equal(186_010_000, BitConverter.ToInt32(ping, 13));
        Assert.Equal(-350_000, BitConverter.ToInt32(ping, 17));
        Assert.Equal(90, ping[21]);                                               // heading / 2
        Assert.Equal(1, ping[23]);                                                // one older record
        // Bytes 0x10,0x27 read little-endian are 10000, the difference between the two fixes'
        // latitudes and between their longitudes. The 45 is the older fix's heading of 90 halved.
        Assert.Equal(new byte[] { 3, 10, 0x10, 0x27, 0x10, 0x27, 45, 19 }, ping[24..32]);
        // CRC-16 over everything but the last two bytes, stored high byte first.
        Assert.Equal(CRC.CalculateCrc16(ping, ping.Length - 2), (ushort)(ping[^2] << 8 | ping[^1]));

        // A hand-built ack echoing byte 5 of the ping; its payload byte 20 becomes a 20000 ms ping
        // interval. The CRC covers the first 11 bytes and goes into the last two, high byte first.
        byte[] ack = { 0, 1, 0x27, 0x0F, 0x70, ping[5], 0, 0, 0x31, 20, 5, 0, 0 };
        ushort crc = CRC.CalculateCrc16(ack, 11);
        ack[11] = (byte)(crc >> 8);
        ack[12] = (byte)crc;
        Assert.True(builder.IsPingAck(ack));
        Assert.Equal(20000, builder.PingInterval);
        Assert.True(builder.IsPingAck(new byte[] { 0x40 }));
        Assert.False(builder.IsPingAck(new byte[] { 0x02, 0x03 }));
    }

    [Fact]
    public void GprsLinkSendsGetsAcksAnswersPingsAndDeliversData()
    {
        // Port 0 lets the system choose a free port; StartLink reads it back from the socket.
        using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var observer = new Observer();
        GprsBaseConnection connection = StartLink(peer, observer, 400);
        try
        {
            // The first ping goes out as soon as the modem connection reports connected.
            IPEndPoint mdt = null;
            byte[] ping = Poll(connection, peer, ref mdt);
            // The first ping is the bare five-byte form, not a framed packet, and the single byte
            // 0x40 answers it.
            Assert.Equal(new byte[] { 0, 1, 0x27, 0x0F, 0x40 }, ping);
            peer.Send(new byte[] { 0x40 }, 1, mdt);
            Assert.True(Wait(connection, () => observer.PingAcks > 0));

            // A message goes out framed after the 4-byte prefix; the base's ack reaches the observer.
            var message = new TransmitMessage(Globals.MobileToBaseMessage.DriverMessage, 3, 0x01, new byte[] { 7, 8 }, MessageSource.DriverMessage);
            Assert.True(connection.Send(message));
            byte[] sent = Poll(connection, peer, ref mdt);
            Assert.Equal(new byte[] { 0, 1, 0x27, 0x0F }, sent[..4]);
            // The datagram is the 4-byte id prefix, then the frame, so decoding starts at index 4.
            byte[] packet = PacketCoder.Decode(sent[4..], CommsSecurity.Create(0));
            Assert.Equal(new byte[] { 0, 1, 0x27, 0x0F, 0, 0x01, 0, 3, 0x56, 7, 8 }, packet);
            // An all-zero body after the ids is what the connection treats as an ack and reports
            // through OnAckReceived.
            Reply(peer, mdt, new byte[] { 0, 1, 0x27, 0x0F, 0, 0, 0, 0 });
            Assert.True(Wait(connection, () => observer.Acks > 0));

            // A packet for another system is dropped; a data packet asking for an ack is acked
            // through the observer and handed over.
            Reply(peer, mdt, new byte[] { 0, 2, 0x27, 0x0F, 0, 0x00, 0, 1, 0x81 });
            Reply(peer, mdt, new byte[] { 0, 1, 0x27, 0x0F, 0, 0x01, 0, 3, 0x80, (byte)'H', (byte)'i' });
            Assert.True(Wait(connection, () => observer.Data.Count > 0));
            Assert.Equal(new byte[] { 0x80, (byte)'H', (byte)'i' }, Assert.Single(observer.Data).data);
            // The ack the observer sent through SendAck is the next datagram the peer gets.
            byte[] ack = PacketCoder.Decode(Poll(connection, peer, ref mdt)[4..], CommsSecurity.Create(0));
            Assert.Equal(new byte[] { 0, 1, 0x27, 0x0F, 0, 0, 0, 0 }, ack);
        }
        finally
        {
            // Stopping in finally keeps the link from running on after a failed assertion.
            connection.Stop(0);
        }
    }

    [Fact]
    public void MessageWithNoAckIsRetriedThenReportedFailed()
    {
        using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var observer = new Observer();
        GprsBaseConnection connection = StartLink(peer, observer, 300);
        try
        {
            IPEndPoint mdt = null;
            Poll(connection, peer, ref mdt);                       // first ping, not answered
            var message = new TransmitMessage(Globals.MobileToBaseMessage.RejectJob, 3, 0x01, null, MessageSource.RejectJob);

            // The comms thread's loop: send, wait for the ack, retry while retries are left.
            var attempts = new List<byte>();
            int retries = 0;
            bool acked = false;
            while (true)
            {
                Assert.True(connection.Send(message));
                attempts.Add(PacketCoder.Decode(Poll(connection, peer, ref mdt)[4..], CommsSecurity.Create(0))[4]);
                int sent = Environment.TickCount;
                // Waits for an ack up to the connection's 300 ms timeout. TickCount differences
                // stay right across its wraparound.
                while (!(acked = observer.Acks > 0) && Environment.TickCount - sent <= connection.AckResponseTimeout)
                {
                    Thread.Sleep(10);
                }
                // Ends on an ack or once the message's or the connection's retry limit is reached;
                // the two attempts seen below mean a limit of one retry here.
                if (acked || retries >= message.RetryAttempts || retries >= connection.MaxSendRetries())
                {
                    break;
                }
                retries++;
                connection.StartRetryTimeout(50);
                Assert.True(Wait(connection, () => connection.RetryTimerExpired(Environment.TickCount)));
            }

            Assert.False(acked);
            Assert.Equal(new byte[] { 0, 1 }, attempts);             // attempt number in the low bits

            // While the channel is busy the first attempt waits, and the wait ends when it is free.
            Assert.False(connection.StartFirstAttemptTimer());
            ((IChannelBusyObserver)connection).OnChannelBusyStateChange(true);
            Assert.True(connection.StartFirstAttemptTimer());
            Thread.Sleep(50);
            // After 50 ms the timer has still not expired, because the channel is still busy;
            // freeing it below is what ends the wait.
            Assert.False(connection.RetryTimerExpired(Environment.TickCount));
            ((IChannelBusyObserver)connection).OnChannelBusyStateChange(false);
            Assert.True(Wait(connection, () => connection.RetryTimerExpired(Environment.TickCount)));
        }
        finally
        {
            connection.Stop(0);
        }
    }

    static GprsBaseConnection StartLink(UdpClient aPeer, Observer aObserver, ushort aAckTimeout)
    {
        // Must come before the connection is built so that it reads the peer's address and port.
        CommsTestHost.PointAt(((IPEndPoint)aPeer.Client.LocalEndPoint).Port);
        var connection = new GprsBaseConnection(new LocationCache(), aAckTimeout, aObserver,
            new EndPointRequester(aObserver, new Zaltelio.Debug.DebugLogger()), new GprsContext(new Diagnostics(), GprsConnectionChannel.AllModems));
        connection.Start();
        // Only after Connected is the link ready; the first ping follows at once.
        Assert.True(Wait(connection, () => aObserver.States.Contains(GprsConnectionState.Connected)));
        return connection;
    }

    /// Runs the link's pinging and the host's UI queue until the peer receives a datagram.
    static byte[] Poll(BaseConnection aConnection, UdpClient aPeer, ref IPEndPoint aFrom)
    {
        // Calls HandlePinging every 10 ms, since pings only go out from it. It gives up with
        // TimeoutException after 5 s; aFrom gets the terminal's endpoint for replies.
        int start = Environment.TickCount;
        while (Environment.TickCount - start < 5000)
        {
            aConnection.HandlePinging(Environment.TickCount);
            if (aPeer.Available > 0)
            {
                var from = new IPEndPoint(IPAddress.Any, 0);
                byte[] d = aPeer.Receive(ref from);
                aFrom = from;
                return d;
            }
            Thread.Sleep(10);
        }
        throw new TimeoutException("nothing sent");
    }

    static bool Wait(BaseConnection aConnection, Func<bool> aCondition)
    {
        // Checks the condition every 10 ms and returns false after 5 s, so the caller's
        // Assert.True fails instead of hanging.
        int start = Environment.TickCount;
        while (!aCondition())
        {
            if (Environment.TickCount - start > 5000)
            {
                return false;
            }
            Thread.Sleep(10);
        }
        return true;
    }

    static void Reply(UdpClient aPeer, IPEndPoint aTo, byte[] aPacket)
    {
        // Frames at security level 0, the level the tests decode the link's own packets with.
        byte[] frame = PacketCoder.Encode(aPacket, CommsSecurity.Create(0));
        aPeer.Send(frame, frame.Length, aTo);
    }

    class Observer : IBaseConnectionObserver
    {
        /// <summary>
        /// Read by the test's polling loops while the connection's callbacks write them, hence
        /// volatile here and the locks on the lists.
        /// </summary>
        public volatile int Acks, PingAcks;
        public readonly List<Packet> Data = new();
        public readonly List<GprsConnectionState> States = new();

        public void OnAckReceived(BaseConnection aConnection) => Acks++;
        public void OnDataReceived(Packet aPacket) { lock (Data) Data.Add(aPacket); }
        public void OnPingSent() { }
        public void OnPingAckReceived() => PingAcks++;
        public void OnConnectionStateChanged(byte aChannel, GprsConnectionState aState) { lock (States) States.Add(aState); }
        public void OnSystemDataReceived(Globals.CommsChannelType aChannelType) { }
        public bool BuildAndSendAck(ref Packet aPacket, BaseConnection aConnection)
        {
            // Acks each data packet at once with SendAck(0); this is the ack the delivery test
            // reads back.
            aConnection.SendAck(0);
            return false;
        }
        public void UpdateChannelEndPoints(ChannelEndPoints aEndPoints) { }
    }

    class Diagnostics : IGprsDiagnostics
    {
        public void UpdateSimIndex(int aSimIndex) { }
        public void Update(GprsConnectionState aConnectionState) { }
        public void UpdateSignalStrength(SignalInfo aInfo) { }
        public void Update(int aBytesReceived) { }
        public void Update(string aCentralAddress) { }
    }
}

/// <summary>
/// The Android stand-in with its UI thread, the device, the parameters and a UI synchroniser for the comms tests.
/// </summary>
internal static class CommsTestHost
{
    private static readonly object sLock = new object();

    public static void Init()
    {
        lock (sLock)
        {
            TestAndroid.Start();
            UiTestDevice.Start();
            // The locale is loaded only when missing or without translations, so one set by
            // another test is kept.
            if (Locale.Current == null || Locale.Current.Translations == null)
            {
                Locale.Current = Locale.FromCountryCode(CountryCode.UK);
                Locale.Current.LoadTranslations(CountryCode.UK);
            }
            DeviceSecurity.Current ??= new DeviceSecurity();
            Configuration.Current ??= new Configuration();
            Window.Synchroniser ??= new Window();
        }
    }

    /// Points the terminal's base address at a local port.
    public static void PointAt(int aPort)
    {
        Configuration.Current.SetParameter((ushort)ParameterIds.Comm_RemoteHostAddress, "127.0.0.1");
        // Parameter 0x0204 gets the peer's port number as text.
        Configuration.Current.SetParameter(0x0204, aPort.ToString());
    }
}
