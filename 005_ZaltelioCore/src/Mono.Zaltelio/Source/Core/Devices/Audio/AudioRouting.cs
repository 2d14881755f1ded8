/*
 * Default audio routing with nothing behind it. Every routing, mute and volume setter returns
 * false, and the call volume always reads as KDefaultVolume, 50. Only the UseModemDigitalAudio
 * flag holds state. Subclasses override the virtual members.
 */
namespace Zaltelio.Devices.Audio
{
    public class AudioRouting
    {
        public const uint KDefaultVolume = 50;

        private bool iUseModemDigitalAudio;

        public bool UseModemDigitalAudio
        {
            get { return iUseModemDigitalAudio; }
            set { iUseModemDigitalAudio = value;}
        }

        public virtual void StartLogging()
        {
        }

        public virtual bool RouteToBluetoothHeadset(bool aEnable)
        {
            return false;
        }

        public virtual bool RouteToGsmModem(bool aEnable)
        {
            return false;
        }

        public virtual bool MuteSpeaker(bool aMute)
        {
            return false;
        }

        public virtual uint GetVoiceCallVolume()
        {
            return KDefaultVolume;
        }

        public virtual bool SetVoiceCallVolume(uint aPercentage)
        {
            return false;
        }
    }

}
