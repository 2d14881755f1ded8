/*
 * Builds several taxi terminal screens as display and input front ends over the shared
 * TaxiDataSource.Current: a pop-up that offers a payment or loyalty action for a swiped card, a
 * command list with a detail view, a comms mode picker, and configuration screens for command
 * order, job actions and map shortcuts. Layout sizes are worked out from
 * Device.Current.ScreenLogistics (portrait or landscape, ScreenSize, ControlSpacing), and the
 * choice of sidebar buttons depends on screen options and Configuration.Current. Button handlers
 * only forward to data source or window manager calls. The configuration screens restore their
 * data when shown and write it only from Save, so Cancel and Home leave saved settings as they
 * were.
 */
using System.Drawing;
using Zaltelio.Devices;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.CreditCard;
using Zaltelio.Taxi.UI.Controls;
using Zaltelio.UI.Controls;
using Zaltelio.UI.Drawing;
using static Zaltelio.UI.Drawing.Painting;

namespace Zaltelio.Taxi.Application
{
    #region CardSwipedScreen

    /// <summary>
    /// Pop-up that shows the private form of the swiped card number and one menu button per card
    /// use allowed in Configuration.Current.Swipe; Cancel is always present.
    /// </summary>
    internal class CardSwipedScreen : PopUp
    {
        private Zaltelio.UI.Controls.Label iCardNumberLabel;
        private MenuButtons iMenuButtons;

        #region Constructor

        public CardSwipedScreen()
            : base("CardSwipedScreen", "CardSwipedScreen.Title")
        {
            InitializeComponent();
        }

        #endregion

        #region Overridden methods

        public override void OnBroughtToFront()
        {
            base.OnBroughtToFront();
            // Reread on every bring-to-front, so the label shows the card from the latest swipe
            // even though the pop-up is built only once.
            iCardNumberLabel.Text = TaxiDataSource.Current.CreditCardInformation.PrivateCardNumber;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Sizes are integer fractions of the screen height; integer division happens before the
        /// result is stored in the float font sizes. Portrait at height 800 gives label 150,
        /// buttons 500, label font 55, button font 30 and text margin 10. Landscape at height 480
        /// gives label 520*5/26 = 100, buttons 520*65/156 = 216, label font 544/14 = 38, button
        /// font 3744/208 = 18 and margin 5. vGap divides the pop-up's leftover height into three
        /// parts: one above the label, one between label and buttons, and the rest below.
        /// </summary>
        private void InitializeComponent()
        {
            ScreenLogistics vScreen = Device.Current.ScreenLogistics;

            int vLabelHeight = 130;
            int vButtonsHeight = 200;
            int vButtonTextMargin = 5;
            float vLabelFontSize = 36f;
            float vButtonFontSize = 18f;

            if (vScreen.IsPortrait)
            {
                vLabelHeight = vScreen.Height * 3 / 16;
                vButtonsHeight = vScreen.Height * 5 / 8;
                vLabelFontSize = vScreen.Height * 11 / 160;
                vButtonFontSize = vScreen.Height * 3 / 80;
                vButtonTextMargin = vScreen.Height / 80;
            }
            else
            {
                vLabelHeight = (vScreen.Height + 40) * 5 / 26;
                vButtonsHeight = (vScreen.Height + 40) * 65 / 156;
                vLabelFontSize = (vScreen.Height + 64) / 14;
                vButtonFontSize = (vScreen.Height * 7 + 384) / 208;
                vButtonTextMargin = vScreen.Height / 96;
            }

            int vPadding = vScreen.ControlPadding;
            int vGap = (Height - vLabelHeight - vButtonsHeight) / 3;
            int vLabelWidth = Width - (2 * vPadding);

            iCardNumberLabel = new Zaltelio.UI.Controls.Label();
            iMenuButtons = new MenuButtons();
            iMenuButtons.SuspendLayout();

            iCardNumberLabel.Theme = "CardSwipedScreen.CardNumberLabel";
            iCardNumberLabel.Location = new Point(vPadding, vGap);
            iCardNumberLabel.Size = new Size(vLabelWidth, vLabelHeight);
            iCardNumberLabel.WrappingMode = Wrapping.WordWrap;
            iCardNumberLabel.TextAlignment = Alignment.Centre;
            iCardNumberLabel.FrameThickness = 1;
            iCardNumberLabel.FillCentre = true;
            iCardNumberLabel.TranslateText = false;
            iCardNumberLabel.Font = FontFactory.CreateFont(vLabelFontSize, FontStyle.Regular);
            iCardNumberLabel.CornerArcSize = 4;
            iCardNumberLabel.Margin = 5;

            iMenuButtons.Location = new Point(0, iCardNumberLabel.Bottom + vGap);
            iMenuButtons.Size = new Size(Width, vButtonsHeight);
            iMenuButtons.VerticalPadding = vScreen.ControlSpacing;
            iMenuButtons.HorizontalPadding = vScreen.ControlSpacing;
            iMenuButtons.ButtonFont = FontFactory.CreateFont(vButtonFontSize, FontStyle.Regular);
            iMenuButtons.ButtonWrappingMode = Wrapping.WordWrap;
            iMenuButtons.ButtonTextBorderMargin = vButtonTextMargin;

            if (vScreen.IsPortrait)
            {
                iMenuButtons.ButtonCornerArcSize = 0;
                iMenuButtons.CalculateButtonSize(3, 2);
            }
            else
            {
                iMenuButtons.ButtonCornerArcSize = 8;
                iMenuButtons.CalculateButtonSize(5, 1);
            }

            iMenuButtons.Add(
                "CardSwipedScreen.CancelButton",
                "CardSwipedScreen.CancelButton",
                new OnButtonClickedDelegate(OnCancelButtonClicked));

            if (Configuration.Current.Swipe.UsingLoyaltyCards)
            {
                iMenuButtons.Add(
                    "CardSwipedScreen.LoyaltyButton",
                    "CardSwipedScreen.LoyaltyButton",
                    new OnButtonClickedDelegate(loyaltyButton_ButtonClicked));
            }

            if (Configuration.Current.Swipe.UsingCreditCards)
            {
                iMenuButtons.Add(
                    "CardSwipedScreen.CreditButton",
                    "CardSwipedScreen.CreditButton",
                    new OnButtonClickedDelegate(creditButton_ButtonClicked));
            }

            if (Configuration.Current.Swipe.UsingPayAndWithdrawCards)
            {
                iMenuButtons.Add(
                    "CardSwipedScreen.DepositButton",
                    "CardSwipedScreen.DepositButton",
                    new OnButtonClickedDelegate(depositButton_ButtonClicked));

                iMenuButtons.Add(
                    "CardSwipedScreen.WithdrawButton",
                    "CardSwipedScreen.WithdrawButton",
                    new OnButtonClickedDelegate(withdrawButton_ButtonClicked));
            }

            Controls.Add(iCardNumberLabel);
            Controls.Add(iMenuButtons);

            iMenuButtons.ResumeLayout();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Each handler hides the pop-up first and then hands the swipe to the data source. The
        /// three card handlers differ only in the SwipeType they pass.
        /// </summary>
        private void depositButton_ButtonClicked()
        {
            Visible = false;
            TaxiDataSource.Current.ShowCreditCardScreen(false, CreditCardDataSource.SwipeType.SwipePay);
        }

        private void loyaltyButton_ButtonClicked()
        {
            Visible = false;
            TaxiDataSource.Current.DoLoyaltyCard();
        }

        private void creditButton_ButtonClicked()
        {
            Visible = false;
            TaxiDataSource.Current.ShowCreditCardScreen(false, CreditCardDataSource.SwipeType.SwipeCredit);
        }

        private void withdrawButton_ButtonClicked()
        {
            Visible = false;
            TaxiDataSource.Current.ShowCreditCardScreen(false, CreditCardDataSource.SwipeType.SwipeWithdraw);
        }

        #endregion
    }

    #endregion

    #region CommandsScreen

    /// <summary>
    /// Shows TaxiDataSource.Current.Commands in a multi-column list. Both the list and a detail
    /// view take the same rectangle, and only one of them is visible at a time. The sidebar buttons
    /// scroll whichever one is showing, send the selected command, or switch between the two views.
    /// </summary>
    internal class CommandsScreen : Zaltelio.Taxi.UI.CommonScreens.BaseTaxiScreen
    {
        private CommandsList iCommandsList;
        private CommandInfoView iCommandInfoView;
        private GraphicButton iConfigureButton;
        private GraphicButton iInfoButton;

        #region Constructor

        public CommandsScreen()
            : base("CommandsScreen", "WindowHierarchy.Commands")
        {
            // iCommandsList is assigned only in InitialiseScreen, so the data source and
            // registration below must come after BaseInitialise.
            BaseInitialise(true);

            iCommandsList.DataSource = TaxiDataSource.Current.Commands;
            TaxiDataSource.Current.Commands.RegisterInterface(iCommandsList);

            // Fires when the meter turns on or off and can enable or disable the configure button.
            TaxiDataSource.Current.MeterData.MeterOnOff += MeterData_MeterOnOff;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Defaults are 3 columns and 107 px minimum row height. In portrait, the column count
        /// depends on width and the row height is a tenth of the height: 480x800 gives 2 columns of
        /// at least 80 px. The ScreenSize switch then overrides these values: 640x480 forces 2
        /// columns of 48 px, 800x480 only widens the detail header margin to 7, and 1024x600 raises
        /// rows to 120.
        /// </summary>
        protected override void InitialiseScreen(ScreenLogistics aScreen, ref Rectangle aMainRect)
        {
            int vMargin = 5;
            int vCommandCount = 3;
            int vMinimumRowHeight = 107;

            if (aScreen.IsPortrait)
            {
                vCommandCount = aScreen.Width >= 400 ? 2 : 1;
                vMinimumRowHeight = aScreen.Height / 10;
            }

            switch (aScreen.GetScreenSize())
            {
                case ScreenSize.Size640x480:
                    vCommandCount = 2;
                    vMinimumRowHeight = 48;
                    break;

                case ScreenSize.Size_800x480:
                    vMargin = 7;
                    break;

                case ScreenSize.Size_1024x600:
                    vMinimumRowHeight = 120;
                    break;
            }

            iCommandsList = new CommandsList();
            iCommandInfoView = new CommandInfoView();

            int vPadding = aScreen.ControlSpacing;

            // Shrinks the shared rectangle by ControlSpacing on every side before both views are
            // given the same bounds.
            aMainRect.Inflate(-vPadding, -vPadding);

            iCommandsList.Bounds = aMainRect;
            iCommandsList.TextWrappingMode = Wrapping.WordWrap;
            iCommandsList.FrameThickness = 1;
            iCommandsList.ShowHeader = false;
            iCommandsList.MinimumRowHeight = vMinimumRowHeight;
            iCommandsList.ColumnCount = vCommandCount;

            iCommandInfoView.Bounds = aMainRect;
            iCommandInfoView.FrameThickness = 1;
            iCommandInfoView.FillCentre = true;
            iCommandInfoView.HeaderMargin = vMargin;
            iCommandInfoView.TitleAlignment = Alignment.TopLeft;
            iCommandInfoView.WrappingMode = Wrapping.Standard;
            iCommandInfoView.Closed += OnCommandInfoViewClosed;
            // The detail view starts hidden and is shown only through OnInfoButtonClicked.
            iCommandInfoView.Visible = false;

            Controls.Add(iCommandsList);
            Controls.Add(iCommandInfoView);
        }

        protected override void InitialiseSidebars(ScreenLogistics aScreen)
        {
            SideBar vLeftTopSidebar = GetSideBar(SideBarName.SideBar1);
            SideBar vRightBottom = GetSideBar(SideBarName.SideBar2);

            vLeftTopSidebar.AddGraphicButton(
                "MiniHomeButton",
                new OnButtonClickedDelegate(OnHomeButtonClicked));

            vLeftTopSidebar.AddGraphicButton(
                "MiniBackButton",
                new OnButtonClickedDelegate(OnBackButtonClicked));

            // Without Feature.Custom1 no configure button is created and iConfigureButton stays
            // null. MeterData_MeterOnOff checks for that.
            if (Configuration.Current.Misc.IsFeatureAvailable(Feature.Custom1))
            {
                iConfigureButton = vLeftTopSidebar.AddGraphicButton(
                    "CommandsScreen.ConfigureButton",
                    new OnButtonClickedDelegate(OnConfigureButtonClicked));
            }

            iInfoButton = vLeftTopSidebar.AddGraphicButton(
                "CommandsScreen.InfoButton",
                new OnButtonClickedDelegate(OnInfoButtonClicked));

            // Without top/bottom scrolling, Send sits between the up and down buttons on the
            // right/bottom bar. With it, Send moves to the left/top bar so the second bar holds
            // all four scroll buttons.
            if (!aScreen.UseScrollTopAndBottom)
            {
                vRightBottom.AddGraphicButton(
                "MiniScrollUpButton",
                new OnButtonClickedDelegate(OnScrollUpButtonClicked));

                vRightBottom.AddGraphicButton(
                    "SendButton",
                    new OnButtonClickedDelegate(OnSendButtonClicked));

                vRightBottom.AddGraphicButton(
                    "MiniScrollDownButton",
                    new OnButtonClickedDelegate(OnScrollDownButtonClicked));
            }
            else
            {
                vLeftTopSidebar.AddGraphicButton(
                    "SendButton",
                    new OnButtonClickedDelegate(OnSendButtonClicked));

                vRightBottom.AddGraphicButton(
                    "MiniScrollTopButton",
                    new OnButtonClickedDelegate(OnScrollTopButtonClicked));

                vRightBottom.AddGraphicButton(
                    "MiniScrollUpButton",
                    new OnButtonClickedDelegate(OnScrollUpButtonClicked));

                vRightBottom.AddGraphicButton(
                    "MiniScrollDownButton",
                    new OnButtonClickedDelegate(OnScrollDownButtonClicked));

                vRightBottom.AddGraphicButton(
                    "MiniScrollBottomButton",
                    new OnButtonClickedDelegate(OnScrollBottomButtonClicked));
            }

            // Buttons are placed only after all of them have been added, so a new button must be
            // added before these calls.
            vLeftTopSidebar.LayoutControls();
            vRightBottom.LayoutControls();
        }

        #region Buttons

        /// <summary>
        /// While the detail view is open, the info button borrows the list-button theme of the
        /// driver messages screen to show that pressing it returns to the list. Invalidate repaints
        /// it with the new theme.
        /// </summary>
        private void UpdateInfoButton()
        {
            if (iCommandInfoView.Visible)
            {
                iInfoButton.Theme = "DriverMessagesScreen.ListButton";
            }
            else
            {
                iInfoButton.Theme = "CommandsScreen.InfoButton";
            }
            iInfoButton.Invalidate();
        }

        /// <summary>
        /// In list mode the scroll buttons page the list. In detail mode they move the data
        /// source's selection instead and show the row it returns. The up, down and bottom handlers
        /// follow the same pattern.
        /// </summary>
        private void OnScrollTopButtonClicked()
        {
            if (iCommandsList.Visible)
            {
                iCommandsList.ScrollStart();
            }
            else if (iCommandInfoView.Visible)
            {
                iCommandInfoView.DataSource = TaxiDataSource.Current.Commands.MoveSelectedTop();
            }
        }

        private void OnScrollUpButtonClicked()
        {
            if (iCommandsList.Visible)
            {
                iCommandsList.PageUp();
            }
            else if (iCommandInfoView.Visible)
            {
                // Get the command just above the selected command or the first command
                iCommandInfoView.DataSource = TaxiDataSource.Current.Commands.MoveSelectedUp();
            }
        }

        private void OnScrollDownButtonClicked()
        {
            if (iCommandsList.Visible)
            {
                iCommandsList.PageDown();
            }
            else if (iCommandInfoView.Visible)
            {
                // Get the command just below the selected command or the last command
                iCommandInfoView.DataSource = TaxiDataSource.Current.Commands.MoveSelectedDown();
            }
        }

        private void OnScrollBottomButtonClicked()
        {
            if (iCommandsList.Visible)
            {
                iCommandsList.ScrollEnd();
            }
            else if (iCommandInfoView.Visible)
            {
                iCommandInfoView.DataSource = TaxiDataSource.Current.Commands.MoveSelectedBottom();
            }
        }

        private void OnConfigureButtonClicked()
        {
            // Navigate to the config data screen
            TaxiDataSource.Current.WindowManager.BringToFront("ConfigCommandsScreen");
        }

        /// <summary>
        /// Toggles the detail view. Closing goes through iCommandInfoView.Close, and
        /// OnCommandInfoViewClosed, subscribed to its Closed event, shows the list again. Opening
        /// does nothing when no command is selected.
        /// </summary>
        private void OnInfoButtonClicked()
        {
            if (iCommandInfoView.Visible)
            {
                iCommandInfoView.Close();
            }
            else
            {
                Zaltelio.Taxi.Data.Commands.CommandsDataRow vSelectedCommand = TaxiDataSource.Current.Commands.SelectedItem;

                if (vSelectedCommand != null)
                {
                    iCommandsList.Visible = false;
                    iCommandInfoView.Visible = true;
                    iCommandInfoView.DataSource = vSelectedCommand;

                    UpdateInfoButton();
                }
            }
        }

        /// <summary>
        /// Sends the command currently selected in the shared Commands data, whichever view is
        /// showing.
        /// </summary>
        private void OnSendButtonClicked()
        {
            TaxiDataSource.Current.ExecuteCommand();
        }

        #endregion

        /// <summary>
        /// Restores list mode after the detail view closes. The list is invalidated because it was
        /// hidden while the selection may have moved in detail mode.
        /// </summary>
        private void OnCommandInfoViewClosed()
        {
            iCommandsList.Visible = true;
            iCommandsList.Invalidate();
            UpdateInfoButton();
        }

        #region Event handlers

        /// <summary>
        /// Locks command configuration while the meter is on. This only happens when the
        /// configuration keeps the meter shown while hired, a meter exists and the configure button
        /// was created; otherwise the button's state is left alone.
        /// </summary>
        private void MeterData_MeterOnOff(bool aMeterOn)
        {
            if (Configuration.Current.Meter.DoNotHideWhenHired && GetMeter() != null && iConfigureButton != null)
            {
                iConfigureButton.Enabled = !aMeterOn;
            }
        }

        #endregion

        #endregion

    }

    #endregion

    #region CommsMode

    /// <summary>
    /// Lets the driver pick a comms mode from a single-column list and write it to the stored
    /// parameters.
    /// </summary>
    internal class CommsModeScreen : BaseListScreen
    {
        //Helpers

        private Zaltelio.Taxi.Data.User.CommsModeDataSource iCommsModeDataSource;

        #region Constructor

        public CommsModeScreen()
            : base("CommsModeScreen", "CommsModeScreen.Title")
        {
            BaseInitialise(false);

            // The data source is created and loaded once per screen instance, not on each visit.
            iCommsModeDataSource = new Zaltelio.Taxi.Data.User.CommsModeDataSource();
            iCommsModeDataSource.Load();

            iListView.DataSource = iCommsModeDataSource;
        }

        #endregion

        #region Overridden methods

        public override void OnBroughtToFront()
        {
            base.OnBroughtToFront();
            // Resynchronises the highlighted row each time the screen is shown, so a selection
            // left by a cancelled visit is replaced.
            iCommsModeDataSource.RefreshSelection();
        }

        #endregion

        #region Implemented abstract methods

        /// <summary>
        /// Only Save and Cancel are offered. Cancel goes back without touching
        /// Configuration.Current.
        /// </summary>
        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar vLeftTopSidebar = GetSideBar(SideBarName.SideBar1);

            vLeftTopSidebar.AddGraphicButton(
                "SaveButton",
                new OnButtonClickedDelegate(OnSaveButtonClicked));

            vLeftTopSidebar.AddGraphicButton(
                "CancelButton",
                new OnButtonClickedDelegate(OnBackButtonClicked));
        }

        protected override Zaltelio.UI.Controls.ListView CreateList()
        {
            Zaltelio.UI.Controls.ListView vListView = new Zaltelio.UI.Controls.ListView();

            vListView.Header.Columns.Add("CommsModeScreen.Header.Mode", 100, Alignment.TopLeft);

            return vListView;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Copies the selected row's mode into Configuration.Current.Comm, persists the whole
        /// configuration through the data source, and then leaves the screen.
        /// </summary>
        private void OnSaveButtonClicked()
        {
            Zaltelio.Taxi.Data.User.CommsModeDataRow vCommsMode = (Zaltelio.Taxi.Data.User.CommsModeDataRow)iCommsModeDataSource.SelectedItem;

            Configuration.Current.Comm.CommsMode = vCommsMode.CommsMode;
            TaxiDataSource.Current.SaveParameters(Configuration.Current);

            OnBackButtonClicked();
        }

        #endregion
    }
    #endregion

    /// <summary>
    /// Lets the driver reorder the shared TaxiDataSource.Current.Commands, the same collection the
    /// commands screen shows, so reordering is visible there as well. Changes stay in memory until
    /// Save; Home and Cancel call RestoreCommandsOrder.
    /// </summary>
    internal class ConfigCommandsScreen : Zaltelio.Taxi.UI.CommonScreens.BaseTaxiScreen
    {
        private CommandsList iCommandsList;
        private MenuButtons iMoveButtons;

        #region Constructor

        public ConfigCommandsScreen()
            : base("ConfigCommandsScreen", "WindowHierarchy.ConfigCommands")
        {
            InitializeComponent();

            iCommandsList.DataSource = TaxiDataSource.Current.Commands;
            TaxiDataSource.Current.Commands.RegisterInterface(iCommandsList);
        }

        #endregion

        #region Methods

        /// <summary>
        /// In landscape a column of move buttons is put at the right edge of the main rectangle and
        /// the list is narrowed. In portrait no move column is built. Column widths: 75 by default,
        /// 70 on 640x480, 40 on 800x480. For example, with 800x480 and ControlSpacing 5, the move
        /// column is 40 + 10 = 50 px wide; the list loses 45 px and is then inset 5 px on every
        /// side. Top and bottom move buttons are added only with top/bottom scrolling, and
        /// CalculateButtonSize(1, count) stacks all the move buttons in one column. BaseInitialise
        /// runs last, after both controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            ScreenLogistics vScreen = Device.Current.ScreenLogistics;
            int vCommandColumnWidth = 75;

            bool vUseScrollTopAndBottom = vScreen.UseScrollTopAndBottom;
            bool vIsPortrait = vScreen.IsPortrait;

            bool vMoveButtonsInButtonList = vUseScrollTopAndBottom && !vIsPortrait;

            switch (vScreen.GetScreenSize())
            {
                case ScreenSize.Size640x480:
                    vCommandColumnWidth = 70;
                    break;

                case ScreenSize.Size_800x480:
                    vCommandColumnWidth = 40;
                    break;
            }

            InitializeSideBars(vMoveButtonsInButtonList, vIsPortrait);

            Rectangle vBounds = GetMainRect();
            int vMargin = vScreen.ControlSpacing;

            iCommandsList = new CommandsList();

            if (!vIsPortrait)
            {
                // Move buttons beside command list

                int vMoveButtonsListWidth = vCommandColumnWidth + (2 * vMargin);

                iMoveButtons = new MenuButtons();
                iMoveButtons.SuspendLayout();
                iMoveButtons.Location = new Point(vBounds.Right - vMoveButtonsListWidth, vBounds.Top);
                iMoveButtons.Size = new Size(vMoveButtonsListWidth, vBounds.Height);
                iMoveButtons.VerticalPadding = vMargin;
                iMoveButtons.HorizontalPadding = vMargin;
                iMoveButtons.ButtonImageTextOrientation = GraphicButton.ImageTextOrientation.BelowMiddle;
                iMoveButtons.ButtonCornerArcSize = 8;

                if (vUseScrollTopAndBottom)
                {
                    iMoveButtons.Add(
                        string.Empty,
                        "ConfigCommandsScreen.MoveTopButton",
                        new OnButtonClickedDelegate(OnMoveTopButtonClicked));
                }

                iMoveButtons.Add(
                    string.Empty,
                    "ConfigCommandsScreen.MoveUpButton",
                    new OnButtonClickedDelegate(OnMoveUpButtonClicked));

                iMoveButtons.Add(
                    string.Empty,
                    "ConfigCommandsScreen.MoveDownButton",
                    new OnButtonClickedDelegate(OnMoveDownButtonClicked));

                if (vUseScrollTopAndBottom)
                {
                    iMoveButtons.Add(
                        string.Empty,
                        "ConfigCommandsScreen.MoveBottomButton",
                        new OnButtonClickedDelegate(OnMoveBottomButtonClicked));
                }

                iMoveButtons.CalculateButtonSize(1, iMoveButtons.ButtonCount);

                iMoveButtons.ResumeLayout();

                vBounds.Width -= (vCommandColumnWidth + vMargin);
            }

            vBounds.Inflate(-vMargin, -vMargin);

            iCommandsList.Bounds = vBounds;

            iCommandsList.ShowHeader = false;

            Controls.Add(iCommandsList);
            Controls.Add(iMoveButtons);

            BaseInitialise();
        }

        /// <summary>
        /// The first argument decides whether the scroll-to-top and scroll-to-bottom buttons are
        /// added. The second decides whether the move-up and move-down buttons are added around the
        /// scroll buttons. The caller passes the landscape-with-top/bottom flag and the portrait
        /// flag, in that order.
        /// </summary>
        private void InitializeSideBars(bool aUseScrollTopAndBottom, bool aMoveButtonsInSideBar)
        {
            SideBar vLeftTopSidebar = GetSideBar(SideBarName.SideBar1);
            SideBar vRightBottomSidebar = GetSideBar(SideBarName.SideBar2);

            vLeftTopSidebar.AddGraphicButton(
                "MiniHomeButton",
                new OnButtonClickedDelegate(this.homeButton_ButtonClicked));
            vLeftTopSidebar.AddGraphicButton(
                "CancelButton",
                new OnButtonClickedDelegate(this.cancelButton_ButtonClicked));
            vLeftTopSidebar.AddGraphicButton(
                "SaveButton",
                new OnButtonClickedDelegate(this.saveButton_ButtonClicked));
            vLeftTopSidebar.AddGraphicButton(
                "ResetButton",
                new OnButtonClickedDelegate(this.OnResetButtonClicked));

            if (aMoveButtonsInSideBar)
            {
                vRightBottomSidebar.AddGraphicButton(
                    "ConfigCommandsScreen.MoveUpButton",
                    new OnButtonClickedDelegate(this.OnMoveUpButtonClicked));
            }

            if (aUseScrollTopAndBottom)
            {
                vRightBottomSidebar.AddGraphicButton(
                    "MiniScrollTopButton",
                    new OnButtonClickedDelegate(this.OnScrollTopButtonClicked));
            }

            vRightBottomSidebar.AddGraphicButton(
                "MiniScrollUpButton",
                new OnButtonClickedDelegate(this.OnScrollUpButtonClicked));

            vRightBottomSidebar.AddGraphicButton(
                "MiniScrollDownButton",
                new OnButtonClickedDelegate(this.OnScrollDownButtonClicked));

            if (aUseScrollTopAndBottom)
            {
                vRightBottomSidebar.AddGraphicButton(
                    "MiniScrollBottomButton",
                    new OnButtonClickedDelegate(this.OnScrollBottomButtonClicked));
            }

            if (aMoveButtonsInSideBar)
            {
                vRightBottomSidebar.AddGraphicButton(
                    "ConfigCommandsScreen.MoveDownButton",
                    new OnButtonClickedDelegate(this.OnMoveDownButtonClicked));
            }

            vLeftTopSidebar.LayoutControls();
            vRightBottomSidebar.LayoutControls();
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Home and Cancel both discard unsaved reordering before leaving. Save persists the
        /// current order instead.
        /// </summary>
        private void homeButton_ButtonClicked()
        {
            TaxiDataSource.Current.RestoreCommandsOrder();
            this.OnHomeButtonClicked();
        }

        private void cancelButton_ButtonClicked()
        {
            TaxiDataSource.Current.RestoreCommandsOrder();
            this.OnBackButtonClicked();
        }

        private void saveButton_ButtonClicked()
        {
            TaxiDataSource.Current.SaveCommandsOrder();
            this.OnBackButtonClicked();
        }

        /// <summary>
        /// Resets the order but stays on the screen, so the driver can still save or cancel.
        /// </summary>
        private void OnResetButtonClicked()
        {
            TaxiDataSource.Current.ResetCommandsOrder();
        }

        /// <summary>
        /// Each move handler acts on the selected command in the shared Commands data. The list is
        /// registered with that data, and no repaint is requested here.
        /// </summary>
        private void OnMoveTopButtonClicked()
        {
            TaxiDataSource.Current.Commands.MoveSelectedCommandOrderTop();
        }

        private void OnMoveUpButtonClicked()
        {
            TaxiDataSource.Current.Commands.MoveSelectedCommandOrderUp();
        }

        private void OnMoveDownButtonClicked()
        {
            TaxiDataSource.Current.Commands.MoveSelectedCommandOrderDown();
        }

        private void OnMoveBottomButtonClicked()
        {
            TaxiDataSource.Current.Commands.MoveSelectedCommandOrderBottom();
        }

        /// <summary>
        /// The scroll handlers only page or jump the list and do not change the selection or the
        /// order.
        /// </summary>
        private void OnScrollTopButtonClicked()
        {
            iCommandsList.ScrollStart();
        }

        private void OnScrollUpButtonClicked()
        {
            iCommandsList.PageUp();
        }

        private void OnScrollDownButtonClicked()
        {
            iCommandsList.PageDown();
        }

        private void OnScrollBottomButtonClicked()
        {
            iCommandsList.ScrollEnd();
        }

        #endregion

    }

    /// <summary>
    /// Check list for choosing which job actions are enabled. It edits
    /// TaxiDataSource.Current.CurrentJobActions and offers Home, Cancel, Save and Reset.
    /// </summary>
    internal class ConfigJobActionsScreen : BaseListScreen
    {

        #region Constructor

        public ConfigJobActionsScreen()
            : base("ConfigJobActionsScreen", "WindowHierarchy.ConfigJobActions")
        {
            BaseInitialise(false);

            iListView.DataSource = TaxiDataSource.Current.CurrentJobActions;
        }

        #endregion

        #region Overridden methods

        public override void OnEnterScreen()
        {
            // Restoring before base.OnEnterScreen drops unsaved ticks from an earlier visit before
            // the list is shown.
            TaxiDataSource.Current.RestoreJobActions();
            base.OnEnterScreen();
        }

        #endregion

        #region Implemented abstract methods

        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar vLeftTopSidebar = GetSideBar(SideBarName.SideBar1);

            vLeftTopSidebar.AddGraphicButton("MiniHomeButton", new OnButtonClickedDelegate(OnHomeButtonClicked));
            vLeftTopSidebar.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnBackButtonClicked));
            vLeftTopSidebar.AddGraphicButton("SaveButton", new OnButtonClickedDelegate(OnSaveButtonClicked));
            vLeftTopSidebar.AddGraphicButton("ResetButton", new OnButtonClickedDelegate(OnResetButtonClicked));
        }

        /// <summary>
        /// The column widths 84 and 16 add up to 100, the single width the comms mode list uses.
        /// </summary>
        protected override Zaltelio.UI.Controls.ListView CreateList()
        {
            Zaltelio.UI.Controls.ListView vListView = new Zaltelio.UI.Controls.CheckListView();

            vListView.Header.Columns.Add("JobActionsCheckList.Header.Action", 84, Alignment.TopLeft);
            vListView.Header.Columns.Add("JobActionsCheckList.Header.Icon", 16, Alignment.TopLeft);

            return vListView;
        }

        #endregion

        #region Event Handlers

        private void OnSaveButtonClicked()
        {
            TaxiDataSource.Current.SaveJobActions();
            OnBackButtonClicked();
        }

        /// <summary>
        /// This list is not registered with its data source, unlike the map and command lists, so
        /// it is repainted here after the reset.
        /// </summary>
        private void OnResetButtonClicked()
        {
            TaxiDataSource.Current.ResetJobActions();
            iListView.Invalidate();
        }

        #endregion
    }

    /// <summary>
    /// Check list of map shortcuts backed by TaxiDataSource.Current.MapConfig. It restores on entry
    /// and persists only from Save, and a further button opens the map views screen.
    /// </summary>
    internal class ConfigMapScreen : BaseListScreen
    {
        #region Constructor

        public ConfigMapScreen()
            : base("ConfigMapScreen", "ConfigMapScreen.Title")
        {
            BaseInitialise(true);

            iListView.DataSource = TaxiDataSource.Current.MapConfig;
            TaxiDataSource.Current.MapConfig.RegisterInterface(iListView);
        }

        #endregion

        #region Overridden methods

        public override void OnEnterScreen()
        {
            // Rereads the saved map settings on every entry so edits cancelled earlier do not
            // show.
            TaxiDataSource.Current.MapConfig.Restore();
            base.OnEnterScreen();
        }

        #endregion

        #region Implemented abstract methods

        protected override void AddSidebarButtons(bool aUseScrollTopAndBottom)
        {
            SideBar vLeftTopSidebar = GetSideBar(SideBarName.SideBar1);

            vLeftTopSidebar.AddGraphicButton("MiniHomeButton", new OnButtonClickedDelegate(OnHomeButtonClicked));
            vLeftTopSidebar.AddGraphicButton("CancelButton", new OnButtonClickedDelegate(OnBackButtonClicked));
            vLeftTopSidebar.AddGraphicButton("SaveButton", new OnButtonClickedDelegate(OnSaveButtonClicked));

            // With top/bottom scrolling the map view button joins the left/top bar; otherwise it
            // goes on the right/bottom bar.
            if (aUseScrollTopAndBottom)
            {
                vLeftTopSidebar.AddGraphicButton("MapViewButton", new OnButtonClickedDelegate(OnMapViewsButtonClicked));
            }
            else
            {
                SideBar vRightBottomSidebar = GetSideBar(SideBarName.SideBar2);
                vRightBottomSidebar.AddGraphicButton("MapViewButton", new OnButtonClickedDelegate(OnMapViewsButtonClicked));
            }
        }

        protected override Zaltelio.UI.Controls.ListView CreateList()
        {
            Zaltelio.UI.Controls.CheckListView vListView = new Zaltelio.UI.Controls.CheckListView();

            vListView.Header.Columns.Add("ConfigNavigationScreen.Shortcut", 84, Alignment.TopLeft);
            vListView.Header.Columns.Add(string.Empty, 16, Alignment.TopLeft);

            return vListView;
        }

        #endregion

        #region Event Handlers

        private void OnSaveButtonClicked()
        {
            TaxiDataSource.Current.SaveMapConfig();
            OnBackButtonClicked();
        }

        /// <summary>
        /// Opens the map views screen on top of this one and does not save or restore MapConfig
        /// first.
        /// </summary>
        private void OnMapViewsButtonClicked()
        {
            TaxiDataSource.Current.WindowManager.BringToFront("MapViewsScreen", true);
        }

        #endregion
    }
}
