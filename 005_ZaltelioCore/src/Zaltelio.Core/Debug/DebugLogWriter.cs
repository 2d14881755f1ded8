/*
 * Appends text to a log file under the logs directory. The file is opened on the first Write,
 * which starts it with a header line. At construction an existing log larger than MaxLogSize is
 * renamed aside, and if no log exists the directory is created. After any write failure the writer
 * is closed and later writes are dropped.
 */
#pragma warning disable IDE1006 // Naming rule violation
#pragma warning disable IDE0011 // VStudio formatting

using System;
using System.IO;

using Zaltelio.OperatingSystems;
using Zaltelio.VirtualFileSystem;
using Zaltelio.Versioning;


namespace Zaltelio.Debug
{
  internal class DebugLogWriter
  {
    private const int MaxLogSize = 1000000;

    private StreamWriter    iLogger;
    private string          iPath;
    private bool            iInitialised;
    private object          iLock = new object();

    public DebugLogWriter(string aPath)
    {
      string lLogsDir = FileSystem.Current.LogsDirectory;

      if (Path.DirectorySeparatorChar != '\\')
      {
        // Backslashes in aPath become the platform separator, so sub\app.log becomes sub/app.log;
        // the logs directory is joined by plain concatenation with no separator added.
        iPath = lLogsDir + aPath.Replace ('\\', Path.DirectorySeparatorChar);
      }
      else
      {
        iPath = lLogsDir + aPath;
      }

      if (!CycleLog())
      {
        Directory.CreateDirectory (lLogsDir);
      }
    }

    public void Write (string aText)
    {
      if (!iInitialised)
      {
        // Set before the nested Write call, so that call skips this block and writes the preamble
        // ahead of aText.
        iInitialised = true;

        try
        {
          DateTime lDt = OpSystem.Current.GetLocalTime();
          string lPreamble = string.Format ("*** Log opened {0} {1} Software version {2} ***\r\n",
            lDt.ToShortDateString(), lDt.ToShortTimeString(), VersionUtility.GetVersionString());

          iLogger = new StreamWriter (iPath, true);
          Write (lPreamble);     // Put this in the log file.
        }
        catch (Exception e)
        {
          string s = e.Message;
        }
      }

      try
      {
        if (iLogger != null)
        {
          iLogger.Write (aText);
          iLogger.Flush();
        }
      }
      catch (Exception e)
      {
        string s = e.Message;
        // iLogger becomes null and iInitialised stays true, so the file is never reopened.
        Close();
      }
    }

    private void Close()
    {
      try
      {
        iLogger.Close();
      }
      catch (Exception e)
      {
        string s = e.Message;
      }

      iLogger = null;
    }

    private bool CycleLog()
    {
      try
      {
        FileInfo lFile = new FileInfo (iPath);

        if (lFile.Exists)
        {
          if (lFile.Length > MaxLogSize)
          {
            string lExtension = Path.GetExtension (iPath);
            // app.log becomes app.1.log; the old .1 file is deleted first because MoveTo fails
            // when the target exists.
            string lRenamePath = iPath.Substring (0, iPath.Length - lExtension.Length) + ".1" + lExtension;

            // Rename existing log as previous log.
            File.Delete (lRenamePath);
            lFile.MoveTo (lRenamePath);
          }

          return true;
        }
      }
      catch (Exception e)
      {
        string s = e.Message;
      }

      return false;
    }
  }
}
