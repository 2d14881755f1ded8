/*
 * Parameter holding a 64-bit value, with reads and writes guarded by a lock on the inherited name
 * string. Values are shown as plain text but formatted with IntegerWithComma, and empty or
 * unparsable entry text stores zero.
 */
using System;

namespace Zaltelio.Parameters
{
  public class Int64Parameter : Parameter
  {
    private Int64 iValue = 0;

    public Int64Parameter(ParameterIds aId, string aName, Int64 aValue) : 
      base(aId, aName, Type.Int64)
    {
      iValue = aValue;
    }

    public Int64 Value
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
      Int64 value = 0;

      if (aValue.Length > 0)
      {
        try
        {
          // Text beyond the Int64 range throws and the exception is swallowed, so zero replaces
          // the previous value.
          value = Int64.Parse(aValue);
        }
      
        catch
        {
        }
      }
      
      Value = value;
    }

    public override Zaltelio.Core.Text.NumericFormatting CreateNumericFormatting()
    {
      return Zaltelio.Core.Text.NumericFormatting.Create(Zaltelio.Core.Text.FormatType.IntegerWithComma);
    }
  }
}
