/*
 * Runs remote software and program updates for the device. A status query or an activation request
 * goes onto the web request queue, and HandleUpdateResponse copies the XML reply into
 * DeviceSecurity. Any missing program versions are then fetched one at a time and stored through
 * UpdateStorage. iInProgress lets only one exchange run at a time, and every path ends in
 * UpdateFinished, which clears it, reports to the user interface and may start a pending check.
 * ApplyDownloadedUpdates later installs stored versions in ascending order up to the required one,
 * and after a temporary failure HandleResume counts down to a retry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Xml.Serialization;

using Zaltelio.Core.Data;
using Zaltelio.Core.Text;
using Zaltelio.Data.Web;
using Zaltelio.Devices;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.Taxi.Data;
using Zaltelio.Versioning;
using Zaltelio.VirtualFileSystem;

namespace Zaltelio.Taxi.Data.Parameters
{
	internal class UpdateHandler : ISoftwareUpdaterObserver
	{
		/// <summary>
		/// XML namespace used to deserialise both reply types; XmlSerializer only accepts a reply
		/// whose root element is in this namespace.
		/// </summary>
		private const string KServiceNamespace = "http://updates.example/update/";
		private const string KFilenameTag = "filename=";
		/// <summary>
		/// Counted in HandleResume calls, not by a timer: this many idle calls must pass after a
		/// temporary failure before the next automatic check.
		/// </summary>
		private const int KTempFailureResumeMinutes = 10;

		private IUserInterface iUserInterface;
		private UpdateStorage iStorage = new UpdateStorage();
		private SoftwareUpdater iSoftwareUpdater;
		/// <summary>
		/// Last program version the current download sequence has reached; StartNextDownload moves
		/// it up.
		/// </summary>
		private int iDownloadVersion;
		/// <summary>
		/// Idle resume calls left before an automatic check; 0 means no retry is armed.
		/// </summary>
		private int iResumeCounter;
		/// <summary>
		/// Starts true so the first OnConnectivityAvailable runs a check without an earlier
		/// request.
		/// </summary>
		private bool iCheckPending = true;
		private bool iInProgress;
		/// <summary>
		/// True while the running exchange is an activation; it stops the retry countdown and makes
		/// a successful finish apply stored updates.
		/// </summary>
		private bool iActivating;

		public UpdateHandler(IUserInterface aUserInterface)
		{
			iUserInterface = aUserInterface;
			iSoftwareUpdater = new SoftwareUpdater(this);
			// Process-wide setting: POST requests are sent without the Expect: 100-continue
			// header, so the body goes out with the first round trip.
			ServicePointManager.Expect100Continue = false;
		}

		/// <summary>
		/// Installs program updates stored on removable storage. Example: with version 3 installed
		/// and 5 required it gathers the folders for 4 and 5; if either is missing it returns
		/// without applying anything. If applying 4 fails the loop stops, and version 3 is recorded
		/// and saved.
		/// </summary>
		public void ApplyDownloadedUpdates()
		{
			// Pick up any software update we downloaded last time in case the app quit during activation
			if (!TaxiDataSource.Current.ConfigurationValidToRead && !Device.Current.IsCloudApp && Device.Current.IsRemovableStorageAvailable(false, true))
			{
				iStorage.LoadRequiredVersion();
			}

			ushort requiredCloudMdtId = DeviceSecurity.Current.CloudAppMdtId;
			// A cloud MDT id of 0 means none is assigned, so the configured identity is only
			// replaced by a non-zero id that differs.
			if (requiredCloudMdtId != 0 && requiredCloudMdtId != Configuration.Current.Identity.MdtId)
			{
				Configuration.Current.Identity.MdtId = requiredCloudMdtId;
				TaxiDataSource.Current.SaveParameters(Configuration.Current, false);
			}

			long requiredProgramId = DeviceSecurity.Current.RequiredProgramId;
			int requiredProgramVersion = DeviceSecurity.Current.RequiredProgramVersion;
			// This is 0 when a different program is installed, so every version from 1 counts as
			// missing.
			int currentProgramVersion = GetCurrentVersionOfProgram(requiredProgramId);

			if (requiredProgramVersion > 0 && requiredProgramVersion != currentProgramVersion && Device.Current.IsRemovableStorageAvailable(false, true))
			{
				Updater updater = new Updater();
				List<string> updateDirs = new List<string>();

				for (int version = currentProgramVersion + 1; version <= requiredProgramVersion; ++version)
				{
					string nextUpdate = iStorage.GetUpdateDir(requiredProgramId, version);
					if (nextUpdate == null)
					{
						return;
					}
					updateDirs.Add(nextUpdate);
				}

				foreach (string updateDir in updateDirs)
				{
					if (!updater.ApplyUpdate(updateDir)) break;
					currentProgramVersion++;
				}
				DeviceSecurity.Current.CurrentProgramId = requiredProgramId;
				DeviceSecurity.Current.CurrentProgramVersion = currentProgramVersion;
				DeviceSecurity.Current.UpdateActivationComplete();
				SaveConfig();
			}
		}

		/// <summary>
		/// Ignored while another exchange runs. Without usable removable storage it fails at once,
		/// and the user interface is still told.
		/// </summary>
		public void StartActivation(string aActivationCode, bool aReplaceExisting)
		{
			if (!iInProgress)
			{
				if (Device.Current.IsRemovableStorageAvailable(true, true))
				{
					iInProgress = true;
					// Clearing the pending check stops UpdateFinished from starting a separate
					// query straight after the activation.
					iCheckPending = false;
					iActivating = true;
					ZaltelioWebRequestProcessor.Instance.EnqueueRequest(new ActivateCloudMobileRequest(OnActivateCloudMobileResponse, aActivationCode, aReplaceExisting));
				}
				else
				{
					UpdateFinished(false, false);
				}
			}
		}

		/// <summary>
		/// Each idle call uses up one step of the retry countdown; with the counter at 10 after a
		/// temporary failure, the tenth idle call requests a check.
		/// </summary>
		public void HandleResume()
		{
			if (iResumeCounter > 0 && !iInProgress)
			{
				iResumeCounter--;
				if (iResumeCounter == 0)
				{
					OnCheckRequested();
				}
			}
		}

		/// <summary>
		/// The check runs now if connected over GPRS; otherwise it waits for the next
		/// OnConnectivityAvailable.
		/// </summary>
		public void OnCheckRequested()
		{
			iCheckPending = true;
			if (TaxiDataSource.Current.ConnectedOnGprs)
			{
				OnConnectivityAvailable();
			}
		}

		/// <summary>
		/// Clearing iCheckPending here means the call from UpdateFinished does not loop unless a
		/// new request arrived in the meantime; the countdown is reset because a check is now under
		/// way.
		/// </summary>
		public void OnConnectivityAvailable()
		{
			if (iCheckPending && !iInProgress)
			{
				iInProgress = true;
				iCheckPending = false;
				iActivating = false;
				iResumeCounter = 0;
				ZaltelioWebRequestProcessor.Instance.EnqueueRequest(new UpdateQueryRequest(OnUpdateQueryResponse));
			}
		}

		/// <summary>
		/// A software download finish never counts as success, so the configuration is not marked
		/// valid.
		/// </summary>
		void ISoftwareUpdaterObserver.OnDownloadFinished(bool aTemporaryFailure)
		{
			UpdateFinished(false, aTemporaryFailure);
		}

		/// <summary>
		/// Returns early when HandleUpdateResponse has started more work, leaving UpdateFinished to
		/// that path. Any exception while parsing, validating or processing ends the exchange as
		/// unsuccessful.
		/// </summary>
		private void OnUpdateQueryResponse(ZaltelioWebResponse aResponse)
		{
			bool configValid = false;
			try
			{
				if (aResponse.Stream != null)
				{
					XmlSerializer serializer = new XmlSerializer(typeof(MdtUpdateStatus), KServiceNamespace);
					MdtUpdateStatus updateSettings = (MdtUpdateStatus)serializer.Deserialize(aResponse.Stream);
					updateSettings.Validate();

					if (HandleUpdateResponse(updateSettings))
					{
						return;
					}

					// Success is reported only when the reply has a non-zero MDT id that differs
					// from the configured one.
					configValid = ((updateSettings.MdtId != 0) && (updateSettings.MdtId != Configuration.Current.Identity.MdtId));
				}
			}
			catch (Exception e)
			{
				_ = e.Message;
			}
			UpdateFinished(configValid, aResponse.TemporaryFailure);
		}

		/// <summary>
		/// An error status goes to the user interface and ends the exchange as unsuccessful. A
		/// success with nothing left to download counts as success, and UpdateFinished then applies
		/// the stored updates.
		/// </summary>
		private void OnActivateCloudMobileResponse(ZaltelioWebResponse aResponse)
		{
			bool configValid = false;
			try
			{
				if (aResponse.Stream != null)
				{
					XmlSerializer serializer = new XmlSerializer(typeof(ActivateCloudMobileResult), KServiceNamespace);
					ActivateCloudMobileResult result = (ActivateCloudMobileResult)serializer.Deserialize(aResponse.Stream);
					result.Validate();

					CloudActivationStatus status = result.Status;
					if (status == CloudActivationStatus.Success && (result.ProgramId == 0 || result.ProgramVersion == 0))
					{
						// App program not assigned to this MDT (potentially due to a communication error, so no configId is provided in the response)
						status = CloudActivationStatus.NoGroup;
					}

					if (status != CloudActivationStatus.Success)
					{
						iUserInterface.OnActivationError(status);
					}
					else
					{
						// The activation result is passed as an MdtUpdateStatus, so it gets the
						// same settings and download handling as a status reply.
						if (HandleUpdateResponse(result))
						{
							return;
						}
						configValid = true;
					}
				}
			}
			catch (Exception e)
			{
				_ = e.Message;
			}
			UpdateFinished(configValid, aResponse.TemporaryFailure);
		}

		/// <summary>
		/// Saves one program archive and moves on to the next version. On any failure the exchange
		/// ends, passing on the response's temporary-failure flag so that a retry can be armed.
		/// </summary>
		private void OnDownloadProgramResponse(ZaltelioWebResponse aResponse)
		{
			try
			{
				if (aResponse.Headers != null && aResponse.Stream != null)
				{
					string contentDisposition = aResponse.Headers["Content-Disposition"];
					int ix = contentDisposition.ToLower().IndexOf(KFilenameTag);
					if (ix >= 0)
					{
						// Takes everything after the tag and strips double quotes; for example, a
						// header ending in filename="name_p12_v3.zip" gives name_p12_v3.zip.
						string filename = contentDisposition.Substring(ix + KFilenameTag.Length).Trim(new char[] { '"' });
						iStorage.SaveUpdate(filename, aResponse.Stream);

						StartNextDownload();
						return;
					}
				}
			}
			catch (Exception e)
			{
				_ = e.Message;
			}
			UpdateFinished(false, aResponse.TemporaryFailure);
		}

		/// <summary>
		/// Copies the reply's settings into DeviceSecurity and saves only if something changed. It
		/// returns true when work continues elsewhere or CheckRemovableStorage has already finished
		/// the exchange, so the caller must not call UpdateFinished again.
		/// </summary>
		private bool HandleUpdateResponse(MdtUpdateStatus aStatus)
		{
			bool saveStatus = false;

			if (aStatus.MdtId != DeviceSecurity.Current.CloudAppMdtId)
			{
				// If the reply's MDT id and program id are both zero, the stored cloud MDT id is
				// kept.
				if (aStatus.MdtId != 0 || aStatus.ProgramId != 0)
				{
					DeviceSecurity.Current.CloudAppMdtId = aStatus.MdtId;
					saveStatus = true;
				}
			}

			if (aStatus.ProgramId != DeviceSecurity.Current.RequiredProgramId || aStatus.ProgramVersion != DeviceSecurity.Current.RequiredProgramVersion)
			{
				DeviceSecurity.Current.RequiredProgramId = aStatus.ProgramId;
				DeviceSecurity.Current.RequiredProgramVersion = aStatus.ProgramVersion;
				saveStatus = true;
			}

			if (aStatus.WebApiHost != DeviceSecurity.Current.WebApiHost || aStatus.WebApiPort != DeviceSecurity.Current.WebApiPort || aStatus.UseHttps != DeviceSecurity.Current.WebApiHttps)
			{
				DeviceSecurity.Current.WebApiHost = aStatus.WebApiHost;
				DeviceSecurity.Current.WebApiPort = aStatus.WebApiPort;
				DeviceSecurity.Current.WebApiHttps = aStatus.UseHttps;
				saveStatus = true;
			}
			// The two country values have different types, so they are compared through their
			// ushort values.
			if ((aStatus.SysId != DeviceSecurity.Current.SystemId) || (((ushort)aStatus.Country) != ((ushort)DeviceSecurity.Current.Country)) || (aStatus.CSL != DeviceSecurity.Current.CommsSecurityLevel) || (aStatus.Logging != DeviceSecurity.Current.Logging))
			{
				DeviceSecurity.Current.SystemId = aStatus.SysId;
				DeviceSecurity.Current.Country = (CountryCode)((ushort)aStatus.Country);
				DeviceSecurity.Current.CommsSecurityLevel = aStatus.CSL;
				DeviceSecurity.Current.Logging = aStatus.Logging;
				saveStatus = true;
			}

			if (DeviceSecurity.Current.UpdateActivationComplete())
			{
				saveStatus = true;
			}

			if (saveStatus)
			{
				SaveConfig();
			}

			if (iSoftwareUpdater.GetRequiredVersion() != aStatus.SoftwareVersion)
			{
				iSoftwareUpdater.SetRequiredVersion(aStatus.SoftwareVersion);
			}

			int softwareVersion = VersionUtility.GetVersionInt();
			// A software update comes first, and no program downloads start in the same exchange;
			// SoftwareUpdater ends it through OnDownloadFinished. A server version of 0 means no
			// software update.
			if (Device.Current.SupportsSoftwareUpdate && aStatus.SoftwareVersion != 0 && softwareVersion != aStatus.SoftwareVersion)
			{
				if (CheckRemovableStorage())
				{
					iSoftwareUpdater.StartDownload(aStatus.SoftwareVersion);
				}
				return true;
			}

			iDownloadVersion = GetCurrentVersionOfProgram(aStatus.ProgramId);
			if (iDownloadVersion < aStatus.ProgramVersion)
			{
				StartNextDownload();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Skips versions already stored and requests the first missing one;
		/// OnDownloadProgramResponse calls back here after each save. Example: with 2 installed, 5
		/// required and 3 stored, version 4 is requested and the next call reaches 5.
		/// </summary>
		private void StartNextDownload()
		{
			long requiredProgramId = DeviceSecurity.Current.RequiredProgramId;
			while (iDownloadVersion < DeviceSecurity.Current.RequiredProgramVersion)
			{
				// Prepare for next version update...
				iDownloadVersion++;

				// Already downloaded?  (previous power-cycle)
				if (iStorage.GetUpdateDir(requiredProgramId, iDownloadVersion) == null)
				{
					if (CheckRemovableStorage())
					{
						ZaltelioWebRequestProcessor.Instance.EnqueueRequest(new DownloadProgramRequest(OnDownloadProgramResponse, requiredProgramId, iDownloadVersion));
					}
					// Returns even when nothing was queued, because CheckRemovableStorage has then
					// already ended the exchange.
					return;
				}
			}
			// No more downloads needed
			UpdateFinished(true, false);
		}

		private bool CheckRemovableStorage()
		{
			if (!Device.Current.IsRemovableStorageAvailable(true, false))
			{
				UpdateFinished(false, false);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Clears iInProgress first so that the user interface callback and the follow-up check can
		/// start new work.
		/// </summary>
		private void UpdateFinished(bool aSuccess, bool aTemporaryFailure)
		{
			iInProgress = false;
			if (aTemporaryFailure && !iActivating)
			{
				iResumeCounter = KTempFailureResumeMinutes;
			}
			TaxiDataSource.Current.UpdateUISettingsFromParameters();

			// This was activation & all went well - start the update process
			if (aSuccess && iActivating)
			{
				ApplyDownloadedUpdates();
			}

			iUserInterface.OnUpdateFinished(aSuccess);

			// Runs a check that was requested while this exchange was busy.
			if (TaxiDataSource.Current.ConnectedOnGprs)
			{
				OnConnectivityAvailable();
			}
		}

		private int GetCurrentVersionOfProgram(long aProgramID)
		{
			if (DeviceSecurity.Current.CurrentProgramId != aProgramID)
			{
				return 0;
			}
			return DeviceSecurity.Current.CurrentProgramVersion;
		}

		/// <summary>
		/// Saves DeviceSecurity, then removes stored folders for other programs and for versions
		/// already installed.
		/// </summary>
		private void SaveConfig()
		{
			// Save
			TaxiDataSource.Current.StorageDatabase.DeviceSecurity.Save(DeviceSecurity.Current, false);

			long requiredProgramId = DeviceSecurity.Current.RequiredProgramId;
			iStorage.Tidy(requiredProgramId, GetCurrentVersionOfProgram(requiredProgramId));
		}
	}
}
