/*
 * Holds the parsed title collections handed to it and can launch an external command-line tool
 * through cmd with a package path, title id and service config, without waiting for it to finish.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace xlast2c
{
    class XDPWriter
    {
        #region members
        Achievements m_Achievements;
        Images m_Images;
        LocalizedStringCollection m_Strings;
        PresenceCollection m_Presences;
        PropertyCollection m_Collection;
        #endregion

        #region functions
        public XDPWriter(Achievements ach, LocalizedStringCollection loc, Images im,
            PresenceCollection p, PropertyCollection c)
        {
            m_Achievements = ach;
            m_Strings = loc;
            m_Images = im;
            m_Presences = p;
            m_Collection = c;
        }

        /// <summary>
        /// xdkPath must name the tool file itself, since File.Exists is false for a directory; the
        /// first missing path is reported on stderr and returns false. True means only that the
        /// process started, not that the tool succeeded.
        /// </summary>
        public bool XboxOneAchievementTool(string xdkPath, string packagePath, string xb1TitleId, string xb1ServiceConfig)
        {
            if(!File.Exists(xdkPath))
            {
                Console.Error.WriteLine(String.Format("XDK Path: \"{0}\" did not exist.", xdkPath));
                return false;
            }
            if (!File.Exists(packagePath))
            {
                Console.Error.WriteLine(String.Format("Package Path: \"{0}\" did not exist.", packagePath));
                return false;
            }
            ProcessStartInfo start = new ProcessStartInfo();
            start.FileName = "cmd.EXE";
            // cmd runs without a visible window.
            start.WindowStyle = ProcessWindowStyle.Hidden;
            // cmd /c runs the tool with the package path, title id and service config. The whole
            // command is quoted once more, because cmd strips the first and last quote.
            start.Arguments = string.Format("/c \"\"{0}\" \"{1}\" {2} \"{3}\"\"", xdkPath, packagePath, xb1TitleId, xb1ServiceConfig);
            // The title id goes in unquoted, so a value with spaces would split into several
            // arguments.
            Process proc = Process.Start(start);
            // Close frees the Process handle only; the tool keeps running and its exit code is
            // never read.
            proc.Close();
            return true;
        }
        #endregion
    }
}
