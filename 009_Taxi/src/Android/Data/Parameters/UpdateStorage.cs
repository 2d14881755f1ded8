/*
 * Keeps downloaded program updates as folders under the remote update directory, each named with
 * "_p" and the program id and "_v" and the version, such as name_p12_v3. Archives are unzipped
 * into a temporary folder that is then moved into place. Lookups and cleanup work by parsing these
 * names, and a binary file restores the required program settings from an earlier session.
 */
using System;
using System.IO;

using Zaltelio.Core.Data;
using Zaltelio.Core.Text;
using Zaltelio.Devices;
using Zaltelio.OperatingSystems;
using Zaltelio.Parameters;
using Zaltelio.VirtualFileSystem;

namespace Zaltelio.Taxi.Data.Parameters
{
	internal class UpdateStorage
	{
		private const string KProgramVersionFile = "ProgramVersion.dat";
		private readonly string[] iEmpty = new string[0];

		public UpdateStorage()
		{
		}

		/// <summary>
		/// The id and the version must both parse to non-zero, or an ArgumentException is thrown.
		/// An existing folder for the same name is replaced, and the valid name only appears after
		/// extraction has finished.
		/// </summary>
		public void SaveUpdate(string aFilename, Stream aStream)
		{
			// aFilename could come from a server - validate it
			string directory = Path.GetFileNameWithoutExtension(aFilename);
			if (GetProgramId(directory) == 0 || GetProgramVersion(directory) == 0)
			{
				throw new ArgumentException("Bad remote update filename");
			}

			string root = FileSystem.Current.RemoteUpdateDirectory;
			string destination = Path.Combine(root, directory);
			string temp = Path.Combine(root, "temp");

			// Create empty destination folder ready to receive software update
			if (Directory.Exists(destination))
			{
				Directory.Delete(destination, true);
			}
			CreateEmptyDirectory(temp);

			OpSystem.Current.Unzip(aStream, temp);

			Directory.Move(temp, destination);
		}

		/// <summary>
		/// Returns the first folder whose parsed id and version both match, or null.
		/// </summary>
		public string GetUpdateDir(long aProgramId, int aProgramVersion)
		{
			foreach (string fullPath in GetUpdateDirs())
			{
				string directory = Path.GetFileName(fullPath);
				if ((GetProgramId(directory) == aProgramId) && (GetProgramVersion(directory) == aProgramVersion))
				{
					return fullPath;
				}
			}
			return null;
		}

		/// <summary>
		/// A failed delete is ignored so that the remaining folders are still checked.
		/// </summary>
		public void Tidy(long aRequiredProgramId, int aCurrentProgramVersion)
		{
			foreach (string fullPath in GetUpdateDirs())
			{
				string directory = Path.GetFileName(fullPath);
				if (GetProgramId(directory) != aRequiredProgramId || GetProgramVersion(directory) <= aCurrentProgramVersion)
				{
					try
					{
						Directory.Delete(fullPath, true);
					}
					catch (Exception e)
					{
						_ = e.Message;
					}
				}
			}
		}

		/// <summary>
		/// BinaryReader reads little-endian: an Int64 id and an Int32 version, then, only in a
		/// longer file, a format byte, a 23-byte device id and the cloud MDT id. From format 2 on
		/// it adds system id, country, security level and logging. Fields an older format lacks are
		/// stored as 0.
		/// </summary>
		public void LoadRequiredVersion()
		{
			try
			{
				string filename = Path.Combine(FileSystem.Current.RemoteUpdateDirectory, KProgramVersionFile);
				if (File.Exists(filename))
				{
					long id;
					int version;
					ushort cloudAppMdtId = 0;
					ushort sysId = 0;
					short country = 0;
					byte csl = 0;
					byte logging = 0;
					using (FileStream fileStream = File.OpenRead(filename))
					{
						using (BinaryReader reader = new BinaryReader(fileStream))
						{
							id = reader.ReadInt64();
							version = reader.ReadInt32();
							if (fileStream.Length > sizeof(long) + sizeof(int))
							{
								byte formatVersion = reader.ReadByte();
								byte[] mdtId = reader.ReadBytes(23);
								// A file written for another device is left in place and nothing
								// is applied.
								if (!GpcBuffer.Equal(mdtId, Device.Current.GetSecurityUniqueId()))
								{
									return;
								}

								cloudAppMdtId = reader.ReadUInt16();
								if (formatVersion > 1)
								{
									sysId = reader.ReadUInt16();
									country = reader.ReadInt16();
									csl = reader.ReadByte();
									logging = reader.ReadByte();
								}
							}
						}
					}

					DeviceSecurity.Current.RequiredProgramId = id;
					DeviceSecurity.Current.RequiredProgramVersion = version;
					DeviceSecurity.Current.CloudAppMdtId = cloudAppMdtId;
					DeviceSecurity.Current.SystemId = sysId;
					DeviceSecurity.Current.Country = (CountryCode)((ushort)country);
					DeviceSecurity.Current.CommsSecurityLevel = csl;
					DeviceSecurity.Current.Logging = logging;
					TaxiDataSource.Current.StorageDatabase.DeviceSecurity.Save(DeviceSecurity.Current, false);
					TaxiDataSource.Current.UpdateUISettingsFromParameters();

					// The file is only deleted after the values are saved, so a failed read keeps
					// it.
					File.Delete(filename);
				}
			}
			catch (Exception e)
			{
				_ = e.Message;
			}
		}

		private string[] GetUpdateDirs()
		{
			string root = FileSystem.Current.RemoteUpdateDirectory;

			if (Directory.Exists(root))
			{
				return Directory.GetDirectories(root);
			}
			return iEmpty;
		}

		private long GetProgramId(string aFilename)
		{
			return StringParser.ToInt64(ExtractNumber(aFilename, "_p"));
		}

		private int GetProgramVersion(string aFilename)
		{
			return StringParser.ToInt32(ExtractNumber(aFilename, "_v"));
		}

		/// <summary>
		/// Reads the digits right after the first occurrence of the prefix: "a_p12_v3" with "_v"
		/// gives "3". If that first occurrence has no digit after it, the result is null even when
		/// a later one does.
		/// </summary>
		private string ExtractNumber(string aInput, string aPrefix)
		{
			int ix = aInput.IndexOf(aPrefix);
			if (ix >= 0)
			{
				int kx = ix + aPrefix.Length;
				int jx = kx;
				for (; aInput.Length > jx && Char.IsDigit(aInput, jx); jx++)
				{
				}
				if (jx > kx)
				{
					return aInput.Substring(kx, jx - kx);
				}
			}
			return null;
		}

		/// <summary>
		/// Creates the folder if it is absent, or empties it, which clears leftovers from an
		/// interrupted unzip.
		/// </summary>
		private void CreateEmptyDirectory(string aPath)
		{
			DirectoryInfo dir = Directory.CreateDirectory(aPath);
			foreach (FileSystemInfo info in dir.GetFileSystemInfos())
			{
				if (info is DirectoryInfo)
				{
					((DirectoryInfo)info).Delete(true);
				}
				else
				{
					info.Delete();
				}
			}
		}
	}
}
