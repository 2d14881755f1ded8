/*
 * Holds card swipe and payment settings as a parameter row: a swipe mode, bit-flag credit and
 * loyalty modes, a pay/withdraw mode, the reader port and type, and a sync host and port. Several
 * getters first check DeviceSecurity.Current.SystemSettings, and when OverrideVehicleParameters is
 * set and Version is high enough, those settings win over the stored parameters. The reader type
 * is not worked out on read but cached by InitCachedParameters, and ExternalCardReaderType and
 * UseExternalCardHandler see only that cache. SwipeSettingsChanged compares a previous
 * SystemSettings against the current state to tell whether the loyalty or reader choice changed.
 */
using Zaltelio.Data;
using Zaltelio.Devices;

namespace Zaltelio.Parameters
{
    public class SwipeParameters : ParameterTypesDataRow
    {
        /// <summary>
        /// Values run 0 to 5 in declared order, so None is 0, which is also the value of
        /// iCachedCardReaderType before InitCachedParameters runs.
        /// </summary>
        public enum CardReaderType : byte
        {
            None,
            YesPay,
            IngenicoEcr,
            Uniteller,
            PayPalHere,
            Bluetooth_PIA
        }

        /// <summary>
        /// Compared with the whole swipe-mode byte rather than as flags: Printer is 3 and
        /// GSoftPaymentApp is 4.
        /// </summary>
        private enum SwipeMode : byte
        {
            None,
            External,
            Internal,
            Printer,
            GSoftPaymentApp
        }

        /// <summary>
        /// Bit flags within the credit-card mode byte; e.g. 9 sets Enabled and ExternalHandler, so
        /// UsingCreditCards is true and the reader type taken from the parameters becomes YesPay.
        /// </summary>
        private enum CreditCardModeFlags : byte
        {
            Enabled = 1,
            RequireCV2 = 2,
            OmegaFormat = 4,
            ExternalHandler = 8,
            ExternalUpload = 16,
            ExternalSendIncomplete = 32
        }

        /// <summary>
        /// Bit flags within the loyalty mode byte, read only when the system settings do not
        /// override them.
        /// </summary>
        private enum LoyaltyCardModeFlags : byte
        {
            Enabled = 1,
            RequirePassword = 2
        }

        private ByteParameter iCardSwipeMode;
        private ByteParameter iCreditCardMode;
        private ByteParameter iLoyaltyCardMode;
        private ByteParameter iPayWithdrawMode;

        public bool UsingSwipe
        {
            get { return CardTypesInUse() > 0; }
        }

        public bool UsingMultipleCardTypes
        {
            get
            {
                // Pay-and-withdraw counts as two in CardTypesInUse, so enabling it alone already
                // makes this true.
                return CardTypesInUse() > 1;
            }
        }

        public bool UsingCreditCards
        {
            get { return ((iCreditCardMode.Value & (byte)CreditCardModeFlags.Enabled) > 0); }
        }

        public bool UsingLoyaltyCards
        {
            get 
            {
                // Loyalty needs a system settings Version above 3 to override, a higher threshold
                // than the reader type and printer swipe, which need above 2.
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 3)
                {
                    return DeviceSecurity.Current.SystemSettings.UsingLoyaltyCards;
                }
                return ((iLoyaltyCardMode.Value & (byte)LoyaltyCardModeFlags.Enabled) > 0); 
            }
        }

        public bool UsingPayAndWithdrawCards
        {
            // Any non-zero byte enables it; the value is not read as flags.
            get { return (iPayWithdrawMode.Value != 0); }
        }

        public bool UsingOmegaFormat
        {
            get { return (iCreditCardMode.Value & (byte)CreditCardModeFlags.OmegaFormat) > 0; }
        }

        public bool RequireCreditCardCV2
        {
            get { return ((iCreditCardMode.Value & (byte)CreditCardModeFlags.RequireCV2) > 0); }
        }

        public bool UseExternalCardHandler
        {
            // Reads the cached type, so this stays false until InitCachedParameters has set a type
            // other than None.
            get { return (ExternalCardReaderType != CardReaderType.None); }
        }

        public bool ExternalCardHandlerUploadEnabled
        {
            get { return (iCreditCardMode.Value & (byte)CreditCardModeFlags.ExternalUpload) > 0; }
        }

        public bool RequireLoyaltyPassword
        {
            get {
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 3)
                {
                    return DeviceSecurity.Current.SystemSettings.RequireLoyaltyPassword;
                }
                return ((iLoyaltyCardMode.Value & (byte)LoyaltyCardModeFlags.RequirePassword) > 0); 
            }
        }

        public bool SwipeFromPrinter
        {
            get 
            {
                if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
                {
                    return DeviceSecurity.Current.SystemSettings.PrinterSwipe;
                }
                // Compared as a whole byte, so only exactly 3 selects printer swipe.
                return (iCardSwipeMode.Value == (byte)SwipeMode.Printer); 
            }
        }

        public bool LaunchGSoftPaymentApp
        {
            // Has no system settings override, unlike SwipeFromPrinter.
            get { return (iCardSwipeMode.Value == (byte)SwipeMode.GSoftPaymentApp); }
        }

        #region Card reader

        private ByteParameter iCardReaderComPort;
        public string CardReaderComPort
        {
            // The stored byte (default 1) is turned into a name by
            // Device.Current.ExternalComPortName rather than formatted here.
            get { return Device.Current.ExternalComPortName(iCardReaderComPort.Value); }
        }

        private ByteParameter iCardReaderType;
        private CardReaderType iCachedCardReaderType;
        public CardReaderType ExternalCardReaderType
        {
            get { return iCachedCardReaderType; }
        }
        private CardReaderType ExternalCardReaderTypeFromParam
        {
            get
            {
                // The ExternalHandler flag forces YesPay whatever the stored reader type is;
                // otherwise the byte is cast as is.
                if ( (iCreditCardMode.Value & (byte)CreditCardModeFlags.ExternalHandler) > 0 )
                {
                    return CardReaderType.YesPay;        
                }
                return (CardReaderType)iCardReaderType.Value; 
            }
        }

        #endregion

        #region Synchronisation

        private StringParameter iSynchronisationHostAddress;
        public string SynchronisationHostAddress
        {
            get { return iSynchronisationHostAddress.Value; }
        }

        private Int32Parameter iSynchronisationPort;
        public int SynchronisationPort
        {
            get { return iSynchronisationPort.Value; }
        }

        #endregion
        
        public SwipeParameters() : base("ParametersType.Swipe")
        {
            iCardSwipeMode = new ByteParameter( ParameterIds.Swipe_CardSwipeMode, "Parameter.Swipe.CardSwipeMode", (byte)(SwipeMode.None)); 
            iCreditCardMode = new ByteParameter( ParameterIds.Swipe_CreditCardMode, "Parameter.Swipe.CreditCardMode", 0);
            iLoyaltyCardMode = new ByteParameter( ParameterIds.Swipe_LoyaltyCardMode, "Parameter.Swipe.LoyaltyCardMode", 0);
            iPayWithdrawMode = new ByteParameter( ParameterIds.Swipe_PayWithdrawMode, "Parameter.Swipe.PayWithdrawMode", 0);
            iCardReaderComPort = new ByteParameter( ParameterIds.Swipe_CardReaderComPort, "Parameter.Swipe.CardReaderComPort", 1);
            iCardReaderType = new ByteParameter(ParameterIds.Swipe_CardReaderType, "Parameter.Swipe.CardReaderType", 0);
            iSynchronisationHostAddress = new StringParameter(ParameterIds.Swipe_SynchronisationHostAddress, "Parameter.Swipe.SynchronisationHostAddress", string.Empty);    
            iSynchronisationPort = new Int32Parameter(ParameterIds.Swipe_SynchronisationPort, "Parameter.Swipe.SynchronisationPort", 0);
                    
            this.Parameters.Add(iCardSwipeMode); 
            this.Parameters.Add(iCreditCardMode);
            this.Parameters.Add(iLoyaltyCardMode);
            this.Parameters.Add(iPayWithdrawMode);
            this.Parameters.Add(iCardReaderComPort);
            this.Parameters.Add(iCardReaderType);
            this.Parameters.Add(iSynchronisationHostAddress);
            this.Parameters.Add(iSynchronisationPort);
        }

        public override void InitCachedParameters()
        {
            // Fixes the reader type once: the system settings value when they override with
            // Version above 2, otherwise the type derived from the parameters. Later changes to
            // either are not seen until this runs again.
            if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
            {
                iCachedCardReaderType = DeviceSecurity.Current.SystemSettings.CardReaderType;
            }
            else
            {
                iCachedCardReaderType = ExternalCardReaderTypeFromParam;
            }
        }

        /// <summary>
        /// Returns true when the loyalty-card choice or the reader type differs from what the given
        /// old settings produced.
        /// </summary>
        public bool SwipeSettingsChanged(SystemSettings aOldSettings)
        {
            bool usingLoyaltyCards;

            // Using loyalty cards
            if (aOldSettings.OverrideVehicleParameters && aOldSettings.Version > 3)
            {
                // Rebuilds what UsingLoyaltyCards gave under the old settings, with the same
                // override test, so it can be compared with the current result.
                usingLoyaltyCards = aOldSettings.UsingLoyaltyCards;
            }
            else
            {
                usingLoyaltyCards = ((iLoyaltyCardMode.Value & (byte)LoyaltyCardModeFlags.Enabled) > 0);
            }
            if (usingLoyaltyCards != UsingLoyaltyCards)
            {
                return true;
            }

            // Card reader
            if (DeviceSecurity.Current.SystemSettings.OverrideVehicleParameters && DeviceSecurity.Current.SystemSettings.Version > 2)
            {
                // The current settings override, so the cached reader is compared with their
                // reader type, and the old settings play no part in this branch.
                return (iCachedCardReaderType != DeviceSecurity.Current.SystemSettings.CardReaderType);
            }
            // Only the old settings overrode, so the cache is compared with the type the
            // parameters give now.
            if (aOldSettings.OverrideVehicleParameters && aOldSettings.Version > 2)
            {
                // Compares the card reader using the processed logic
                return (iCachedCardReaderType != ExternalCardReaderTypeFromParam);
            }
            // Neither the old nor the current settings override the reader, so no reader change is
            // reported.
            return false;
        }

        private int CardTypesInUse()
        {
            // Credit and loyalty each add one and pay-and-withdraw adds two, e.g. credit plus
            // pay-and-withdraw gives 3.
            int count = 0;
            if (UsingCreditCards)
            {
                count++;
            }
            if (UsingLoyaltyCards)
            {
                count++;
            }
            if (UsingPayAndWithdrawCards)
            {
                count += 2; // Pay and withdraw counts as 2 cards
            }
            return count;
        }
    }
}
