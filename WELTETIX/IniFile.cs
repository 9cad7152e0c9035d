using System;
using System.IO;

namespace WELTETIX
{
    /// <summary>
    /// INI 파일 읽기. Plain managed reading of "key=value" lines under "[section]", so it runs on
    /// Mono as well as on Windows.
    /// </summary>
    public class IniFile
    {
        private string sPath;

        /// <summary>
        /// A relative path is taken from the program's own folder. A null path reads nothing.
        /// </summary>
        public IniFile(string iniPath)
        {
            if (iniPath != null)
            {
                sPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, iniPath);
            }
        }

        /// <summary>
        /// Returns the value of key under section, or "" when the key, the section or the file is
        /// missing. Names match without regard to case, as Windows INI files do.
        /// </summary>
        public string Read(string key, string section)
        {
            if (sPath == null || File.Exists(sPath) == false)
            {
                return "";
            }

            string sSection = "";
            foreach (string line in File.ReadAllLines(sPath))
            {
                string sLine = line.Trim();
                int iEqual = sLine.IndexOf('=');
                if (sLine.StartsWith("[") && sLine.EndsWith("]"))
                {
                    sSection = sLine.Substring(1, sLine.Length - 2).Trim();
                }
                else if (iEqual > 0 &&
                         string.Equals(sSection, section, StringComparison.OrdinalIgnoreCase) &&
                         string.Equals(sLine.Substring(0, iEqual).Trim(), key, StringComparison.OrdinalIgnoreCase))
                {
                    return sLine.Substring(iEqual + 1).Trim();
                }
            }
            return "";
        }
    }
}
