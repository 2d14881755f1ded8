/*
 * Builds the outgoing packet bytes once, at construction. The header uses the Packet layout filled
 * from the configured ids, followed by the message id byte and the optional data. The length field
 * counts the message id plus the data.
 */
using System;
using Zaltelio.Parameters;

namespace Comms
{
  public class TransmitMessage
  {
    Globals.MobileToBaseMessage iMessageId;
    byte            iRetryAttempts;
    MessageSource   iSource;
    byte[] iTxPacket;

    public Globals.MobileToBaseMessage MessageId
    {
      get {return iMessageId;}
    }

    public byte RetryAttempts
    {
      get {return iRetryAttempts;}
    }

    public MessageSource Source
    {
      get {return iSource;}
    }

    public byte[] Packet
    {
      get {return iTxPacket;}
    }

    public TransmitMessage(Globals.MobileToBaseMessage aMessageId, byte aRetryAttempts, byte aControlByte, byte[] aData, MessageSource aSource)
    {
      iMessageId = aMessageId;
      // RetryAttempts keeps the low three bits and the header attempts byte gets the upper five;
      // e.g. 0x2B gives RetryAttempts 3 and header byte 0x28.
      iRetryAttempts = (byte)(aRetryAttempts & 0x07);
      iSource = aSource;
      // E.g. 10 data bytes give a length of 11; null data gives 1.
      int txMsgLen = 1 + ((aData!= null) ? aData.Length : 0);

      int mbhs = Configuration.Current.Comm.MessageSystemHeaderSize;

      UInt16 sysId   = Configuration.Current.Identity.SystemId;
      UInt16 mdtId   = Configuration.Current.Identity.MdtId;

      byte attempts = (byte)(aRetryAttempts & 0xf8);

      // Create Transmit Packet
      iTxPacket = new byte[mbhs + txMsgLen];

      // Gprs Specific
      iTxPacket[0] = Convert.ToByte(sysId >> 8);
      iTxPacket[1] = Convert.ToByte(sysId & 0xff);
      iTxPacket[2] = Convert.ToByte(mdtId >> 8);
      iTxPacket[3] = Convert.ToByte(mdtId & 0xff);
      iTxPacket[4] = attempts;
      iTxPacket[5] = aControlByte;
      iTxPacket[6] = Convert.ToByte(txMsgLen >> 8);
      iTxPacket[7] = Convert.ToByte(txMsgLen & 0xff);

      for(int i=8; i<mbhs; i++)
      {
        iTxPacket[i] = 0;
      }

      // Common
      iTxPacket[mbhs] = (byte)aMessageId;

      if (aData != null)
      {
        // Data begins right after the message id byte, at offset mbhs + 1.
        System.Buffer.BlockCopy(aData, 0, iTxPacket, mbhs+1, aData.Length);
      }
    }

  }
}
