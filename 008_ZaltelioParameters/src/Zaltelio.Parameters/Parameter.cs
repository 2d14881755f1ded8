/*
 * Abstract base for one device setting that keeps an id, a name, a storage type tag and a lockable
 * flag. It exposes the value only as text, through GetValueString and SetValueByString, which each
 * subclass implements for its own type. GetTableData turns the setting into a two-column display
 * row.
 */
using System;
using Zaltelio.Core.Text;
using Zaltelio.Data;
using Zaltelio.Locales;

namespace Zaltelio.Parameters
{
  public abstract class Parameter : TableDataRow
  {
    public enum Type : byte
    {
      /// <summary>
      /// Numbers 0 to 4 and 6 are used, 5 has no name, and TextString is another name for 6.
      /// </summary>
      Byte = 0, // Don't change this!
      Int16 = 1, // Don't change this!
      Int32 = 2, // Don't change this!
      Int64 = 3, // Don't change this!
      UInt16 = 4, // Don't change this!
      String = 6, // Don't change this!
      TextString = String
    }

    protected ParameterIds iId = ParameterIds.ParametersProgrammedCount;
    /// <summary>
    /// Subclasses lock on this string, so it must not be null, and parameters built from the same
    /// interned literal share one lock.
    /// </summary>
    protected string iName = null;
    protected Type iParameterType = Type.Byte;
    protected bool iLockable = false;
    
    public Parameter(ParameterIds aId, string aName, Type aType)
    {
      iId = aId;
      iName = aName;
      iParameterType = aType;
    }
    
    public Parameter(ParameterIds aId, string aName, Type aType, bool aLockable)
    {
      iId = aId;
      iName = aName;
      iParameterType = aType;
      iLockable = aLockable;
    }
    
    public ParameterIds Id { get { return iId; } }
    public string Name { get { return iName; } }
    public Type ParameterType { get { return iParameterType; } }
    public bool Lockable { get { return iLockable; } }
    
    /// <summary>
    /// The default is Decimal; each numeric subclass shown overrides it, and StringParameter keeps
    /// this default.
    /// </summary>
    public virtual NumericFormatting CreateNumericFormatting()
    {
      return NumericFormatting.Create(FormatType.Decimal);
    }

    public override TableDataRowColumnCollection GetTableData()
    {
      TableDataRowColumnCollection dataRow = new TableDataRowColumnCollection();
      // Only the name is translated; the value text is shown exactly as GetValueString returns it.
      string name = Locale.Current.Translations[iName];
      string value = GetValueString();
      dataRow.Add(new TableDataRowColumn(name, TableDataRowColumn.TableDataType.Text));
      dataRow.Add(new TableDataRowColumn(value, TableDataRowColumn.TableDataType.Text));
      return dataRow;
    }

    public abstract string GetValueString();
    public abstract void SetValueByString(string aValue);
  }
}
