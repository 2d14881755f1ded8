#if ANDROID

using Zaltelio.Data;
using Zaltelio.Locales;
using Zaltelio.Core;
using Zaltelio.Taxi;
using Zaltelio.UI.Controls;

namespace Zaltelio.Taxi.Data.Commands
{
    public class ShortcutDataRow : Zaltelio.Data.TableDataRow
    {
        private ShortcutId iId;
        private string iText;
        private string iName;
        private OnButtonClickedDelegate iHandler;
        private bool iShow;

        public ShortcutId Id { get { return iId; } }
        public string Text { get { return iText; } }
        public string ButtonTheme { get { return string.Format("Shortcut.{0}.Button", iName); } }
        public string ButtonConfirmationTheme { get { return string.Format("Shortcut.{0}Confirm.Button", iName); } }
        public string Name { get { return iName; } }
        public OnButtonClickedDelegate Handler { get { return iHandler; } }
        public bool Show { get { return iShow; } set { iShow = value; } }

        /// <summary>
        /// Constructor. Sets all in one go.
        /// </summary>
        /// <param name="aId"></param>
        /// <param name="aText"></param>
        /// <param name="aHandler"></param>
        public ShortcutDataRow(ShortcutId aId, string aText, string aName, OnButtonClickedDelegate aHandler, bool aShow)
		{
            iId = aId;
            iText = aText;
            iName = aName;
            iHandler = aHandler;
            iShow = aShow;
            this.Checked = aShow;
		}

        /// <summary>
        /// Checks whether this shortcut can be used with a given screen in the Taxi app.
        /// </summary>
        /// <param name="aScreenName"></param>
        /// <returns></returns>
        public bool IsValidForScreen(string aScreenName)
        {
            switch (iId)
            {
                case ShortcutId.Messages:
                    return aScreenName != "MessagesScreen";
                case ShortcutId.Bids:
                    return aScreenName != "BidsScreen";
                case ShortcutId.Zones:
                    return aScreenName != "ZonesScreen";
                default:
                    return true;
            }
        }

        public override Zaltelio.Data.TableDataRowColumnCollection GetTableData()
        {
            Zaltelio.Data.TableDataRowColumnCollection columnData = new Zaltelio.Data.TableDataRowColumnCollection();
            string text = Locale.Current.Translations[iText];
            string image = string.Format("Shortcut.{0}.Icon", iName);

			columnData.Add(new Zaltelio.Data.TableDataRowColumn(text, Zaltelio.Data.TableDataRowColumn.TableDataType.TEXT));
            columnData.Add(new Zaltelio.Data.TableDataRowColumn(image, Zaltelio.Data.TableDataRowColumn.TableDataType.IMAGE));

			return columnData;
        }
    }
}
#endif
