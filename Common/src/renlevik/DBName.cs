    /*
     * Static, writable database file name and path, shared process-wide; the path starts empty
     * until assigned elsewhere.
     */
    using System.Windows.Forms;
    using Microsoft.Win32;

    namespace renlevik
    {
        public static class DBName
        {
            public static string sDBPath = "";
            public static string sDBName = "DBReg13.FDB";
        }
    }
