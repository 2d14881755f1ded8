/*
 * Lists what a user interface must supply: callbacks for job offers and changes, commands and
 * their acknowledgements, enquiries, meter and payment events, Bluetooth devices and status
 * indicators. Most members return void and receive their data as arguments. The exceptions are
 * FormatPassengerMessage, which returns a string, and RejectJob, CanSendCommand, OnSystemAck,
 * OnSystemNak and EnableVoiceMode, which return bool.
 */
using System.Collections.Generic;
using Zaltelio.Taxi.Data.Jobs;
using Zaltelio.Taxi.Data.Messages;
using Zaltelio.Taxi.Data.Parameters;
using Zaltelio.Core.Gps;
using Zaltelio.Taxi.Data.Comms;
using Zaltelio.Core.Bluetooth;
using Zaltelio.Parameters;
using Zaltelio.Devices;

namespace Zaltelio.Taxi.Data
{
	public interface IUserInterface
	{
		void BringToFront();

		void OnUpdateFinished(bool aSuccess);
		void OnActivationError(CloudActivationStatus aError);

		void OnStartupReceived(StartUpMessage aStartUp, bool aRestartRequired);
		void OnLocaleChanged();

		void OnJobReceived(JobDataRow aJob);

		void OnJobModified(IEnumerable<JobInfoItem> aChanges);

		void AcceptJob();
		/// <summary>
		/// Unlike AcceptJob, this returns a bool; the later reply arrives separately through
		/// OnRejectJobAckorNak.
		/// </summary>
		bool RejectJob();
		void OnRejectJobAckorNak(bool aAck);
		void OnMdtReject(byte aReason);
		void OnJobDataChanged(JobDataRow aCurrentJob);

		void OnJobStageCompleted(JobDataRow aJob);

		void OnFareUpdated(FareUpdateMessage aMessage);

		string FormatPassengerMessage(string aMessage, MapPoint aLocation, bool aHadLocation);
		void ShowUserMessage(MessageDataRow aMessage, UserMessagePopupMode aMode);

		//	Command interface

		bool CanSendCommand(int aLastCommandAckTime);
		void ShowAwaitResponse();
		void HideAwaitResponse();

		bool OnSystemAck(AwaitDataMode aMode, MessageSource aSource);
		/// <summary>
		/// Takes an ActivationState, while OnSystemAck takes an AwaitDataMode; both also receive
		/// the MessageSource.
		/// </summary>
		bool OnSystemNak(ActivationState aActivationState, MessageSource aSource);
		void OnDataTimeout(AwaitDataMode aMode);

		void OnLoginPinRequest(int aPinLength);
		void OnFormRequest();
		void OnSelectionList();

		void OnUserEnquiryReceived(EnquiryMessage aEnquiry);
		void OnCancelUserEnquiry(int aSequenceNumber);
		void OnNotification(byte aSubtype);

		bool EnableVoiceMode(int aTimeout, byte aVoiceChannel, string aPhoneNumber);

		void OnZonesUpdated(bool aJobCountUpdated);

		//	Payment processing
		void OnMeterTimetableReceived(bool aMeterEnabled);
		void OnMeterTariffReceived();
		void OnMeterHired();
		void OnMeterForHire();

		void UpdateFareFromMeter(int aFare, int aExtras);
		void OnPaymentInitialised(bool aPaymentAllowed, ExternalCardParameters aExternalCardParameters);
		void OnPrintingComplete();
		void OnBluetoothConnectionComplete(bool aSuccess, BluetoothPort.BluetoothDeviceType aType);
		/// <summary>
		/// Takes the same device type that OnBluetoothConnectionComplete later receives, so a
		/// result can be matched to the kind of device tested.
		/// </summary>
		void TestBluetoothConnection(BluetoothPort.BluetoothDeviceType aType);
		void OnCardSwiped(bool aSuccessfulRead);

		void OnBackgroundTick();

		void OnEmergency(MapPoint aLocation);

		//	GPRS indicator
		void UpdateGprsStatus(GprsConnectionState aState);
		//	GPS indicator
		void UpdateGpsStatus(GpsReader.GpsState aState);
		//	Plot switching
		void UpdateAutoplotStatus(bool aAutoplotting);
		/// <summary>
		/// Takes a mask and a state, both of the same flags type.
		/// </summary>
		void UpdateEmergencyStatus(EmergencyIndicatorFlags aMask, EmergencyIndicatorFlags aState);
	}
}
