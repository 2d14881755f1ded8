/*
 * Stores the CommandsDataSource as a single serialised blob. Load always hands back a usable
 * object: when no file exists or the bytes fail to parse, it returns a fresh empty
 * CommandsDataSource instead of null, so callers need no null check. Save serialises through the
 * data source's own Write and returns the file write result.
 */
using System.IO;

using Zaltelio.Core.Protocol;
using Zaltelio.Data;
using Zaltelio.Storage;
using Zaltelio.Taxi.Data.Commands;

namespace Zaltelio.Taxi.Data.Database
{
    public class CommandsStorage : StorageBase
    {
        public CommandsStorage()
            : base("CCC")
        {
        }

        public CommandsDataSource Load()
        {
            byte[] data = LoadDataFromFile();
            if (data != null)
            {
                CommandsDataSource commands = Parse(data); 
                if (commands != null)
                {
                    return commands;
                }
            }

            return new CommandsDataSource();
        }

        public bool Save(CommandsDataSource aCommands)
        {
            byte[] data = ToBytes(aCommands);
            return WriteDataToFile(data);
        }

        /// <summary>
        /// Returns null on any exception from the reading constructor, and Load turns that null
        /// into a new default instance.
        /// </summary>
        private CommandsDataSource Parse(byte[] aData)
        {
            try
            {
                using (MemoryStream ms = new MemoryStream(aData))
                {
                    using (BinaryReader br = new BinaryReader(ms))
                    {
                        CommandsDataSource commands = new CommandsDataSource(br);

                        return commands;
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// The layout is whatever CommandsDataSource.Write emits, so it must stay matched to what
        /// its BinaryReader constructor consumes.
        /// </summary>
        private byte[] ToBytes(CommandsDataSource aCommands)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                using (BinaryWriter br = new BinaryWriter(ms))
                {
                    aCommands.Write(br);
                    
                    return ms.ToArray();
                }
            }
        }
    }
}
