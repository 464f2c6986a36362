using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using IXVEVO.Libraries.TextLog;

namespace IXVEVO.Libraries.Cva
{
    /// <summary>
    /// Reader of a SoftPaq CVA file (spNNNN.cva) or DPB file (spNNNN.dpb):
    /// [Section] lines, Key=Value lines, ';' comments, names compared case-insensitively
    /// </summary>
    public class CvaFile
    {
        private string m_strFilename = "";
        private Dictionary<string, string> m_dictValues = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Constructor, reads the file; a file that does not exist reads as empty
        /// </summary>
        /// <param name="log">log object</param>
        /// <param name="filename">CVA or DPB file</param>
        public CvaFile(LogClass log, string filename)
        {
            string strMethodName = "CvaFile()";
            m_strFilename = filename;

            try
            {
                if (File.Exists(filename))
                {
                    string strSection = "";
                    foreach (string strRawLine in File.ReadAllLines(filename))
                    {
                        string strLine = strRawLine.Trim();
                        int iEquals = strLine.IndexOf('=');
                        if (strLine.StartsWith("[") && strLine.EndsWith("]"))
                        {
                            strSection = strLine.Substring(1, strLine.Length - 2).Trim();
                        }
                        else if (!strLine.StartsWith(";") && (iEquals > 0))
                        {
                            m_dictValues[strSection + "]" + strLine.Substring(0, iEquals).Trim()] = strLine.Substring(iEquals + 1).Trim();
                        }
                    }
                }
                else
                {
                    log.LogError(string.Format("CVA file [{0:s}] does not exist", filename));
                }
            }
            catch (Exception ex)
            {
                log.LogException(string.Format("[{0:s}] - {1:s}", strMethodName, ex.Message));
            }
        }

        /// <summary>
        /// Filename property
        /// </summary>
        public string Filename
        {
            get { return m_strFilename; }
        }

        /// <summary>[Software Title] US</summary>
        public string Key_SoftwareTitle_US
        {
            get { return GetValue("Software Title", "US"); }
        }

        /// <summary>[General] Version</summary>
        public string Key_General_Version
        {
            get { return GetValue("General", "Version"); }
        }

        /// <summary>[General] Category</summary>
        public string Key_General_Category
        {
            get { return GetValue("General", "Category"); }
        }

        /// <summary>[General] Type</summary>
        public string Key_General_Type
        {
            get { return GetValue("General", "Type"); }
        }

        /// <summary>[General] VendorName</summary>
        public string Key_General_VendorName
        {
            get { return GetValue("General", "VendorName"); }
        }

        /// <summary>[Private] DPBCompliant is 1 or true</summary>
        public bool Key_Private_DPBCompliant
        {
            get
            {
                string strValue = GetValue("Private", "DPBCompliant");
                return (strValue == "1") || strValue.Equals("true", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Gets the driver directories listed in [Private] under a key
        /// </summary>
        /// <param name="strKey">key such as WT64_INFPATH</param>
        /// <returns>comma separated paths with the local directory separator, empty if none</returns>
        public string[] GetDpbPaths(string strKey)
        {
            return GetValue("Private", strKey)
                .Split(',')
                .Select(strPath => strPath.Trim().Replace('\\', Path.DirectorySeparatorChar))
                .Where(strPath => strPath.Length > 0)
                .ToArray();
        }

        /// <summary>
        /// Gets the value of a key in a section, "" if absent
        /// </summary>
        private string GetValue(string strSection, string strKey)
        {
            string strValue;
            return m_dictValues.TryGetValue(strSection + "]" + strKey, out strValue) ? strValue : "";
        }
    }
}
