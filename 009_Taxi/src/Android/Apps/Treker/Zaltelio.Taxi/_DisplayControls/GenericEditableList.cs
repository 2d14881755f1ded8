/*
 * A list view with two centred columns, name at 60 and value at 40. The header texts are given as
 * translation keys.
 */
namespace Zaltelio.Taxi.UI.Controls
{
    using Zaltelio.Locales;
    using Zaltelio.UI.Controls;
    using static Zaltelio.UI.Drawing.Painting;
    #region GenericEditableList

    public class GenericEditableList : ListView
    {
        public GenericEditableList()
        {
            this.Header.Columns.Add("GenericEditableList.Header.Name", 60, Alignment.Centre);
            this.Header.Columns.Add("GenericEditableList.Header.Value", 40, Alignment.Centre);        
        }
    }

    #endregion
}
