/*
 * Reads single values from an INI file. The file is read again from disk on every call, so later
 * edits are picked up without creating a new object.
 */
using System;
using System.IO;

namespace RSini
{
    /// <summary>
    /// INI 配置文件读取类
    /// </summary>
    public class iniClass
    {
        //配置文件路径
        private string m_IniPath = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="_IniPath">配置文件路径</param>
        public iniClass(string _IniPath)
        {
            m_IniPath = _IniPath;
        }

        /// <summary>
        /// 读取节中某键的值，节名、键名不分大小写，值去掉首尾空白；文件、节或键不存在时返回空串
        /// </summary>
        public string IniReadValue(string _Section, string _Key)
        {
            if (!File.Exists(m_IniPath)) return "";
            string curSection = null;
            foreach (string rawLine in File.ReadAllLines(m_IniPath))
            {
                string line = rawLine.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Lines that come before any section header leave curSection null, so they
                    // never match a non-null section name.
                    curSection = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                // A pos greater than 0 skips lines without '=' and lines that start with '=' (an
                // empty key). The first matching key wins, and later duplicates, even in a
                // repeated section, are ignored.
                int pos = line.IndexOf('=');
                if (pos > 0 && string.Equals(curSection, _Section, StringComparison.OrdinalIgnoreCase)
                    && string.Equals(line.Substring(0, pos).Trim(), _Key, StringComparison.OrdinalIgnoreCase))
                    return line.Substring(pos + 1).Trim();
            }
            return "";
        }
    }
}
