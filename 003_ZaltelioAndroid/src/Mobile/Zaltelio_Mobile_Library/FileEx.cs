/*
 * Static file helpers that read every line of a file through TextUtility.ReadLineList, delete a
 * file only when it exists, and append text to a file. The appended text can be built first with
 * String.Format, and the file is created if it is missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zaltelio.Core.Text;

namespace Zaltelio.Core.IO {
    public class FileEx {
        public static List<String> ReadLineList(String aFilename)
        {
            // Local Variables
            List<String> returnValue = null;

            // Open the file and read all the lines from it
            using (StreamReader lReader = new StreamReader(aFilename))
            {
                // The reader is disposed when the using block ends, so the file is closed before
                // the list is returned.
                returnValue = TextUtility.ReadLineList(lReader);
            }

            // Return
            return returnValue;
        }

        public static void Delete(String aFilename)
        {
            if (File.Exists(aFilename))
            {
                File.Delete(aFilename);
            }
        }

        public static void AppendText(String aFilename, String aFormat, params Object[] aArgs)
        {
            // Build the string
            String lText = String.Format(aFormat, aArgs);

            AppendText(aFilename, lText);
        }

        public static void AppendText(String aFilename, String aText)
        {
            // The true argument opens the file in append mode, creating it if absent; each call
            // opens and closes the file again.
            using (StreamWriter lWriter = new StreamWriter(aFilename, true))
            {
                lWriter.Write(aText);
            }
        }
    }
}
