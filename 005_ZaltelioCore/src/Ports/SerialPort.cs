/*
 * Base for named serial ports; the constructor normalises the name with FixName so lookups by name
 * match.
 */
using System;

namespace Zaltelio.Core.Ports
{
  public abstract class SharedSerialPort
  {
    /// <summary>
    /// Gets the name of the serial port
    /// </summary>
    public string Name
    {
      get
      {
        return iPortName;
      }
    }

    private string iPortName;

    public virtual ulong GetPulseCount()
    {
      return 0;
    }

    public abstract void SetRts(int aValue);
    public abstract void SetDtr(int aValue);

    protected SharedSerialPort(string aPortName)
    {
      iPortName = FixName(aPortName);
    }

    /// <summary>
    /// Names ending in ':' or starting with \$device\ are kept; others get ':' appended, so COM1
    /// becomes COM1:.
    /// </summary>
    protected static string FixName(string aPortName)
    {
      if (aPortName.EndsWith(":") || aPortName.StartsWith("\\$device\\"))
      {
        return aPortName;
      }
      else
      {
        return aPortName + ":";
      }
    }
  }
}
