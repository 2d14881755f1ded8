/*
 * Declares only nested types for this part of the partial TaxiDataSource class, which derives from
 * TaxiLogic and implements IEventInitialiser. These are a delegate for forcing rejection of an
 * offered job, enums for job status, control-byte bits, emergency states and external card
 * configuration actions, and four private delegate signatures. No logic runs here.
 */
using System;
using Zaltelio.Comms.EventLog;
using Zaltelio.Core.Data;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data {

    public partial class TaxiDataSource : TaxiLogic, IEventInitialiser {
        public delegate bool ForceRejectOfferedJobDelegate();
        /// <summary>
        /// Every status value is a multiple of 0x20 no greater than 0xe0, so each fits in the top
        /// three bits of a byte. Offered is 0, with none of those bits set.
        /// </summary>
        public enum MdtJobStatus {
            Offered = 0,
            Rejected = 0x40,
            Accepted = 0x80,
            MdtReject = 0xc0,
            AlternateOffered = 0x20,
            TimerReject = 0x60,
            AlternateAccepted = 0xa0,
            MdtRejectNoPenalty = 0xe0
        }

        /// <summary>
        /// StartUp through ExpectsAck each take a single low bit. MdtJobStatus, 0xe0, covers the
        /// top three bits that an MdtJobStatus value uses, so no two fields overlap within the
        /// byte.
        /// </summary>
        private enum ControlByteValues : byte {
            MdtJobStatus = 0xe0, // This is the status of the current job
            StartUp = 0x10,
            FullStatus = 0x08,
            GpsAttached = 0x04,
            MeterOn = 0x02,
            ExpectsAck = 0x01
        }

        private enum EmergencyState {
            Idle,
            WaitForAck,
            WaitAfterAck,
            WaitVoiceTime,
            WaitToRepeat
        }

        private enum ExternalCardConfigAction : byte {
            None,
            TrainingMode,
            TestMode
        }

        private delegate void TransmitMeterMessageDelegate(Globals.MobileToBaseMessage aMessage, byte[] aData);
        private delegate void UpdateFareFromMeterDelegate(Int32 aFare, Int32 aExtras);
        private delegate void UpdateAutoplottingStateDelegate(Boolean aState);
        private delegate void TxStatsMessageSentDelegate();
    }
}
