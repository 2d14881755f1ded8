/*
 * Countdown timer whose expiry moves later by the time it spends frozen, capped at the configured
 * ChannelBusyTimeout in total per Start. Freeze(false) adds the finished frozen stretch to the
 * expiry, and Expired also accounts for a freeze still in progress. Times are
 * Environment.TickCount milliseconds compared by subtraction, so the counter's wrap-around does
 * not upset them.
 */
using Zaltelio.Debug;

namespace Comms
{
    internal class FreezableTimer
    {
        private int iExpiryTime;
        private int iFreezeTime;
        private int iTotalFrozenTime;
        private int iMaxFrozenTime;
        private bool iFrozen;

        private object iLock = new object();

        public FreezableTimer()
        {
            iMaxFrozenTime = Zaltelio.Parameters.Configuration.Current.Radio.ChannelBusyTimeout;
        }

        /// <summary>
        /// Resets the countdown and the frozen allowance but leaves iFrozen as it is, so a freeze
        /// in progress is measured from this call.
        /// </summary>
        public void Start(int aTimeout)
        {
            lock (iLock)
            {
                int lTime = System.Environment.TickCount;
                iExpiryTime = lTime + aTimeout;
                iFreezeTime = lTime;
                iTotalFrozenTime = 0;
            }
        }

        /// <summary>
        /// Example with a 3000 ms cap: Start(5000) at time 1000 sets expiry to 6000, and a freeze
        /// from 2000 to 3000 moves it to 7000. If frozen again at 4000, Expired(8000) finds the cap
        /// reached, adds the remaining 2000 (expiry 9000) and returns false.
        /// </summary>
        public bool Expired(int aCurrentTime)
        {
            lock (iLock)
            {
                if (iFrozen && iTotalFrozenTime < iMaxFrozenTime)
                {
                    int lFrozenTime = aCurrentTime - iFreezeTime;
                    if (iTotalFrozenTime + lFrozenTime < iMaxFrozenTime)
                    {
                        return false;
                    }

                    iExpiryTime += iMaxFrozenTime - iTotalFrozenTime;
                    iTotalFrozenTime = iMaxFrozenTime;
                }

                return iExpiryTime - aCurrentTime < 0;
            }
        }

        public void Freeze(bool aFreeze)
        {
            lock (iLock)
            {
                if (aFreeze != iFrozen)
                {
                    int lTime = System.Environment.TickCount;
                    if (aFreeze)
                    {
                        iFreezeTime = lTime;
                        iFrozen = true;
                    }
                    else
                    {
                        int lFrozenTime = lTime - iFreezeTime;
                        if (iTotalFrozenTime + lFrozenTime <= iMaxFrozenTime)
                        {
                            iExpiryTime += lFrozenTime;
                            iTotalFrozenTime += lFrozenTime;
                        }
                        else
                        {
                            iExpiryTime += iMaxFrozenTime - iTotalFrozenTime;
                            iTotalFrozenTime = iMaxFrozenTime;
                        }

                        iFrozen = false;
                    }
                }
            }
        }
    }
}
