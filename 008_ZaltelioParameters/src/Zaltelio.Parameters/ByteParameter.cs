/*
 * Parameter holding a single byte, with reads and writes guarded by a lock on the name string
 * inherited from Parameter. GetValueString and SetValueByString convert to and from decimal text,
 * and empty or unparsable input stores zero.
 */
using System;

namespace Zaltelio.Parameters
{
  public class ByteParameter : Parameter
  {
    private byte iValue = 0;
    
    public ByteParameter(ParameterIds aId, string aName, byte aValue) : 
      base(aId, aName, Type.Byte)
    {
      iValue = aValue;
    }

    public byte Value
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
      byte value = 0;

      if (aValue.Length > 0)
      {
        try
        {
          // Text outside 0 to 255, such as "300" or "-1", throws here and the exception is
          // swallowed, so zero replaces the previous value.
          value = byte.Parse(aValue);
        }
      
        catch
        {
        }
      }

      Value = value;
    }

    public override Zaltelio.Core.Text.NumericFormatting CreateNumericFormatting()
    {
      return Zaltelio.Core.Text.NumericFormatting.Create(Zaltelio.Core.Text.FormatType.Decimal);
    }
  }
}
