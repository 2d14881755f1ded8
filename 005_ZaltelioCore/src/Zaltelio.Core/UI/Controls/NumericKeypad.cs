/*
 * Builds a 4-by-3 on-screen keypad of twelve text buttons and turns presses into three events: a
 * digit, backspace or clear. The constructor sets the default size and font, creates the buttons
 * in grid order (1 to 9, backspace, 0, clear) and lays them out. Only after that does it assign
 * the theme, which passes sub-themes down to every button. Each button's click handler ends in the
 * matching event, as does any digit or backspace character handed to OnKeyPressed. Buttons are
 * placed by their index in the key list and placed again whenever the control is resized.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Zaltelio.UI.Drawing;

namespace Zaltelio.UI.Controls
{
	/// <summary>
	/// General keyboard class.
	/// </summary>
	public class NumericKeypad : Control
	{
		/// <summary>
		/// Digit keys report their value, 0 to 9, through this delegate; backspace and clear carry
		/// no argument.
		/// </summary>
		public delegate void OnNumberPresssedDelegate(int number);
		public delegate void OnBackspacePresssedDelegate();
		public delegate void OnClearPresssedDelegate();

        public event OnNumberPresssedDelegate NumberPressed;
        public event OnBackspacePresssedDelegate BackspacePressed;
        public event OnClearPresssedDelegate ClearPressed;

		private int iKeyGap;
		private Font iFont;
		/// <summary>
		/// Buttons in creation order. A button's index here fixes its grid cell, so the order in
		/// CreateKeyMap is the visual layout.
		/// </summary>
		private List<TextButton> iKeyMap;
		private int iRows;
		private int iCols;

		private TextButton oneButton;
		private TextButton twoButton;
		private TextButton threeButton;
		private TextButton fourButton;
		private TextButton fiveButton;
		private TextButton sixButton;
		private TextButton sevenButton;
		private TextButton eightButton;
		private TextButton nineButton;
		private TextButton backButton;
		private TextButton zeroButton;
		private TextButton clearButton;

        /// <summary>
        /// [Theme] Theme name.
        /// </summary>
        public override string Theme
        {
            get
            {
                return base.Theme;
            }
            set
            {
                base.Theme = value;
                //Set the new theme on all control so they re-read their colours
                if (iKeyMap != null)
                {
                    // Digit keys share one sub-theme and the two editing keys another; e.g. the
                    // default theme gives NumericKeypad.NumberKey and NumericKeypad.DeleteKey.
                    oneButton.Theme = value + ".NumberKey";
                    twoButton.Theme = value + ".NumberKey";
                    threeButton.Theme = value + ".NumberKey";
                    fourButton.Theme = value + ".NumberKey";
                    fiveButton.Theme = value + ".NumberKey";
                    sixButton.Theme = value + ".NumberKey";
                    sevenButton.Theme = value + ".NumberKey";
                    eightButton.Theme = value + ".NumberKey";
                    nineButton.Theme = value + ".NumberKey";
                    zeroButton.Theme = value + ".NumberKey";

                    backButton.Theme = value + ".DeleteKey";
                    clearButton.Theme = value + ".DeleteKey";
                }
            }
        }

        /// <summary>
        /// [Common] Key gap.
        /// </summary>
        public int KeyGap
		{
			get
			{
				return iKeyGap;
			}
			set
			{
				// Changing the gap does not move the buttons by itself; it takes effect at the
				// next RearrangeKeys, which runs on resize.
				iKeyGap = value;
			}
		}

		/// <summary>
		/// [Common] Font.
		/// </summary>
		public Font Font
		{
			get
			{
				return iFont;
			}
			set
			{
				// Font is first set from InitializeComponent, before the key list exists, so the
				// loop below applies only to later changes.
				iFont = value;

				if (iKeyMap != null)
				{
					foreach (TextButton button in iKeyMap)
					{
						button.Font = value;
					}
				}
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public NumericKeypad()
		{
			// Sets the 640x480 size that the first RearrangeKeys call divides among the keys.
			InitializeComponent();

			iKeyMap = new List<TextButton>();

            // Buttons must exist before RearrangeKeys, which positions only what is in the key
            // list.
            CreateKeyMap();
			RearrangeKeys();

			//NB: Do this last because the theme setter notifies the controls and this forces them to read their 
			//colours and fonts. If done before setting those properties, they'll read the system defaults.
			Theme = "NumericKeypad";
		}

		private void InitializeComponent()
		{
			Location = new Point(0, 0);
			Size = new Size(640, 480);
			Font = FontFactory.DefaultFont;
		}

		private void CreateKeyMap()
		{
			// Rows and columns must match the twelve buttons added below: 4 x 3 = 12, placed left
			// to right, top to bottom.
			iRows = 4;
			iCols = 3;

			oneButton = AddButton("NumericKeypad.One", new TextButton.OnButtonClickedDelegate(oneButton_ButtonClicked));
			twoButton = AddButton("NumericKeypad.Two", new TextButton.OnButtonClickedDelegate(twoButton_ButtonClicked));
			threeButton = AddButton("NumericKeypad.Three", new TextButton.OnButtonClickedDelegate(threeButton_ButtonClicked));
			fourButton = AddButton("NumericKeypad.Four", new TextButton.OnButtonClickedDelegate(fourButton_ButtonClicked));
			fiveButton = AddButton("NumericKeypad.Five", new TextButton.OnButtonClickedDelegate(fiveButton_ButtonClicked));
			sixButton = AddButton("NumericKeypad.Six", new TextButton.OnButtonClickedDelegate(sixButton_ButtonClicked));
			sevenButton = AddButton("NumericKeypad.Seven", new TextButton.OnButtonClickedDelegate(sevenButton_ButtonClicked));
			eightButton = AddButton("NumericKeypad.Eight", new TextButton.OnButtonClickedDelegate(eightButton_ButtonClicked));
			nineButton = AddButton("NumericKeypad.Nine", new TextButton.OnButtonClickedDelegate(nineButton_ButtonClicked));
			// Backspace sits at index 9 and clear at 11, so with 0 between them the bottom row
			// reads backspace, 0, clear.
			backButton = AddButton("NumericKeypad.Backspace", new TextButton.OnButtonClickedDelegate(backButton_ButtonClicked));
			zeroButton = AddButton("NumericKeypad.Zero", new TextButton.OnButtonClickedDelegate(zeroButton_ButtonClicked));
			clearButton = AddButton("NumericKeypad.Clear", new TextButton.OnButtonClickedDelegate(clearButton_ButtonClicked));
		}

		private TextButton AddButton(String aText, TextButton.OnButtonClickedDelegate aButtonClicked)
		{
			TextButton button = new TextButton();
			button.Text = aText;
			button.FrameThickness = 1;
			button.CornerArcSize = 8;
			button.FillCentre = true;
			button.ButtonClicked += aButtonClicked;

			// Adding to Controls makes the button a child that is drawn and receives clicks;
			// adding to iKeyMap lets the keypad lay it out and change its font.
			Controls.Add(button);
			iKeyMap.Add(button);

			return button;
		}

		/// <summary>
		/// Maps a list index to a grid cell in row-major order; e.g. index 10 (the zero key) with 3
		/// columns gives row 3, column 1. Index 0 and negative indices give row 0, column 0.
		/// </summary>
		private void GetRowCol(int keyMapPos, out int row, out int col)
		{
			row = 0;
			col = 0;

			if (keyMapPos > 0)
			{
				row = keyMapPos / iCols;
				col = keyMapPos % iCols;
			}
		}

		private void RearrangeKeys()
		{
			if (iRows > 0 && iCols > 0)
			{
				// Width left after the gaps is split evenly with integer division; e.g. 640 wide
				// with a gap of 10 gives (640 - 20) / 3 = 206, and the 2 leftover pixels stay
				// empty at the right.
				int width = (this.Width - (iKeyGap * (iCols - 1))) / iCols;
				int height = (this.Height - (iKeyGap * (iRows - 1))) / iRows;

				for (int i = 0; i < iKeyMap.Count; i++)
				{
					TextButton button = iKeyMap[i];
					if (button != null)
					{
						//Calculate row + col
						int row = 0;
						int col = 0;
						GetRowCol(i, out row, out col);

						//Set position + size
						int xPos = col * (width + iKeyGap);
						// Each cell starts one key plus one gap further on; with the numbers
						// above, column 2 starts at 2 * (206 + 10) = 432.
						int yPos = row * (height + iKeyGap);
						button.Location = new Point(xPos, yPos);
						button.Size = new Size(width, height);
					}
				}
			}
		}

		private void NumberKeyPressed(int number)
		{
			// With no subscribers the press is dropped.
			if (NumberPressed != null)
                NumberPressed(number);
		}

        /// <summary>
        /// Process 'physical keyboard' or 'soft keyboard' keypresses passed to the Keypad.
        /// </summary>
        /// <param name="aKey">The key pressed.</param>
        /// <returns>true if the key pressed was processed</returns>
        public override bool OnKeyPressed(char aKey)
        {
            // Character code 8 is the ASCII backspace control character; no key character is
            // mapped to clear.
            if (aKey == 8)
            {
                backButton_ButtonClicked();
                return true;
            }
            else
            {
                // Subtracting '0' gives 0 to 9 only for the digit characters; any other character,
                // e.g. 'a' giving 49, falls outside the range and is reported as not handled.
                int number = aKey - '0';
                if (0 <= number && number <= 9)
                {
                    NumberKeyPressed(number);
                    return true;
                }
            }
            return false;
        }

		protected override void OnResized(Size newSize, Size oldSize)
		{
			base.OnResized(newSize, oldSize);

			// Key sizes depend on the control size, so every resize recomputes the grid.
			RearrangeKeys();
		}

		void oneButton_ButtonClicked()
		{
			NumberKeyPressed(1);
		}

		void twoButton_ButtonClicked()
		{
			NumberKeyPressed(2);
		}

		void threeButton_ButtonClicked()
		{
			NumberKeyPressed(3);
		}

		void fourButton_ButtonClicked()
		{
			NumberKeyPressed(4);
		}

		void fiveButton_ButtonClicked()
		{
			NumberKeyPressed(5);
		}

		void sixButton_ButtonClicked()
		{
			NumberKeyPressed(6);
		}

		void sevenButton_ButtonClicked()
		{
			NumberKeyPressed(7);
		}

		void eightButton_ButtonClicked()
		{
			NumberKeyPressed(8);
		}

		void nineButton_ButtonClicked()
		{
			NumberKeyPressed(9);
		}

		void zeroButton_ButtonClicked()
		{
			NumberKeyPressed(0);
		}

		/// <summary>
		/// Backspace and clear raise their own events instead of going through NumberKeyPressed.
		/// </summary>
		void backButton_ButtonClicked()
		{
            if (BackspacePressed != null)
                BackspacePressed();
		}

		void clearButton_ButtonClicked()
		{
            if (ClearPressed != null)
                ClearPressed();
		}
	}
}
