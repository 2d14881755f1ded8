/*
 * Base for lookup popups where the user types on an on-screen keyboard to filter a list. The typed
 * text builds up in iSearchString, and every change to it calls the subclass's Search.
 * InitialiseScreen stacks the list, a one-line prompt label and the keyboard from top to bottom
 * inside the main rectangle, and in portrait it adds two scroll buttons beside the list.
 * InitialiseSidebars places Back, Clear and Send on the sidebars, plus the scroll buttons in
 * landscape. The sidebar and scroll actions are empty virtual methods, so they do nothing until a
 * subclass overrides them.
 */
using System;
using Zaltelio.Taxi.Application;
using Zaltelio.UI.Controls;
using Zaltelio.Devices;
using System.Drawing;
using Zaltelio.UI.Drawing;
using Zaltelio.Locales;
using static Zaltelio.UI.Drawing.Painting;
using System.Collections.Generic;
using Zaltelio.Taxi.Data;

namespace Zaltelio.UI.Application.Input
{
	abstract class BaseLookupScreen : SidebarPopup
	{
		/// <summary>
		/// Holds the text typed so far and starts empty; in this class only the keyboard handlers
		/// below change it, and subclasses read it in Search.
		/// </summary>
		protected string iSearchString = String.Empty;

		protected ListView iLookupList;
		protected Label iSelectionLabel;
		protected Keyboard iKeyboard;
		protected GraphicButton iScrollUpButton;
		protected GraphicButton iScrollDownButton;

		/// <summary>
		/// Set from the portrait flag in InitialiseScreen and not read in this class.
		/// </summary>
		protected bool iNarrowScreen;

		public BaseLookupScreen(string aName, string aTitle): base(aName, aTitle)
		{
			this.BaseInitialise();
		}

		protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
		{
			// These are the landscape sizes: for example, height 480 gives a 40 px prompt, a 169
			// px keyboard ((480+28)/3) and fonts of 21 and 23. The font sizes are divided as
			// integers before becoming float, so any fraction is dropped.
			int lPromptBoxHeight = aScreen.Height / 12;
			int lPadding = aScreen.ControlPadding;
			int lKeyboardHeight = (aScreen.Height + 28) / 3;
			float lPromptFontSize = (aScreen.Height / 22);
			float lKeyboardFontSize = (aScreen.Height + 28) / 22;
			int lArcSize = 4;

			if (aScreen.IsPortrait)
			{
				// Portrait overrides the sizes, for example at height 800: prompt 800*9/128 = 56,
				// keyboard 800*26/80 = 260, both fonts 40, and square label corners.
				lPromptBoxHeight = aScreen.Height * 9 / 128;
				lKeyboardHeight = aScreen.Height * 26 / 80;
				lPromptFontSize = aScreen.Height / 20;
				lKeyboardFontSize = aScreen.Height / 20;
				lArcSize = 0;
			}

			// On small screens the gap between the list and the prompt shrinks to 2 px.
			if (aScreen.Height < 400)
			{
				lPadding = 2;
			}

			iNarrowScreen = aScreen.IsPortrait;
			iLookupList = new ListView();
			iSelectionLabel = new Label();
			iKeyboard = new Keyboard();
			
			int lSpacing = aScreen.ControlSpacing;
			aMainRect.Inflate(-lSpacing, -lSpacing);
			int lListWidth = aMainRect.Width;
			// The list gets whatever height is left after the prompt, the keyboard and one padding
			// gap.
			int lListHeight = aMainRect.Height - lPromptBoxHeight - lKeyboardHeight - lPadding;

			if (aScreen.IsPortrait)
			{
				// In portrait the scroll buttons sit in a strip one sidebar wide to the right of
				// the list, and that width is taken from the list.
				lListWidth -= aScreen.SideBarWidth;

				// Create scroll button for lookup list
				int lScrollButtonHeight = lListHeight / 2;
				iScrollUpButton = new GraphicButton();
				iScrollDownButton = new GraphicButton();

				iScrollUpButton.Location = new Point(aMainRect.Left + lListWidth, aMainRect.Top);
				iScrollUpButton.Size = new Size(aScreen.SideBarWidth, lScrollButtonHeight);
				iScrollUpButton.Theme = "MiniScrollUpButton";
				iScrollUpButton.FrameThickness = 1;
				iScrollUpButton.FillCentre = true;
				iScrollUpButton.ButtonClicked += this.ScrollUp;

				iScrollDownButton.Location = new Point(aMainRect.Left + lListWidth, iScrollUpButton.Bottom);
				// The down button's height is the list height minus the up button's, so the pair
				// spans the list exactly; an odd height such as 301 gives 150 above and 151 below.
				iScrollDownButton.Size = new Size(aScreen.SideBarWidth, lListHeight - iScrollUpButton.Height);
				iScrollDownButton.Theme = "MiniScrollDownButton";
				iScrollDownButton.FrameThickness = 1;
				iScrollDownButton.FillCentre = true;
				iScrollDownButton.ButtonClicked += this.ScrollDown;
			}

			iLookupList.Location = new Point(aMainRect.Left, aMainRect.Top);
			iLookupList.Size = new Size(lListWidth, lListHeight);
			iLookupList.ShowHeader = false;

			iSelectionLabel.Location = new Point(aMainRect.Left, iLookupList.Bottom + lPadding);
			iSelectionLabel.Size = new Size(aMainRect.Width, lPromptBoxHeight);
			iSelectionLabel.Font = FontFactory.CreateFont(lPromptFontSize, FontStyle.Regular);
			iSelectionLabel.CornerArcSize = lArcSize;
			iSelectionLabel.WrappingMode = Wrapping.Word;
			iSelectionLabel.TextAlignment = Alignment.MiddleLeft;
			iSelectionLabel.FrameThickness = 1;
			iSelectionLabel.FillCentre = true;
			iSelectionLabel.TranslateText = false;

			// The keyboard sits directly under the label with no padding gap, and its layout comes
			// from the current locale.
			iKeyboard.Location = new Point(aMainRect.Left, iSelectionLabel.Bottom);
			iKeyboard.Size = new Size(aMainRect.Width, lKeyboardHeight);
			iKeyboard.Layout = Locale.Current.KeyboardLayout;
			iKeyboard.KeyFrameSize = 1;
			iKeyboard.KeyFont = FontFactory.CreateFont(lKeyboardFontSize, FontStyle.Regular);
			iKeyboard.CharacterPressed += this.KeyboardCharacterPressed;
			iKeyboard.BackspacePressed += this.KeyboardBackspacePressed;
			iKeyboard.ClearPressed += this.KeyboardClearPressed;

			this.Controls.Add(iLookupList);
			this.Controls.Add(iScrollUpButton);
			this.Controls.Add(iScrollDownButton);
			this.Controls.Add(iSelectionLabel);
			this.Controls.Add(iKeyboard);
		}

		protected override void InitialiseSidebars(ScreenLogistics aScreen)
		{
			// Sidebar 1 always holds Back and Clear. In portrait it also takes Send, because the
			// scroll buttons sit beside the list; landscape puts scroll up, Send and scroll down
			// on sidebar 2 instead.
			SideBar lSideBar = this.GetSideBar(1);
			lSideBar.AddGraphicButton("MiniBackButton", this.Back);
			lSideBar.AddGraphicButton("DeleteButton", this.Clear);

			if (aScreen.IsPortrait)
			{
				lSideBar.AddGraphicButton("SendButton", this.Next);
			}
			else
			{
				SideBar lSideBar2 = this.GetSideBar(2);
				lSideBar2.AddGraphicButton("MiniScrollUpButton", this.ScrollUp);
				lSideBar2.AddGraphicButton("SendButton", this.Next);
				lSideBar2.AddGraphicButton("MiniScrollDownButton", this.ScrollDown);
				lSideBar2.LayoutControls();
			}

			lSideBar.LayoutControls();
		}

		protected virtual void Back()
		{
			this.OnCancelButtonClicked();
		}

		protected virtual void Next()
		{
		}

		protected virtual void Clear()
		{
		}

		protected virtual void ScrollUp()
		{
		}

		protected virtual void ScrollDown()
		{
		}

		protected abstract void Search();

		/// <summary>
		/// Each key appends to the search text and reruns the search straight away.
		/// </summary>
		protected virtual void KeyboardCharacterPressed(string aCharacter)
		{
			iSearchString = iSearchString + aCharacter;
			this.Search();
		}

		protected virtual void KeyboardBackspacePressed()
		{
			// Backspace on empty text does nothing and does not search; otherwise the last
			// character is dropped, so "abc" becomes "ab".
			if (!String.IsNullOrEmpty(iSearchString))
			{
				iSearchString = iSearchString.Remove(iSearchString.Length - 1, 1);
				this.Search();
			}
		}

		protected virtual void KeyboardClearPressed()
		{
			// Clear always runs Search, even when the text was already empty.
			iSearchString = String.Empty;
			this.Search();
		}
	}
}
