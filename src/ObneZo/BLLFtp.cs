/*
 * Wraps FtpWebRequest calls against one server root held in serverPath, sending UserName and
 * Password as credentials on every request. Each method builds a URL by joining serverPath with a
 * relative path and issues a single FTP command. The two listing methods and Exists decode the
 * reply as GB2312 text and split it into CRLF-separated lines. UploadFile and DownloadFile copy
 * streams in 1 KB chunks. UploadFile shows failures in a message box and returns false, while
 * DownloadFile swallows them and returns FtpStatusCode.Undefined so the caller can detect the
 * failure.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Windows.Forms;

namespace ObneZo
{
    public class BLLFTP
    {

        /// <summary>
        /// Root URL of the server; every request appends a relative path to it, and
        /// BLLUpdate.InitInfo replaces it with the configured server ending in a single '/'.
        /// </summary>
        public string serverPath = "ftp://10.1.20.11/";
        //  ftp服务器用户名
        public string UserName = "";
        //  密码
        public string Password = "";

        /// <summary>
        /// 构造函数
        /// </summary>
        public BLLFTP()
        { }


        /// <summary>
        /// 显示文件列表
        /// </summary>
        /// <param name="_FolderNane"></param>
        public string[] GetDirectoryDetails(string _FolderNane)
        {
            // An empty folder name lists the server root, since the URL then ends at the
            // separator.
            FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(serverPath + "/" + _FolderNane);
            ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            ftpRequest.Credentials = new NetworkCredential(UserName, Password);
            // A null proxy sends the request straight to the server instead of through any default
            // system proxy.
            ftpRequest.Proxy = null;
            // GetResponse throws WebException on failure; nothing here catches it, so callers see
            // the exception.
            FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
            string Content;
            try
            {
                Stream ftpResponseStream = ftpResponse.GetResponseStream();
                // The listing is decoded as GB2312 so that non-ASCII file names read back
                // correctly when the server sends them in that encoding.
                StreamReader ftpReader = new StreamReader(ftpResponseStream, Encoding.GetEncoding("gb2312"));
                Content = ftpReader.ReadToEnd();
                ftpReader.Close();
            }
            finally
            {
                ftpResponse.Close();
            }
            // Empty lines are dropped, so an empty folder yields an empty array; each entry is one
            // raw listing line as the server formats it.
            return Content.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public string[] GetFiles(string _FolderNane)
        {
            FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(serverPath + "/" + _FolderNane);
            // ListDirectory returns bare names only, unlike the detailed listing above; BLLUpdate
            // pairs the two to tell folders from files.
            ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
            ftpRequest.Credentials = new NetworkCredential(UserName, Password);
            ftpRequest.Proxy = null;
            FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
            string Content;
            try
            {
                Stream ftpResponseStream = ftpResponse.GetResponseStream();
                StreamReader ftpReader = new StreamReader(ftpResponseStream, Encoding.GetEncoding("gb2312"));
                Content = ftpReader.ReadToEnd();
                ftpReader.Close();
            }
            finally
            {
                ftpResponse.Close();
            }
            return Content.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool Exists(string _FolderNane, string fileName)
        {
            // An empty folder name adds no separator here, so the URL is the root itself.
            FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(serverPath + (_FolderNane == "" ? "" : "/" + _FolderNane));
            ftpRequest.Method = WebRequestMethods.Ftp.ListDirectory;
            ftpRequest.Credentials = new NetworkCredential(UserName, Password);
            ftpRequest.Proxy = null;
            FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
            string Content;
            try
            {
                Stream ftpResponseStream = ftpResponse.GetResponseStream();
                StreamReader ftpReader = new StreamReader(ftpResponseStream, Encoding.GetEncoding("gb2312"));
                Content = ftpReader.ReadToEnd();
                ftpReader.Close();
            }
            finally
            {
                ftpResponse.Close();
            }
            string[] Details = Content.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string detail in Details)
            {
                // The comparison ignores case, so "Data" matches "data"; an entry must equal the
                // whole name, not merely contain it.
                if (detail.ToLower() == fileName.ToLower())
                    return true;
            }
            return false;
        }


        /// <summary>
        /// 创建文件夹
        /// </summary>
        /// <param name="_FolderNane">存放该文件夹的文件夹</param>
        /// <param name="_NewFolderNane">新建的文件夹名</param>
        public bool CreateDirectory(string _FolderNane, string _NewFolderNane)
        {
            // The URL is the root, then the optional parent folder, then the new name; a refusal
            // from the server throws WebException, so the method only ever returns true.
            FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(serverPath + (_FolderNane == "" ? "" : "/" + _FolderNane) + "/" + _NewFolderNane);
            ftpRequest.Method = WebRequestMethods.Ftp.MakeDirectory;
            ftpRequest.Credentials = new NetworkCredential(UserName, Password);
            FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
            ftpResponse.Close();
            return true;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="_FileName">文件的绝对路径</param>
        public bool DeleteFile(string _FileName)
        {
            // _FileName is a path relative to serverPath; a server error surfaces as a
            // WebException rather than as a false return.
            FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(serverPath + "/" + _FileName);
            ftpRequest.Method = WebRequestMethods.Ftp.DeleteFile;
            ftpRequest.Credentials = new NetworkCredential(UserName, Password);
            FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
            ftpResponse.Close();
            return true;
        }

        public DateTime GetLastModifiedTime(string _FileName) {
            FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(serverPath + "/" + _FileName);
            // GetDateTimestamp asks the server for the file's modification time, which is read
            // from LastModified below.
            ftpRequest.Method = WebRequestMethods.Ftp.GetDateTimestamp;
            ftpRequest.Credentials = new NetworkCredential(UserName, Password);
            FtpWebResponse ftpResponse = (FtpWebResponse)ftpRequest.GetResponse();
            DateTime lastModified = ftpResponse.LastModified;
            ftpResponse.Close();
            return lastModified;
        }

        /// <summary>
        /// 上传文件，如果文件不存在则创建文件
        /// </summary>
        /// <param name="fileName">带完整文件名（本地）</param>
        /// <param name="upFileName">上传到ftp上文件名</param>
        /// <returns></returns>
        public bool UploadFile(string fileName, string upFileName)
        {
            Stream requestStream = null;
            FileStream fileStream = null;
            try
            {
                // When the target name has a folder part, the first segment is checked and
                // created, e.g. "a/b.txt" creates folder "a" if it is absent.
                if (upFileName.Contains("/"))
                {
                    string[] paths = upFileName.Split(new char[] { '/' });
                    if (!Exists("", paths[0]))
                        CreateDirectory("", paths[0]);
                }
                FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(serverPath + "/" + upFileName);
                ftpRequest.Method = WebRequestMethods.Ftp.UploadFile;
                ftpRequest.Credentials = new NetworkCredential(UserName, Password);
                ftpRequest.Proxy = null;
                // Opening the request stream starts the upload before the local file is opened, so
                // a missing local file raises an IOException after the connection is already made.
                requestStream = ftpRequest.GetRequestStream();
                fileStream = File.Open(fileName, FileMode.Open);
                byte[] buffer = new byte[1024];
                int bytesRead;
                // Copies in 1 KB chunks until Read returns 0 at end of file, writing only the
                // bytes actually read each time.
                while (true)
                {
                    bytesRead = fileStream.Read(buffer, 0, buffer.Length);
                    if (bytesRead == 0)
                        break;
                    requestStream.Write(buffer, 0, bytesRead);
                }
                // Closing the request stream completes the upload.
                requestStream.Close();
                return true;
            }
            catch (UriFormatException ex)
            {
                // Each caught failure type shows its message to the user and then falls through to
                // return false.
                MessageBox.Show(ex.Message, "Error FTP Client", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (IOException ex)
            {
                MessageBox.Show(ex.Message, "Error FTP Client", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (WebException ex)
            {
                MessageBox.Show(ex.Message, "Error FTP Client", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // Streams opened before a failure are closed here; any that were never opened are
                // still null and are skipped.
                if (fileStream != null) fileStream.Close();
                if (requestStream != null) requestStream.Close();
            }
            return false;
        }

        /// <summary>
        /// Downloads one server file to LocalFileName. Returns the server's status code on success,
        /// or FtpStatusCode.Undefined after any URI, I/O or web error, all of which are swallowed.
        /// </summary>
        public FtpStatusCode DownloadFile(string upFileName, string LocalFileName)
        {
            Stream ftpStream = null;
            FileStream outputStream = null;
            FtpWebResponse response = null;
            try
            {
                FtpWebRequest ftpRequest = (FtpWebRequest)FtpWebRequest.Create(serverPath + "/" + upFileName);
                ftpRequest.Method = WebRequestMethods.Ftp.DownloadFile;
                ftpRequest.Credentials = new NetworkCredential(UserName, Password);
                ftpRequest.Proxy = null;
                response = (FtpWebResponse)ftpRequest.GetResponse();
                ftpStream = response.GetResponseStream();
                // File.Create creates or truncates the local file, so a failed transfer leaves a
                // partial file, which is removed below.
                outputStream = File.Create(LocalFileName);
                byte[] buffer = new byte[1024];
                int readCount;
                while (true)
                {
                    readCount = ftpStream.Read(buffer, 0, buffer.Length);
                    if (readCount == 0)
                        break;
                    outputStream.Write(buffer, 0, readCount);
                }
                ftpStream.Close();
                // The status is read while the response is still open; finally closes it
                // afterwards.
                return response.StatusCode;

            }
            catch (UriFormatException)
            {
            }
            catch (IOException)
            {
            }
            catch (WebException)
            {
            }
            finally
            {
                if (response != null) response.Close();
                if (outputStream != null) outputStream.Close();
                if (ftpStream != null) ftpStream.Close();
            }
            //下载失败：删去不完整的文件，下次同步重新下载
            if (outputStream != null) File.Delete(LocalFileName);
            // Undefined is the failure signal that DownloadAllFilesFromFTP checks to mark the sync
            // pass as failed.
            return FtpStatusCode.Undefined;

        }
    }
}
