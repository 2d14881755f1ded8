/*
 * Parameter holding an unsigned 16-bit value, with reads and writes guarded by a lock on the
 * inherited name string and optionally marked lockable. Values are shown as plain text, and empty
 * or unparsable entry text stores zero.
 */
using System;

namespace Zaltelio.Parameters
{
  public class UInt16Parameter : Parameter
  {
    private UInt16 iValue = 0;
    
    public UInt16Parameter(ParameterIds aId, string aName, UInt16 aValue) : 
      base(aId, aName, Type.UInt16)
    {
      iValue = aValue;
    }

    /// <summary>
    /// Only this constructor sets Lockable; the three-argument one leaves it false.
    /// </summary>
    public UInt16Parameter(ParameterIds aId, string aName, UInt16 aValue, bool aLockable) : 
      base(aId, aName, Type.UInt16, aLockable)
    {
        iValue = aValue;
    }

    public UInt16 Value
    {
      get
      {
        lock (iName)
        {
          return iValue;
        }
      }

      set
      {
        lock (iName)
        {
          iValue = value;
        }
      }
    }

    public override string GetValueString()
    {
      return Value.ToString();
    }

    public override void SetValueByString(string aValue)
    {
      UInt16 value = 0;

      if (aValue.Length > 0)
      {
        try
        {
          // Negative text such as "-1", or values above 65535, throw and the exception is
          // swallowed, so zero replaces the previous value.
          value = UInt16.Parse(aValue);
        }
      
        catch
        {
        }
      }
      
      Value = value;
    }

    public override Zaltelio.Core.Text.NumericFormatting CreateNumericFormatting()
    {
      return Zaltelio.Core.Text.NumericFormatting.Create(Zaltelio.Core.Text.FormatType.UInt16);
    }
  }
}
