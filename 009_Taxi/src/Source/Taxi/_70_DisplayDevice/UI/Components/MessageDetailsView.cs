/*
 * Shows one message's text, untranslated, in a message box whose title gives the message's
 * position within the message history. Assigning DataSource requires a non-null row; it resets
 * scrolling to the start and rebuilds the title.
 */
using System;
using Zaltelio.UI.Controls;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.Data;
using Zaltelio.Locales;

namespace Zaltelio.Taxi.UI.Controls
{
	public class MessageDetailsView : MessageBox
	{
		private MessageDataRow iDataSource;

		public MessageDataRow DataSource
		{
			get { return iDataSource; }
			set
			{
				iDataSource = value;
				
				base.TranslateMessage = false;
				base.Message = iDataSource.Message;
				base.ScrollStart();
				SetTitle();
				Invalidate();
			}
		}
		
		public MessageDetailsView()
		{
			iDataSource = null;
		}

		private void SetTitle()
		{
			base.TranslateTitle = false;
			// The selected position is zero-based, so position 0 of 12 messages shows "(1/12)".
			Title = string.Format("{0} ({1}/{2})", Locale.Current.Translations["MessagesScreen.DetailsTitle"],
				TaxiDataSource.Current.MessageHistory.SelectedItemPos + 1,
				TaxiDataSource.Current.MessageHistory.Count);
		}

		protected override void OnLocaleChanged()
		{
			base.OnLocaleChanged();
			SetTitle();
		}
	}
}
