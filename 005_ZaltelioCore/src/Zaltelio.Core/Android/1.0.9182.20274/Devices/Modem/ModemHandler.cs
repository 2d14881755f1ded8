/*
 * Defines the modem interface the rest of the code drives: power, SIM selection, network setup,
 * voice calls and status queries. Its defaults do nothing or fail, and platform subclasses
 * override them. The SIM index given to PowerOn or SwitchSimCard is stored in iCurrentSimIndex
 * before the virtual overload runs, so overrides read the slot from there. SignalInfo carries the
 * network status that a CheckGsmSignalStrength override fills in, and SubscriberIdentity carries
 * the IMEI, IMSI and ICCID that GetSubscriberIdentity returns.
 */
using Zaltelio.Debug;

namespace Zaltelio.Devices.Modem
{
    public class ModemHandler
    {
        public enum VoiceCallState
        {
            NoCall,
            Dialing,
            Active,
            Ended,
            Failed,
            /// <summary>
            /// The upper-case names are aliases with the same values, so CALL_STATE_CALL_ACTIVE and
            /// Active compare equal.
            /// </summary>
            CALL_STATE_CALL_INITIALISING = NoCall,
            CALL_STATE_CALL_STARTED = Dialing,
            CALL_STATE_CALL_ACTIVE = Active,
            CALL_STATE_CALL_ENDED = Ended,
            CALL_STATE_CALL_FAILED = Failed
        }

        public enum ModemType
        {
            Gsm
        }

        /// <summary>
        /// Name of the network adapter the modem's data link uses
        /// </summary>
        public virtual string AdapterName
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Protected so that subclasses drive the call state; callers read it through
        /// GetVoiceCallStatus.
        /// </summary>
        protected VoiceCallState VoiceCallStatus
        {
            get { return iVoiceCallStatus; }
            set { iVoiceCallStatus = value; }
        }

        public bool CommandsPossibleWhenConnected
        {
            get
            {
                return iCommandsPossibleWhenConnected;
            }
            set
            {
                iCommandsPossibleWhenConnected = value;
            }
        }

        /// <summary>
        /// AndroidModemHandler's SIM selection logs through iLogger, so assign this before PowerOn
        /// or SwitchSimCard there.
        /// </summary>
        public DebugLogger Logger
        {
            get
            {
                return iLogger;
            }
            set
            {
                iLogger = value;
            }
        }

        public void PowerOn(int aSimIndex)
        {
            // Stored first because the parameterless overload takes the slot from this field.
            iCurrentSimIndex = aSimIndex;
            PowerOn();
        }

        public virtual void PowerOn()
        {}


        public virtual void PowerOff()
        {}

        /// <summary>
        /// Both steps are virtual, so the base Reboot does nothing unless a subclass overrides
        /// them.
        /// </summary>
        public virtual void Reboot()
        {
            PowerOff();
            PowerOn();
        }

        public void SwitchSimCard(int aSimIndex, bool aForceReboot)
        {
            iCurrentSimIndex = aSimIndex;
            SwitchSimCard(aForceReboot);
        }

        public virtual void SwitchSimCard(bool aForceReboot)
        {
            // The base power cycles whatever aForceReboot says, so the new iCurrentSimIndex is
            // picked up by PowerOn.
            PowerOff();
            PowerOn();
        }

        /// <summary>
        /// Sets up the data link's access point
        /// </summary>
        public virtual void Setup(string aApn, string aUsername, string aPassword)
        {}

        public virtual bool Autobaud()
        {
            return false;
        }

        /// <summary>
        /// Selects the network operator (the platform's choice here)
        /// </summary>
        public virtual bool SelectOperator(string aOperator)
        {
            return true;
        }

        /// <summary>
        /// Sets the packet data context (the platform's own here)
        /// </summary>
        public virtual bool SetPdpContext(string aApn)
        {
            return true;
        }

        public virtual bool SetGsmFrequencyBand(int aBand)
        {
            return false;
        }

        public virtual bool MakeVoiceCall(string aNumber)
        {
            // The base cannot dial, so the status reads Failed at once and false is returned.
            VoiceCallStatus = VoiceCallState.Failed;
            return false;
        }

        public virtual void UpdateVoiceCallStatus()
        {}

        public virtual bool HangUpVoiceCall()
        {
            // Resets the status to NoCall while still returning false.
            VoiceCallStatus = VoiceCallState.NoCall;
            return false;
        }

        public virtual VoiceCallState GetVoiceCallStatus()
        {
            return VoiceCallStatus;
        }

        public virtual uint GetVoiceCallVolume()
        {
            // Volume goes through the device's audio routing rather than the modem, as a
            // percentage.
            return Device.Current.AudioRouting.GetVoiceCallVolume();
        }

        public virtual void SetVoiceCallVolume(uint aPercentage)
        {
            Device.Current.AudioRouting.SetVoiceCallVolume(aPercentage);
        }

        public virtual bool CheckGsmSignalStrength(SignalInfo aInfo)
        {
            return false;
        }

        public virtual bool GetSubscriberIdentity(out SubscriberIdentity aSubscriberIdentity)
        {
            // The out value is always a fresh, empty identity here, so callers can read it even
            // when false is returned.
            aSubscriberIdentity = new SubscriberIdentity();
            return false;
        }

        protected DebugLogger iLogger;
        protected int iCurrentSimIndex;
        private bool iCommandsPossibleWhenConnected;
        private VoiceCallState iVoiceCallStatus;
    }

    public class SignalInfo
    {
        public enum PacketNetworkType : byte
        {
            Unknown,
            Gprs,
            Edge,
            Umts,
            Evdo,
            Hspa
        }

        public const byte KNotRegistered = 0;
        public const byte KRegisteredHome = 1;
        public const byte KSearching = 2;
        public const byte KDenied = 3;
        public const byte KRegisteredRoaming = 5;
        public const byte KRegistrationReadFailed = 255;

        public int SignalStrength
        {
            get
            {
                return iSignalStrength;
            }
            set
            {
                iSignalStrength = value;
            }
        }

        public int BitErrorRate
        {
            get
            {
                return iBitErrorRate;
            }
            set
            {
                iBitErrorRate = value;
            }
        }

        public string Operator
        {
            get
            {
                return iOperator;
            }
            set
            {
                iOperator = value;
            }
        }

        public byte Registration
        {
            get
            {
                return iRegistration;
            }
            set
            {
                iRegistration = value;
            }
        }

        public bool Registered
        {
            get
            {
                // Only home (1) and roaming (5) count; searching (2), denied (3) or a failed read
                // (255) give false.
                return iRegistration == KRegisteredHome ||
                       iRegistration == KRegisteredRoaming;
            }
        }

        public int NetworkRejectCause
        {
            get
            {
                return iNetworkRejectCause;
            }
            set
            {
                iNetworkRejectCause = value;
            }
        }

        public PacketNetworkType NetworkType
        {
            get
            {
                return iNetworkType;
            }
            set
            {
                iNetworkType = value;
            }
        }

        public string NetworkTypeSymbol
        {
            get
            {
                // Umts and Evdo share "3G"; Unknown gives an empty string.
                switch (iNetworkType)
                {
                    case PacketNetworkType.Gprs:
                        return "G";
                    case PacketNetworkType.Edge:
                        return "E";
                    case PacketNetworkType.Umts:
                    case PacketNetworkType.Evdo:
                        return "3G";
                    case PacketNetworkType.Hspa:
                        return "H";
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// AndroidModemHandler copies CommandsPossibleWhenConnected into this.
        /// </summary>
        public bool Live
        {
            get
            {
                return iLive;
            }
            set
            {
                iLive = value;
            }
        }

        int iSignalStrength;
        int iBitErrorRate;
        /// <summary>
        /// Operator starts empty rather than null. The other fields start at zero, which means
        /// KNotRegistered and Unknown.
        /// </summary>
        string iOperator = string.Empty;
        PacketNetworkType iNetworkType;
        byte iRegistration;
        int iNetworkRejectCause;
        bool iLive;
    }

    public class SubscriberIdentity
    {
        public string Imei
        {
            get
            {
                return iImei;
            }
            set
            {
                iImei = value;
            }
        }

        public string Imsi
        {
            get
            {
                return iImsi;
            }
            set
            {
                iImsi = value;
            }
        }

        public string IccId
        {
            get
            {
                return iIccId;
            }
            set
            {
                iIccId = value;
            }
        }

        /// <summary>
        /// Each identifier stays an empty string until a handler fills it.
        /// </summary>
        private string iImei = string.Empty;
        private string iImsi = string.Empty;
        private string iIccId = string.Empty;
    }
}
