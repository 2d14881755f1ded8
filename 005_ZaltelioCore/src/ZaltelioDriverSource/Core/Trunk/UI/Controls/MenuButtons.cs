using System;
using System.Collections.Generic;
using System.Drawing;
using Zaltelio.UI.Drawing;
using Zaltelio.Core.Sound;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// Displays graphical menu buttons in a grid, with paging, arranged according to the button sizing and padding settings.
    /// You may also add a control to the first page, which takes the space of a whole row of buttons.
    /// </summary>
    public class MenuButtons : Control
    {
        // The size of each menu button.
        public Size ButtonSize
        {
            get
            {
                return iButtonSize;
            }
            set
            {
                iButtonSize = value;
                // Every layout setter rebuilds all buttons. RebuildButtons does nothing while
                // layout is suspended, and OnLayoutResumed rebuilds once, so set several
                // properties inside a suspended layout.
                RebuildButtons();
            }
        }

        public int ButtonCount
        {
            get
            {
                return iMenuButtons.Count;
            }
        }
        
        // The vertical space between each menu button.
        public int VerticalPadding
        {
            get
            {
                return iVerticalPadding;
            }
            set
            {
                iVerticalPadding = value;
                RebuildButtons();
            }
        }

        // The horizontal space between each menu button.
        public int HorizontalPadding
        {
            get
            {
                return iHorizontalPadding;
            }
            set
            {
                iHorizontalPadding = value;
                RebuildButtons();
            }
        }

        // The wrapping mode for the text of each button.
        public Painting.Wrapping ButtonWrappingMode
        {
            get
            {
                return iButtonWrappingMode;
            }
            set
            {
                iButtonWrappingMode = value;
                RebuildButtons();
            }
        }

        // Whether the text is to be fitted in a single line.
        public bool SingleLineText
        {
            get
            {
                return iSingleLineText;
            }
            set
            {
                iSingleLineText = value;
                RebuildButtons();
            }
        }

        // The font of the button's text.
        public Font ButtonFont
        {
            get
            {
                return iButtonFont;
            }
            set
            {
                iButtonFont = value;
                RebuildButtons();
            }
        }

        // The text and image orientation for the button.
        public GraphicButton.ImageTextOrientation ButtonImageTextOrientation
        {
            get
            {
                return iButtonImageTextOrientation;
            }
            set
            {
                iButtonImageTextOrientation = value;
                RebuildButtons();
            }
        }

        // The size margin the text should have inside the button.
        public int ButtonTextBorderMargin
        {
            get
            {
                return iButtonTextBorderMargin;
            }
            set
            {
                iButtonTextBorderMargin = value;
                RebuildButtons();
            }
        }

        // Whether the button should have rounded corners.
        // This setting is ignored; use ButtonCornerArcSize instead.
        public bool ButtonUseRoundedCorners
        {
            set { /* deprecated */ }
        }

        // The thickness of the menu buttons' frame.
        public int ButtonFrameThickness
        {
            get
            {
                return iButtonFrameThickness;
            }
            set
            {
                iButtonFrameThickness = value;
                RebuildButtons();
            }
        }

        // The size of the rounded corner for the menu buttons.
        public int ButtonCornerArcSize
        {
            get
            {
                return iButtonCornerArcSize;
            }
            set
            {
                iButtonCornerArcSize = value;
                RebuildButtons();
            }
        }

        // Whether the colour-filled rectangle/rounded-rectangle is filled in the menu buttons.
        // Only applies to buttons with a frame.
        public bool FillButtonCentre
        {
            get
            {
                return iFillButtonCentre;
            }
            set
            {
                iFillButtonCentre = value;
                RebuildButtons();
            }
        }

        // The sound to be played when the any menu button is clicked.
        public Sounds ButtonClickSound
        {
            get
            {
                return iButtonClickSound;
            }
            set
            {
                iButtonClickSound = value;
                RebuildButtons();
            }
        }

        // A control that is displayed in the first page of buttons. This is in addition to the specified buttons.
        public Control FirstPageExtraControl
        {
            set
            {
                iFirstPageExtraControl = value;
                RebuildButtons();
            }
        }


        // The size of each menu button.
        private Size iButtonSize;
        
        // The vertical space between each menu button.
        private int iVerticalPadding;

        // The horizontal space between each menu button.
        private int iHorizontalPadding;

        // The wrapping mode for the text of each button.
        private Painting.Wrapping iButtonWrappingMode;

        // Whether the text is to be fitted in a single line.
        private bool iSingleLineText;

        // The font of the button's text.
        private Font iButtonFont;

        // The text and image orientation for the button.
        private GraphicButton.ImageTextOrientation iButtonImageTextOrientation;

        // The size margin the text should have inside the button.
        private int iButtonTextBorderMargin;

        // The sound to be played when the any menu button is clicked.
        private Sounds iButtonClickSound;

        // The thickness of the menu buttons' frame.
        private int iButtonFrameThickness;
        
        // The size of the rounded corner for the menu buttons.
        private int iButtonCornerArcSize;

        // Whether the colour-filled rectangle/rounded-rectangle is filled in the menu buttons.
        // Only applies to buttons with a frame.
        private bool iFillButtonCentre;

        // The buttons that are displayed.
        private List<MenuButtonInfo> iMenuButtons;

        // The current page being displayed.
        private int iCurrentPage;

        // A control that is displayed in the first page of buttons. This is in addition to the specified buttons.
        private Control iFirstPageExtraControl;


        // Constructor, sets the default theme.
        public MenuButtons()
        {
            iTheme = "MenuButtons";

            iButtonSize = new Size(0, 0);
            iVerticalPadding = 0;
            iHorizontalPadding = 0;

            iButtonWrappingMode = Painting.Wrapping.NoWrap;
            iSingleLineText = true;
            iButtonFont = Zaltelio.UI.Drawing.FontFactory.DefaultFont;
            iButtonImageTextOrientation = GraphicButton.ImageTextOrientation.ImageTop_TextBottom;
            iButtonTextBorderMargin = 0;

            iButtonClickSound = Sounds.ButtonClick;

            iButtonFrameThickness = 1;
            iButtonCornerArcSize = 0;
            iFillButtonCentre = true;

            iMenuButtons = new List<MenuButtonInfo>();
            iCurrentPage = 0;
        }

        // Works out the largest size a button's size can be
        // when a specified number of columns and rows are used (usually 3x3 or 3x5).
        public void CalculateButtonSize(int aColumns, int aRows)
        {
            // Leaves one padding before each column and one after the last. Example: Width 480,
            // padding 10, 3 columns gives (470 / 3) - 10 = 146, and three buttons then end at 10 +
            // 3 * 156 = 478. Zero columns or rows divides by zero.
            iButtonSize.Width = (Width - iHorizontalPadding) / aColumns - iHorizontalPadding;
            iButtonSize.Height = (Height - iVerticalPadding) / aRows - iVerticalPadding;

            RebuildButtons();
        }

        // Clears all displayed buttons.
        public void Clear()
        {
            // Only the displayed controls are removed. The specified buttons in iMenuButtons
            // survive and are rebuilt by the next RebuildButtons.
            Controls.Empty();
            SelectPage(0);
        }

        // Adds a menu button to the set of specified buttons
        // without actually recreating any buttons until the page is changed.
        public void Add(MenuButtonInfo aMenuButton)
        {
            // Only records the button. No control is created until RebuildButtons runs, for
            // example on a property set or when layout resumes.
            iMenuButtons.Add(aMenuButton);
        }

        // Adds a menu button to the set of specified buttons.
        // without actually recreating any buttons until the page is changed.
        public void Add(string aText, string aTheme, OnButtonClickedDelegate aClickDelegate)
        {
            Add(new MenuButtonInfo(aText, aTheme, aClickDelegate));
        }

        // Moves the button at the specified old position to the specified new position.
        // Both indexes are zero-based from the list of specified buttons.
        // This rebuilds the buttons.
        public void MoveButton(int aOldIndex, int aNewIndex)
        {
            // Out-of-range indexes are ignored without rebuilding. Equal indexes still rebuild,
            // leaving the order unchanged.
            if (0 <= aOldIndex && aOldIndex < iMenuButtons.Count && 0 <= aNewIndex && aNewIndex < iMenuButtons.Count)
            {
                MenuButtonInfo button = iMenuButtons[aOldIndex];
                iMenuButtons.RemoveAt(aOldIndex);
                iMenuButtons.Insert(aNewIndex, button);
                RebuildButtons();
            }
        }

        // Finds the displayed button with the specified (translated) text or null if none found.
        // The first (and hopefully unique) button with the text is returned.
        public GraphicTextButton FindButton(string aText)
        {
            // The search is made against the translation of aText. Only built controls are
            // searched, which include Next, Previous and placeholder buttons.
            string text = Zaltelio.Locales.Locale.Current.Translations[aText];

            for (int i = 0; i < Controls.Count; i++)
            {
                GraphicTextButton button = Controls[i] as GraphicTextButton;

                if (button != null && button.Text == text)
                {
                    return button;
                }
            }

            return null;
        }

        // Selects a page to be displayed and shows its buttons. Hides other buttons.
        private void SelectPage(int aPage)
        {
            iCurrentPage = aPage;

            int buttonsAcross;
            int buttonsDown;
            int buttonsPerPage = CalculateButtonsPerScreen(out buttonsAcross, out buttonsDown);

            int firstButtonIndex = 0;

            // Without the extra control, page n shows control indexes n * buttonsPerPage up to (n
            // + 1) * buttonsPerPage, exclusive.
            int firstInclusiveIndex = aPage * buttonsPerPage;
            int lastExclusiveIndex = (aPage + 1) * buttonsPerPage;

            if (iFirstPageExtraControl != null)
            {
                firstButtonIndex = 1; // don't count the zeroth (extra) button
                // The extra control is one control but fills a whole row. With 3x3 and an extra
                // control, page 0 shows indexes 1 to 6 and page 1 shows indexes 7 to 15.
                lastExclusiveIndex -= buttonsAcross - 1; // allow for buttonsAcross - 1 for the extra button to overflow

                // Later pages are shifted back by the row the extra control takes on the first page.
                if (aPage > 0)
                {
                    firstInclusiveIndex -= buttonsAcross - 1;
                    iFirstPageExtraControl.Visible = false;
                }
                else 
                {
                    iFirstPageExtraControl.Visible = true;
                }
            }

            // Starts after the extra control so that its visibility, set above, is not
            // overwritten.
            for (int i = firstButtonIndex; i < Controls.Count; i++)
            {
                Controls[i].Visible = firstInclusiveIndex <= i && i < lastExclusiveIndex;
            }
        }

        // Calculates how many buttons (across and down) are to be displayed,
        // and how many fit on a single page.
        private int CalculateButtonsPerScreen(out int aButtonsAcross, out int aButtonsDown)
        {
            // Every divisor and numerator must be positive. Otherwise zero buttons per page is
            // returned and RebuildButtons adds nothing. Example: Width 480, padding 10, button
            // width 146 gives 470 / 156 = 3 across.
            if (Width - iHorizontalPadding > 0 && iButtonSize.Width + iHorizontalPadding > 0 &&
                Height - iVerticalPadding > 0 && iButtonSize.Height + iVerticalPadding > 0)
            {
                int buttonsAcross = (Width - iHorizontalPadding) / (iButtonSize.Width + iHorizontalPadding);
                int buttonsDown = (Height - iVerticalPadding) / (iButtonSize.Height + iVerticalPadding);
                aButtonsAcross = buttonsAcross;
                aButtonsDown = buttonsDown;
                return buttonsAcross * buttonsDown;
            }
            else
            {
                aButtonsAcross = 0;
                aButtonsDown = 0;
                return 0;
            }
        }

        // Rebuilds the user interface.
        // This wipes off all specified and place-holder buttons,
        // and recreates the buttons again, adding next and previous
        // buttons where the buttons overflow onto further pages.
        private void RebuildButtons()
        {
            // Skipped while layout is suspended; OnLayoutResumed performs the rebuild afterwards.
            if (!LayoutSuspended)
            {
                Clear();

                int buttonsAcross;
                int buttonsDown;
                int buttonsPerPage = CalculateButtonsPerScreen(out buttonsAcross, out buttonsDown);

                if (buttonsPerPage > 0)
                {
                    int buttonPosition = 0;

                    if (iFirstPageExtraControl != null)
                    {
                        // the extra control takes the first row of the first page.
                        AddExtraControl(buttonsAcross);
                        // The extra control counts as buttonsAcross grid positions, so the first
                        // button starts on the second row.
                        buttonPosition = buttonsAcross;
                    }

                    MenuButtonInfo nextButton = new MenuButtonInfo("MenuButtons.Next", iTheme + ".NextButton", NextButtonClicked);
                    MenuButtonInfo prevButton = new MenuButtonInfo("MenuButtons.Previous", iTheme + ".PrevButton", PrevButtonClicked);
                    
                    // A single info is reused for every placeholder. Its null delegate is harmless
                    // because adding null to an event leaves the event unchanged.
                    MenuButtonInfo placeholderButton = new MenuButtonInfo(string.Empty, "PlaceholderButton", null);
                    placeholderButton.IsPlaceholder = true;

                    for (int i = 0; i < iMenuButtons.Count; i++)
                    {
                        // if we reached the end of the line but there are more
                        // buttons to add after this one, add back and next buttons
                        if (buttonPosition == buttonsPerPage - 1 && i != iMenuButtons.Count - 1)
                        {
                            AddButton(buttonPosition, buttonsAcross, nextButton);
                            buttonPosition = 0;
                            AddButton(buttonPosition, buttonsAcross, prevButton);
                            // Positions restart at 0 for each page, so every page's buttons share
                            // the same coordinates and only SelectPage's visibility separates
                            // them.
                            buttonPosition++; // "count" the previous button
                        }

                        AddButton(buttonPosition, buttonsAcross, iMenuButtons[i]);
                        buttonPosition++;
                    }

                    // Finish off the page with placeholder buttons, so that other buttons don't get misaligned.
                    for (; buttonPosition < buttonsPerPage; buttonPosition++)
                    {
                        // Only the last page can have gaps, because every earlier page ends with
                        // Next in its final slot.
                        AddButton(buttonPosition, buttonsAcross, placeholderButton);
                    }

                    // Show first screen, or else every button gets displayed.
                    SelectPage(0);
                }
            }
        }

        // Adds the first page's extra control.
        private void AddExtraControl(int aButtonsAcross)
        {
            // The width runs from the left edge of the first column to the right edge of the last.
            // Example: 3 across of width 146 with padding 10 gives 156 * 3 - 10 = 458.
            int totalWidth = (iButtonSize.Width + iHorizontalPadding) * aButtonsAcross - iHorizontalPadding;

            iFirstPageExtraControl.Location = new Point(iHorizontalPadding, iVerticalPadding);
            iFirstPageExtraControl.Size = new Size(totalWidth, iButtonSize.Height);
            Controls.Add(iFirstPageExtraControl);
        }

        // Adds a button at the specified location using the current button settings.
        private void AddButton(MenuButtonInfo aButtonInfo, int aX, int aY)
        {
            GraphicTextButton button = new GraphicTextButton();

            button.Theme = aButtonInfo.ButtonTheme;
            button.Text = aButtonInfo.ButtonText;

            button.Location = new Point(aX, aY);
            button.Size = iButtonSize;

            button.FrameThickness = iButtonFrameThickness;
            button.CornerArcSize = iButtonCornerArcSize;
            button.FillCentre = iFillButtonCentre;

            button.ImageTextOrientation = iButtonImageTextOrientation;
            button.BorderMargin = iButtonTextBorderMargin;
            button.ClickSound = iButtonClickSound;

            button.Font = iButtonFont;
            button.SingleLine = iSingleLineText;

            button.ButtonClicked += aButtonInfo.ClickDelegate;

            if (aButtonInfo.IsPlaceholder)
            {
                // Applied after the shared settings so that it overrides the orientation.
                // Disabling stops the placeholder from taking clicks.
                button.ImageTextOrientation = GraphicButton.ImageTextOrientation.ImageCentered_NoText;
                button.Enabled = false;
            }

            Controls.Add(button);
        }

        // Adds a button at the specific location. The location is the ith square of the grid.
        private void AddButton(int aPosition, int aButtonsAcross, MenuButtonInfo aButtonInfo)
        {
            // Example: 3 across and position 7 gives row 2, column 1, so x = 10 + 1 * 156 = 166
            // with width 146 and padding 10.
            int buttonRow = aPosition / aButtonsAcross;
            int buttonColumn = aPosition % aButtonsAcross;

            int buttonX = iHorizontalPadding + buttonColumn * (iButtonSize.Width + iHorizontalPadding);
            int buttonY = iVerticalPadding + buttonRow * (iButtonSize.Height + iVerticalPadding);

            AddButton(aButtonInfo, buttonX, buttonY);
        }

        // Called when the layout is resumed to rebuild the buttons.
        protected override void OnLayoutResumed()
        {
            base.OnLayoutResumed();
            RebuildButtons();
        }

        // Called when the next page button is clicked.
        // Displays the overflow page.
        private void NextButtonClicked()
        {
            // No bounds check is made here. Next is only added where a later page exists, and
            // Previous only on pages after the first.
            SelectPage(iCurrentPage + 1);
            Refresh();
        }

        // Called when the previous page button is clicked.
        // Displays the regular menu page.
        private void PrevButtonClicked()
        {
            SelectPage(iCurrentPage - 1);
            Refresh();
        }


        // Info about a specific button including its text and theme.
        // The delegate may be null, e.g. for placeholder buttons.
        public struct MenuButtonInfo
        {
            // The text to be displayed on the button.
            public string ButtonText
            {
                get
                {
                    return iButtonText;
                }
                set
                {
                    iButtonText = value;
                }
            }

            // The theme of the button.
            public string ButtonTheme
            {
                get
                {
                    return iButtonTheme;
                }
                set
                {
                    iButtonTheme = value;
                }
            }

            // The method to call when the button is clicked.
            public OnButtonClickedDelegate ClickDelegate
            {
                get
                {
                    return iClickDelegate;
                }
                set
                {
                    iClickDelegate = value;
                }
            }

            // Whether the button is a placeholder to take up space.
            public bool IsPlaceholder
            {
                get
                {
                    return iIsPlaceholder;
                }
                set
                {
                    iIsPlaceholder = value;
                }
            }


            // The text to be displayed on the button.
            private string iButtonText;
            
            // The theme of the button.
            private string iButtonTheme;

            // The method to call when the button is clicked.
            private OnButtonClickedDelegate iClickDelegate;

            // Whether the button is a placeholder to take up space.
            private bool iIsPlaceholder;


            // Specified button constructor.
            public MenuButtonInfo(string aText, string aTheme, OnButtonClickedDelegate aClickDelegate)
            {
                iButtonText = aText;
                iButtonTheme = aTheme;
                iClickDelegate = aClickDelegate;
                // A struct constructor must assign every field, hence the explicit false.
                iIsPlaceholder = false;
            }
        }
    }
}
