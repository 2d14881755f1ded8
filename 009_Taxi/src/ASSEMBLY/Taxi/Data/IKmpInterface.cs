/*
 * Declares the contract between the managed taxi logic and its host, plus two enums it uses. The
 * interface covers logging, UDP and ping traffic, connection and reachability state, payments, job
 * busy state, MDT status exchange, driver messages, plotting and vehicle identity. Implementations
 * live elsewhere.
 */
using Zaltelio.Devices;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Core.Gps;

namespace Zaltelio.Taxi.Data
{
    // This enum must match the native MDT code

    public enum StatusMessageType
    {
        /// <summary>
        /// No values are given explicitly, so the members are numbered 0 to 3 in declaration order.
        /// Reordering or inserting members changes the numbers.
        /// </summary>
        Normal,
        New,
        Short,
        Extended
    }

    public enum UpdateResult
    {
        /// <summary>
        /// Implicitly numbered 0, 1, 2 by declaration order.
        /// </summary>
        Failed,
        NoUpdate,
        RestartRequired
    }

    public interface IKmpInterface
    {
        void Log(string aMessage);

        void SaveDeviceSecurity(byte[] aDeviceSecurity, bool aUpdate);

        void OnConnectivityAvailable();

        void ApplyDownloadedUpdates();

        void SendUdpPacket(byte[] aPacket, int aSource);

        void SetPingInterval(int aInterval);

        int GetPingInterval();

        void SendPingPacket();

        bool RecoverConnection();

        bool GetLocationCacheEnabled();

        bool GetPayByLinkAtEnd();

        void SetPayByLinkAtEnd(bool aValue);

        void LoggedOff();

        void SetRingbackDone();

        void UpdateMeterIndicator(bool aMeterEmulation);

        void MakeBusy(JobDataRow aOfferedJob, bool aPickedUp, bool aMobile);

        void OnExternalCardPaymentTaken(ExternalCardTransaction aTransaction);

        void OnPaymentRequired(uint aFare);

        void ScheduleStartWaiting(int aSecondsToPickupDue);

        void CancelStartWaiting();

        Com.Zaltelio.Driverservice.MdtStatusHolder GetMdtStatus();

        /// <summary>
        /// aType tells the host which kind of status payload aData carries, using the
        /// StatusMessageType numbering.
        /// </summary>
        void MdtUpdate(byte[] aData, StatusMessageType aType);

        void SetSelectDestination(SelectDestinationMode aDestination);

        void UpdateAutoPlottingState(bool value);

        void StatusReceived(short aMessageMode, short aMessageZone);

        Com.Zaltelio.Driverservice.ZaltelioDriverMessage[] GetDriverMessages();

        void SetOnBaseContact();

        void SetOnConnectionEstablished();

        void SetBaseUnreachable();

        bool OnCanDisconnect();

        void SetWebApiUnreachable(bool value);

        bool SendPickupCommand();

        Com.Zaltelio.Driverservice.PlotPosition GetPlotPosition();

        bool IsVehicleMoving();

        string GetDriverCallSign();

        string GetVehicleCallSign();

        string GetVatNumber();

        string GetPlateNumber();

        bool IsFullStatusNeeded();

        bool IsStartupReceived();

        void OnPanicButtonPressed();
    }
}
