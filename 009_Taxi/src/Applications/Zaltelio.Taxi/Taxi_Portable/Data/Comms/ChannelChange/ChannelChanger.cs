/*
 * Chooses the comms channel the taxi uses and decides when to move to another one. The channel
 * table comes from the current zone's channel info or, failing that, the configured radio data
 * channels, and only the first ChannelBackupDepth+1 entries take part in switching. Callers drive
 * it through Handle with the comms retry count. In list mode the retry count indexes a precomputed
 * attempt list; otherwise a pending zone change, a forced change or enough NAKs within the timeout
 * moves to the next enabled channel. ZoneChanged and ReceivedNak record events under their own
 * locks, and HandleZoneChange applies a pending zone before any decision is taken.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zaltelio.Parameters;
using Zaltelio.OperatingSystems;
using Zaltelio.Taxi.Data.ZoneChannels;

namespace Zaltelio.Taxi.Data.Comms.ChannelChange
{
    public class ChannelChanger : IDisposable
    {
        /// <summary>
        /// Sentinel that FindDataChannel returns when a channel is not among the searchable
        /// entries.
        /// </summary>
        const int ChannelNotFound = Int32.MaxValue;
        const int ListAttemptsPerChannel = 2;
        /// <summary>
        /// Means "no channel": AddDataChannel never stores it, and CurrentChannel returns it when
        /// its index is past the end.
        /// </summary>
        const byte InvalidChannel = 255;
        /// <summary>
        /// Channels from 0 up to this value count as radio channels in GetPreferredChannelType,
        /// FirstRadioChannel and DisabledChannel.
        /// </summary>
        const byte MaxRadioChannel = 99;

        Globals.ChannelChangeMode iChannelChangeMode;
        byte iVoiceChannel = InvalidChannel;
        byte iPrimaryChannel = InvalidChannel;

        int iCurrentChannelIndex;
        List<byte> iDataChannels;

        List<byte> iChannelChangeList = new List<byte>();               // used if "list" mode specified
        List<byte> iDisabledChannelList = new List<byte>();             // used to remove channels from list
        /// <summary>
        /// Position in iChannelChangeList, taken directly from the retry count that Handle receives
        /// in list mode.
        /// </summary>
        int iChannelListIndex;

        #region FromComms: protected by iNakLock
        object iNakLock = new object();
        /// <summary>
        /// Tick count of the first NAK since the count was last cleared; the NAK timeout window is
        /// measured from it.
        /// </summary>
        int iNakReceivedTickCount;
        int iNakCount;
        #endregion

        #region FromTaxiDataSource: protected by iZoneLock
        object iZoneLock = new object();

        ZaltelioTimer iZoneChangeTimer;
        /// <summary>
        /// True while the zone change timer is armed; it stops ZoneChanged from re-arming the timer
        /// and tells HandleZoneChange to disable it.
        /// </summary>
        bool iZoneChangeTimerRunning;
        short iCurrentZone;
        /// <summary>
        /// Set by ZoneChanged and consumed by HandleZoneChange, which only acts on it when
        /// geography is in use.
        /// </summary>
        bool iChangedZone;
        /// <summary>
        /// Set by ForceChannelChange and DisableChannel, and cleared when Handle acts on it at
        /// retry 0 or when Reset runs.
        /// </summary>
        bool iForceChCh;
        #endregion

        public byte CurrentChannel
        {
            // In list mode this is the entry the last Handle call picked; otherwise it is the
            // cycling entry. It returns InvalidChannel when the index is past the end, for example
            // when the table is empty.
            get
            {
                if (Configuration.Current.ChannelChange.UsingList)
                {
                    if (iChannelChangeList.Count > iChannelListIndex)
                    {
                        return iChannelChangeList[iChannelListIndex];
                    }
                }
                else
                {
                    if (iDataChannels.Count > iCurrentChannelIndex)
                    {
                        return iDataChannels[iCurrentChannelIndex];
                    }
                }

                return InvalidChannel;
            }
        }

		public byte VoiceChannel
		{
			get { return iVoiceChannel; }
		}

        public byte FirstRadioChannel
        {
            // Scans every entry, not just those within the backup depth, and falls back to 1 when
            // no radio channel exists.
            get
            {
                foreach (byte channel in iDataChannels)
                {
                    if (channel <= MaxRadioChannel)
                    {
                        return channel;
                    }
                }

                return 1;
            }
        }

        int ChangeNakTimeout
        {
            // The setting is in seconds and is converted to milliseconds so it can be compared
            // with Environment.TickCount differences.
            get { return Configuration.Current.ChannelChange.ChangeNakTimeout * 1000; }
        }

        byte ChangeNakCount
        {
            get { return Configuration.Current.ChannelChange.ChangeNakCount; }
        }

        int DataChannelCount
        {
            // Limits switching to the primary plus ChannelBackupDepth backups; a depth of zero or
            // less uses every channel. For example, 5 channels with a depth of 2 give 3.
            get
            {
                int count = iDataChannels.Count;
                int backup = Configuration.Current.ChannelChange.ChannelBackupDepth;
                if (backup > 0 && count > backup + 1)
                {
                    count = backup + 1;
                }

                return count;
            }
        }

        /// <summary>
        /// Loads the table from the zone named by BackupPlan when that value is positive, else from
        /// configuration, and builds the attempt list when list mode is configured.
        /// </summary>
        public ChannelChanger()
        {
            iChannelChangeMode = Configuration.Current.ChannelChange.ChangeChannelMode;
            iCurrentChannelIndex = 0;
            iDataChannels = new List<byte>();

            short zone = Configuration.Current.ChannelChange.BackupPlan;
            if (zone > 0)
            {
                SetZoneChannels(zone);
            }
            else
            {
                SetDefaultChannels();
            }

            if (Configuration.Current.ChannelChange.UsingList)
            {
                BuildChannelChangeList();
            }

            iNakReceivedTickCount = 0;
            iNakCount = 0;
        }

        public Globals.CommsChannelType GetPreferredChannelType()
        {
            // In list mode this reads the head of the list rather than the entry now in use.
            byte channel = InvalidChannel;
            
            if (Configuration.Current.ChannelChange.UsingList)
            {
                if (iChannelChangeList.Count > 0)
                {
                    channel = iChannelChangeList[0];
                }
            }
            else
            {
                if (iDataChannels.Count > iCurrentChannelIndex)
                {
                    channel = iDataChannels[iCurrentChannelIndex];
                }
            }

            // The GPRS test comes first; anything that is neither GPRS nor in the range 0 to 99,
            // InvalidChannel included, is reported as Invalid.
            if (Globals.IsGprsChannel(channel))
            {
                return Globals.CommsChannelType.Gprs;
            }
            else if (channel <= MaxRadioChannel)
            {
                return Globals.CommsChannelType.Radio;
            }
            else
            {
                return Globals.CommsChannelType.Invalid;
            }
        }

        public void ForceChannelChange()
        {
            iForceChCh = true;
        }

        /// <summary>
        /// Only the first NAK of a run stamps the time, so the timeout window runs from that NAK
        /// rather than from the latest one.
        /// </summary>
        public void ReceivedNak()
        {
            lock (iNakLock)
            {
                if (0 == iNakCount)
                {
                    iNakReceivedTickCount = Environment.TickCount;
                }
                iNakCount++;
            }
        }

        /// <summary>
        /// Returns true when the caller should move to CurrentChannel. In list mode the retry count
        /// picks the list entry: with two usable channels in List mode the list has 5 entries, so
        /// retries 0 to 4 return true and 5 returns false. Otherwise decisions are made only at
        /// retry 0, in the order zone change, forced change, NAK threshold.
        /// </summary>
        public bool Handle(int aRetryCount)
        {
            if (Configuration.Current.ChannelChange.UsingList)
            {
                HandleZoneChange();
                if (aRetryCount >= 0 && aRetryCount < iChannelChangeList.Count)
                {
                    iChannelListIndex = aRetryCount;
                    return true;
                }
            }
            else
            {
                if (0 == aRetryCount)       // rather than risk tinkering with comms retry algorithm, let's do this
                {
                    // A zone change that reset the index to the primary takes precedence over any
                    // forced or NAK-driven step.
                    if (HandleZoneChange())
                    {
                        return true;
                    }

                    if (Globals.ChannelChangeMode.None != iChannelChangeMode)
                    {
                        if (iForceChCh)
                        {
                            iForceChCh = false;
                            return ChangeChannel();
                        }

                        int tickCount = Environment.TickCount;
                        if (HandleNakChange(tickCount))
                        {
                            return ChangeChannel();
                        }
                    }
                }
            }

            return false;
        }

		/// <summary>
		/// Records a new zone. When a timeout is configured and the zone needs a different channel,
		/// it arms the timer whose callback asks the data source to send a channel change message.
		/// The same zone again does nothing, and a new zone arriving while the timer runs only
		/// updates the pending zone.
		/// </summary>
		public void ZoneChanged(short aNewZone)
		{
            lock (iZoneLock)
			{
				if (aNewZone != iCurrentZone)
				{
					iCurrentZone = aNewZone;
                    iChangedZone = true;
                    
                    int timeout = Configuration.Current.ChannelChange.ChangeTimeout;
                    if (!iZoneChangeTimerRunning && timeout > 0 && ChannelChangeRequired(aNewZone))
                    {
                        if (null == iZoneChangeTimer)
                        {
                            // The timer is created once and reused; it is disabled before its
                            // interval changes and is then re-enabled.
                            iZoneChangeTimer = OpSystem.Current.CreateThreadSafeTimer(ZoneChangeTimerCallback, timeout * 1000);
                        }
                        else
                        {
                            iZoneChangeTimer.Enabled = false;
                            iZoneChangeTimer.SetInterval(timeout * 1000);
                        }
                        iZoneChangeTimer.Enabled = true;
                        iZoneChangeTimerRunning = true;
                    }
				}
			}            
        }

        public void Reset()
        {
            ResetForChannelChange();
        }

        /// <summary>
        /// Applies any pending zone change, then lists each enabled channel within DataChannelCount
        /// ListAttemptsPerChannel times. For example, channels 3, 5, 7 with depth 1 give 3, 3, and
        /// in List mode the first entry is appended to give 3, 3, 3. Returns the list length, which
        /// bounds the retries Handle accepts.
        /// </summary>
        public int BuildChannelChangeList()
        {
            HandleZoneChange();

            int count = DataChannelCount;

            iChannelChangeList.Clear();
            for (int i = 0; i < count; i++)
            {
                if (!DisabledChannel(iDataChannels[i]))
                {
                    // Each channel appears in the list twice. The first
                    // attempt on a channel may fail if it was switched off
                    // earlier while trying to ask the user to re-authenticate,
                    // this just gives us a second attempt if that happens.
                    for (int j = 0; j < ListAttemptsPerChannel; j++)
                    {
                        iChannelChangeList.Add(iDataChannels[i]);
                    }
                }
            }

            // Configuration's UsingList selects list handling, while this condition tests the
            // change mode itself.
            if (Globals.ChannelChangeMode.List == iChannelChangeMode && iChannelChangeList.Count > 0)
            {
                // add first element on end of list to enable change to that channel
                iChannelChangeList.Add(iChannelChangeList[0]);
            }

            return iChannelChangeList.Count;
        }

        /// <summary>
        /// A channel already treated as disabled, including by the GPRS or radio checks, is not
        /// added again. In List mode the list is rebuilt at once; otherwise a change is forced at
        /// the next Handle call with retry 0.
        /// </summary>
        public void DisableChannel(byte channel)
        {
            if (!DisabledChannel(channel))
            {
                iDisabledChannelList.Add(channel);

                if (Globals.ChannelChangeMode.List == iChannelChangeMode)
                {
                    BuildChannelChangeList();
                }
                else
                {
                    ForceChannelChange();
                }
            }
        }

        /// <summary>
        /// Removing a channel that is not in the list has no effect, and no change is forced; only
        /// the List mode list is rebuilt.
        /// </summary>
        public void EnableChannel(byte channel)
        {
            iDisabledChannelList.Remove(channel);

            if (Globals.ChannelChangeMode.List == iChannelChangeMode)
            {
                BuildChannelChangeList();
            }
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes the zone change timer if one was ever created.
        /// </summary>
        void IDisposable.Dispose()
        {
            DisposeUtils.DisposeIfNotNull(ref iZoneChangeTimer);

            GC.SuppressFinalize(this);
        }

        #endregion

        /// <summary>
        /// Acts only when geography is in use: it stops a pending zone timer, then applies a
        /// recorded zone change. It returns SetZoneChannels' result, which is true only when the
        /// index went back to 0.
        /// </summary>
        private bool HandleZoneChange()
        {
            if (Configuration.Current.ChannelChange.UsingGeography)
            {
                lock (iZoneLock)
                {
                    if (iZoneChangeTimerRunning)
                    {
                        iZoneChangeTimer.Enabled = false;
                        iZoneChangeTimerRunning = false;
                    }

                    if (iChangedZone)
                    {
                        iChangedZone = false;
                        return SetZoneChannels(iCurrentZone);
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The primary is RadioDataChannel1, and the second and third channels are added only when
        /// a change mode is set. InvalidChannel entries are skipped.
        /// </summary>
        void SetDefaultChannels()
        {
            iDataChannels.Clear();

            iVoiceChannel = Configuration.Current.ChannelChange.VoiceChannel;

            iPrimaryChannel = Configuration.Current.ChannelChange.RadioDataChannel1;
            AddDataChannel(iPrimaryChannel);
            if (Globals.ChannelChangeMode.None != iChannelChangeMode)
            {
                AddDataChannel(Configuration.Current.ChannelChange.RadioDataChannel2);
                AddDataChannel(Configuration.Current.ChannelChange.RadioDataChannel3);
            }
        }

        /// <summary>
        /// The current channel and the old primary are captured before the table is replaced, so
        /// the current position can be kept.
        /// </summary>
        bool SetZoneChannels(short aZone)
        {
            byte currentChannel = CurrentChannel;
            byte previousPrimary = iPrimaryChannel;

            ZoneChannels.ZoneChannels zoneInfo = TaxiDataSource.Current.GetZonesChannelInfo(aZone);
            if (zoneInfo != null)
            {
                iDataChannels.Clear();

                iVoiceChannel = zoneInfo.VoiceChannel;

                iPrimaryChannel = zoneInfo.DataChannels.Count > 0 ? zoneInfo.DataChannels[0] : InvalidChannel;
                foreach (byte channel in zoneInfo.DataChannels)
                {
                    AddDataChannel(channel);
                }
            }
            else
            {
                SetDefaultChannels();
            }

            // A zone without a valid primary keeps the previous primary and puts it at the front
            // if it is not already within the searchable entries.
            if (InvalidChannel == iPrimaryChannel && InvalidChannel != previousPrimary)
            {
                iPrimaryChannel = previousPrimary;
                if (FindDataChannel(iPrimaryChannel) == ChannelNotFound)
                {
                    iDataChannels.Insert(0, iPrimaryChannel);
                }
            }

            // Example: old primary 3, current backup 5 and new zone list 3, 5, 8. The primary is
            // unchanged and 5 is found at 1, so the index stays and false is returned. A zone list
            // of 4, 5 changes the primary, so the index goes to 0 (channel 4) and true is
            // returned.
            if (iPrimaryChannel == previousPrimary)
            {
                iCurrentChannelIndex = FindDataChannel(currentChannel);
                if (iCurrentChannelIndex != ChannelNotFound)
                {
                    //don't act on zone channel change if primary channel hasn't changed and current channel is a backup
                    return false;
                }
            }
            iCurrentChannelIndex = 0;

            return true;
        }

        void AddDataChannel(byte aChannel)
        {
            if (aChannel != InvalidChannel)
            {
                iDataChannels.Add(aChannel);
            }
        }

        /// <summary>
        /// Searches only the first DataChannelCount entries, so a channel beyond the backup depth
        /// is reported as not found.
        /// </summary>
        int FindDataChannel(byte aChannel)
        {
            int count = DataChannelCount;
            for (int i = 0; i < count; i++)
            {
                if (aChannel == iDataChannels[i])
                {
                    return i;
                }
            }

            return ChannelNotFound;
        }

        /// <summary>
        /// Steps round the first DataChannelCount entries from the current index, skipping disabled
        /// channels, until it wraps back to the start. With 3 entries and index 2 it tries 0, then
        /// 1. It returns false, leaving the index unchanged, when the count is zero or no other
        /// channel is enabled.
        /// </summary>
        bool ChangeChannel()
        {
            int count = DataChannelCount;
            if (count > 0)
            {
                int index = iCurrentChannelIndex;
                do
                {
                    index = (index + 1) % count;
                    if (index == iCurrentChannelIndex)
                    {
                        break;
                    }

                    if (!DisabledChannel(iDataChannels[index]))
                    {
                        iCurrentChannelIndex = index;
                        return true;
                    }

                } while (true);
            }

            return false;
        }

        /// <summary>
        /// True once ChangeNakCount NAKs have arrived within ChangeNakTimeout of the first. With a
        /// count of 3 and a 10 s timeout, NAKs at 0, 2 and 4 s checked at 5 s give true, while NAKs
        /// at 0 and 2 s checked at 11 s clear the count. A true result leaves the count in place
        /// until Reset.
        /// </summary>
        bool HandleNakChange(int aTickCount)
        {
            lock (iNakLock)
            {
                if (iNakCount > 0)
                {
                    int timeout = ChangeNakTimeout;
                    // A timeout of zero turns off the window, so NAKs accumulate until Reset.
                    if (timeout > 0)
                    {
                        int timeDiff = aTickCount - iNakReceivedTickCount;
                        if (timeDiff >= timeout)
                        {
                            // not enough naks HAVE been received in time.
                            // reset NAK count, so that switch doesn't happen for ages.
                            iNakCount = 0;
                        }
                    }

                    byte count = ChangeNakCount;
                    // A configured count of zero turns off NAK-driven changes.
                    if (count > 0 && iNakCount >= count)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Restarts the NAK window and drops pending zone and forced requests, so the next Handle
        /// call starts fresh.
        /// </summary>
        void ResetForChannelChange()
        {
            iNakReceivedTickCount = Environment.TickCount;
            iNakCount = 0;
            iChangedZone = false;
            iForceChCh = false;
        }

        /// <summary>
        /// True for channels in the disabled list, for GPRS channels when GPRS is off, and for
        /// channels 0 to 99 when radio is off; any other channel counts as enabled.
        /// </summary>
        bool DisabledChannel(byte channel)
        {
            if (!iDisabledChannelList.Contains(channel))
            {
                if (!Globals.IsGprsChannel(channel) || Configuration.Current.Comm.UsingGprs)
                {
                    return channel <= MaxRadioChannel && !Configuration.Current.Comm.UsingRadio;
                }
            }
            
            return true;
        }

		/// <summary>
		/// With a valid new primary that differs from the current primary, a change is needed
		/// unless the current channel is already that primary. Otherwise a change is needed only
		/// when the current channel is missing from the zone's whole list. No zone info, or a zone
		/// with no channels, means no change is needed.
		/// </summary>
		bool ChannelChangeRequired(short aZone)
		{
            ZoneChannels.ZoneChannels info = TaxiDataSource.Current.GetZonesChannelInfo(aZone);
			if (info != null && info.DataChannels.Count > 0)
			{
				byte primary = info.DataChannels[0];
				if (InvalidChannel != primary && primary != iPrimaryChannel)
				{
					return primary != CurrentChannel;
				}
				else
				{
					return !info.DataChannels.Contains(CurrentChannel);
				}
			}

			return false;
		}

        /// <summary>
        /// Clears the running flag so a later zone change can arm the timer again, then asks the
        /// data source to send a channel change message.
        /// </summary>
        void ZoneChangeTimerCallback(object aState)
        {
            iZoneChangeTimerRunning = false;
            TaxiDataSource.Current.SendChannelChangeMessage();
        }
    }
}
