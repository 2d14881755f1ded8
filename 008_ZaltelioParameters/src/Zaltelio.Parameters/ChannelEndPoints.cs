/*
 * Serializable result that pairs a primary and a backup ChannelEndPoint with an overall status.
 * The copy constructor copies the two references, so the copy and its source share the same end
 * point objects.
 */
using System;

namespace Zaltelio.Parameters.Registration
{
  public enum ChannelEndPointsStatus
  {
    Success                   = 0,
    InvalidUniqueId           = 1,
    MdtNotFound               = 2,
    TerminalGroupNotFound     = 3,
    ProgramNotFound           = 4,
  }

  [Serializable]
  public class ChannelEndPoints
  {
    public ChannelEndPoints()
    {
    }

    public ChannelEndPoints(ChannelEndPoints aOther)
    {
      iPrimary = aOther.iPrimary;
      iBackup = aOther.iBackup;
      iStatus = aOther.iStatus;
    }

    public ChannelEndPoint Primary
    {
      get { return iPrimary; }
      set { iPrimary = value; }
    }

    public ChannelEndPoint Backup
    {
      get { return iBackup; }
      set { iBackup = value; }
    }
    
    public ChannelEndPointsStatus Status
    {
      get { return iStatus; }
      set { iStatus = value; }
    }

    public override string ToString()
    {
      string result;

      if (iStatus != ChannelEndPointsStatus.Success)
      {
        result = "Status: " + iStatus;
      }
      
      else
      {
        // On Success both end points must be non-null. A new instance has status Success, which is
        // its zero value, and null end points until they are set.
        result = "Primary = " + iPrimary.ToString() + ", Backup = " + iBackup.ToString();
      }

      return result;
    }

    private ChannelEndPoint        iPrimary;
    private ChannelEndPoint        iBackup;
    private ChannelEndPointsStatus iStatus;
  }
}
