/*
 * Filters and dispatches decoded packets for one system id and mdt id. Handle parses the bytes,
 * drops packets from another system, and lets Disambiguation act on the rest before telling the
 * observer that system data arrived. Zero-length packets addressed to this unit are acks. Other
 * packets addressed here may carry an implied ack and set the group id from the attempts byte.
 * Packets addressed here or matching a broadcast rule are acked through the observer or, when no
 * ack is sent, passed to the connection.
 */
using System;
using Zaltelio.Parameters;

namespace Comms
{
  public class RxPacketHandler
  {
    #region Constructor

    public RxPacketHandler(Globals.CommsChannelType aChannelType, UInt16 aSystemId, UInt16 aMdtId, 
      BaseConnection aConnection, IBaseConnectionObserver aConnectionObserver)
    {
      iChannelType        = aChannelType;
      iSystemId           = aSystemId;
      iMdtId              = aMdtId;
      iConnection         = aConnection;
      iConnectionObserver = aConnectionObserver;
    }

    #endregion

    #region Public

    /// <summary>
    /// Packet parsing reads 8 header bytes, so shorter input throws out of Handle.
    /// </summary>
    public void Handle(byte[] msg)
    {
      // Create Packet from message
      Packet receivedPacket = new Packet(msg);

      // Check if the message is addressed to this system
      if (receivedPacket.header.sysId == iSystemId)
      {
        // Interogate packet to determine action
        Disambiguation(receivedPacket);
        // Raised for every packet with a matching system id, even those not addressed to this mdt.
        iConnectionObserver.OnSystemDataReceived(iChannelType);
      }
    }

    #endregion

    #region Private
    private void Disambiguation(Packet packet)
    {
      // Is the packet addressed to us?
      bool isAddressedToUs = (packet.header.mdtId == iMdtId);

      // packet is an ack (has length of zero)
      if (packet.header.length == 0)
      {
        if(isAddressedToUs)
        {
          iConnection.AckReceived();
        }
      }
      else
      {
        if(isAddressedToUs)
        {
          if(IsImpliedAck(packet))
          {
            iConnection.AckReceived();
          }
          // The attempts byte of a packet to this unit sets the group that IsBroadcast matches;
          // until then it is 0xFF.
          iGroupId = packet.header.attempts;
        }

        if(isAddressedToUs || IsBroadcast(packet))
        {
          bool ackSent = false;
          if(packet.IsAckRequired)
          {
            ackSent = iConnectionObserver.BuildAndSendAck(ref packet, iConnection);
          }

          // Data is passed on only when no ack went out, that is when none was required or
          // BuildAndSendAck returned false.
          if(!ackSent)
          {
            iConnection.ReceivedData(packet);
          }
        }
      }
    }

    /// <summary>
    /// Example rules: group 5 accepts 0xFFFF, 0xFF05 and 0xFE05, while group 0 accepts every 0xFFxx
    /// and 0xFE00.
    /// </summary>
    private bool IsBroadcast(Packet aPacket)
    {
      if ((aPacket.header.control & (int)Packet.HeaderControlBits.Broadcast) != 0)
      {
        return true;
      }
      
      if ((aPacket.header.control & (int)Packet.HeaderControlBits.BroadcastToGroup) != 0)
      {
        if(aPacket.header.mdtId == 0xFFFF) 
        {
          return true;
        }

        if(aPacket.header.mdtId == (0xFF00 | iGroupId)) 
        {
          return true;
        }
        
        if((aPacket.header.mdtId & 0xFF00) == 0xFF00 && iGroupId == 0)
        {
          return true;
        }

        if(aPacket.header.mdtId == (0xFE00 | iGroupId)) 
        {
          return true;
        }
      }
      
      return false;
    }

    private bool IsImpliedAck(Packet aPacket)
    {
      return ((aPacket.header.control & (int)Packet.HeaderControlBits.AckReceived) != 0);
    }

    #endregion

    Globals.CommsChannelType  iChannelType;
    UInt16                    iSystemId;
    UInt16                    iMdtId;
    BaseConnection            iConnection;
    IBaseConnectionObserver   iConnectionObserver;
    byte                      iGroupId = 0xFF;
  }
}
