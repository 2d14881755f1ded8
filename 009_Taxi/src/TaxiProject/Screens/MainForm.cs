using System;
using System.Collections.Generic;

using Zaltelio.Core;
using Zaltelio.Core.Text;

using Zaltelio.UI.Controls;

using Zaltelio.Taxi.Data;
using Zaltelio.Taxi.Data.Addresses;

using Zaltelio.Taxi.UI.CommonScreens;

namespace Zaltelio.Taxi.Application
{
    public abstract partial class MainForm : BaseMainForm
    {
        /// <summary>
        /// Save a reference to this class as the single instance because this class is also a window manager.
        /// </summary>
        public static MainForm Instance;

        /// <summary>
        /// Happens when a home screen change happens.
        /// </summary>
        public abstract void OnHomeScreenChanged();

        /// <summary>
        /// Happens when a value entry process has been accepted.
        /// </summary>
        /// <param name="aAction">Action triggered by the numeric entry screen.</param>
        /// <param name="aValue">Entered and accepted value.</param>
        public abstract void OnValueEntryAccepted(ValueEntryAction aAction, string aValue);

        /// <summary>
        /// Button Yes was selected.
        /// </summary>
        /// <param name="aYesNoAction">Selected yes/no action.</param>
        public abstract void OnYesSelected(YesNoAction aYesNoAction);

        /// <summary>
        /// Handles the No button press
        /// </summary>
        /// <param name="aYesNoAction">Selected yes/no action.</param>
        public abstract void OnNoSelected(YesNoAction aYesNoAction);
        
        /// <summary>
        /// Serial number has beed found to be missing. Prompt the user to fix this.
        /// </summary>
        public abstract void PopUpActivationCode();

        /// <summary>
        /// Open a phone number entry screen.
        /// </summary>
        public abstract void PopupPhoneNumberEntryScreen();
        
        /// <summary>
        /// The system requires an address lookup. Prompt the user to complete one.
        /// </summary>
        /// <param name="aSelectionOrder">List the possible address searches and their order of execution.</param>
        /// <param name="aAction">The action to flag depending on the correct address selected.</param>
        public abstract bool StartAddressLookup(AddressSearcher.SelectionOrder aSelectionOrder, AddressSearcher.AddressSelectionAction aAction);
        
        /// <summary>
        /// Construct this class.
        /// </summary>
        public MainForm()
            : base()
        {
            // The most recently constructed form becomes the single instance; later code reaches
            // the window manager through this static.
            Instance = this;
            // Programmer events in MdtProgrammerScreen marshal onto Window.Synchroniser, so this
            // form must exist before any such event fires.
            Window.Synchroniser = this;
            InitializeComponent();
        }

        /// <summary>
        /// Pops up the numeric entry screen.
        /// </summary>
        /// <param name="aTitle">Translation key of the entry title.</param>
        /// <param name="aValue">Initial value.</param>
        /// <param name="aMaximumLength">Maximum length of the entered value.</param>
        /// <param name="aAction">The action to flag depending on the correct address selected.</param>
        /// <param name="aShowMeter">Show the meter with this screen?</param>
        public void PopUpNumericEntryScreen
            (string aTitle, string aValue, int aMaximumLength, ValueEntryAction aAction, bool aShowMeter)
        {
            // Only the length limit applies here (FormatType.None); the second constructor
            // argument is left empty.
            NumericEntryValue lValue = new NumericEntryValue(aTitle, string.Empty, aValue, NumericFormatting.Create(FormatType.None, aMaximumLength));
            PopUpNumericEntryScreen(lValue, aAction, aShowMeter);
        }

        /// <summary>
        /// Pops up the numeric entry screen.
        /// </summary>
        /// <param name="aTitle">Translation key of the entry title.</param>
        /// <param name="aValue">Initial value.</param>
        /// <param name="aType">Type of the entered value.</param>
        /// <param name="aAction">The action to flag depending on the correct address selected.</param>
        /// <param name="aShowMeter">Show the meter with this screen?</param>
        public void PopUpNumericEntryScreen
            (string aTitle, string aValue, FormatType aType, ValueEntryAction aAction, bool aShowMeter)
        {
            // The format type alone sets the entry rules here; no explicit length is passed.
            NumericEntryValue lValue = new NumericEntryValue(aTitle, string.Empty, aValue, NumericFormatting.Create(aType));
            PopUpNumericEntryScreen(lValue, aAction, aShowMeter);
        }


        /// <summary>
        /// Pops up the numeric entry screen.
        /// </summary>
        /// <param name="aTitle">Translation key of the entry title.</param>
        /// <param name="aMaximumLength">Maximum length of the entered value.</param>
        /// <param name="aAction">The action to flag depending on the correct address selected.</param>
        /// <param name="aShowMeter">Show the meter with this screen?</param>
        public void PopUpPasswordEntryScreen
            (string aTitle, int aMaximumLength, ValueEntryAction aAction, bool aShowMeter)
        {
            // The initial value is always empty, so no previous secret is prefilled.
            NumericEntryValue lValue = new NumericEntryValue
                (aTitle, string.Empty, string.Empty, NumericFormatting.Create(FormatType.None, aMaximumLength));
            // This is set on the value object before it is handed to the screen, so masking is in
            // place when the screen opens.
            lValue.Format.Password = true;
            PopUpNumericEntryScreen(lValue, aAction, aShowMeter);
        }

        /// <summary>
        /// Show the meter totals screen.
        /// </summary>
        /// <param name="aShiftTotals">Show the shift totals?</param>
        public void ShowMeterTotals(bool aShiftTotals)
        {
            // If no screen is registered under this name, nothing happens. If a screen of another
            // type is registered under it, the direct cast throws.
            MeterTotalsScreen lScreen = (MeterTotalsScreen)iWindowManager.GetScreen("MeterTotalsScreen");
            if (lScreen != null)
            {
                lScreen.ShowTotals(aShiftTotals);
                iWindowManager.BringToFront(lScreen, true);
            }
        }

        #region Designer Generated Code
        /// <summary>
        /// The form itself stays hidden; only its screens are shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.Visible = false;
        }
        #endregion
    }
}
