using System.Threading;
using System.Runtime.InteropServices;

namespace Zaltelio.Devices.Audio
{
    public class AmpController
    {
        private const int KAmpCookieNone = 0;

        private bool iTurningOn;

        private int iCookie;

        object iLock = new object();

        [DllImport("SoundPlayer.dll", EntryPoint = "RequestAmpOnAndWait")]
        private static extern int RequestAmpOnAndWait();

        [DllImport("SoundPlayer.dll", EntryPoint = "ReleaseAmp")]
        private static extern void ReleaseAmp(int aCookie);

        [DllImport("SoundPlayer.dll", EntryPoint = "SetMute")]
        private static extern void SetMute(bool aMute);

        public bool Mute
        {
            set { SetMute(value); }
        }

        public void TurnOnAsync()
        {
            if ( BeginTurnOn() )
            {
                ThreadPool.QueueUserWorkItem(EndTurnOn);
            }
        }

        public void TurnOnSync()
        {
            if ( BeginTurnOn() )
            {
                EndTurnOn(null);
            }
        }

        public void Release()
        {
            lock ( iLock )
            {
                iTurningOn = false;
                if ( KAmpCookieNone != iCookie )
                {
                    ReleaseAmp(iCookie);
                    iCookie = KAmpCookieNone;
                }
            }
        }

        public bool IsOn()
        {
            lock( iLock )
            {
                return KAmpCookieNone != iCookie;
            }
        }

        private bool BeginTurnOn()
        {
#if ANDROID
            // The amplifier is the platform's own here: SoundPlayer.dll is WinCE's
            return false;
#else
            lock ( iLock )
            {
                if ( KAmpCookieNone == iCookie && !iTurningOn )
                {
                    iTurningOn = true;
                    return true;
                }
            }
            return false;
#endif
        }

        private void EndTurnOn(object aUnused)
        {
            int cookie = RequestAmpOnAndWait();
            lock ( iLock )
            {
                if ( iTurningOn )
                {
                    iCookie      = cookie;
                    iTurningOn = false;
                }
                else
                {
                    ReleaseAmp(cookie);
                }
            }
        }
    }
}
