/*
 * Applies an unpacked update directory to the device. The Flash, SD-Card and ZaltelioSettings
 * subfolders, matched case-insensitively, are copied into the install root, the removable storage
 * root and the settings directory. The parameter files in Mobile are then replayed through the
 * ProgrammerBase write methods and saved. An exception stops the sequence and makes ApplyUpdate
 * return false, and files copied before it stay in place.
 */
using System;
using System.IO;
using System.Collections.Generic;
using Zaltelio.Devices;

namespace Zaltelio.Taxi.Data.Parameters
{
    class Updater : ProgrammerBase
    {
        public Updater() 
        {
        }

        public bool ApplyUpdate(string aDirectory)
        {
			try
			{
				CopyUpdateFiles(FindSubdir(aDirectory, "Flash"), Device.Current.GetInstallationRootFolder());
				CopyUpdateFiles(FindSubdir(aDirectory, "SD-Card"), Device.Current.GetRemovableStorageRootFolder());
				CopyUpdateFiles(FindSubdir(aDirectory, "ZaltelioSettings"), VirtualFileSystem.FileSystem.Current.SettingsDirectory);

				UpdateProgram(FindSubdir(aDirectory, "Mobile"));

				return true;
			}
			catch (Exception ex)
			{
				String s = ex.Message;
			}

			return false;
        }

		private string FindSubdir(string aParent, string aSubdirectory)
		{
			// Compares lowercased full paths and returns the real directory name. When there is no
			// match it returns an empty string, and the callers skip that because Directory.Exists
			// is false for it.
			string tr = Path.Combine(aParent, aSubdirectory).ToLower();
			if (Directory.Exists(aParent))
				foreach (string subdir in Directory.GetDirectories(aParent))
					if (subdir.ToLower() == tr)
						return subdir;
			return String.Empty;
		}

        private void CopyUpdateFiles(string aSourceDir, string aDestDir)
        {
            if (Directory.Exists(aSourceDir))
            {
                Directory.CreateDirectory(aDestDir);
                foreach (string file in Directory.GetFiles(aSourceDir))
                {
					string filename = Path.GetFileName(file);
					string destPath = Path.Combine(aDestDir, filename);
					// Each file is copied to name.tmp first, then the old file is deleted and the
					// copy renamed into place, so the destination is only ever replaced by a
					// finished copy.
					string destTempPath = destPath + ".tmp";

                    File.Copy(file, destTempPath, true);
                    File.Delete(destPath);
                    File.Move(destTempPath, destPath);
                }

				// Subfolders are copied recursively, and missing destination folders are created
				// at each level.
				foreach (string subdir in Directory.GetDirectories(aSourceDir))
				{
					string subdirName = Path.GetFileName(subdir);	// ("D:\Zaltelio\Root\Update", "Update") returns "Update"
					CopyUpdateFiles(subdir, Path.Combine(aDestDir, subdirName));
				}
            }
        }

        private void UpdateProgram(string aProgramDir)
        {
            if (Directory.Exists(aProgramDir))
            {
                try
                {
                    List<String> files = new List<String>();
                    // Init, Save and Cleanup come from ProgrammerBase. Cleanup always runs, but
                    // Save is skipped if reading any file throws.
                    Init(false);
                    foreach (String file in Directory.GetFiles(aProgramDir))
                    {
                        String filename = Path.GetFileName(file).ToUpper();
                        // PARAM.MDT is moved to the front so it is applied before the other .MDT
                        // and .PTS files, which keep directory order. Other extensions are
                        // ignored.
                        if (filename == "PARAM.MDT")
                            files.Insert(0, file);
                        else if (filename.EndsWith(".MDT") || filename.EndsWith(".PTS"))
                            files.Add(file);
                    }

                    foreach (String file in files)
                    {
                        // Files are read with the inherited Encoding.
                        using (StreamReader reader = new StreamReader(file, Encoding))
                        {
                            UpdateProgramFromFile(reader);
                        }
                    }
                    Save(false);
                }
                finally
                {
                    Cleanup();
                }
            }
        }

        private void UpdateProgramFromFile(StreamReader aReader)
        {
            String line;
            while ((line = aReader.ReadLine()) != null)
            {
                // A record is a type letter plus index, then comma-separated fields. For example,
                // P12,a,5,b writes parameter 12 with the third field, 5.
                String[] args = line.Split(',');
                if (args.Length > 1)
                {
                    // A bad index or a write error is swallowed for that line only, so the rest of
                    // the file still applies.
                    try
                    {
                        ushort index = ushort.Parse(args[0].Substring(1));
                        switch (line[0])
                        {
                            case 'A':
                                // A records need between 5 and 9 fields, and every field after the
                                // index becomes a channel.
                                if ((4 < args.Length) && (args.Length < 10))
                                {
                                    List<string> channels = new List<string>();
                                    for (int i = 1; i < args.Length; i++)
                                        channels.Add(args[i]);
                                    WriteAutoChCh(index, channels);
                                }
                                break;
                            case 'D':
                                // D records use the second and fourth fields; H records use only
                                // the third.
                                if (args.Length == 4)
                                    WriteDriverMessage(index, args[1], args[3]);
                                break;
                            case 'H':
                                if (args.Length == 4)
                                    WriteSecuritySettings(index, args[2]);
                                break;
                            case 'P':
                                if (args.Length == 4 && index != 1)								// Do not write to parameter Download PTS
                                    WriteParameter(index, args[2]);
                                break;
                            case 'Z':
                                if (args.Length == 5)
                                    WriteZonePoint(index, args[1], args[2], args[3], args[4]);	// ZONE, Id, Order, Latitude, Longitude
                                else if (args.Length == 4)
                                    WriteZone(index, args[2], args[1]);					// ZONE, Order, Id
                                break;
                            default:
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        String s = ex.Message;
                    }
                }
            }
        }
    }
}
