/*
 * Tests the taxi data layer: zone location from polygon points, stored messages and command order,
 * the shipped airports, and the autoplot distance trigger. It also covers TaxiDataSource's
 * handling of jobs, plots, statuses, zone counts, autoplots, a base link over UDP and card
 * payments. The constructor fills in the locale, configuration and device security globals only
 * when they are missing. StartTaxi builds a data source as the main window does, with a
 * DispatchProxy user interface that records every call. Tests feed it packets built as the base
 * sends them and read what it queued for sending, reached through private fields by reflection.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Zaltelio.Core.Gps;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Storage;
using Zaltelio.Taxi.AutoPlotting;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.AirportInformation;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.Data.Commands;
using Zaltelio.Taxi.Data.Database;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.Data.ZoneLocating;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.VirtualFileSystem;
using Xunit;

namespace Zaltelio.Tests
{
    // The parameters need Locale.Current (their groups are sorted by translated name).
    [Collection("Locale.Current")]
    public class TaxiDataTests
    {
        public TaxiDataTests()
        {
            TestAndroid.Start();
            if (Locale.Current == null)
            {
                Locale.Current = Locale.FromCountryCode(CountryCode.UK);
                Locale.Current.LoadTranslations(CountryCode.UK);
            }
            // Like the locale, these globals are created only when missing, so values another test
            // in the collection set are kept.
            if (Configuration.Current == null)
            {
                Configuration.Current = new Configuration();
            }
            if (DeviceSecurity.Current == null)
            {
                DeviceSecurity.Current = new DeviceSecurity();
            }
        }

        // Two square zones side by side, as the base's zone point updates build them (milliarcseconds).
        private static ZonePolygons TwoZones()
        {
            ZonePolygons lPolygons = new ZonePolygons();
            short[] lZones = { 5, 6 };
            for (int z = 0; z < 2; z++)
            {
                // Zone 5 spans longitudes 1000 to 2000 and zone 6 spans 2000 to 3000; both span
                // latitudes 1000 to 2000.
                int lLeft = 1000 + z * 1000;
                lPolygons.Update(lZones[z], 0, 1000, lLeft, 0);
                lPolygons.Update(lZones[z], 1, 1000, lLeft + 1000, 0);
                lPolygons.Update(lZones[z], 2, 2000, lLeft + 1000, 0);
                lPolygons.Update(lZones[z], 3, 2000, lLeft, 0);
                // A point marked "ignore" leaves the polygon alone
                lPolygons.Update(lZones[z], 4, 9000, 9000, 255);
            }
            return lPolygons;
        }

        [Fact]
        public void ZoneLocatorReportsTheZoneThePositionMovesInto()
        {
            // ZoneChanged may be raised on the locator's own thread, so changes are queued and
            // each is waited for for up to five seconds.
            BlockingCollection<short> lChanges = new BlockingCollection<short>();
            ZoneLocator lLocator = new ZoneLocator(TwoZones());
            lLocator.ZoneChanged += aZone => lChanges.Add(aZone);
            try
            {
                lLocator.UpdatePosition(1500, 1500);
                Assert.True(lChanges.TryTake(out short lZone, 5000));
                Assert.Equal(5, lZone);

                lLocator.UpdatePosition(1500, 2500);
                Assert.True(lChanges.TryTake(out lZone, 5000));
                Assert.Equal(6, lZone);
                Assert.Equal(6, lLocator.CurrentZoneNumber);
            }
            finally
            {
                // Stops the locator even when an assertion has failed.
                lLocator.Stop = true;
            }
        }

        /// <summary>
        /// 1999, 2999 lies one short of zone 6's upper latitude and longitude, just inside its far
        /// corner.
        /// </summary>
        [Theory]
        [InlineData(1999, 2999, 6)]
        [InlineData(2500, 1500, 0)]    // north of both
        [InlineData(0, 0, 0)]          // no GPS position
        public void ZoneContainingAPoint(int aLatitude, int aLongitude, short aZone)
        {
            ZoneLocator lLocator = new ZoneLocator(TwoZones());
            // Stopped at once: the test calls GetZoneContainingPoint directly and needs no
            // position updates.
            lLocator.Stop = true;

            Assert.Equal(aZone, lLocator.GetZoneContainingPoint(aLatitude, aLongitude));
        }

        // A user message as the base sends it: the 8-byte header (control 0x01 = ack wanted), the message id, the text.
        private static global::Comms.Packet UserMessage(byte aControl, string aText)
        {
            byte[] lText = Locale.Current.Encoding.GetBytes(aText);
            // Eight header bytes, the control at offset 5, the message id at offset 8 and the text
            // from offset 9.
            byte[] lBytes = new byte[9 + lText.Length];
            lBytes[5] = aControl;
            lBytes[8] = (byte)Globals.BaseToMobileMessage.UserMessage;
            lText.CopyTo(lBytes, 9);
            return new global::Comms.Packet(lBytes);
        }

        [Fact]
        public void TextAndUrgentMessagesAreStoredAndReadBackAfterARestart()
        {
            PersistentStorage.CreateDirectory();
            PersistentStorage.DeleteAll("IIJ");
            MessagesStorage lStorage = new MessagesStorage();

            foreach (global::Comms.Packet lPacket in new[] { UserMessage(0x00, "Call the office"), UserMessage(0x01, "Road closed at the bridge") })
            {
                // Each packet is parsed as received, then stored in the form ToBytes gives.
                MessageDataRow lMessage = MessageDataRow.ParseMessage(lPacket);
                lStorage.Add(lMessage.ToBytes());
            }

            // A new MessagesStorage loads what is on disk, as after a restart.
            MessageDataSource lLoaded = new MessagesStorage().Load();

            Assert.Equal(2, lLoaded.Count);
            // Load lists the newest message first.
            MessageDataRow lLatest = (MessageDataRow)lLoaded[0];
            MessageDataRow lFirst = (MessageDataRow)lLoaded[1];
            Assert.Equal("Road closed at the bridge", lLatest.Message);
            // The control 0x01 gives an urgent message and 0x00 a normal one.
            Assert.Equal(MessageDataRow.MessageType.Urgent, lLatest.Type);
            Assert.Equal("Call the office", lFirst.Message);
            Assert.Equal(MessageDataRow.MessageType.Normal, lFirst.Type);
        }

        private static string[] Names(CommandsDataSource aCommands)
        {
            string[] lNames = new string[aCommands.Count];
            for (int i = 0; i < aCommands.Count; i++)
            {
                lNames[i] = aCommands[i].UntranslatedCommandName;
            }
            return lNames;
        }

        [Fact]
        public void CommandsFollowTheCommandsMapAndKeepAMovedOrderAfterARestart()
        {
            PersistentStorage.CreateDirectory();
            PersistentStorage.DeleteAll("CCC");
            Directory.CreateDirectory(FileSystem.Current.SettingsDirectory);
            string lMap = Path.Combine(FileSystem.Current.SettingsDirectory, "CommandsMap.txt");
            // The map lists Plot, Clear and Status; it replaces the settings file until finally
            // copies the shipped file back.
            File.WriteAllText(lMap, "[Commands]\nPlot\nClear\nStatus\n\n[Shortcuts]\nClear show\n");
            try
            {
                CommandsDataSource lCommands = new CommandsDataSource();
                // The names are untranslated keys: the command with "Commands." in front.
                Assert.Equal(new[] { "Commands.Plot", "Commands.Clear", "Commands.Status" }, Names(lCommands));

                // Index 2 is Status; moving it to the top gives Status, Plot, Clear.
                lCommands.SelectItem(2, true);
                lCommands.MoveSelectedCommandOrderTop();
                // StoreCurrentOrder keeps the moved order, which Save then writes.
                lCommands.StoreCurrentOrder();
                Assert.True(new CommandsStorage().Save(lCommands));

                // Loaded by a new CommandsStorage, so the order comes from storage, not from the
                // object above.
                Assert.Equal(new[] { "Commands.Status", "Commands.Plot", "Commands.Clear" }, Names(new CommandsStorage().Load()));
            }
            finally
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, "Assets", "Settings", "CommandsMap.txt"), lMap, true);   // the shipped one
            }
        }

        [Fact]
        public void TheAirportsScreenListsTheShippedAirports()
        {
            AirportDataSource lSource = new AirportDataSource();
            // true hides the airports the screen leaves out, leaving these two names in this
            // order.
            lSource.HideUnwanted(true);     // as the Airports screen shows them
            Assert.Equal(new[] { "Gatwick", "Heathrow" }, Enumerable.Range(0, lSource.Count).Select(i => lSource[i].Name));
        }

        private static AutoPlotPosition At(double aLatitude)
        {
            // Degrees of latitude become milliarcseconds, times 3,600,000; e.g. 51.0 gives
            // 183,600,000. Only the latitude changes between calls.
            return new AutoPlotPosition(AutoPlotPosition.FixType.Fix3D, DateTime.UtcNow, true,
                (int)(aLatitude * 3600000), 0, 0, 0, 1, 0);
        }

        [Fact]
        public void DistanceTriggerFiresOnceThePositionMovesTheRefreshDistance()
        {
            // The default refresh distance is 10 km; 0.05 degrees of latitude is about 5.6 km
            AutoPlotDistanceTrigger lTrigger = new AutoPlotDistanceTrigger();

            Assert.True(lTrigger.Check(At(51.0), true));     // the first valid position
            Assert.False(lTrigger.Check(At(51.05), true));
            Assert.False(lTrigger.Check(At(51.2), false));   // no valid GPS
            Assert.True(lTrigger.Check(At(51.1), true));     // 11 km from the last plot
            Assert.False(lTrigger.Check(At(51.15), true));   // measured from the new one
        }
    
        // The user interface as the data layer sees it: records the calls; commands may be sent.
        public class TaxiUi : RecordingUi
        {
            /// <summary>
            /// Records the call through the base class, then answers CanSendCommand with true
            /// whatever was recorded, so the data layer always sends.
            /// </summary>
            protected override object Invoke(MethodInfo aMethod, object[] aArgs)
            {
                object lResult = base.Invoke(aMethod, aArgs);
                return aMethod.Name == "CanSendCommand" ? true : lResult;
            }

            public object[] Last(string aName)
            {
                // The arguments of the latest call of that name, or null if there was none; locked
                // on Calls because calls can be recorded from other threads.
                lock (Calls) return Calls.LastOrDefault(c => c.Item1 == aName).Item2;
            }
        }

        // The data layer as the main window starts it (StartUpMainForm), with the test user interface.
        private static (TaxiDataSource, TaxiUi) StartTaxi(params (ushort, string)[] aParameters)
        {
            CommsTestHost.Init();
            Zaltelio.UI.Application.MainWindow lMain = new Zaltelio.UI.Application.MainWindow();
            // DispatchProxy makes an IUserInterface whose every call goes to TaxiUi.Invoke, so the
            // data layer's calls to the interface are recorded.
            IUserInterface lUi = DispatchProxy.Create<IUserInterface, TaxiUi>();
            TaxiDataSource lTaxi = TaxiDataSource.Current = new TaxiDataSource(lUi);
            // Programmer data is loaded first, so the parameters given afterwards override what it
            // loaded.
            lTaxi.LoadProgrammerData();
            foreach ((ushort lId, string lValue) in aParameters)
            {
                Configuration.Current.SetParameter(lId, lValue);
            }
            // Stored only when parameters were given, so a plain start writes nothing to the
            // parameter files.
            if (aParameters.Length > 0)
            {
                // As the programmer and the parameter screens store them (with their security data).
                lTaxi.SaveParameters(Configuration.Current);
            }
            // CreateData comes last, after the parameters have been set.
            lTaxi.CreateData(new Zaltelio.UI.WindowManagement.WindowManager(lMain));
            // The proxy is also a TaxiUi; the cast goes through object.
            return (lTaxi, (TaxiUi)(object)lUi);
        }

        // Forgets the parameters a test stored, so the next start has the defaults again.
        private static void ForgetStoredParameters()
        {
            // Deletes the stored parameter files and installs a default Configuration.
            PersistentStorage.DeleteAll("PPP");
            PersistentStorage.DeleteAll("DDD");
            Configuration.Current = new Configuration();
        }

        // What the data layer has handed the comm handler to send.
        private static List<global::Comms.TransmitMessage> Sent(TaxiDataSource aTaxi)
        {
            // Reflection reaches the private iCommHandler and its iTransmitQueue; the list
            // returned is the queue itself, so later sends show up in it.
            object lHandler = typeof(TaxiDataSource).GetField("iCommHandler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(aTaxi);
            return (List<global::Comms.TransmitMessage>)lHandler.GetType().GetField("iTransmitQueue", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lHandler);
        }

        // A job as the base sends it: header, job message id, job type, text, its sequence number, pickup and destination.
        private static global::Comms.Packet JobPacket(byte aSequence, string aText)
        {
            List<byte> lBytes = new List<byte>(new byte[8]);
            lBytes[5] = 0x01;
            lBytes.Add((byte)Globals.BaseToMobileMessage.JobMessage);
            lBytes.Add((byte)Globals.JobMessageTypes.Job);
            // The text uses the configured language encoding; after it come a zero, the sequence
            // number, a zero and sixteen zero bytes.
            lBytes.AddRange(Configuration.Current.Identity.LanguageEncoding.GetBytes(aText));
            lBytes.AddRange(new byte[] { 0, aSequence, 0 });
            lBytes.AddRange(new byte[16]);
            return new global::Comms.Packet(lBytes.ToArray());
        }

        [Fact]
        public void JobReceivedIsOfferedThenAcceptedOrRejected()
        {
            (TaxiDataSource lTaxi, TaxiUi lUi) = StartTaxi();
            // Jobs spoken: the speech engine started as the main form starts it.
            Configuration.Current.SetParameter((ushort)ParameterIds.Job_EnableJobTTS, "1");
            // Initialise starts the speech engine, which becomes ready asynchronously; this waits
            // up to five seconds for it.
            Assert.True(Zaltelio.Core.Speech.TextToSpeech.Initialise());
            Assert.True(SpinWait.SpinUntil(() => Zaltelio.Core.Speech.TextToSpeech.Initialised, 5000));

            // As the comm handler does: the repeat check before its ack, then the message.
            global::Comms.Packet lJob = JobPacket(7, "Fr: 12 High Street\n");
            // False the first time and true below once the job has been taken in, so a job sent
            // again is recognised.
            Assert.False(lTaxi.IsJobMessageRepeated(lJob));
            lTaxi.OnRxMessage(lJob);

            // The first argument of the UI's latest OnJobReceived call is the offered row, the
            // same object the job history holds.
            JobDataRow lOffered = (JobDataRow)lUi.Last("OnJobReceived")[0];
            Assert.Same(lTaxi.JobHistory.OfferedJob, lOffered);
            Assert.Equal(TaxiDataSource.MdtJobStatus.Offered, lTaxi.JobStatus);
            Assert.True(lTaxi.IsJobMessageRepeated(lJob));

            // The answer goes to base in the status bits of the control byte of the ack and of every message; the job is spoken.
            string lLog;
            try
            {
                // Speech is switched off again in finally, so later tests do not speak jobs.
                lLog = TestAndroid.Logged(lTaxi.AcceptJob);
            }
            finally
            {
                Configuration.Current.SetParameter((ushort)ParameterIds.Job_EnableJobTTS, "0");
            }
            Assert.Contains("I/TextToSpeech: speak \"", lLog);
            // Only the top three bits of the control byte, mask 0xE0, carry the job status.
            Assert.Equal(0x80, lTaxi.BuildControlByte(false, false) & 0xE0);

            lTaxi.OnRxMessage(JobPacket(8, "Fr: 1 Station Road\n"));
            // A second job is offered and rejected with true; the reject is the last message
            // queued.
            lTaxi.RejectJob(true);
            global::Comms.TransmitMessage lReject = Sent(lTaxi).Last();
            Assert.Equal(Globals.MobileToBaseMessage.RejectJobAck, lReject.MessageId);
            Assert.Equal(MessageSource.RejectJob, lReject.Source);
            // Offset 5 of the queued packet is its control byte, whose status bits give the
            // no-penalty reject.
            Assert.Equal((int)TaxiDataSource.MdtJobStatus.MdtRejectNoPenalty, lReject.Packet[5] & 0xE0);

            // A multi-pickup job (stage count, field count, fields) whose first field is the customer's reference.
            List<byte> lMultiPickup = new List<byte>(new byte[8]) { (byte)Globals.BaseToMobileMessage.JobMessage, (byte)Globals.JobMessageTypes.MultiPickupJob, 1, 1, (byte)JobInfoField.YourReference, 3, (byte)'R', (byte)'1', (byte)'2' };
            // The job type byte selects the row class: a multi-pickup job becomes a
            // JobMultiPickupDataRow.
            lTaxi.OnRxMessage(new global::Comms.Packet(lMultiPickup.ToArray()));
            Assert.IsType<JobMultiPickupDataRow>(lUi.Last("OnJobReceived")[0]);
        }

        [Fact]
        public void JobIsRejectedWithItsReasonWhenThereIsNoGps()
        {
            (TaxiDataSource lTaxi, TaxiUi lUi) = StartTaxi();
            // Reject mode 2 is set for this test only and put back to 0 in finally.
            Configuration.Current.SetParameter((ushort)ParameterIds.Job_RejectJobMode, "2");
            try
            {
                // The comm handler's check before its ack already refuses the job: with no GPS it
                // returns true and the UI is given the NoGps reason.
                Assert.True(lTaxi.IsJobMessageRepeated(JobPacket(9, "Fr: 3 Mill Lane\n")));

                Assert.Equal(new object[] { (byte)JobRejectReasonCode.NoGps }, lUi.Last("OnMdtReject"));
                // The control byte then carries MdtReject in its top three bits.
                Assert.Equal((int)TaxiDataSource.MdtJobStatus.MdtReject, lTaxi.BuildControlByte(false, false) & 0xE0);
            }
            finally
            {
                Configuration.Current.SetParameter((ushort)ParameterIds.Job_RejectJobMode, "0");
            }
        }

        [Fact]
        public void PlotInZoneSendsThePlotAndReportsItsAckOrItsFailure()
        {
            (TaxiDataSource lTaxi, TaxiUi lUi) = StartTaxi();

            // Zone 12 goes out as 0, 12, 0xff after the id at offset 8, and the UI is asked to
            // show it is waiting for an answer.
            lTaxi.PlotInZone(12);
            global::Comms.TransmitMessage lPlot = Sent(lTaxi).Last();
            Assert.Equal(Globals.MobileToBaseMessage.CommandPlot, lPlot.MessageId);
            Assert.Equal(new byte[] { 0, 12, 0xff }, lPlot.Packet[9..12]);
            Assert.NotNull(lUi.Last("ShowAwaitResponse"));

            // The comm handler reports the base's ack, or a nak once the retries are used up.
            lTaxi.OnRxAckOrNak(MessageSource.Command, true, 0);
            Assert.Equal(MessageSource.Command, lUi.Last("OnSystemAck")[1]);

            lTaxi.PlotInZone(13);
            // The zone sits high byte first at offsets 9 and 10, so 13 appears at offset 10.
            Assert.Equal(13, Sent(lTaxi).Last().Packet[10]);
            lTaxi.OnRxAckOrNak(MessageSource.Command, false, 0);
            Assert.Equal(MessageSource.Command, lUi.Last("OnSystemNak")[1]);
        }
    
        [Fact]
        public void StatusAndZoneUpdatesChangeTheStatusAndTheZoneList()
        {
            (TaxiDataSource lTaxi, TaxiUi lUi) = StartTaxi();
            lTaxi.ReplaceZones(new[] { new ZoneDataRow(1, "Centre", 0), new ZoneDataRow(2, "Station", 0) }, new ZonePolygons(), 0);

            // Clear in zone 7, third in the queue at 10:30, vehicle V1 driven by D42.
            byte[] lStatus = { 0, 0, 0, 0, 0, 0, 0, 0, (byte)Globals.BaseToMobileMessage.DefinedNewStatus, 10, 30 << 1, 7, 3,
                               (2 << 3) | 3, (byte)'V', (byte)'1', (byte)'D', (byte)'4', (byte)'2' };
            // The data after the id starts 10, 30 << 1, 7, 3, the time, zone and queue position
            // the comment names; the callsigns follow as text.
            lTaxi.OnRxMessage(new global::Comms.Packet(lStatus));
            Assert.Equal((7, 3, false, "D42"), (MdtStatus.Instance.Zone, MdtStatus.Instance.Position, MdtStatus.Instance.Busy, lTaxi.DriverCallsign));

            // A column of car counts, two zones a byte: 4 cars in zone 1, 2 in zone 2.
            byte[] lColumn = new byte[8 + 35];
            // 35 data bytes follow the header; only the first is non-zero.
            lColumn[8] = (byte)Globals.BaseToMobileMessage.ZoneInfoColumn;
            // Zone 1 takes the high nibble and zone 2 the low one: 0x42 gives 4 and 2.
            lColumn[9] = 0x42;
            lTaxi.OnRxMessage(new global::Comms.Packet(lColumn));
            Assert.Equal((4, 2), (lTaxi.ZoneInformation.GetZone(1).CarCount.Get(0), lTaxi.ZoneInformation.GetZone(2).CarCount.Get(0)));
            Assert.NotNull(lUi.Last("OnZonesUpdated"));
        }

        [Fact]
        public void AutoplotIsSentOnceAPositionIsKnown()
        {
            // Distance trigger only, checked every second.
            (TaxiDataSource lTaxi, TaxiUi lUi) = StartTaxi(((ushort)ParameterIds.Autoplot_AutoPlotMode, "1"), ((ushort)ParameterIds.Autoplot_CheckTime, "1"));
            try
            {
                // A fused location at 51.5, -0.1 is the first valid position, which the distance
                // trigger fires on.
                lTaxi.FusedLocationReceiver.OnFusedLocationReceived(DateTime.UtcNow, 5, 51.5, -0.1, 10, 90);

                global::Comms.TransmitMessage lPlot = null;
                // Polls every 50 ms, up to 100 times or about five seconds, locking the queue
                // while it is searched.
                for (int i = 0; i < 100 && lPlot == null; i++)
                {
                    Thread.Sleep(50);
                    lock (Sent(lTaxi)) lPlot = Sent(lTaxi).LastOrDefault(m => m.Source == MessageSource.AutoPlot);
                }
                Assert.NotNull(lPlot);
                Assert.Equal(Globals.MobileToBaseMessage.AutoPlotTrackPosition, lPlot.MessageId);
            }
            finally
            {
                // Autoplotting is stopped and the stored parameters are removed even if no plot
                // came.
                lTaxi.StopAutoPlotting();
                ForgetStoredParameters();
            }
        }
    
        // The dispatch base's side of the GPRS link: answers pings, hands over the terminal's packets.
        private static byte[] FromTerminal(UdpClient aBase, ref IPEndPoint aTerminal)
        {
            while (true)
            {
                // Blocks for at most the five-second receive timeout; aTerminal is set to the
                // sender's endpoint.
                byte[] lDatagram = aBase.Receive(ref aTerminal);
                // A datagram whose byte 4 is 0x40 is a ping; it is answered with that single byte
                // and skipped.
                if (lDatagram[4] == 0x40)
                {
                    aBase.Send(new byte[] { 0x40 }, 1, aTerminal);
                    continue;
                }
                // The datagram from offset 4 onwards is decoded with the security created from 0.
                return global::Comms.PacketCoder.Decode(lDatagram[4..], global::Comms.CommsSecurity.Create(0));
            }
        }

        private static void ToTerminal(UdpClient aBase, IPEndPoint aTerminal, byte aControl, params byte[] aData)
        {
            byte[] lPacket = new byte[8 + aData.Length];
            // The first four header bytes are fixed; offset 5 holds the control and offset 7 the
            // data length.
            new byte[] { 0, 1, 0x27, 0x0F }.CopyTo(lPacket, 0);
            lPacket[5] = aControl;
            lPacket[7] = (byte)aData.Length;
            aData.CopyTo(lPacket, 8);
            byte[] lFrame = global::Comms.PacketCoder.Encode(lPacket, global::Comms.CommsSecurity.Create(0));
            aBase.Send(lFrame, lFrame.Length, aTerminal);
        }

        private static object[] WaitFor(TaxiUi aUi, string aName)
        {
            // Polls up to 200 times at 25 ms, about five seconds, and returns null if the call
            // never came.
            for (int i = 0; i < 200 && aUi.Last(aName) == null; i++)
            {
                Thread.Sleep(25);
            }
            return aUi.Last(aName);
        }

        [Fact]
        public void CommHandlerActivatesThenSendsAndReceivesThroughTheBaseLink()
        {
            using UdpClient lBase = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // Receives time out after five seconds, so a missing packet fails the test instead of
            // blocking it.
            lBase.Client.ReceiveTimeout = 5000;
            (TaxiDataSource lTaxi, TaxiUi lUi) = StartTaxi(((ushort)ParameterIds.Comm_CommsMode, "1"), ((ushort)ParameterIds.Comm_RemoteHostAddress, "127.0.0.1"),
                ((ushort)ParameterIds.Comm_TxSocketNumber, ((IPEndPoint)lBase.Client.LocalEndPoint).Port.ToString()));
            object lHandler = typeof(TaxiDataSource).GetField("iCommHandler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lTaxi);
            // The plot is queued before the handler starts, so it goes out only after the
            // activation handshake.
            lTaxi.PlotInZone(12);
            lHandler.GetType().GetMethod("Start").Invoke(lHandler, null);
            try
            {
                // The activation handshake comes first: acked, then authorised.
                IPEndPoint lTerminal = null;
                byte[] lPacket = FromTerminal(lBase, ref lTerminal);
                Assert.Equal((byte)Globals.MobileToBaseMessage.Activate, lPacket[8]);
                // An empty packet with control 0 is the base's ack.
                ToTerminal(lBase, lTerminal, 0);
                ToTerminal(lBase, lTerminal, 0x01, (byte)Globals.BaseToMobileMessage.ActivationHello, 0x00);
                // Offset 7, the data length, is 0: the terminal answers with a bare ack.
                Assert.Equal(0, FromTerminal(lBase, ref lTerminal)[7]);     // its ack

                // Then the plot waiting in the queue; the base's ack is reported.
                lPacket = FromTerminal(lBase, ref lTerminal);
                Assert.Equal((byte)Globals.MobileToBaseMessage.CommandPlot, lPacket[8]);
                Assert.Equal(new byte[] { 0, 12, 0xff }, lPacket[9..12]);
                ToTerminal(lBase, lTerminal, 0);
                Assert.Equal(MessageSource.Command, WaitFor(lUi, "OnSystemAck")[1]);

                // A job: acked as offered, shown; once accepted, the next ack says so.
                byte[] lJob = JobPacket(5, "Fr: 12 High Street\n").data;
                ToTerminal(lBase, lTerminal, 0x01, lJob);
                // The terminal's ack of the job carries Offered in the top three bits of its
                // control byte.
                Assert.Equal((int)TaxiDataSource.MdtJobStatus.Offered, FromTerminal(lBase, ref lTerminal)[5] & 0xE0);
                Assert.NotNull(WaitFor(lUi, "OnJobReceived"));
                lTaxi.AcceptJob();
                // Any message from the base draws another ack, which now carries Accepted.
                ToTerminal(lBase, lTerminal, 0x01, (byte)Globals.BaseToMobileMessage.UserMessageNoHashCode, (byte)'O', (byte)'K');
                Assert.Equal((int)TaxiDataSource.MdtJobStatus.Accepted, FromTerminal(lBase, ref lTerminal)[5] & 0xE0);

                // The base answered the first ping (ACK_1): the terminal is connected to it and its GPRS diagnostics say so.
                Zaltelio.Data.TableDataSource lGprs = (Zaltelio.Data.TableDataSource)typeof(TaxiDataSource).GetProperty("GprsDiagnostics", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lTaxi);
                // GprsDiagnostics is private and read by reflection; the second column of its
                // first row holds the status key.
                Assert.True(SpinWait.SpinUntil(() => lTaxi.ConnectedOnGprs && lGprs[0].GetTableData()[1].Value == "GprsStatus.ConnectedToBase", 2000));
            }
            finally
            {
                // Stop takes a byte argument, 0 here; then the stored link parameters are removed.
                lHandler.GetType().GetMethod("Stop").Invoke(lHandler, new object[] { (byte)0 });
                ForgetStoredParameters();
            }
        }
    
        [Fact]
        public void ShuttingDownBeforeCommsStartCompletes()
        {
            // Comms start only after the activation: the shutdown (a restart too) stops them and then waits for them.
            (TaxiDataSource lTaxi, TaxiUi lUi) = StartTaxi();
            object lHandler = typeof(TaxiDataSource).GetField("iCommHandler", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(lTaxi);
            // Stop is called on a handler that was never started, and WaitUntilStopped has to
            // return rather than wait.
            lHandler.GetType().GetMethod("Stop").Invoke(lHandler, new object[] { (byte)0 });
            lHandler.GetType().GetMethod("WaitUntilStopped").Invoke(lHandler, null);
        }

        [Fact]
        public void CardPaymentTakenOnTheReaderIsSentToBaseAndPendingUntilAcked()
        {
            TestAndroid.Start();
            PersistentStorage.CreateDirectory();
            // Cleared before StartTaxi, so stored data from earlier runs is not loaded.
            PersistentStorage.DeleteAll("TTT");
            (TaxiDataSource lTaxi, TaxiUi lUi) = StartTaxi();

            // The amount 1250 is listed as 12.50, so amounts are held in hundredths.
            lTaxi.OnPassiveExternalCardTransaction(new Zaltelio.Devices.PassiveCardTransaction(1250, 50, 100, "A1B2", "4111111111111111", false));

            global::Comms.TransmitMessage lPayment = Sent(lTaxi).Last();
            Assert.Equal((Globals.MobileToBaseMessage.Payment, MessageSource.ChipAndPin), (lPayment.MessageId, lPayment.Source));
            Assert.Equal(1, lTaxi.ExternalCardTransactions.Count);
            Assert.True(lTaxi.ExternalCardOfflineTransactionsPending);
            // The card transactions list shows it: date and amount.
            var lColumns = lTaxi.ExternalCardTransactions[0].GetTableData();
            // The time is shown converted to local time and formatted by the locale.
            Assert.Equal(Locale.Current.ToDateTimeString(lTaxi.ExternalCardTransactions[0].Time.ToLocalTime()), lColumns[0].Value);
            Assert.EndsWith("12.50", lColumns[1].Value);

            // Base's chip and pin message, sub id 2: the payment is received.
            lTaxi.OnRxMessage(new global::Comms.Packet(new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, (byte)Globals.BaseToMobileMessage.ChipAndPinMessage, 2 }));
            // Sub id 2 of the base's chip and pin message clears the pending flag.
            Assert.False(lTaxi.ExternalCardOfflineTransactionsPending);
        }
    }
}
