/*
 * Keeps settings as string pairs in a dictionary, filled from "key = value" lines of a UTF-8 file
 * or a string and written back in the same form. Each load clears earlier entries first, and
 * lookups fall back to a default when a key is absent.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace RemoteTool
{
    public class IniData
    {
        /// <summary>
        /// Splits at the first '=', so "a=b=c" gives key "a" and value "b=c". Lines without '=' or
        /// with an empty key are skipped, and trimming both parts drops a trailing '\r'. A key
        /// already present makes Dictionary.Add throw, and the exception leaves the loading method.
        /// </summary>
        private void AddIniData(string strLine)
        {
            strLine.Trim();
            if (string.IsNullOrEmpty(strLine)) return;

            int iIndex = strLine.IndexOf("=");

            if (iIndex == -1) return;

            string strKey = strLine.Substring(0, iIndex).Trim();
            string strVal = strLine.Substring(iIndex + 1).Trim();


            if (string.IsNullOrEmpty(strKey)) return;

            m_map.Add(strKey, strVal);
        }

        public void LoadIniString(string strValue)
        {
            m_map.Clear();
            strValue.Trim();

            if (string.IsNullOrEmpty(strValue)) return;


            // Splitting on '\n' alone still handles CRLF text, because AddIniData trims each part.
            string[] strLines = strValue.Split('\n');

            foreach (string strLine in strLines)
            {
                AddIniData(strLine);
            }

        }


        public bool LoadIniData(string strFileName)
        {
            m_map.Clear();

            // The map is already cleared here, so a missing file leaves the object empty and
            // returns false.
            if (false == File.Exists(strFileName)) return false;

            string[] listLines = File.ReadAllLines(strFileName, Encoding.UTF8);

            foreach (string strLine in listLines)
            {
                AddIniData(strLine);
            }

            return true;
        }



        /// <summary>
        /// Writes one "key = value" line per pair in dictionary enumeration order, replacing any
        /// existing file; lines skipped on load, such as comments, are not written back.
        /// </summary>
        public void SaveIniData(string strFileName)
        {
            List<string> list = new List<string>();

            foreach (KeyValuePair<string, string> item in m_map)
            {
                string strLine = item.Key + " = " + item.Value;
                list.Add(strLine);
            }

            File.WriteAllLines(strFileName, list.ToArray(), Encoding.UTF8);
        }

        public void Clear()
        {
            m_map.Clear();
        }

        public string GetString(string strKey, string strDefult)
        {
            // The dictionary uses the default case-sensitive comparer, so "Host" and "host" are
            // different keys.
            if (m_map.ContainsKey(strKey)) return m_map[strKey];
            return strDefult;
        }

        public string GetString(string strKey)
        {
            if (m_map.ContainsKey(strKey)) return m_map[strKey];
            return "";
        }

        public void SetString(string strKey, string strVal)
        {
            // A null or empty key is ignored, matching the load rule that drops lines with no key.
            if (string.IsNullOrEmpty(strKey)) return;

            if (m_map.ContainsKey(strKey))
            {
                m_map[strKey] = strVal;
            }
            else
            {
                m_map.Add(strKey, strVal);
            }
        }




        private Dictionary<string, string> m_map = new Dictionary<string, string>();
    }

}
