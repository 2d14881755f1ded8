/*
 * Implements the modem handler on Android's TelephonyManager; dialling keeps the base behaviour.
 * Per-slot SIM support is optional. EnableSimSwitch checks the siminfo content provider and,
 * through AndroidTelephony, per-slot methods reached by reflection. Only when both are present
 * does SIM selection broadcast a default-data-SIM intent and do operator and identity reads go per
 * slot. Otherwise the TelephonyManager's own single values are used.
 */
using Android.Telephony;

namespace Zaltelio.Devices.Modem
{
    internal class AndroidModemHandler : ModemHandler
    {
        public AndroidModemHandler()
        {
            // AndroidTelephony absorbs any failure to reach the telephony interface, which leaves
            // SIM switching unavailable.
            iTelephonyManager = (TelephonyManager)Zaltelio.OperatingSystems.AndroidAppContext.GetSystemService(Android.Content.Context.TelephonyService);
            iTelephony = new AndroidTelephony(iTelephonyManager);

            // CheckGsmSignalStrength copies this into SignalInfo.Live.
            CommandsPossibleWhenConnected = true;
        }

        public bool SimSwitchPossible
        {
            get
            {
                return iSimSwitchPossible;
            }
        }

        public void EnableSimSwitch()
        {
            try
            {
                using (var aSimUri = Android.Net.Uri.Parse(KSimInfoUri))
                {
                    var aResolver = Zaltelio.OperatingSystems.AndroidAppContext.Wrapper.ContentResolver;
                    using (var aReader = new OperatingSystems.AndroidDbReader(aResolver.Query(aSimUri, null, null, null, null)))
                    {
                        // Both the _id and slot columns must exist, since SelectDataSim maps a
                        // slot to an id through them; InitMtk must then find the per-slot methods.
                        if (aReader.ColumnExists(KSimIdColumn) && aReader.ColumnExists(KSlotColumn))
                        {
                            iSimSwitchPossible = iTelephony.InitMtk();
                        }
                    }
                }
            }
            catch (System.Exception aException)
            {
                // Any exception leaves iSimSwitchPossible as it was, which is false unless an
                // earlier call set it.
                var aMessage = aException.Message;
                OperatingSystems.DisposeUtils.DisposeIfNeeded(aException);
            }
        }

        public override void PowerOn()
        {
            // Only the first call acts, selecting the data SIM for iCurrentSimIndex. Later PowerOn
            // calls, and therefore Reboot, do nothing, so SwitchSimCard is the way to change slot.
            if (!iInitialised)
            {
                iInitialised = true;
                SwitchSimCard(false);
            }
        }

        public override void SwitchSimCard(bool aForceReboot)
        {
            // Without SIM switching nothing happens, whatever aForceReboot says.
            if (iSimSwitchPossible)
            {
                SelectDataSim(iCurrentSimIndex);
            }
        }

        /// <summary>
        /// Always returns true. Operator and registration are set only when a SIM is present and an
        /// operator string comes back; otherwise the caller's earlier values stay.
        /// </summary>
        public override bool CheckGsmSignalStrength(SignalInfo aInfo)
        {
            aInfo.Live = CommandsPossibleWhenConnected;

            if (iTelephonyManager != null && iTelephonyManager.SimState != Android.Telephony.SimState.Absent)
            {
                // With SIM switching the operator is read for the current slot; otherwise the
                // phone's single NetworkOperator is used.
                var aOperator = iSimSwitchPossible ? iTelephony.GetMtkOperator(iCurrentSimIndex) : iTelephonyManager.NetworkOperator;
                
                if (!string.IsNullOrEmpty(aOperator))
                {
                    aInfo.Operator = aOperator;
                    // Any non-empty operator counts as registered, home or roaming according to
                    // IsNetworkRoaming.
                    aInfo.Registration = iTelephonyManager.IsNetworkRoaming ? SignalInfo.KRegisteredRoaming : SignalInfo.KRegisteredHome;
                }
            }
            return true;
        }

        public override bool GetSubscriberIdentity(out SubscriberIdentity aSubscriberIdentity)
        {
            aSubscriberIdentity = new SubscriberIdentity();

            // Identifiers are read only below API level 28 and with READ_PHONE_STATE granted;
            // otherwise the identity stays empty and false is returned.
            if (iTelephonyManager != null && (int)Android.OS.Build.VERSION.SdkInt < 28 && OperatingSystems.AndroidAppContext.HavePermission(Android.Manifest.Permission.ReadPhoneState))
            {
                aSubscriberIdentity.Imei = GetModemId();

                if (iSimSwitchPossible)
                {
                    aSubscriberIdentity.Imsi = iTelephony.GetMtkSubscriber(iCurrentSimIndex);
                    aSubscriberIdentity.IccId = iTelephony.GetMtkSimSerialNumber(iCurrentSimIndex);
                }
                else
                {
                    aSubscriberIdentity.Imsi = iTelephonyManager.SubscriberId;
                    aSubscriberIdentity.IccId = iTelephonyManager.SimSerialNumber;
                }
            }
            // Success means an IMSI was read; an IMEI or ICCID alone does not count.
            return !string.IsNullOrEmpty(aSubscriberIdentity.Imsi);
        }

        private string GetModemId()
        {
            try
            {
                string aImei = null;

                // Keeps the lowest device ID across all phone slots by string comparison, so ids
                // "352" and "351" give "351" whichever slot comes first.
                for (int aPhoneCount = iTelephonyManager.PhoneCount, aPhone = 0; aPhone < aPhoneCount; aPhone++)
                {
                    var aDeviceId = iTelephonyManager.GetDeviceId(aPhone);
                    if (aImei == null || aImei.CompareTo(aDeviceId) > 0)
                    {
                        aImei = aDeviceId;
                    }
                }

                return aImei;
            }
            catch (Java.Lang.Exception aException)
            {
                aException.Dispose();
            }

            // Reached after a Java exception from the per-slot query; falls back to the single
            // DeviceId property and returns null if that fails too.
            try
            {
                return iTelephonyManager.DeviceId;
            }
            catch (Java.Lang.Exception aException)
            {
                aException.Dispose();
            }
            return null;
        }

        private void SelectDataSim(int aSlot)
        {
            try
            {
                using (var aSimUri = Android.Net.Uri.Parse(KSimInfoUri))
                {
                    var aResolver = Zaltelio.OperatingSystems.AndroidAppContext.Wrapper.ContentResolver;
                    var aColumns = new string[] { KSimIdColumn };
                    var aArgs = new string[] { aSlot.ToString() };
                    // Looks up the siminfo row whose slot column equals aSlot and takes its _id,
                    // which the broadcast carries as "simid".
                    using (var aResult = aResolver.Query(aSimUri, aColumns, KSlotColumn + " = ?", aArgs, null))
                    {
                        if (aResult != null && aResult.MoveToFirst())
                        {
                            var aId = aResult.GetLong(0);
                            var aIntent = new Android.Content.Intent("android.intent.action.DATA_DEFAULT_SIM");
                            aIntent.PutExtra("simid", aId);

                            iLogger.Log("Selecting SIM " + aId);
                            Zaltelio.OperatingSystems.AndroidAppContext.Wrapper.SendBroadcast(aIntent);
                            // This blocks the calling thread, so a first PowerOn that finds a SIM
                            // takes at least 5 seconds.
                            System.Threading.Thread.Sleep(5000); // Give the SIM time to start up and register with the network
                        }
                        else
                        {
                            iLogger.Log("No SIM found for slot " + aSlot);
                        }
                    }
                }
            }
            catch (System.Exception aException)
            {
                // Query or broadcast failures are swallowed, so the SIM choice is left as it was.
                var aMessage = aException.Message;
                OperatingSystems.DisposeUtils.DisposeIfNeeded(aException);
            }
        }

        private const string KSimInfoUri = "content://telephony/siminfo";
        private const string KSimIdColumn = "_id";
        private const string KSlotColumn = "slot";

        private TelephonyManager iTelephonyManager;
        private AndroidTelephony iTelephony;
        private bool iSimSwitchPossible;
        private bool iInitialised;
    }


    /// <summary>
    /// Wraps the telephony interface returned by TelephonyManager's hidden getITelephony, which is
    /// reached by reflection with access checks lifted. If that fails, iTelephony stays null and
    /// InitMtk returns false.
    /// </summary>
    internal class AndroidTelephony
    {
        public AndroidTelephony(Android.Telephony.TelephonyManager aTelephonyManager)
        {
            if (aTelephonyManager != null)
            {
                try
                {
                    var aMethod = aTelephonyManager.Class.GetDeclaredMethod("getITelephony");

                    if (aMethod != null)
                    {
                        aMethod.Accessible = true;
                        iTelephony = aMethod.Invoke(aTelephonyManager);
                    }
                }
                catch (Java.Lang.Exception aException)
                {
                    aException.Dispose();
                }
            }
        }

        public bool InitMtk()
        {
            if (iTelephony != null)
            {
                try
                {
                    // Each lookup asks for a method taking one int, and a lookup that throws skips
                    // the rest.
                    iGetNetworkOperatorGemini = iTelephony.Class.GetDeclaredMethod("getNetworkOperatorGemini", Java.Lang.Integer.Type);

                    if (iGetNetworkOperatorGemini != null)
                    {
                        iGetNetworkOperatorGemini.Accessible = true;
                    }

                    iGetSimSerialNumber = iTelephony.Class.GetDeclaredMethod("getSimSerialNumber", Java.Lang.Integer.Type);

                    if (iGetSimSerialNumber != null)
                    {
                        iGetSimSerialNumber.Accessible = true;
                    }

                    iGetSubscriberId = iTelephony.Class.GetDeclaredMethod("getSubscriberId", Java.Lang.Integer.Type);

                    if (iGetSubscriberId != null)
                    {
                        iGetSubscriberId.Accessible = true;
                    }
                }
                catch (Java.Lang.Exception aException)
                {
                    aException.Dispose();
                }
            }
            // The serial-number method is optional; SIM switching needs both the operator and the
            // subscriber methods.
            return iGetNetworkOperatorGemini != null && iGetSubscriberId != null;
        }

        public string GetMtkOperator(int aSlot)
        {
            if (iGetNetworkOperatorGemini != null)
            {
                // The slot is boxed to a Java object for the reflective call, and a null result
                // becomes an empty string, as in the two getters below.
                var aResult = iGetNetworkOperatorGemini.Invoke(iTelephony, (Java.Lang.Object)aSlot);
                if (aResult != null)
                {
                    return aResult.ToString();
                }
            }
            return string.Empty;
        }

        public string GetMtkSimSerialNumber(int aSlot)
        {
            if (iGetSimSerialNumber != null)
            {
                var aResult = iGetSimSerialNumber.Invoke(iTelephony, (Java.Lang.Object)aSlot);
                if (aResult != null)
                {
                    return aResult.ToString();
                }
            }
            return string.Empty;
        }

        public string GetMtkSubscriber(int aSlot)
        {
            if (iGetSubscriberId != null)
            {
                var aResult = iGetSubscriberId.Invoke(iTelephony, (Java.Lang.Object)aSlot);
                if (aResult != null)
                {
                    return aResult.ToString();
                }
            }
            return string.Empty;
        }

        private Java.Lang.Object iTelephony;
        private Java.Lang.Reflect.Method iGetNetworkOperatorGemini;
        private Java.Lang.Reflect.Method iGetSimSerialNumber;
        private Java.Lang.Reflect.Method iGetSubscriberId;
    }
}
