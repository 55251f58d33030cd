/*
 * Drives BLLUpdate and BLLFTP against a Python FTP stub that each test starts on a free local
 * port, serving the root folder with user and secret. Sync results are read from the status text
 * box and from files in the local folder, which holds the written config. Dispose kills the stub
 * if a test has not already done so. The tests run in the sync collection.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using ObneZo;
using Xunit;

namespace MimeTro.Tests
{
    [Collection("sync")]
    public class FtpTests : IDisposable
    {
        private string root = TestUtil.NewDir();
        private string local = TestUtil.NewDir();
        private TextBox txtStatus = new TextBox();
        private Process server;
        private int port;

        public FtpTests()
        {
            // Port 0 makes the OS pick a free port. The listener is stopped so that the stub can
            // bind the same number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3",
                Path.Combine(TestUtil.RepoRoot(), "stubs", "ftpserver.py") + " " + root + " " + port + " user secret") { UseShellExecute = false });
            // Waits up to 10 seconds for the stub to accept TCP connections before any test runs.
            Assert.True(TestUtil.WaitFor(() => { try { new TcpClient("127.0.0.1", port).Close(); return true; } catch (SocketException) { return false; } }, 10));
        }

        public void Dispose()
        {
            if (!server.HasExited) server.Kill();
        }

        private void StartSync(string password, TextBox _txtStatus)
        {
            // ConnectMode=2 together with an [FtpInfo] section pairs these tests with the FTP
            // stub. The password is a parameter so that one test can log in with a wrong one.
            TestUtil.WriteFile(Path.Combine(local, "MimeTroConfig.ini"), "[Option]\nIsAutoUpdate=1\nConnectMode=2\nAutoUpdateInterval=1\n[FtpInfo]\nServer=ftp://127.0.0.1:" + port + "/\nUserName=user\nPassword=" + password + "\n");
            // The instance is not kept, because the tests observe the sync only through the text
            // box and the local files.
            new BLLUpdate(_txtStatus, local);
        }

        [Fact]
        public void SyncDownloadsNestedFilesWithServerTimes()
        {
            DateTime when = new DateTime(2024, 5, 6, 7, 8, 0);
            TestUtil.WriteFile(Path.Combine(root, "f1.txt"), "one");
            TestUtil.WriteFile(Path.Combine(root, "sub", "deep", "f3.txt"), "three");
            File.SetLastWriteTime(Path.Combine(root, "sub", "deep", "f3.txt"), when);
            TestUtil.WriteFile(Path.Combine(root, "2024 notes", "x.txt"), "x");
            // A file named notes sits beside a folder named 2024 notes, so names that contain or
            // look like folder names are covered.
            TestUtil.WriteFile(Path.Combine(root, "notes"), "notes");
            StartSync("secret", txtStatus);
            Assert.True(TestUtil.WaitFor(() => txtStatus.Text.Contains("已下载！！")), txtStatus.Text);
            Assert.Equal("one", File.ReadAllText(Path.Combine(local, "f1.txt")));
            Assert.Equal("three", File.ReadAllText(Path.Combine(local, "sub", "deep", "f3.txt")));
            Assert.Equal(when, File.GetLastWriteTime(Path.Combine(local, "sub", "deep", "f3.txt")));
            Assert.Equal("notes", File.ReadAllText(Path.Combine(local, "notes")));
        }

        [Fact]
        public void ServerDropDuringDownloadLeavesNoPartFileAndReportsFailure()
        {
            // 1L << 30 is 1,073,741,824 bytes, large enough that the download is still running
            // when the server is killed.
            using (FileStream big = File.Create(Path.Combine(root, "big.bin"))) big.SetLength(1L << 30);
            StartSync("secret", txtStatus);
            // The local file appears while it is still being written. Killing the server at that
            // point must produce the failure message and remove the partial file.
            Assert.True(TestUtil.WaitFor(() => File.Exists(Path.Combine(local, "big.bin"))), txtStatus.Text);
            server.Kill();
            Assert.True(TestUtil.WaitFor(() => txtStatus.Text.Contains("！！")), txtStatus.Text);
            Assert.Contains("服务器下载失败！！", txtStatus.Text);
            Assert.False(File.Exists(Path.Combine(local, "big.bin")));
        }

        [Fact]
        public void WrongPasswordOrDownServerReportsConnectFailure()
        {
            StartSync("wrong", txtStatus);
            Assert.True(TestUtil.WaitFor(() => txtStatus.Text.Contains("连接服务器失败，无法同步")), txtStatus.Text);
            server.Kill();
            // A fresh text box keeps the first failure message from satisfying the second wait,
            // which covers a server that is down.
            TextBox txtDown = new TextBox();
            StartSync("secret", txtDown);
            Assert.True(TestUtil.WaitFor(() => txtDown.Text.Contains("连接服务器失败，无法同步")), txtDown.Text);
        }

        [Fact]
        public void ClientCallsRoundTrip()
        {
            BLLFTP bllFTP = new BLLFTP { serverPath = "ftp://127.0.0.1:" + port + "/", UserName = "user", Password = "secret" };
            string upload = Path.Combine(local, "up.txt");
            File.WriteAllText(upload, "up");
            Assert.True(bllFTP.UploadFile(upload, "newdir/up.txt"));
            Assert.Equal("up", File.ReadAllText(Path.Combine(root, "newdir", "up.txt")));
            // The name is given in upper case, so Exists must match file names without regard to
            // case.
            Assert.True(bllFTP.Exists("newdir", "UP.TXT"));
            Assert.Contains("up.txt", bllFTP.GetFiles("newdir"));
            Assert.True(bllFTP.DeleteFile("newdir/up.txt"));
            Assert.False(bllFTP.Exists("newdir", "up.txt"));
            // Downloading a file that does not exist returns FtpStatusCode.Undefined.
            Assert.Equal(FtpStatusCode.Undefined, bllFTP.DownloadFile("none.txt", Path.Combine(local, "none.txt")));
        }
    }
}
