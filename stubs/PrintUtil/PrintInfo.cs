// Stand-in for the printer library (a device that can't be had here): the printers are the folders
// in the spool folder, named by PRINTUTIL_SPOOL, else PrintUtil in the temp folder.
using System;
using System.IO;
using System.Linq;

namespace PrintUtil
{
    public class PrintInfo
    {
        private const string c_spoolVariable = "PRINTUTIL_SPOOL";

        /// <summary>
        /// One printer per folder in the spool folder; none when it is missing.
        /// </summary>
        public Printer[] printers()
        {
            string spool = Environment.GetEnvironmentVariable(c_spoolVariable);
            if (string.IsNullOrEmpty(spool))
            {
                spool = Path.Combine(Path.GetTempPath(), "PrintUtil");
            } // if

            if (!Directory.Exists(spool))
            {
                return new Printer[0];
            } // if

            return Directory.GetDirectories(spool).Select(folder => new Printer(folder)).ToArray();
        }
    }
}
