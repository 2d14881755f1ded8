/*
 * Parses the text command protocol used to program the terminal and maps each command onto reads
 * and writes of the inherited parameter, zone, zone point, driver message, channel and security
 * stores. A subclass supplies the transport: it calls Start, feeds each received string to
 * HandleProgramStringReceived, and overrides SendACK, SendNAK and SendMdtResponse to reply. When a
 * handled string reports the end of programming, the subclass calls FinishedProgramming, which
 * sets iStop so its loop exits; otherwise it calls OnProgramFailed. The flags below are shared
 * with subclasses.
 */
using System;
using System.Collections.Generic;
using Zaltelio.Core.Threading;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data.Zones;
using Zaltelio.Taxi.Data.DriverMessages;
using Zaltelio.Taxi.Data.ZoneLocating;
using Zaltelio.Taxi.Data.ZoneChannels;
using Zaltelio.Metrology;
using global::Comms;

namespace Zaltelio.Taxi.Data.Parameters
{
    public class Programmer : ProgrammerBase
    {
        #region Data Members

        private const int MaxProgramLineLength = 100;

        /// <summary>
        /// ASCII ACK and NAK control bytes that subclasses send as one-byte replies.
        /// </summary>
        protected const byte Ack = 0x06;
        protected const byte Nak = 0x15;

        public delegate void OnProgramStartedDelegate();
        public delegate void OnProgramFailedDelegate();
        public delegate void OnProgrammingCompleteDelegate();

        public event OnProgramStartedDelegate ProgramStarted;
        public event OnProgramFailedDelegate ProgramFailed;
        public event OnProgrammingCompleteDelegate ProgrammingComplete;

        /// <summary>
        /// Written through ValidToRead and by FinishedProgramming; WakeUp answers MDTPVMP when it
        /// is true and MDTPVMN when it is false.
        /// </summary>
        private bool iValidToRead;
        /// <summary>
        /// Chosen by the subclass before Start, which passes it to Init; Save passes it on as well.
        /// </summary>
        protected bool iUpdate;
        /// <summary>
        /// Polled by the subclass read loops; set by Stop, and so also by FinishedProgramming.
        /// </summary>
        protected bool iStop;
        /// <summary>
        /// Until this is true, only MDTPE and MDTPR are acted on; every other string is ignored and
        /// gets no ACK.
        /// </summary>
        protected bool iEnableStringReceived;
        /// <summary>
        /// Cleared by Start and set by FinishedProgramming; subclass threads check it on exit to
        /// decide whether to raise ProgramFailed.
        /// </summary>
        protected bool iProgramComplete;

        #endregion


        #region Code

        public bool ValidToRead
        {
            set
            {
                this.iValidToRead = value;
            }
        }


        public Programmer()
        {
        }


        /// <summary>
        /// Only raises the flag; the worker loop ends the next time it checks.
        /// </summary>
        public void Stop()
        {
            this.iStop = true;
        }


        /// <summary>
        /// Init runs with the current iUpdate, so a subclass must set that flag before calling
        /// this.
        /// </summary>
        public virtual void Start()
        {
            this.Init(this.iUpdate);
            this.iProgramComplete = false;
        }


        public void Save()
        {
            this.Save(this.iUpdate);
        }


        /// <summary>
        /// Sent in reply to MDTPR, before ProgramStarted is raised.
        /// </summary>
        protected virtual void WakeUp()
        {
            if (this.iValidToRead)
            {
                this.SendMdtResponse("MDTPVMP");
            }
            else
            {
                this.SendMdtResponse("MDTPVMN");
            }
        }


        /// <summary>
        /// These three reply methods do nothing here, so the base class processes commands without
        /// answering; subclasses override them with a real channel.
        /// </summary>
        protected virtual void SendACK()
        {
        }


        protected virtual void SendNAK()
        {
        }


        protected virtual void SendMdtResponse(string aResponse)
        {
        }


        /// <summary>
        /// Returns true only for a write command whose type letter is S, which marks the end of a
        /// program; the caller then calls FinishedProgramming. Every other command returns false.
        /// </summary>
        protected bool HandleProgramStringReceived(string aRxString)
        {
            bool ret = false;

            if (aRxString == "MDTPE")
            {
                // MDTPE enables command handling and is echoed back unchanged.
                this.iEnableStringReceived = true;
                this.SendMdtResponse("MDTPE");
            }
            else if (aRxString == "MDTPR")
            {
                this.WakeUp();
                this.OnProgramStarted();
            }
            else if (this.iEnableStringReceived)
            {
                // valueIndex is where the R or W command letter sits, and paramIndex is where the
                // data after it starts. id stays 0 for extended zone points, which carry their own
                // zone and vertex in the data.
                byte valueIndex = 0;
                byte paramIndex = 0;
                uint id = 0;

                // For E:012:03W..., the prefix, three zone digits, a colon and two vertex digits
                // put the command letter at index 8; the data passed on starts at index 2 with
                // 012:03.
                if (aRxString[0] == 'E') //Extended Zone Point
                {
                    valueIndex = 8;
                    paramIndex = 2; //after E followed by ':'
                }
                else 
                {
                    //Older programs can have a zone point programmed as C023X.

                    if (Char.IsDigit(aRxString[4]))
                    {
                        // Four-digit id, as in C0231W...: the command letter is at 5 and the data
                        // starts at 6.
                        valueIndex = 5;
                        paramIndex = 6; //after C
                    }
                    else
                    {
                        // Three-digit id, as in P012W5: the command letter is at 4 and the data
                        // starts at 5, so WriteParameter gets id 12 and value 5.
                        valueIndex = 4;
                        paramIndex = 5; //after C
                    }

                    // Takes the digits between the type letter and the command letter. A
                    // non-numeric id makes UInt32.Parse throw out of this method, and any non-E
                    // string needs at least five characters for the check at index 4.
                    id = UInt32.Parse(aRxString.Substring(1, valueIndex - 1));
                }

                // Command letters other than R and W, and type letters with no case below, do
                // nothing but still get an ACK.
                switch (aRxString[valueIndex])
                {
                    case 'R':
                        {
                            switch (aRxString[0])
                            {
                                case 'A':
                                    this.ReadAutoChCh((ushort)id);
                                    break;

                                case 'C':
                                    this.ReadZonePoint((ushort)id);
                                    break;

                                case 'D':
                                    this.ReadDriverMessage((ushort)id);
                                    break;

                                case 'E':
                                    this.ReadExtendedZonePoint(aRxString.Substring(paramIndex, aRxString.Length - paramIndex));
                                    break;

                                case 'H':
                                    this.ReadSecuritySettings((ushort)id);
                                    break;

                                case 'L':
                                    this.ReadLine((ushort)id);
                                    break;

                                case 'P':
                                    this.ReadParameter((ushort)id);
                                    break;

                                case 'Z':
                                    this.ReadZone((ushort)id);
                                    break;
                            }
                        }
                        break;

                    case 'W':
                        {
                            switch (aRxString[0])
                            {
                                case 'A':
                                    this.WriteAutoChCh((ushort)id, aRxString.Substring(paramIndex, aRxString.Length - paramIndex));
                                    break;

                                case 'C':
                                    this.WriteZonePoint((ushort)id, aRxString.Substring(paramIndex, aRxString.Length - paramIndex));
                                    break;

                                case 'D':
                                    this.WriteDriverMessage((ushort)id, aRxString.Substring(paramIndex, aRxString.Length - paramIndex));
                                    break;

                                case 'E':
                                    this.WriteExtendedZonePoint(aRxString.Substring(paramIndex, aRxString.Length - paramIndex));
                                    break;

                                case 'H':
                                    this.WriteSecuritySettings((ushort)id, aRxString.Substring(paramIndex, aRxString.Length - paramIndex));
                                    break;

                                case 'P':
                                    this.WriteParameter((ushort)id, aRxString.Substring(paramIndex, aRxString.Length - paramIndex));
                                    break;

                                // End-of-program marker; nothing is written.
                                case 'S':
                                    ret = true;
                                    break;

                                case 'Z':
                                    this.WriteZone((ushort)id, aRxString.Substring(paramIndex, aRxString.Length - paramIndex));
                                    break;
                            }
                        }
                        break;

                }

                // An ACK follows every enabled command, including reads that already sent a reply,
                // writes whose parser found nothing to store, and a WriteZone that has just sent
                // NAK.
                this.SendACK();
            }

            return ret;
        }


        /// <summary>
        /// The polygons are sorted before listeners of ProgrammingComplete run. iStop is set before
        /// Cleanup, so the caller's read loop ends after this returns.
        /// </summary>
        protected void FinishedProgramming()
        {
            this.iZonePolygons.Sort();

            if (this.ProgrammingComplete != null)
            {
                this.ProgrammingComplete();
            }

            this.iProgramComplete = true;
            this.iValidToRead = true;

            this.Stop();
            this.Cleanup();

        }


        protected void OnProgramStarted()
        {
            if (this.ProgramStarted != null)
            {
                this.ProgramStarted();
            }
        }


        /// <summary>
        /// Cleanup runs only after listeners have been told.
        /// </summary>
        protected void OnProgramFailed()
        {
            if (this.ProgramFailed != null)
            {
                this.ProgramFailed();
            }

            this.Cleanup();
        }


        /// <summary>
        /// Replies P&lt;id&gt;V&lt;value&gt; with the id padded to three digits, e.g. P012V5; a
        /// parameter that does not exist reports V0.
        /// </summary>
        private void ReadParameter(ushort aId)
        {
            string resp = string.Empty;

            Zaltelio.Parameters.Parameter session = this.iParameters.GetParameter(aId);

            if (session != null)
            {
                resp = string.Format("P{0:000}V{1}", aId, session.GetValueString());
            }
            else
            {
                resp = string.Format("P{0:000}V0", aId);
            }

            this.SendMdtResponse(resp);
        }


        /// <summary>
        /// Same reply layout with H, carrying the stored security value as a string.
        /// </summary>
        private void ReadSecuritySettings(ushort aId)
        {
            string value = this.iDeviceSecurity.Get(aId);
            string resp = string.Format("H{0:000}V{1}", aId, value);
            this.SendMdtResponse(resp);
        }

        /// <summary>
        /// The reply carries the padded id with an empty value.
        /// </summary>
        private void ReadLine(ushort aId)
        {
            string resp = string.Format("L{0:000}V", aId);
            this.SendMdtResponse(resp);
        }


        /// <summary>
        /// Splits at the first colon, e.g. 20:Please wait gives 20 and Please wait, matching the
        /// layout ReadDriverMessage emits. No colon, or a colon at position 0, writes nothing.
        /// Exceptions are swallowed.
        /// </summary>
        private void WriteDriverMessage(ushort aId, string aMessage)
        {
            try
            {
                int index = aMessage.IndexOf(':');

                if (index > 0)
                {
                    string response = aMessage.Substring(0, index);
                    string code = aMessage.Substring(index + 1);
                    this.WriteDriverMessage(aId, response, code);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Reply is D&lt;id&gt;V&lt;max response length&gt;:&lt;message&gt;, or D&lt;id&gt;V0 when
        /// no message has that id.
        /// </summary>
        private void ReadDriverMessage(ushort aId)
        {
            string resp = string.Empty;

            DriverMessageDataRow driverMessage = this.iDriverMessages.GetDriverMessage((short)aId);

            if (driverMessage != null)
            {
                resp = string.Format("D{0:000}V{1}:{2}", aId, driverMessage.MaxResponseLength, driverMessage.Message);
            }
            else
            {
                resp = string.Format("D{0:000}V0", aId);
            }

            this.SendMdtResponse(resp);
        }

        
        /// <summary>
        /// The value is N plus a one-digit point count or E plus a two-digit count, then the zone
        /// name. N5Main gives count 5 and name Main, and E12Main gives count 12. Any other first
        /// letter sends NAK and writes nothing.
        /// </summary>
        private void WriteZone(ushort aId, string aValue)
        {
            try
            {
                int index = 0;
                string numberOfPoints = string.Empty;

                if (aValue[index] == 'N')
                {
                    index++;
                    numberOfPoints = aValue.Substring(index, 1);
                }
                else if (aValue[index] == 'E')
                {
                    index++;
                    numberOfPoints = aValue.Substring(index, 2);
                }
                else
                {
                    this.SendNAK();
                    return;
                }

                // Skips past the count digits so the rest of the string is the name.
                index += numberOfPoints.Length;
                string name = aValue.Substring(index);
                this.WriteZone(aId, name, numberOfPoints);
            }
            catch
            {
            }
        }


        /// <summary>
        /// Mirrors WriteZone: counts above 9 use the E form, so a 12-point zone with id 3 reads
        /// back as Z003VE12 followed by its name.
        /// </summary>
        private void ReadZone(ushort aId)
        {
            string resp = string.Empty;

            ZoneDataRow zone = this.iZones.GetZone((short)aId);

            if (zone != null)
            {
                resp = string.Format("Z{0:000}V{1}{2}{3}", aId, zone.NumberOfPoints > 9 ? 'E' : 'N', zone.NumberOfPoints, zone.Name);
            }
            else
            {
                resp = string.Format("Z{0:000}VN0", aId);
            }

            this.SendMdtResponse(resp);
        }


        /// <summary>
        /// The id packs zone and vertex: 231 is zone 23, vertex 1, so this form holds vertices 0 to
        /// 9 only. The data needs X, Y and A in that order: X123Y456A02 gives X 123, Y 456 and
        /// attribute 02. The base call takes Y before X.
        /// </summary>
        private void WriteZonePoint(ushort aId, string aValue)
        {
            try
            {
                ushort zoneNo = (ushort)(aId/10);
                byte vertex = (byte)(aId%10);

                int xIndex = aValue.IndexOf('X') + 1;
                int yIndex = aValue.IndexOf('Y') + 1;
                int attIndex = aValue.IndexOf('A') + 1;

                // If any marker is missing, nothing is written; markers out of order make
                // Substring throw, and the exception is swallowed.
                if (yIndex > 0 && xIndex > 0 && attIndex > 0)
                {
                    string X = aValue.Substring(xIndex, yIndex - 1 - xIndex);
                    string Y = aValue.Substring(yIndex, attIndex - 1 - yIndex);
                    string attribute = aValue.Substring(attIndex, aValue.Length - attIndex);
                    this.WriteZonePoint(zoneNo, vertex.ToString(), Y, X, attribute);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Splits the id the same way; the reply lists Y before X, e.g. C0231VY456X123A02, and an
        /// unknown point reads as zeros.
        /// </summary>
        private void ReadZonePoint(ushort aId)
        {
            string resp = string.Empty;

            short zoneNo = (short)(aId / 10);
            byte vertex = (byte)(aId % 10);
            
            ZonePoint point = this.iZonePolygons.GetZonePoint(zoneNo, vertex);

            if (point != null)
            {
                resp = string.Format("C{0:0000}VY{1}X{2}A{3:00}", aId, point.Y, point.X, point.Attribute);
            }
            else
            {
                resp = string.Format("C{0:0000}VY0X0A00", aId);
            }

            this.SendMdtResponse(resp);
        }
 

        /// <summary>
        /// Data is the zone number, a colon and a two-digit vertex, then the X, Y and A fields. For
        /// example, 012:03WX1Y2A00 yields zone 12, vertex 03, X 1, Y 2 and attribute 00. Here the
        /// zone number is bounded only by UInt16.Parse, and vertices take two digits.
        /// </summary>
        private void WriteExtendedZonePoint(string aValue)
        {
            try
            {
                int zoneNoIndex = aValue.IndexOf(':') + 1;
                int xIndex = aValue.IndexOf('X') + 1;
                int yIndex = aValue.IndexOf('Y') + 1;
                int attIndex = aValue.IndexOf('A') + 1;

                if (zoneNoIndex > 0 && yIndex > 0 && xIndex > 0 && attIndex > 0)
                {
                    string zoneNo = aValue.Substring(0, zoneNoIndex - 1);
                    string vertex = aValue.Substring(zoneNoIndex, 2);
                    string X = aValue.Substring(xIndex, yIndex - 1 - xIndex);
                    string Y = aValue.Substring(yIndex, attIndex - 1 - yIndex);
                    string attribute = aValue.Substring(attIndex, aValue.Length - attIndex);
                    this.WriteZonePoint(UInt16.Parse(zoneNo), vertex, Y, X, attribute);
                }
            }
            catch
            {
            }
        }

 




        /// <summary>
        /// Parses the zone and two-digit vertex, e.g. from 012:03R, and replies
        /// E:012:03VX&lt;x&gt;Y&lt;y&gt;A&lt;att&gt;, listing X before Y unlike ReadZonePoint. A
        /// missing point reports zeros, and data with no colon gets no reply.
        /// </summary>
        private void ReadExtendedZonePoint(string aValue)
        {
            try
            {
                string resp = string.Empty;

                int zoneNoIndex = aValue.IndexOf(':');

                if (zoneNoIndex != -1)
                {
                    string zoneNoStr = aValue.Substring(0, zoneNoIndex);
                    string vertexStr = aValue.Substring(zoneNoIndex + 1, 2);

                    short zoneNo = Int16.Parse(zoneNoStr);
                    byte vertex = Byte.Parse(vertexStr);

                    ZonePoint point = this.iZonePolygons.GetZonePoint(zoneNo, vertex);

                    if (point != null)
                    {
                        resp = string.Format("E:{0:000}:{1:00}VX{2}Y{3}A{4:00}", zoneNo, vertex, point.X, point.Y, point.Attribute);
                    }
                    else
                    {
                        resp = string.Format("E:{0:000}:{1:00}VX0Y0A00", zoneNo, vertex);
                    }

                    this.SendMdtResponse(resp);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Data holds V, D, S and T fields in that order, optionally followed by X and a comma
        /// list. V1D2S3T4X5,6 puts 1, 2, 3, 4, 5 and 6 in the list passed to the base. Each marker
        /// is found by its first occurrence, so no value may contain a later marker letter.
        /// </summary>
        private void WriteAutoChCh(ushort aId, string aValue)
        {
            try
            {
                int vendCodeIndex = aValue.IndexOf('V') + 1;
                int dataChIndex = aValue.IndexOf('D') + 1;
                int secVendCodeIndex = aValue.IndexOf('S') + 1;
                int destChIndex = aValue.IndexOf('T') + 1;
                int extendedIndex = aValue.IndexOf('X') + 1;
                // One past the end, so the T field length end - 1 - destChIndex reaches the end of
                // the string when no X section follows; with X, it stops just before the X.
                int end = aValue.Length + 1;

                if (extendedIndex > 0)
                {
                    end = extendedIndex;
                }

                if (vendCodeIndex > 0 && dataChIndex > 0 && secVendCodeIndex > 0 && destChIndex > 0)
                {
                    List<string> autoChChInfo = new List<string>();

                    autoChChInfo.Add(aValue.Substring(vendCodeIndex, dataChIndex - 1 - vendCodeIndex));
                    autoChChInfo.Add(aValue.Substring(dataChIndex, secVendCodeIndex - 1 - dataChIndex));
                    autoChChInfo.Add(aValue.Substring(secVendCodeIndex, destChIndex - 1 - secVendCodeIndex));
                    autoChChInfo.Add(aValue.Substring(destChIndex, end - 1 - destChIndex));

                    if (extendedIndex > 0)
                    {
                        string extInfo = aValue.Substring(extendedIndex, aValue.Length - extendedIndex);
                        string[] extInfoItems = extInfo.Split(',');

                        foreach (string item in extInfoItems)
                        {
                            autoChChInfo.Add(item);
                        }
                    }

                    base.WriteAutoChCh(aId, autoChChInfo);
                }
            }
            catch
            {
            }
        }


        /// <summary>
        /// Reply is A&lt;id&gt;VV&lt;voice channel&gt; followed by the data channel program string;
        /// an unknown id reports each field as 0.
        /// </summary>
        private void ReadAutoChCh(ushort aId)
        {
            string resp = string.Empty;

            ZoneChannels.ZoneChannels info = this.iAutoChChInfo.GetZoneChannelInfo((short)aId);

            if (info != null)
            {
                resp = string.Format("A{0:000}VV{1}{2}", aId, info.VoiceChannel, info.DataChannelsProgramString);
            }
            else
            {
                resp = string.Format("A{0:000}VV0D0S0T0", aId);
            }

            this.SendMdtResponse(resp);
        }

        #endregion
    }
}
