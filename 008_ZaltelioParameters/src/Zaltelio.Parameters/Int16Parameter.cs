/*
 * Parameter holding a signed 16-bit value, with reads and writes guarded by a lock on the
 * inherited name string. Values are shown as plain text, and empty or unparsable entry text stores
 * zero. Formatting uses the Integer type.
 */
using System;

namespace Zaltelio.Parameters
{
  public class Int16Parameter : Parameter
  {
    private Int16 iValue = 0;
    
    public Int16Parameter(ParameterIds aId, string aName, Int16 aValue) : 
      base(aId, aName, Type.Int16)
    {
      iValue = aValue;
    }

    public Int16 Value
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
      Int16 value = 0;

      if (aValue.Length > 0)
      {
        try
        {
          // Out-of-range text such as "40000" throws and the exception is swallowed, so zero
          // replaces the previous value rather than keeping it.
          value = Int16.Parse(aValue);
        }
      
        catch
        {
        }
      }
      
      Value = value;
    }

    public override Zaltelio.Core.Text.NumericFormatting CreateNumericFormatting()
    {
      return Zaltelio.Core.Text.NumericFormatting.Create(Zaltelio.Core.Text.FormatType.Integer);
    }
  }
}
