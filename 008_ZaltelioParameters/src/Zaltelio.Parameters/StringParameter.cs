/*
 * Parameter holding text, locked on its name like the numeric kinds. Display and entry pass the
 * string through unchanged, including null or empty, and numeric formatting stays the Parameter
 * default.
 */
using System;

namespace Zaltelio.Parameters
{
  public class StringParameter : Parameter
  {
    private string iValue = null;
    
    public StringParameter(ParameterIds aId, string aName, string aValue) : 
      base(aId, aName, Type.String)
    {
      iValue = aValue;
    }

    public string Value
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
      return Value;
    }

    public override void SetValueByString(string aValue)
    {
      Value = aValue;
    }
  }
}
