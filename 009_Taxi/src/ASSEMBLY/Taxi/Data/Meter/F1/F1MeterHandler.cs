/*
 * Bytes reach the ReceiveBytes state machine from two sources: the serial port, which HandleMeter
 * polls, and a Bluetooth meter, which pushes them through BluetoothDataReceived. ReceiveBytes
 * collects one frame's unescaped data in iProcessData, answers ACK or NAK, and passes good frames
 * to ProcessMessage, which turns them into ExternalMeterCommand values for ReceivedMeterCommand.
 * Outgoing frames go through SendFrame, which keeps the last one so it can be resent on a NAK.
 * Every reply goes out through Write, whose route depends on the shared iBluetooth flag.
 * Subclasses extend HandleMeter and ProcessMessage.
 */
using System;
using System.IO;
using System.Text;

namespace Zaltelio.Taxi.Data.Meter.F1
{
    // The F1 meter on a serial port (or Bluetooth): frames of STX, data (STX, ETX, DLE, XON and XOFF sent
    // after a DLE), ETX and an LRC (the XOR of the bytes after STX up to and including ETX); each frame is
    // answered with ACK, or NAK if its LRC is wrong. The first data byte is an ExternalMeterCommands value;
    // Hired, EndTrip and FareReceived carry the fare fields of FareBuffer in ASCII digits.
    public class F1MeterHandler : ExternalMeterHandler
    {
        /// <summary>
        /// The LRC is an XOR, so it starts from zero and each counted byte is folded into it; STX
        /// is never counted.
        /// </summary>
        private const byte LrcStartValue = 0;
        private const byte KStx = 2;
        private const byte KEtx = 3;
        private const byte KDle = 16;
        private const byte KXOn = 17;
        private const byte KXOff = 19;
        /// <summary>
        /// Longest unescaped data a frame may carry; AddData drops any frame that would go past it,
        /// and iProcessData is sized to match.
        /// </summary>
        private const int KMaxMessageLength = 99;
        /// <summary>
        /// After its first send, a NAK makes the last frame go out again up to this many times;
        /// SendFrame resets the count.
        /// </summary>
        private const int KMaxRetries = 3;
        private const byte KSetExtras = (byte)'X';
        /// <summary>
        /// Width in ASCII digits of the fare and extras fields, both in received fare frames and in
        /// the extras frame sent; the distance field is KDistanceDigits wide.
        /// </summary>
        private const int KFareDigits = 8;
        private const int KDistanceDigits = 5;

        /// <summary>
        /// The receive state persists between calls, so a frame split over several reads or
        /// Bluetooth packets is still assembled.
        /// </summary>
        private ReceiveState iReceiveState = ReceiveState.WaitForSTX;
        private byte iF1LrcCalc;
        private byte[] iProcessData = new byte[KMaxMessageLength];
        private int iReceiveCount;
        private byte[] iBuffer = new byte[100];
        private bool iBluetooth;
        /// <summary>
        /// The escaped frame last sent, kept until an ACK clears it; null means there is nothing to
        /// resend on a NAK.
        /// </summary>
        private byte[] iLastFrame;
        private int iRetries;

        public F1MeterHandler()
        {
        }

        public override void BluetoothDataReceived(byte[] aData, uint aDataLength)
        {
            // Marks Bluetooth as the source, so the ACK or NAK written while handling these bytes
            // goes back over Bluetooth.
            iBluetooth = true;
            ReceiveBytes(aData, (int)aDataLength);
        }

        protected override void HandleMeter()
        {
            int count = MeterPortRead(iBuffer);
            // Replies switch back to the serial port only when it actually delivers bytes; an
            // empty read leaves them going to Bluetooth.
            if (count > 0)
            {
                iBluetooth = false;
            }
            ReceiveBytes(iBuffer, count);

            // A pending fare request is sent as a frame that holds only the FareReceived command
            // byte.
            if (iFareRequested)
            {
                iFareRequested = false;
                SendFrame(new byte[] { (byte)ExternalMeterCommands.FareReceived });
            }
            // Extras and surcharge go to the meter as one sum: extras 150 and surcharge 50 give
            // 'X' then "00000200". Both flags are cleared before sending, so a later change sets
            // them again and the sum is sent once more.
            if (iExtrasChanged || iSurchargeChanged)
            {
                iExtrasChanged = false;
                iSurchargeChanged = false;
                byte[] frame = new byte[1 + KFareDigits];
                frame[0] = KSetExtras;
                WriteDigits(frame, 1, KFareDigits, GetExtras() + GetSurcharge());
                SendFrame(frame);
            }
        }

        // Runs the received bytes through the frame state machine
        protected void ReceiveBytes(byte[] aData, int aCount)
        {
            for (int index = 0; index < aCount; index++)
            {
                byte value = aData[index];
                switch (iReceiveState)
                {
                    case ReceiveState.WaitForSTX:
                        switch ((CharValue)value)
                        {
                            // STX always starts a fresh frame: the count and LRC are reset, and
                            // STX itself is not counted.
                            case CharValue.STX:
                                iReceiveCount = 0;
                                iF1LrcCalc = LrcStartValue;
                                iReceiveState = ReceiveState.WaitForMessageData;
                                break;
                            // The meter has accepted the last frame, so nothing is left to resend.
                            case CharValue.ACK:
                                iLastFrame = null;
                                break;
                            case CharValue.NAK:
                                // The frame is resent as stored, without going through SendFrame,
                                // so the retry count keeps climbing: at most three copies follow
                                // the first send, and any further NAKs are ignored.
                                if (iLastFrame != null && iRetries++ < KMaxRetries)
                                {
                                    Write(iLastFrame);
                                }
                                break;
                        }
                        break;

                    case ReceiveState.WaitForMessageData:
                        switch (value)
                        {
                            // A bare XON or XOFF here is flow control, not data, and is left out
                            // of the LRC; as data these values arrive escaped after a DLE.
                            case KXOn:
                            case KXOff:
                                break;
                            // An STX inside a frame throws away what came before it and starts the
                            // frame again.
                            case KStx:
                                iReceiveCount = 0;
                                iF1LrcCalc = LrcStartValue;
                                break;
                            // ETX is counted in the LRC, because SendFrame counts it too.
                            case KEtx:
                                iF1LrcCalc ^= value;
                                iReceiveState = ReceiveState.WaitForLrcByte;
                                break;
                            // DLE is counted here; the escaped byte that follows it is counted in
                            // AddData.
                            case KDle:
                                iF1LrcCalc ^= value;
                                iReceiveState = ReceiveState.WaitForControlByte;
                                break;
                            default:
                                AddData(value);
                                break;
                        }
                        break;

                    case ReceiveState.WaitForControlByte:
                        switch (value)
                        {
                            // Only the five escapable values may follow DLE, and they are stored
                            // as data. Any other byte drops the frame without a NAK and waits for
                            // the next STX.
                            case KStx:
                            case KEtx:
                            case KDle:
                            case KXOn:
                            case KXOff:
                                iReceiveState = ReceiveState.WaitForMessageData;
                                AddData(value);
                                break;
                            default:
                                iReceiveState = ReceiveState.WaitForSTX;
                                break;
                        }
                        break;

                    case ReceiveState.WaitForLrcByte:
                        iReceiveState = ReceiveState.WaitForSTX;
                        // An empty frame is NAKed even when its LRC matches; the count check also
                        // ensures that ProcessMessage can read aData[0].
                        if (iF1LrcCalc == value && iReceiveCount > 0)
                        {
                            Write(new byte[] { (byte)CharValue.ACK });
                            // ProcessMessage gets the shared buffer, which the next frame
                            // overwrites, so it must finish with the data before it returns.
                            ProcessMessage(iProcessData, iReceiveCount);
                        }
                        else
                        {
                            Write(new byte[] { (byte)CharValue.NAK });
                        }
                        break;
                }
            }
        }

        // A whole frame's data with a good LRC
        protected virtual void ProcessMessage(byte[] aData, int aLength)
        {
            ExternalMeterCommand command = new ExternalMeterCommand(false);
            command.Id = (ExternalMeterCommands)aData[0];
            switch (command.Id)
            {
                // Fare frames hold the command byte, then fare and extras of KFareDigits each and
                // distance of KDistanceDigits, read into FareBuffer's ASCII fields and converted
                // through its Value properties.
                case ExternalMeterCommands.Hired:
                case ExternalMeterCommands.EndTrip:
                case ExternalMeterCommands.FareReceived:
                    FareBuffer fare = new FareBuffer();
                    int offset = 1;
                    // Suppose aLength is 10. Fare copies 8 bytes and moves the offset from 1 to 9,
                    // extras copies only 1 byte, and distance copies none because offset 17 is
                    // past the end.
                    offset = ReadField(aData, aLength, offset, fare.Fare, KFareDigits);
                    offset = ReadField(aData, aLength, offset, fare.Extras, KFareDigits);
                    ReadField(aData, aLength, offset, fare.Distance, KDistanceDigits);
                    command.Fare.SetFare(fare.FareValue);
                    command.Fare.SetExtras(fare.ExtrasValue);
                    command.Fare.SetDistance(fare.DistanceValue);
                    break;

                // Success and Failed carry no data but are still passed on.
                case ExternalMeterCommands.Success:
                case ExternalMeterCommands.Failed:
                    break;

                // Any other command id is dropped without calling ReceivedMeterCommand.
                default:
                    return;
            }
            ReceivedMeterCommand(command);
        }

        // Sends a frame and keeps it to send again on a NAK
        protected void SendFrame(byte[] aData)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                byte lrc = LrcStartValue;
                stream.WriteByte(KStx);
                // Each of the five control values is sent after a DLE, and both bytes count in the
                // LRC, as ReceiveBytes expects. Data {'X', 17} becomes STX, 'X', DLE, 17, ETX,
                // LRC, where LRC = 0x58 ^ 0x10 ^ 0x11 ^ 0x03 = 0x5A.
                foreach (byte value in aData)
                {
                    switch (value)
                    {
                        case KStx:
                        case KEtx:
                        case KDle:
                        case KXOn:
                        case KXOff:
                            stream.WriteByte(KDle);
                            lrc ^= KDle;
                            break;
                    }
                    stream.WriteByte(value);
                    lrc ^= value;
                }
                stream.WriteByte(KEtx);
                lrc ^= KEtx;
                stream.WriteByte(lrc);

                // Only the newest frame is kept: a second SendFrame before the ACK replaces it,
                // which is why a single HandleMeter pass can leave only its last frame resendable.
                iLastFrame = stream.ToArray();
                iRetries = 0;
                Write(iLastFrame);
            }
        }

        // To the meter the last data came from: the Bluetooth meter, or the serial port
        protected void Write(byte[] aData)
        {
            // The route is chosen on each write from iBluetooth, so replies go to the source that
            // last delivered bytes.
            if (iBluetooth)
            {
                TaxiDataSource.Current.BluetoothMeterWrite(aData, aData.Length);
            }
            else
            {
                MeterPortWrite(aData);
            }
        }

        protected static void WriteDigits(byte[] aFrame, int aOffset, int aDigits, uint aValue)
        {
            // The custom format of aDigits zeros pads the value to at least that width, and then
            // the last aDigits characters are taken. With 8 digits, 1234 gives "00001234" and
            // 123456789 gives "23456789".
            string text = aValue.ToString(new string('0', aDigits));
            Encoding.ASCII.GetBytes(text, text.Length - aDigits, aDigits, aFrame, aOffset);
        }

        private void AddData(byte aValue)
        {
            // Past KMaxMessageLength the frame is dropped without a NAK, and the state goes back
            // to waiting for STX.
            if (iReceiveCount < KMaxMessageLength)
            {
                iProcessData[iReceiveCount++] = aValue;
                iF1LrcCalc ^= aValue;
            }
            else
            {
                iReceiveState = ReceiveState.WaitForSTX;
            }
        }

        private static int ReadField(byte[] aData, int aLength, int aOffset, byte[] aField, int aDigits)
        {
            // Copies whatever is left of the field, or nothing once the data has run out. The
            // returned offset always advances by the full width, so the fields that follow keep
            // their positions.
            int count = Math.Max(0, Math.Min(aDigits, aLength - aOffset));
            Buffer.BlockCopy(aData, aOffset, aField, 0, count);
            return aOffset + aDigits;
        }

        private enum ReceiveState
        {
            WaitForSTX = 1,
            WaitForControlByte = 3,
            WaitForLrcByte = 4,
            WaitForMessageData = 5,
        }
    }
}
