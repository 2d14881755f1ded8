using System;
using System.Collections.Generic;
using System.Drawing;

namespace Zaltelio.UI.Controls
{
    /// <summary>
    /// Displays buttons in one row, spread across its width, with paging when there are more buttons than fit on a page.
    /// </summary>
    public class ButtonBar : Control
    {
        // The size of each button.
        public Size ButtonSize
        {
            get { return iButtonSize; }
            set
            {
                iButtonSize = value;
                Height = iButtonSize.Height + iVerticalPadding * 2;
                Arrange();
            }
        }

        // The space above and below the buttons.
        public int VerticalPadding
        {
            get { return iVerticalPadding; }
            set
            {
                iVerticalPadding = value;
                Height = iButtonSize.Height + iVerticalPadding * 2;
                Arrange();
            }
        }

        // The smallest space between the buttons.
        public int HorizontalPadding
        {
            get { return iHorizontalPadding; }
            set
            {
                iHorizontalPadding = value;
                Arrange();
            }
        }

        // The number of buttons on a page: as set, else as many as fit in the width.
        public int ButtonsPerPage
        {
            get
            {
                if (iButtonsPerPage > 0)
                {
                    return iButtonsPerPage;
                }
                return Math.Max(1, (Width - iHorizontalPadding) / Math.Max(1, iButtonSize.Width + iHorizontalPadding));
            }
            set
            {
                iButtonsPerPage = value;
                Arrange();
            }
        }

        // The size of each button.
        private Size iButtonSize;

        // The space above and below the buttons.
        private int iVerticalPadding;

        // The smallest space between the buttons.
        private int iHorizontalPadding;

        // The number of buttons on a page; 0 for as many as fit.
        private int iButtonsPerPage;

        // The buttons added, in order.
        private List<Control> iButtons;

        // The page shown.
        private int iCurrentPage;

        // The buttons that page through the buttons.
        private GraphicButton iNextButton;
        private GraphicButton iPrevButton;

        public ButtonBar()
        {
            iTheme = "ButtonBar";
            iButtons = new List<Control>();

            iNextButton = new GraphicButton();
            iNextButton.Theme = iTheme + ".NextButton";
            iNextButton.ButtonClicked += NextButtonClicked;

            iPrevButton = new GraphicButton();
            iPrevButton.Theme = iTheme + ".PrevButton";
            iPrevButton.ButtonClicked += PrevButtonClicked;
        }

        // Removes all buttons.
        public void Clear()
        {
            iButtons.Clear();
            iCurrentPage = 0;
            Controls.Empty();
        }

        public GraphicButton AddGraphicButton(string aTheme, OnButtonClickedDelegate aClickHandler)
        {
            GraphicButton button = new GraphicButton();
            button.Theme = aTheme;
            button.ButtonClicked += aClickHandler;
            AddButton(button);
            return button;
        }

        // Adds a button that must be pressed twice (showing the confirmation theme after the first press) to raise its click.
        public void AddDoublePressButton(string aTheme, string aConfirmationTheme, OnButtonClickedDelegate aClickHandler)
        {
            DoublePressButton button = new DoublePressButton(aTheme, aConfirmationTheme);
            button.ButtonClicked += aClickHandler;
            AddButton(button);
        }

        public TextButton AddTextButton(string aText, Font aFont, TextButton.OnButtonClickedDelegate aClickHandler)
        {
            TextButton button = new TextButton();
            button.Text = aText;
            button.Font = aFont;
            button.ButtonClicked += aClickHandler;
            AddButton(button);
            return button;
        }

        protected override void OnResized(Size newSize, Size oldSize)
        {
            base.OnResized(newSize, oldSize);
            Arrange();
        }

        private void AddButton(Control aButton)
        {
            iButtons.Add(aButton);
            Arrange();
        }

        private void NextButtonClicked()
        {
            iCurrentPage++;
            Arrange();
        }

        private void PrevButtonClicked()
        {
            iCurrentPage--;
            Arrange();
        }

        // Shows the buttons of the current page, spread evenly across the width. When the buttons do not fit
        // on one page, every page but the last ends with a Next button, and every page but the first starts with a Previous button.
        private void Arrange()
        {
            int perPage = ButtonsPerPage;
            List<Control> page = new List<Control>();

            if (iButtons.Count <= perPage || perPage < 3)
            {
                iCurrentPage = 0;
                page.AddRange(iButtons.GetRange(0, Math.Min(perPage, iButtons.Count)));
            }
            else
            {
                // The first page shows perPage - 1 buttons, the others perPage - 2 after the first page's.
                int pages = 1 + (iButtons.Count - (perPage - 1) + (perPage - 2) - 1) / (perPage - 2);
                iCurrentPage = Math.Max(0, Math.Min(iCurrentPage, pages - 1));

                int first = (iCurrentPage == 0) ? 0 : (perPage - 1) + (iCurrentPage - 1) * (perPage - 2);
                int count = (iCurrentPage == 0) ? perPage - 1 : perPage - 2;
                if (iCurrentPage == pages - 1)
                {
                    count = iButtons.Count - first;
                }

                if (iCurrentPage > 0)
                {
                    page.Add(iPrevButton);
                }
                page.AddRange(iButtons.GetRange(first, count));
                if (iCurrentPage < pages - 1)
                {
                    page.Add(iNextButton);
                }
            }

            Controls.Empty();

            int gap = (page.Count > 0) ? (Width - page.Count * iButtonSize.Width) / (page.Count + 1) : 0;
            gap = Math.Max(gap, iHorizontalPadding);

            for (int i = 0; i < page.Count; i++)
            {
                page[i].Bounds = new Rectangle(gap + i * (iButtonSize.Width + gap), iVerticalPadding, iButtonSize.Width, iButtonSize.Height);
                Controls.Add(page[i]);
            }

            Invalidate();
        }
    }
}
