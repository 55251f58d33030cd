/*
 * Keeps a local folder in step with a server folder, which is reached either as a LAN share or
 * over FTP. The constructor loads MimeTroConfig.ini from the local folder through InitInfo, then
 * starts a thread that runs Download and wakes once a second while Program.runing is true. A sync
 * runs when auto update is on and the m_AutoUpdateInterval countdown has reached zero, or when
 * m_LiJiTongBu is set. Each sync rereads the settings, resets the countdown, probes the server,
 * then walks the tree recursively and copies only the files missing locally. Progress goes to a
 * TextBox through SetStatusText, which marshals the write to the UI thread.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Net;
using System.Text.RegularExpressions;

namespace ObneZo
{
    public class BLLUpdate
    {
        //私有成员
        private string m_CurApplicationName = "";
        /// <summary>
        /// Root folder that mirrors the server; it also holds the config file and is the boundary
        /// that IsInsideLocalPath checks against.
        /// </summary>
        private string m_LocalPath = "";
        private TextBox txtStatus = null;

        public BLLFTP bllFTP = new BLLFTP();
        /// <summary>
        /// Countdown in loop ticks of about a second. Download decrements it on each pass and syncs
        /// once it is at or below zero with auto update on; after each sync it is reloaded from
        /// AutoUpdateInterval, defaulting to 1.
        /// </summary>
        public decimal m_AutoUpdateInterval = 1;
        /// <summary>
        /// Setting this true forces a sync on the next loop pass regardless of IsAutoUpdate;
        /// Download clears it.
        /// </summary>
        public bool m_LiJiTongBu = false;
        /// <summary>
        /// Set by DownloadAllFilesFromFTP when any file fails to download, so the pass reports
        /// failure while the remaining files are still tried.
        /// </summary>
        private bool m_XiaZaiShiBai = false;
        public string LanDirectoryPath = "";
        public bool LanNeedLogin = false;
        /// <summary>
        /// 1 selects the LAN share; any other value selects FTP.
        /// </summary>
        public int ConnectMode = 1;
        public bool IsAutoUpdate = false;
        public RSini.iniClass bllIni = null;

        private Thread downloadThread = null;

        private string ConfigFilePath
        {
            get { return m_LocalPath + "\\" + "MimeTroConfig.ini"; }
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public BLLUpdate(TextBox _txtStatus, string _LocalPath)
        {
            txtStatus = _txtStatus;
            m_LocalPath = _LocalPath;
            // The application name is the last path segment, e.g. C:\Apps\Foo gives Foo.
            m_CurApplicationName = m_LocalPath.Substring(m_LocalPath.LastIndexOf('\\') + 1);

            //读取配置文件
            bllIni = new RSini.iniClass(ConfigFilePath);
            if (!Directory.Exists(m_LocalPath)) Directory.CreateDirectory(m_LocalPath);
            InitInfo();
            // The thread is not a background thread, so it keeps looping until Program.runing
            // turns false.
            downloadThread = new Thread(new ThreadStart(Download));
            downloadThread.Start();
        }


        private void SetStatusText(string _StatusText)
        {
            // This is called from the download thread, so the write is forwarded through Invoke,
            // which blocks until the control's thread has run it.
            if (txtStatus.InvokeRequired)
            {
                //交给窗口线程写入；窗口已关闭时不写
                if (txtStatus.IsHandleCreated) txtStatus.Invoke(new Action<string>(SetStatusText), _StatusText);
                return;
            }
            txtStatus.Text += DateTime.Now.ToString() + "  " + _StatusText + "\r\n";
            // Only the last 500 characters are kept, so older lines scroll out of the box.
            if (txtStatus.Text.Length > 500) txtStatus.Text = txtStatus.Text.Substring(txtStatus.Text.Length - 500);
        }


        public void InitInfo()
        {
            IsAutoUpdate = bllIni.IniReadValue("Option", "IsAutoUpdate") == "1";
            // An empty value falls back to 1 (LAN); a non-numeric value makes int.Parse throw
            // FormatException.
            ConnectMode = bllIni.IniReadValue("Option", "ConnectMode") == "" ? 1 : int.Parse(bllIni.IniReadValue("Option", "ConnectMode"));
            LanDirectoryPath = bllIni.IniReadValue("LanInfo", "ServerDirectoryPath");
            LanNeedLogin = bllIni.IniReadValue("LanInfo", "NeedLogin") == "1";
            // The share is mapped only in LAN mode when login is required, and the output of net
            // is discarded here.
            if (ConnectMode == 1 && LanNeedLogin)
            {
                ConnectLan();
            }

            bllFTP.serverPath = bllIni.IniReadValue("FtpInfo", "Server").TrimEnd(new char[] { '/' }) + "/";
            bllFTP.UserName = bllIni.IniReadValue("FtpInfo", "UserName");
            bllFTP.Password = bllIni.IniReadValue("FtpInfo", "Password");
        }

        /// <summary>
        /// Runs net use to map the share with the configured password and user, then returns what
        /// it printed. Standard output is read to the end before WaitForExit so that a full pipe
        /// cannot block the child process.
        /// </summary>
        public string ConnectLan() {
            Process p = new Process();
            p.StartInfo.FileName = "net.exe";
            p.StartInfo.Arguments = "use " + QuoteArgument(bllIni.IniReadValue("LanInfo", "ServerDirectoryPath")) + " " + QuoteArgument(bllIni.IniReadValue("LanInfo", "Password")) + " /user:" + QuoteArgument(bllIni.IniReadValue("LanInfo", "UserName"));
            p.StartInfo.UseShellExecute = false;
            p.StartInfo.RedirectStandardOutput = true;
            p.StartInfo.CreateNoWindow = true;
            p.Start();
            string backMessage = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            return backMessage;
            }

        /// <summary>
        /// Wraps a value in double quotes for a Windows command line. Each quote is escaped, and
        /// backslashes are doubled only when they precede a quote or the closing quote. For
        /// example, a\b"c becomes "a\b\"c", and C:\dir\ becomes "C:\dir\\" so its last backslash
        /// does not escape the closing quote; null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value ?? "")
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                if (ch == '"')
                    quoted.Append('\\', backslashes * 2 + 1);
                else
                    quoted.Append('\\', backslashes);
                quoted.Append(ch);
                backslashes = 0;
            }
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        private void Download() {
            while (Program.runing) {
                // && binds tighter than ||, so this reads as (auto update on and countdown
                // expired) or an immediate sync requested.
                if (IsAutoUpdate && m_AutoUpdateInterval <= 0 || m_LiJiTongBu) {
                    InitInfo();
                    m_LiJiTongBu = false;
                    m_AutoUpdateInterval = bllIni.IniReadValue("Option", "AutoUpdateInterval") == "" ? 1 : int.Parse(bllIni.IniReadValue("Option", "AutoUpdateInterval"));
                    SetStatusText("连接状态检测中...");
                    bool connected = false;
                    string[] lstFtpObject = null;
                    try
                    {
                        // A listing call serves as the connection probe; any exception it throws
                        // counts as not connected.
                        if (ConnectMode == 1)
                            lstFtpObject = Directory.GetFiles(LanDirectoryPath.TrimEnd(new char[] { '\\' }));
                        else
                            lstFtpObject = bllFTP.GetDirectoryDetails("");
                        connected = true;
                    }
                    catch
                    {
                        connected = false;
                    }
                    if (!connected)
                        SetStatusText("连接服务器失败，无法同步");
                    else
                    {
                        SetStatusText("连接成功，同步中...");

                        try
                        {
                            // Cleared before the walk so that a failure from the previous pass
                            // does not carry over.
                            m_XiaZaiShiBai = false;
                            if (ConnectMode == 1)
                                DownloadAllFilesFromLan("");
                            else
                                DownloadAllFilesFromFTP("");
                            // The LAN walk never sets the flag, so in LAN mode only an exception
                            // turns this pass into a failure.
                            connected = !m_XiaZaiShiBai;
                        }
                        catch
                        {
                            connected = false;
                        }
                        if (!connected)
                            SetStatusText("服务器下载失败！！");
                        else
                            SetStatusText("已下载！！");
                    }

                }
                else
                {
                    // No sync is due, so count down one step per one-second sleep.
                    m_AutoUpdateInterval--;
                }
                Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Mirrors one share folder, given relative to LanDirectoryPath with "" meaning the root.
        /// Subfolders are recursed first, then files missing locally are copied; existing local
        /// files are never overwritten.
        /// </summary>
        private void DownloadAllFilesFromLan(string _lanPath)
        {
            string localPath = m_LocalPath + (_lanPath == "" ? "" : "\\" + _lanPath);
            DirectoryInfo lanDirInfo = new DirectoryInfo(LanDirectoryPath.TrimEnd(new char[] { '\\' }) + (_lanPath == "" ? "" : "\\" + _lanPath));
            DirectoryInfo[] lanDirArr = lanDirInfo.GetDirectories();
            string[] fileNames = Directory.GetFiles(LanDirectoryPath.TrimEnd(new char[] { '\\' }) + (_lanPath == "" ? "" : "\\" + _lanPath));
            if (!Directory.Exists(localPath)) Directory.CreateDirectory(localPath);
            foreach (DirectoryInfo dir in lanDirArr)
            {
                DownloadAllFilesFromLan((_lanPath == "" ? "" : _lanPath + "\\") + dir.Name);
            }
            foreach (string file in fileNames)
            {
                // Checked between files so that shutdown stops copying; when a nested call returns
                // early, its parent stops at its own next check.
                if (!Program.runing)
                    return;
                string localFile = localPath + "\\" + Path.GetFileName(file);
                if (!File.Exists(localFile))
                {
                    SetStatusText("同步中，正下载文件 " + Path.GetFileName(file));
                    File.Copy(file, localPath + "\\" + Path.GetFileName(file));
                }
            }
        }

        /// <summary>
        /// Mirrors one FTP folder, given as a relative '/'-separated path with "" meaning the root.
        /// The detailed listing tells folders from files and the name listing supplies the names to
        /// walk. Folders recurse, and files missing locally are downloaded and stamped with the
        /// server's modification time.
        /// </summary>
        private void DownloadAllFilesFromFTP(string _ftpPath)
        {
            string localPath = m_LocalPath + (_ftpPath == "" ? "" : "\\" + _ftpPath.Replace('/', '\\'));
            string[] details = bllFTP.GetDirectoryDetails(_ftpPath);
            string[] fileNames = bllFTP.GetFiles(_ftpPath);
            if (!Directory.Exists(localPath)) Directory.CreateDirectory(localPath);
            bool isDir = false;
            DateTime lastModTime = DateTime.Now;
            foreach (string fileName in fileNames)
            {
                if (!Program.runing)
                    return;
                // Names whose local path would resolve outside m_LocalPath, such as those
                // containing "..", are skipped.
                if (!IsInsideLocalPath(localPath + "\\" + fileName.Replace('/', '\\')))
                    continue;
                isDir = false;
                foreach (string detail in details)
                {
                    //MS-DOS 格式：日期 时间 <DIR>或大小 名称，名称须整个相同
                    if (Regex.IsMatch(detail, @"^\S+\s+\S+\s+\S+\s+" + Regex.Escape(fileName) + "$"))
                    {
                        if (detail.Contains("<DIR>"))
                        {
                            DownloadAllFilesFromFTP((_ftpPath == "" ? "" : _ftpPath + "/") + fileName);
                            isDir = true;
                        }
                        break;
                    }
                }
                if (!isDir)
                {
                    // The timestamp is requested for every file, whether or not it already exists
                    // locally.
                    lastModTime = bllFTP.GetLastModifiedTime((_ftpPath == "" ? "" : _ftpPath + "/") + fileName);
                    string localFile= localPath + "\\" + fileName;
                    if (!File.Exists(localFile))
                    {
                        SetStatusText("同步中，正下载文件 " + fileName);
                        // A failed download marks the pass as failed but the loop goes on; on
                        // success, the local file takes the server's modification time.
                        if (bllFTP.DownloadFile((_ftpPath == "" ? "" : _ftpPath + "/") + fileName, localPath + "\\" + fileName) == FtpStatusCode.Undefined)
                            m_XiaZaiShiBai = true;
                        else
                            File.SetLastWriteTime(localFile,lastModTime);
                    }
                }
            }
        }

        /// <summary>
        /// Resolves both paths to absolute form and compares them with a trailing separator, so
        /// C:\data2\x is not taken as inside C:\data; the comparison ignores case.
        /// </summary>
        private bool IsInsideLocalPath(string path)
        {
            string basePath = Path.GetFullPath(m_LocalPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

    }
}
