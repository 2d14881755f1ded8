using System;
using System.Drawing;

using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.Locales;

namespace Zaltelio.UI.Controls
{
	public class Tab : ThemedObject
	{
		// Attributes.
		private Tabs iOwnerTabs;
		private Control iTabControl;
		private String iText;
		private Painting.Alignment iTextAlignment;
		private Boolean iTranslateText;
		private Boolean iSelected;

		/// <summary>
		/// [Common] Panel control associated with tab.
		/// </summary>
		public Control TabControl
		{
			set
			{
				iTabControl = value;
			}
			get
			{
				return iTabControl;
			}
		}

		/// <summary>
		/// [Read only] Text of the tab.
		/// 
		/// The text will be translated depending on the value of TranslateText.
		/// </summary>
		public String Text
		{
			set
			{
				iText = value;
			}
			get
			{
				// When translation is on, iText is the lookup key and is translated on every read.
				if(iTranslateText)
					return Locale.Current.Translations[iText];
				else
					return iText;
			}
		}

		/// <summary>
		/// [Common] Text alignment.
		/// </summary>
		public Painting.Alignment TextAlignment
		{
			set
			{
				iTextAlignment = value;
			}
			get
			{
				return iTextAlignment;
			}
		}

		/// <summary>
		/// [Common] Selected state.
		/// </summary>
		public Boolean Selected
		{
			set
			{
				iSelected = value;
				// Changing the state switches the tab to the matching sub-theme.
				SetTabTheme();
			}
			get
			{
				return iSelected;
			}
		}

		/// <summary>
		/// [Read Only] Background colour gradient.
		/// </summary>
		public GradientColours BackgroundColours
		{
			get
			{
				Color startColour = this.GetThemeColour("Background.Start");
				Color endColour = this.GetThemeColour("Background.End");
				return new GradientColours(startColour, endColour);
			}
		}

		/// <summary>
		/// [Read Only] Border colour.
		/// </summary>
		public Color BorderColour
		{
			get
			{
                return this.GetThemeColour("Border");
			}
		}

		/// <summary>
		/// [Read Only] Text colour.
		/// </summary>
		public Color TextColour
		{
			get
			{
                return this.GetThemeColour("Text");
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="aTabControl">Panel or derived.</param>
		/// <param name="aText">Text for tab.</param>
		/// <param name="aSelected">Selected state.</param>
		public Tab(Tabs aOwner, Control aTabControl, String aText, Boolean aTranslateText, Zaltelio.UI.Drawing.Painting.Alignment aTextAlign, Boolean aSelected)
		{
			iOwnerTabs = aOwner;
			iTabControl = aTabControl;
			iText = aText;
			iTranslateText = aTranslateText;
			iTextAlignment = aTextAlign;
			iSelected = aSelected;

			// With a null owner iTheme is left as it was.
			SetTabTheme();
		}

		private void SetTabTheme()
		{
			if (iOwnerTabs != null)
			{
				// Reads the owner's theme at this moment. A later change of the owner's theme
				// reaches the tab only when this runs again.
				if (Selected)
					iTheme = iOwnerTabs.Theme + ".Selected";
				else
					iTheme = iOwnerTabs.Theme + ".Normal";
			}
		}
	}
}
