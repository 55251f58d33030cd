/*
 * Tests the LAN mode of BLLUpdate, in which files are copied from a shared folder into the local
 * folder. Each test writes a config with ConnectMode=1 and its own [Option] and [LanInfo] lines,
 * then watches the status text box and the local files. The tests run in the sync collection.
 */
using System.IO;
using System.Windows.Forms;
using ObneZo;
using Xunit;

namespace MimeTro.Tests
{
    [Collection("sync")]
    public class LanSyncTests
    {
        private TextBox txtStatus = new TextBox();
        private string share = TestUtil.NewDir();
        private string local = TestUtil.NewDir();

        private BLLUpdate Start(string option, string lanInfo)
        {
            TestUtil.WriteFile(Path.Combine(local, "MimeTroConfig.ini"),
                "[Option]\nConnectMode=1\nAutoUpdateInterval=1\n" + option + "\n[LanInfo]\n" + lanInfo + "\n");
            return new BLLUpdate(txtStatus, local);
        }

        [Fact]
        public void AutoSyncCopiesMissingFilesThroughNestedFoldersAndKeepsExisting()
        {
            TestUtil.WriteFile(Path.Combine(share, "a.txt"), "server a");
            TestUtil.WriteFile(Path.Combine(share, "sub", "deep", "c.txt"), "server c");
            // The local a.txt already exists with different content. The test expects it to stay
            // unchanged, while only the missing nested file is copied.
            TestUtil.WriteFile(Path.Combine(local, "a.txt"), "local a");
            Start("IsAutoUpdate=1", "ServerDirectoryPath=" + share);
            Assert.True(TestUtil.WaitFor(() => txtStatus.Text.Contains("已下载！！")), txtStatus.Text);
            Assert.Equal("server c", File.ReadAllText(Path.Combine(local, "sub", "deep", "c.txt")));
            Assert.Equal("local a", File.ReadAllText(Path.Combine(local, "a.txt")));
            Assert.Contains("同步中，正下载文件 c.txt", txtStatus.Text);
        }

        [Fact]
        public void MissingServerFolderReportsConnectFailure()
        {
            Start("IsAutoUpdate=1", "ServerDirectoryPath=" + Path.Combine(share, "none"));
            Assert.True(TestUtil.WaitFor(() => txtStatus.Text.Contains("连接服务器失败，无法同步")), txtStatus.Text);
        }

        [Fact]
        public void SyncNowCopiesWhileAutoUpdateIsOff()
        {
            TestUtil.WriteFile(Path.Combine(share, "b.txt"), "b");
            BLLUpdate bllUpdate = Start("IsAutoUpdate=0", "ServerDirectoryPath=" + share);
            // With IsAutoUpdate=0, nothing may be copied within 2.5 seconds, which is longer than
            // the configured interval of 1.
            System.Threading.Thread.Sleep(2500);
            Assert.False(File.Exists(Path.Combine(local, "b.txt")));
            // Setting the flag alone must cause the copy within 3 seconds.
            bllUpdate.m_LiJiTongBu = true;
            Assert.True(TestUtil.WaitFor(() => File.Exists(Path.Combine(local, "b.txt")), 3));
        }

        [Fact]
        public void LoginHandsPathPasswordAndUserToNetAsSeparateArguments()
        {
            // The values contain a space, a quote and a trailing backslash. The expected lines
            // show each one arriving intact as a separate argument, with the user name in the form
            // /user:name.
            BLLUpdate bllUpdate = Start("IsAutoUpdate=0", "ServerDirectoryPath=D:\\my share\\\nNeedLogin=1\nUserName=ad min\nPassword=pa\"ss\\");
            string[] lines = bllUpdate.ConnectLan().Split(new[] { '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "use", "D:\\my share\\", "pa\"ss\\", "/user:ad min", "命令成功完成。" }, lines);
        }
    }
}
