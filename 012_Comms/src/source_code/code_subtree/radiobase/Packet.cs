/*
 * Represents a message as a fixed header plus payload. The system id, mdt id and length are
 * big-endian 16-bit fields, and attempts and control are single bytes. The constructor parses
 * received bytes and takes everything past the configured header size as payload. ToByteArray
 * rebuilds the same layout, zeroing the bytes between offset 8 and the header size.
 */
using System;
using Zaltelio.Parameters;

namespace Comms
{
  public struct Packet
  {
    public enum HeaderControlBits : byte
    {
      Ack           = 0x01,
      Broadcast     = 0x02,
      AckReceived   = 0x04,
      AutoPlot      = 0x08,
      ForceChCh     = 0x10,
      BroadcastToGroup = 0x40
    }

    public struct Header
    {
      public UInt16 sysId;
      public UInt16 mdtId;
      public byte   attempts;
      public byte   control;
      public UInt16 length;
    }

    public Header header;
    public Byte[] data;

    public bool IsAckRequired
    {
      get { return ((header.control & (int)HeaderControlBits.Ack) != 0); }
    }

    public Packet(byte [] aData)
    {
      // Input needs at least 8 bytes and the configured header size must be at least 8;
      // header.length is copied as received and not checked against the payload size.
      int mbhs = Configuration.Current.Comm.MessageSystemHeaderSize;
      header.sysId   = (UInt16)((aData[0] << 8) + aData[1]);
      header.mdtId   = (UInt16)((aData[2] << 8) + aData[3]);
      header.attempts= aData[4];
      header.control = aData[5];
      header.length  = (UInt16)((aData[6] << 8) + aData[7]);

      // E.g. a header size of 12 and 20 input bytes give an 8-byte payload; 12 or fewer give an
      // empty payload, never null.
      if (aData.Length > mbhs)
      {
        int size = (aData.Length - mbhs);
        data = new byte[size];
        System.Buffer.BlockCopy(aData, mbhs, data, 0, size);
      }
      else
      {
        data = new byte[0];
      }
    }

    public byte[] ToByteArray()
    {
      int mbhs = Configuration.Current.Comm.MessageSystemHeaderSize;
      // A null payload yields a header-only array, the same size as an ack.
      byte[] result = new byte[mbhs + (data != null? data.Length : 0)];

      result[0] = Convert.ToByte(header.sysId >> 8);
      result[1] = Convert.ToByte(header.sysId & 0xff);
      result[2] = Convert.ToByte(header.mdtId >> 8);
      result[3] = Convert.ToByte(header.mdtId & 0xff);
      result[4] = header.attempts;
      result[5] = header.control;
      result[6] = Convert.ToByte(header.length >> 8);
      result[7] = Convert.ToByte(header.length & 0xff);

      for (int i=8; i<mbhs; i++)
      {
        result[i] = 0;
      }

      if (data != null)
      {
        data.CopyTo(result, mbhs);
      }
      return result;
    }

    /// <summary>
    /// True if either broadcast bit is set, without the group-id matching that RxPacketHandler
    /// applies.
    /// </summary>
    public bool IsBroadcast()
    {
      var typeByte = (byte)HeaderControlBits.Broadcast | (byte)HeaderControlBits.BroadcastToGroup;

      return (header.control & typeByte) != 0;
    }
  }
}
