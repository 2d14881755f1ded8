/*
 * Builds the list of selectable GPRS networks from a text file and selects an entry by its
 * credentials. Load first adds a no-SIM row with empty APN, username and password, then adds one
 * row per usable line of the file. GetReader prefers a copy in the settings directory and falls
 * back to the copy in the config directory. SelectNetwork and GetSelectedNetwork work on whatever
 * rows Load has added.
 */
using System;
using System.Collections.Generic;
using Zaltelio.Data;
using Zaltelio.Core.Text;
using Zaltelio.Locales;
using Zaltelio.OperatingSystems;
using Zaltelio.VirtualFileSystem;
using System.IO;
using Zaltelio.Parameters;

namespace Zaltelio.Taxi.Data.User {
    public class GsmNetworkDataSource : TableDataSource {
        private const string KFilename = "GPRSConnections.txt";

        public void SelectNetwork(string aApn, string aUsername, string aPassword) {
            // Clears the selection first so that, when no row matches, nothing stays highlighted.
            // Among duplicate entries, the first match is chosen.
            SetSelectedItemPos(-1);
            for (int i = 0; i < Count; i++) {
                GsmNetworkDataRow entry = (GsmNetworkDataRow)GetAt(i);
                if (entry.Apn == aApn
                    && entry.Username == aUsername
                    && entry.Password == aPassword) {
                    SetSelectedItemPos(i);
                    break;
                }
            }
        }

        public GsmNetworkDataRow GetSelectedNetwork() {
            return SelectedItem as GsmNetworkDataRow;
        }

        public void Load() {
            Add(new GsmNetworkDataRow(Locale.Current.Translations["GsmNetworkList.NoSim"], String.Empty, String.Empty, String.Empty, String.Empty));
            using (StreamReader stream = GetReader()) {
                if (stream != null) {
                    string line = string.Empty;
                    while ((line = stream.ReadLine()) != null) {
                        // Lines beginning with '#' are skipped. A line that parses into fewer than
                        // five fields is dropped. The first five fields become country, network,
                        // APN, username and password, and any further fields are ignored.
                        if (!line.StartsWith("#")) {
                            IList<String> fields = StringParser.ReadCsvLine(line);

                            if (fields.Count > 4) {
                                Add(new GsmNetworkDataRow(fields[0], fields[1], fields[2], fields[3], fields[4]));
                            }
                        }
                    }
                }
            }
        }

        private StreamReader GetReader() {
            try {
                // A settings-directory copy that exists is opened directly. Any exception while
                // building the path, checking or opening is swallowed, and the config-directory
                // copy is used instead.
                string zaltelioConfigFileName = FileSystem.Current.SettingsDirectory + Path.DirectorySeparatorChar + KFilename;
                if (File.Exists(zaltelioConfigFileName))
                {
                    return File.OpenText(zaltelioConfigFileName);
                }
            }
            catch
            {
                //Failed, but that's okay, just use the latest file.
            }
            // If this returns null, Load's null check means the list ends up with only the no-SIM
            // row.
            return OpSystem.Current.GetStreamReader(FileSystem.Current.ConfigDirectory + Path.DirectorySeparatorChar + KFilename);
        }
    }
}
