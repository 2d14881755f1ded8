/*
 * Parameter holding a 32-bit value, with reads and writes guarded by a lock on the inherited name
 * string, plus a maximum length that only feeds its Counter formatting. Empty or unparsable entry
 * text stores zero.
 */
using System;

namespace Zaltelio.Parameters
{
  public class Int32Parameter : Parameter
  {
    /// <summary>
    /// int.MaxValue is 2147483647, which is ten characters, so the three-argument constructor
    /// passes a maximum length of 10.
    /// </summary>
    private static int iDefaultMaxLength = int.MaxValue.ToString().Length;

    private Int32 iValue = 0;
    private int   iMaxLength = 0;
    
    public Int32Parameter(ParameterIds aId, string aName, Int32 aValue) : 
      this(aId, aName, aValue, iDefaultMaxLength)
    {
    }
    
    /// <summary>
    /// aMaxLength is kept only for CreateNumericFormatting, and Value itself is not limited by it.
    /// </summary>
    public Int32Parameter(ParameterIds aId, string aName, Int32 aValue, int aMaxLength) : 
      base(aId, aName, Type.Int32)
    {
      iValue = aValue;
      iMaxLength = aMaxLength;
    }

    public Int32 Value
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
      Int32 value = 0;

      if (aValue.Length > 0)
      {
        try
        {
          // Text beyond the Int32 range throws and the exception is swallowed, so zero replaces
          // the previous value.
          value = Int32.Parse(aValue);
        }
      
        catch
        {
        }
      }
      
      Value = value;
    }

    public override Zaltelio.Core.Text.NumericFormatting CreateNumericFormatting()
    {
      return Zaltelio.Core.Text.NumericFormatting.Create(Zaltelio.Core.Text.FormatType.Counter, iMaxLength);
    }
  }
}
