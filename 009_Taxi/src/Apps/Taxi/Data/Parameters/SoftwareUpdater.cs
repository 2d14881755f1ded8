/*
 * Fetches and installs a required software release in three steps. CheckReleases, CheckManifest
 * and CheckPackage each look for a local .gvc file read through VerifiedFileStream. The releases
 * list maps the required version to a folder. The manifest turns a Prefix and this terminal's type
 * value into a package name. The last step checks for the package itself. A missing file is
 * fetched with a queued web request, and its callback re-enters the same step with that step's own
 * download disabled. StartDownload downloads and announces the package, while InstallIfDownloaded
 * walks the chain without downloading and installs it. Outcomes go to the observer through
 * DownloadFinished, with temporary network failures flagged.
 */
using System;
using System.IO;
using Zaltelio.Core.Text;
using Zaltelio.Data.Web;
using Zaltelio.Devices;
using Zaltelio.Storage;
using Zaltelio.VirtualFileSystem;
using Zaltelio.Taxi.Application;
using Zaltelio.Versioning;

namespace Zaltelio.Taxi.Data.Parameters
{
	public class SoftwareUpdater
	{
		private const string KDownloadUrl = @"https://updates.example/mobile/";
		private const string KRequiredVersionFile = @"SoftwareVersion.dat";
		private const string KReleasesFile = @"Releases.txt";
		private const string KManifestFile = @"Manifest.txt";

		private ISoftwareUpdaterObserver iObserver;
		private string iFolder;
		private string iFilename;
		/// <summary>
		/// True on the StartDownload path and false on the install path. It decides whether later
		/// steps may fetch files and whether a found package is announced or installed.
		/// </summary>
		private bool iDownloading;

		public SoftwareUpdater(ISoftwareUpdaterObserver aObserver)
		{
			iObserver = aObserver;
		}

		/// <summary>
		/// Reads the single Int32 written by SetRequiredVersion; a missing or unreadable file
		/// yields 0, which InstallIfDownloaded treats as no update required.
		/// </summary>
		public int GetRequiredVersion()
		{
			try
			{
				string path = GetRequiredVersionPath();
				if (File.Exists(path))
				{
					using (FileStream stream = File.OpenRead(path))
					{
						using (BinaryReader reader = new BinaryReader(stream))
						{
							return reader.ReadInt32();
						}
					}
				}
			}
			catch (Exception ex)
			{
				String s = ex.Message;
			}

			return 0;
		}

		/// <summary>
		/// FileMode.Create replaces any earlier value. Errors are swallowed, so a failed write
		/// leaves the old value or no file.
		/// </summary>
		public void SetRequiredVersion(int aVersion)
		{
			try
			{
				string path = GetRequiredVersionPath();
				Directory.CreateDirectory(Path.GetDirectoryName(path));

				using (FileStream stream = File.Open(path, FileMode.Create))
				{
					using (BinaryWriter writer = new BinaryWriter(stream))
					{
						writer.Write(aVersion);
					}
				}
			}
			catch (Exception ex)
			{
				String s = ex.Message;
			}
		}

		/// <summary>
		/// The result arrives later through the observer, possibly from a web request callback.
		/// </summary>
		public void StartDownload(int aRequiredVersion)
		{
			iDownloading = true;
			CheckReleases(aRequiredVersion, true);
		}

		public static void InstallIfDownloaded()
		{
			try
			{
				if (Device.Current.SupportsSoftwareUpdate)
				{
					SoftwareUpdater updater = new SoftwareUpdater(null);

					int requiredVersion = updater.GetRequiredVersion();
					int currentVersion = VersionUtility.GetVersionInt();
					// Installs only when a version was recorded, it differs from the running
					// version and removable storage is available. With iDownloading false, no step
					// downloads and CheckPackage installs rather than announces.
					if (requiredVersion != 0 && currentVersion != requiredVersion && Device.Current.IsRemovableStorageAvailable(false, true))
					{
						updater.iDownloading = false;
						updater.CheckReleases(requiredVersion, false);
					}
				}
			}
			catch (Exception ex)
			{
				String s = ex.Message;
			}
		}

		private void CheckReleases(int aRequiredVersion, bool aDownloadIfMissing)
		{
			string releasesPath = GetTopLevelPath(KReleasesFile) + @".gvc";
			if (File.Exists(releasesPath))
			{
				using (Stream stream = new VerifiedFileStream(releasesPath))
				{
					using (StreamReader reader = new StreamReader(stream))
					{
						string line;
						while ((line = reader.ReadLine()) != null)
						{
							// Lines starting with # are comments. Other lines must split into
							// exactly version:folder, and the first line whose version equals the
							// required one selects the folder.
							if (!line.StartsWith(@"#"))
							{
								string[] split = line.Split(':');
								if (split.Length == 2)
								{
									if (VersionUtility.SoftwareVersionFromString(split[0]) == aRequiredVersion)
									{
										iFolder = split[1];
										// Once the folder is known, Tidy deletes every other
										// release folder.
										Tidy();
										CheckManifest(iDownloading);
										return;
									}
								}
							}
						}
					}
				}
			}

			// With no matching line, either the list is downloaded and the step retried through
			// OnReleasesResponse, or the pass ends.
			if (aDownloadIfMissing)
			{
				ZaltelioWebRequestProcessor.Instance.EnqueueRequest(new SaveFileWebRequest(OnReleasesResponse, KDownloadUrl + KReleasesFile, releasesPath));
			}
			else
			{
				DownloadFinished(false);
			}
		}

		private void CheckManifest(bool aDownloadIfMissing)
		{
			string manifestPath = GetReleaseComponentPath(KManifestFile) + @".gvc";
			if (File.Exists(manifestPath))
			{
				using (Stream stream = new VerifiedFileStream(manifestPath))
				{
					using (StreamReader reader = new StreamReader(stream))
					{
						// The manifest has a Prefix line and one line per terminal type value, and
						// the last match of each wins. For example, Prefix:App plus this
						// terminal's line giving X yields the package App_X.
						byte terminalTypeValue = Device.Current.TerminalTypeValue;

						string prefix = null;
						string suffix = null;

						string line;
						while ((line = reader.ReadLine()) != null)
						{
							if (!line.StartsWith(@"#"))
							{
								string[] split = line.Split(':');
								if (split.Length == 2)
								{
									if (@"Prefix" == split[0])
									{
										prefix = split[1];
									}
									else if (StringParser.ToByte(split[0]) == terminalTypeValue)
									{
										suffix = split[1];
									}
								}
							}
						}

                        if (prefix != null && suffix != null)
                        {
                            iFilename = prefix + @"_" + suffix;
							CheckPackage(iDownloading);
							return;
                        }
					}
				}
			}

			// A manifest lacking either entry is handled like a missing one.
			if (aDownloadIfMissing)
			{
				string url = KDownloadUrl + iFolder + @"/" + KManifestFile;
				ZaltelioWebRequestProcessor.Instance.EnqueueRequest(new SaveFileWebRequest(OnManifestResponse, url, manifestPath));
			}
			else
			{
				DownloadFinished(false);
			}
		}

		private void CheckPackage(bool aDownloadIfMissing)
		{
			string packagePath = GetReleaseComponentPath(iFilename) + @".gvc";
			if (File.Exists(packagePath))
			{
                // Download 'only' involves getting this far.  This
                // allows us to give some notice to the driver that
                // there is an update ready to install.  Not installing
                // right away avoids problems during busy times
                if (iDownloading)
                {
                    // The driver is notified only when the package has just arrived through
                    // OnPackageResponse. Finding it already on disk during StartDownload ends
                    // quietly.
                    if (!aDownloadIfMissing
                        && MainForm.Instance != null)
                    {
                        MainForm.Instance.OnUpdateDownloaded();
                    }
                }
                else
                {
                    InstallPackage(packagePath);
                }

				DownloadFinished(false);
			}
			else if (aDownloadIfMissing)
			{
				string url = KDownloadUrl + iFolder + @"/" + iFilename;
				ZaltelioWebRequestProcessor.Instance.EnqueueRequest(new SaveFileWebRequest(OnPackageResponse, url, packagePath));
			}
			else
			{
				DownloadFinished(false);
			}
		}

		private void InstallPackage(string aPackagePath)
		{
			// The package is decrypted into Temp with SimpleDecrypter, falling back to
			// NullDecrypter when that returns null; if both return null, nothing is installed.
			string tempDir = GetTopLevelPath("Temp");
			DownloadDecrypter decrypter = new SimpleDecrypter();
			string packageDir = decrypter.Decrypt(aPackagePath, tempDir);
			if (packageDir == null)
			{
				decrypter = new NullDecrypter();
				packageDir = decrypter.Decrypt(aPackagePath, tempDir);
			}
			if (packageDir != null)
			{
				Device.Current.InstallSoftwarePackage(packageDir);
			}
		}

		private void Tidy()
		{
			string updateDir = FileSystem.Current.SoftwareUpdateDirectory;
			if (Directory.Exists(updateDir))
			{
				foreach (string dir in Directory.GetDirectories(updateDir))
				{
					if (Path.GetFileName(dir) != iFolder)
					{
						try
						{
							Directory.Delete(dir, true);
						}
						catch (Exception ex)
						{
							string s = ex.Message;
						}
					}
				}
			}
		}

		/// <summary>
		/// On a temporary failure, the pass ends flagged for retry. Otherwise the releases step
		/// reruns with the stored required version but cannot download the list again, so a
		/// still-missing version ends the pass.
		/// </summary>
		private void OnReleasesResponse(ZaltelioWebResponse aResponse)
		{
			if (aResponse.TemporaryFailure)
			{
				DownloadFinished(true);
			}
			else
			{
				CheckReleases(GetRequiredVersion(), false);
			}
		}

		private void OnManifestResponse(ZaltelioWebResponse aResponse)
		{
			// A manifest not found on the server causes the cached releases file to be deleted, so
			// a later pass fetches it again.
			if (aResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
			{
				// Ultimately this shouldn't happen, but just in case...
				File.Delete(GetTopLevelPath(KReleasesFile) + @".gvc");
				DownloadFinished(false);
			}
			else if (aResponse.TemporaryFailure)
			{
				DownloadFinished(true);
			}
			else
			{
				CheckManifest(false);
			}
		}

		private void OnPackageResponse(ZaltelioWebResponse aResponse)
		{
			// Likewise, a missing package removes the cached manifest so it is fetched again next
			// time.
			if (aResponse.StatusCode == System.Net.HttpStatusCode.NotFound)
			{
				// Ultimately this shouldn't happen, but just in case...
				File.Delete(GetReleaseComponentPath(KManifestFile) + @".gvc");
				DownloadFinished(false);
			}
			else if (aResponse.TemporaryFailure)
			{
				DownloadFinished(true);
			}
			else
			{
				CheckPackage(false);
			}
		}

		/// <summary>
		/// The observer is null on the InstallIfDownloaded path, so nothing is reported there.
		/// </summary>
		private void DownloadFinished(bool aTemporaryFailure)
		{
			if (iObserver != null)
			{
				iObserver.OnDownloadFinished(aTemporaryFailure);
			}
		}

		private string GetRequiredVersionPath()
		{
			return PersistentStorage.StorageDir() + KRequiredVersionFile;
		}

		private string GetTopLevelPath(string aFilename)
		{
			return Path.Combine(FileSystem.Current.SoftwareUpdateDirectory, aFilename);
		}

		/// <summary>
		/// Release files live under the iFolder subfolder, so this path is valid only after
		/// CheckReleases has set iFolder.
		/// </summary>
		private string GetReleaseComponentPath(string aFilename)
		{
			return Path.Combine(GetTopLevelPath(iFolder), aFilename);
		}
	}
}
