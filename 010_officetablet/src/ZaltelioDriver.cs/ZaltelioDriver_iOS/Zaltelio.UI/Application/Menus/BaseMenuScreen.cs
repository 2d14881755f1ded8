using System.Drawing;
using Zaltelio.Devices;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using Zaltelio.Taxi.UI.CommonScreens;

namespace Zaltelio.UI.Application.Menus
{
	/// <summary>
	/// A menu screen: a grid of menu buttons (with paging) filling the screen.
	/// </summary>
	internal abstract class BaseMenuScreen : BaseTaxiScreen
	{
		#region Protected Fields

		/// <summary>The menu's buttons.</summary>
		protected MenuButtons iMenuButtons;

		#endregion

		#region Constructors

		/// <summary>
		/// Initialises a new instance of the <see cref="BaseMenuScreen"/> class.
		/// </summary>
		public BaseMenuScreen( string aName, string aTitle )
			: base( aName, aTitle )
		{
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Add the menu buttons
		/// </summary>
		protected abstract void AddMenuButtons();

		/// <summary>
		/// Creates the menu buttons in the screen's space.
		/// </summary>
		protected override void InitialiseScreen( ScreenLogistics aScreen, ref Rectangle aMainRect )
		{
			base.InitialiseScreen( aScreen, ref aMainRect );

			float lButtonFontSize;
			int lButtonTextMargin;

			if( aScreen.IsPortrait )
			{
				lButtonFontSize = aScreen.Height / 40;
				lButtonTextMargin = aScreen.Height / 160;
			}
			else
			{
				lButtonFontSize = ( aScreen.Height * 7 + 384 ) / 208;
				lButtonTextMargin = aScreen.Height / 96;
			}

			iMenuButtons = new MenuButtons();
			iMenuButtons.SuspendLayout();

			iMenuButtons.Bounds = aMainRect;
			iMenuButtons.VerticalPadding = aScreen.ControlSpacing;
			iMenuButtons.HorizontalPadding = aScreen.ControlSpacing;
			iMenuButtons.ButtonFont = FontFactory.CreateFont( lButtonFontSize, FontStyle.Regular );
			iMenuButtons.ButtonWrappingMode = Painting.Wrapping.WordWrap;
			iMenuButtons.ButtonTextBorderMargin = lButtonTextMargin;

			if( aScreen.IsPortrait )
			{
				iMenuButtons.ButtonCornerArcSize = 0;
				iMenuButtons.CalculateButtonSize( 3, 5 );
			}
			else
			{
				iMenuButtons.ButtonCornerArcSize = 8;
				iMenuButtons.CalculateButtonSize( 5, 3 );
			}

			AddMenuButtons();

			iMenuButtons.ResumeLayout();

			Controls.Add( iMenuButtons );
		}

		/// <summary>
		/// Asks for a menu's password; MainForm opens the menu when it is right.
		/// </summary>
		protected void PopUpPassword( Zaltelio.Taxi.Data.ValueEntryAction aAction )
		{
			Zaltelio.Taxi.Application.MainForm.Instance.PopUpPasswordEntryScreen( "PasswordEntryScreen.Title", 8, aAction, false );
		}

		#endregion
	}
}
