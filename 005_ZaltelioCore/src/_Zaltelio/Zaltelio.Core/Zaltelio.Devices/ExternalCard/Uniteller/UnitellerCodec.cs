/*
 * Frames outgoing messages and decodes incoming bytes for the terminal's serial link. Encode wraps
 * text as DLE STX, the data bytes, DLE ETX, and an LRC that is the XOR of the data bytes. Decode
 * is fed one byte at a time by the transport and returns the state after that byte. A frame is
 * complete when it returns MessageOK, after which GetMessage gives the frame's text. Outside a
 * frame, the single control bytes EOT, ENQ, ACK and NAK are reported as states of their own.
 */
using System.Collections.Generic;
using System.Text;

#nullable enable

namespace Zaltelio.Devices
{
   internal class UnitellerCodec
   {
      public enum State
      {
         AwaitDLE,
         ExpectSTX,
         Data,
         ExpectETX,
         LRC,
         MessageOK,
         MessageBad,
         Eot,
         Enq,
         Ack,
         Nak
      }

      private const byte STX = 0x02;
      private const byte ETX = 0x03;
      private const byte EOT = 0x04;
      private const byte ENQ = 0x05;
      private const byte ACK = 0x06;
      private const byte DLE = 0x10;
      private const byte NAK = 0x15;

      public static readonly byte[] AckMsg = { ACK };
      public static readonly byte[] NakMsg = { NAK };
      public static readonly byte[] EnqMsg = { ENQ };
      public static readonly byte[] EotMsg = { EOT };

      private State iState;
      private List<byte> iMessage = new List<byte>();
      private byte iLrc;

      /// <summary>
      /// Example: "30" gives 10 02 33 30 10 03 03, where the last byte is 0x33 XOR 0x30. Each
      /// character is cast to a byte, keeping only its low eight bits.
      /// </summary>
      public static byte[] Encode(string aMessage)
      {
         List<byte> bytes = new List<byte>();
         byte lrc = 0;

         bytes.Add(DLE);
         bytes.Add(STX);

         foreach (var c in aMessage)
         {
            byte b = (byte)c;
            bytes.Add(b);
            lrc ^= b;
         }

         bytes.Add(DLE);
         bytes.Add(ETX);
         bytes.Add(lrc);

         return bytes.ToArray();
      }

      public void Reset()
      {
         iMessage.Clear();
         iState = State.AwaitDLE;
      }

      public State Decode(byte aByte)
      {
         switch (iState)
         {
            case State.ExpectSTX:
               iState = (STX == aByte) ? State.Data : State.AwaitDLE;
               break;

            case State.Data:
               // There is no escaping: any DLE inside the data ends it, so message bytes cannot
               // include DLE.
               if (DLE == aByte)
               {
                  iState = State.ExpectETX;
               }
               else
               {
                  iMessage.Add(aByte);
                  iLrc ^= aByte;
               }
               break;

            case State.ExpectETX:
               iState = (ETX == aByte) ? State.LRC : State.MessageBad;
               break;

            case State.LRC:
               iState = (iLrc == aByte) ? State.MessageOK : State.MessageBad;
               break;

            // Covers every finished or idle state. DLE starts a new frame and resets the message
            // and the LRC. The four control bytes switch to their own states. Any other byte
            // returns the state unchanged.
            default:
               switch (aByte)
               {
                  case DLE:
                     iMessage.Clear();
                     iLrc = 0;
                     iState = State.ExpectSTX;
                     break;

                  case EOT:
                     iState = State.Eot;
                     break;

                  case ENQ:
                     iState = State.Enq;
                     break;

                  case ACK:
                     iState = State.Ack;
                     break;

                  case NAK:
                     iState = State.Nak;
                     break;
               }
               break;
         }

         return iState;
      }

      public string GetMessage()
      {
         byte[] temp = iMessage.ToArray();
         // Bytes above 0x7F come back as '?' under ASCII decoding.
         return System.Text.Encoding.ASCII.GetString(temp, 0, temp.Length);
      }

      private static byte NybbleToHex(int aNybble)
      {
         return (byte)((aNybble < 10) ? aNybble + '0' : aNybble + 'A');
      }
   }
}
