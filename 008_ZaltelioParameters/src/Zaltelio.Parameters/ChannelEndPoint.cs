/*
 * Serializable record of a host, an optional port and a lookup status for one end point, with a
 * copy constructor that copies all three fields. IsValid and ToString apply the same test: Success
 * status, a non-empty host and a port.
 */
using System;

namespace Zaltelio.Parameters.Registration
{
  public enum ChannelEndPointStatus
  {
    Success        = 0,
    DnsLookupFailed = 1,
  }

  [Serializable]
  public class ChannelEndPoint
  {
    public ChannelEndPoint()
    {
    }

    public ChannelEndPoint(ChannelEndPoint aOther)
    {
      iHost = aOther.iHost;
      iPort = aOther.iPort;
      iStatus = aOther.iStatus;
    }

    public string Host
    {
      get { return iHost; }
      set { iHost = value; }
    }

    public int? Port
    {
      get { return iPort; }
      set { iPort = value; }
    }

    public ChannelEndPointStatus Status
    {
      get { return iStatus; }
      set { iStatus = value; }
    }
    
    public bool IsValid()
    {
      return iStatus == ChannelEndPointStatus.Success && !string.IsNullOrEmpty(iHost) && iPort != null;
    }

    public override string ToString()
    {
      string result;

      // Status is tested first, so a DnsLookupFailed point prints as "Status: DnsLookupFailed"
      // even when host and port are set.
      if (iStatus != ChannelEndPointStatus.Success)
      {
        result = "Status: " + iStatus;
      }

      else if (string.IsNullOrEmpty(iHost) || iPort == null)
      {
        result = "None";
      }
      
      else
      {
        // Example: host "a" with port 80 gives "a:80".
        result = iHost + ":" + iPort;
      }

      return result;
    }

    private string iHost;
    private int?   iPort;
    private ChannelEndPointStatus iStatus;
  }
}
