/*
 * Sends and receives UDP datagrams to one of up to two configured central endpoints, keeping the
 * socket bound to the modem adapter's current IP address. Start builds the endpoint list and
 * starts a one-second timer. Each tick drains queued datagrams and raises MessageReceived with a
 * copy of each one. Send queues an asynchronous send to the selected endpoint. Whenever the
 * adapter address differs from the last bound one, MaintainGprsSocketBind recreates and rebinds
 * the socket, stepping the local port after each attempt. One lock guards the socket, endpoint
 * list and indexes, which callers, timer ticks and send callbacks all share.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;

using Zaltelio.Core.Threading;
using Zaltelio.Parameters;
using Zaltelio.OperatingSystems;
using Zaltelio.Debug;
using Zaltelio.Devices;

namespace Comms
{
  /// <summary>
  /// Handles receiving and sending base messages via the conventional GPRS UDP port
  /// </summary>
  /// <remarks>
  /// The concept of a connection and handshaking is irrelevant for UDP. However this class
  /// ensures that UDP packets are sent to and from the correct places. This is achieved by
  /// capturing and using the local address assigned by the service provider. Then when:
  /// - the modem is dropped and reconnected a new address will have been issued and this class
  ///   ensures the socket is 'bound' to that new address.
  /// - this mobile is off and then back on a new address will be issued and the socket bind
  ///   address will be updated appropriately.
  /// </remarks>
  internal class UdpTransceiver
  {
    public event GprsMessageReceivedDelegate MessageReceived;

    public string CentralAddress
    {
      // Empty until SetCentralConnection has selected an endpoint.
      get {return iRemoteIpEndPoint != null ? iRemoteIpEndPoint.Address.ToString() : string.Empty;}
    }

    public UdpTransceiver()
    {
      iLogger.Open(@"\UdpTransceiver.log");

      iCentralConnections = new List<IPEndPoint>();
      iRxBuffer      = new Byte[RxBufferSize];
      iBoundAddress  = string.Empty;
      // Starting local port; MaintainGprsSocketBind increments it after every bind attempt,
      // successful or not.
      iBoundPort     = Configuration.Current.Comm.GprsRxPort;
    }

    /// <summary>
    /// Set true after each successful bind and cleared only through this setter, so it tells a
    /// caller that the local address or port changed since it last reset the flag.
    /// </summary>
    public bool LocalEndPointChanged 
    {
      get {return iLocalEndPointChanged;}
      set {iLocalEndPointChanged = value;}
    }

    /// <summary>
    /// Returns whether a socket exists once the endpoint list is rebuilt; the receive timer is
    /// started even when this is false, so a socket created later by OnModemConnected is still
    /// polled.
    /// </summary>
    public bool Start()
    {
      UpdateCentralConnections();

      iReceiveTimer = OpSystem.Current.CreateUiTimer(ReceiveTimer_Tick, 1000);
      iReceiveTimer.Enabled = true;

      lock (iSocketLock)
      {
        return iSocket != null;
      }
    }

    public void Stop()
    {
      // The timer is disposed before the socket is closed, so no later tick polls a closed socket.
      DisposeUtils.DisposeIfNotNull(ref iReceiveTimer);

      this.CloseSocket();    
    }

    public bool Send(byte[] aMessage)
    {
      // Rebinding first picks up a changed adapter address, so the datagram leaves from the
      // current address; true only means the send was queued, not delivered.
      MaintainGprsSocketBind();

      lock (iSocketLock)
      {
        if (iSocket != null)
        {
          iLogger.Log("Sending {0} bytes...", aMessage.Length);
          // The socket itself is passed as state, so the callback ends the send on the same
          // instance even if iSocket is replaced meanwhile.
          iSocket.BeginSendTo(aMessage, 0, aMessage.Length, SocketFlags.None, iRemoteIpEndPoint, new AsyncCallback(SendCallback), iSocket); 

          return true;
        }
      }
      return false;
    }

    public void OnModemConnected()
    {
      iLogger.Log("GPRS connection established");

      // CreateSocket clears the bound address, so the bind that follows happens as soon as the
      // adapter reports any address.
      CreateSocket();
      MaintainGprsSocketBind();
    }

    public void OnSimIndexChanged(int aSimIndex)
    {
      // Selects which modem's adapter address MaintainGprsSocketBind reads.
      iSimIndex.Value = aSimIndex;
    }

    /// <summary>
    /// Moves to the next endpoint, wrapping to the first, and returns true when that lands on the
    /// last endpoint marked good; e.g. two endpoints with good index 0: switching from 0 returns
    /// false, switching again returns true. With one endpoint nothing moves and the result is true.
    /// </summary>
    public bool SwitchCentralConnection()
    {
      lock (iSocketLock)
      {
        if (iCentralConnections.Count > 1)
        {
          SetCentralConnection(iCurrentCentralConnection + 1);
        }
        return iCurrentCentralConnection == iLastGoodCentralConnection;
      }
    }

    /// <summary>
    /// Records the endpoint that SwitchCentralConnection compares against.
    /// </summary>
    public void SetGoodCentralConnection()
    {
      lock (iSocketLock)
      {
        iLastGoodCentralConnection = iCurrentCentralConnection;
      }
    }

    /// <summary>
    /// Entries with a port of 0 or less, an empty host or an unparsable address are skipped, so the
    /// list can hold zero, one or two endpoints; the first usable one becomes current and good.
    /// </summary>
    public void UpdateCentralConnections()
    {
      lock (iSocketLock)
      {
        iCentralConnections.Clear();
        iCurrentCentralConnection = 0;

        var gprsBase = Configuration.Current.Comm;

        AddCentralConnection(gprsBase.RemoteHostAddress, gprsBase.TxSocketNumber);
        AddCentralConnection(gprsBase.BackupRemoteHostAddress, gprsBase.BackupTxSocketNumber);
      
        SetCentralConnection(0);
        SetGoodCentralConnection();
      }
    }

    private void AddCentralConnection(string aRemoteHostAddress, int aTxSocketNumber)
    {
      if (aTxSocketNumber > 0 
        && !string.IsNullOrEmpty(aRemoteHostAddress))
      {
        try
        {
          // IPAddress.Parse accepts only literal addresses, so a host name throws, is logged and
          // leaves that entry out.
          var ipAddress = IPAddress.Parse(aRemoteHostAddress);
          iCentralConnections.Add(new IPEndPoint(ipAddress, aTxSocketNumber));
        }
        catch (Exception e)
        {
          iLogger.Log("AddCentralConnection failed: {0}", e.Message);
        }
      }
    }

    /// <summary>
    /// Tries each endpoint at most once from aIndex, wrapping past the end to 0, and keeps the
    /// first for which a socket is created; e.g. with two entries and aIndex 2 it starts at 0.
    /// </summary>
    private void SetCentralConnection(int aIndex)
    {
      for (int i=0; i < iCentralConnections.Count; i++)
      {
        if (aIndex >= iCentralConnections.Count)
        {
          aIndex = 0;
        }
        try
        {
          iRemoteIpEndPoint = iCentralConnections[aIndex];

          CreateSocket();
          MaintainGprsSocketBind();

          // Success is judged by socket creation alone; a failed bind inside
          // MaintainGprsSocketBind is logged, not thrown, so it does not move on to the next
          // endpoint.
          if (iSocket != null)
          {
            iCurrentCentralConnection = aIndex;
            break;
          }
        }
        catch (Exception e)
        {
          iLogger.Log("SetCentralConnection failed: {0}", e.Message);
        }
        aIndex += 1;
      }
    }

    /// <summary>
    /// Does nothing while the adapter address is empty or matches the last bound one.
    /// </summary>
    private void MaintainGprsSocketBind()
    {
      string adapterIpAddress = OpSystem.Current.GetAdapterIpAddress(
        Device.Current.GetModem(iSimIndex.Value).AdapterName);

      if (adapterIpAddress.Length > 0)
      {
        lock (iSocketLock)
        {
          if (adapterIpAddress != iBoundAddress)
          {
            iLogger.Log("New adapter address {0}", adapterIpAddress);

            // A socket that was already bound gets replaced before binding again, and CreateSocket
            // leaves iBoundAddress empty.
            if (iBoundAddress.Length > 0)
            {
              CreateSocket();
            }

            if (iSocket != null)
            {
              iLogger.Log("Binding to port {0}", iBoundPort);

              try
              {
                var ipEndPoint = new IPEndPoint(
                  IPAddress.Parse(adapterIpAddress), iBoundPort);
                iSocket.Bind(ipEndPoint);

                // Recorded only on success, so after a failed bind the next call still sees a
                // different address and retries on the next port.
                iBoundAddress = adapterIpAddress;
                iLocalEndPointChanged = true;
              }
              catch (Exception e)
              {
                iLogger.Log("Bind failed: {0}", e.Message);
              }

              // Start trying other ports so that iSocket binds no matter what is already in use
              if (iBoundPort > 0)
              {
                // Wrap from 65535 to 0
                // This wont work if the gprsRx port is 0
                unchecked
                {
                  // Example: with a configured port of 5000 the first bind uses 5000 and a later
                  // rebind uses 5001. At 65535 the ushort wraps to 0, which restores the
                  // configured port.
                  if (++iBoundPort == 0)
                  {
                    iBoundPort = Configuration.Current.Comm.GprsRxPort;
                  }
                }
              }           
            }
          }
        }
      }
    }

    /// <summary>
    /// Exceptions from completing the send, including on a socket closed in the meantime, are
    /// logged rather than leaving the callback.
    /// </summary>
    private void SendCallback(IAsyncResult aResult)
    {
      try
      {
        Socket socket = (Socket)aResult.AsyncState;
        int bytesSent = socket.EndSendTo(aResult);
        
        iLogger.Log("Send complete, result = {0}", bytesSent);
      }
      catch (Exception e)
      {
        iLogger.Log("Send failed: {0}", e.Message);
      }
    }

    /// <summary>
    /// The existing socket is always closed first. A new one is made only when an endpoint is
    /// selected, using that endpoint's address family, and it stays unbound until the next
    /// MaintainGprsSocketBind.
    /// </summary>
    private void CreateSocket()
    {
      lock (iSocketLock)
      {
        this.CloseSocket();

        if (iRemoteIpEndPoint != null)
        {
          // Not bound to an address yet
          iBoundAddress = string.Empty;

          try
          {
            iSocket = new Socket(iRemoteIpEndPoint.Address.AddressFamily,
              SocketType.Dgram, ProtocolType.Udp);
          }
          catch (Exception e)
          {
            iLogger.Log("Failed to create socket: " + e.Message);
          }
        }
      }
    }

    private void CloseSocket()
    {
      lock (iSocketLock)
      {
        if (iSocket != null)
        {
          iSocket.Close();
          iSocket = null;
        }
      }
    }

    /// <summary>
    /// Returns 0 when there is no socket or nothing is queued, so the tick loop never blocks here;
    /// each call reads one datagram into the shared buffer.
    /// </summary>
    private int Receive()
    {
      lock (iSocketLock)
      {
        if (iSocket != null && iSocket.Available > 0)
        {
          return iSocket.Receive(iRxBuffer, 0, iRxBuffer.Length, SocketFlags.None);
        }
      }
      return 0;
    }

    /// <summary>
    /// Drains every queued datagram in one tick, copying each one out because the next Receive
    /// overwrites iRxBuffer; an exception ends the loop and the remaining datagrams wait for the
    /// next tick.
    /// </summary>
    private void ReceiveTimer_Tick(object sender, EventArgs e)
    {
      try
      {
        int dataCount;
        while ((dataCount = this.Receive()) > 0)
        {
          var data = new byte[dataCount];
          Array.Copy(iRxBuffer, data, dataCount);

          iLogger.Log("Received {0} bytes", dataCount);

          if (MessageReceived != null)
          {
            MessageReceived(data);
          }
          this.MaintainGprsSocketBind();
        }
      }
      catch (Exception ex)
      {
        iLogger.Log("Receive failed: {0}\r\n{1}", ex.Message, ex.StackTrace);
      }
    }

    /// <summary>
    /// 8192 bytes, the largest datagram read in one call.
    /// </summary>
    const int RxBufferSize = 0x2000;

    List<IPEndPoint>      iCentralConnections;
    int                   iCurrentCentralConnection;
    int                   iLastGoodCentralConnection;
    Byte[]                iRxBuffer;
    Socket                iSocket;
    IPEndPoint            iRemoteIpEndPoint;
    string                iBoundAddress;
    /// <summary>
    /// A ushort, so the increment in MaintainGprsSocketBind wraps after 65535.
    /// </summary>
    ushort                iBoundPort;
    ZaltelioTimer          iReceiveTimer;

    object                iSocketLock = new object();
    ThreadSafeInt         iSimIndex = new ThreadSafeInt();

    DebugLogger           iLogger = new DebugLogger();
    bool                  iLocalEndPointChanged;
  }
}
