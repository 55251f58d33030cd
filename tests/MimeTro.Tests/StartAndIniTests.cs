/*
 * Checks the built program end to end and the INI reader. The first test copies the program and
 * its DLLs into a new folder, starts it under Mono and waits for a LAN sync into that folder. The
 * second test covers section matching, key matching without regard to case, trimming, and empty
 * results.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace MimeTro.Tests
{
    public class StartAndIniTests
    {
        [Fact]
        public void StartedProgramSyncsLanFolderIntoItsOwnFolder()
        {
            string share = TestUtil.NewDir(), app = TestUtil.NewDir();
            TestUtil.WriteFile(Path.Combine(share, "sub", "b.txt"), "b");
            // Only DLLs and files whose names start with MimeTro.exe are copied, so the program
            // runs from its own folder next to the config it reads.
            foreach (string file in Directory.GetFiles(System.AppDomain.CurrentDomain.BaseDirectory))
            {
                if (file.EndsWith(".dll") || Path.GetFileName(file).StartsWith("MimeTro.exe"))
                    File.Copy(file, Path.Combine(app, Path.GetFileName(file)));
            }
            TestUtil.WriteFile(Path.Combine(app, "MimeTroConfig.ini"),
                "[Option]\nIsAutoUpdate=1\nConnectMode=1\nAutoUpdateInterval=1\n[LanInfo]\nServerDirectoryPath=" + share + "\n");
            ProcessStartInfo info = new ProcessStartInfo("mono", "MimeTro.exe") { WorkingDirectory = app, UseShellExecute = false };
            // MONO_IOMAP=all lets Mono resolve paths without regard to case or to backslash
            // separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(info))
            {
                try
                {
                    Assert.True(TestUtil.WaitFor(() => File.Exists(Path.Combine(app, "sub", "b.txt"))));
                    // The process must still be running, so the sync happened while the main
                    // window was open.
                    Assert.False(p.HasExited);
                }
                finally
                {
                    if (!p.HasExited) p.Kill();
                }
            }
        }

        [Fact]
        public void IniReadIgnoresCaseTrimsAndGivesEmptyWhenMissing()
        {
            string path = Path.Combine(TestUtil.NewDir(), "MimeTroConfig.ini");
            RSini.iniClass ini = new RSini.iniClass(path);
            Assert.Equal("", ini.IniReadValue("Option", "ConnectMode"));
            // The [other] section holds a decoy ConnectMode=9. [OPTION] and the spaced, lower-case
            // key check case folding and trimming, and empty= must return the same empty string as
            // a missing key.
            File.WriteAllText(path, "[other]\nConnectMode=9\n[OPTION]\n  connectmode =  2  \nempty=\n");
            Assert.Equal("2", ini.IniReadValue("Option", "ConnectMode"));
            Assert.Equal("", ini.IniReadValue("Option", "IsAutoUpdate"));
            Assert.Equal("", ini.IniReadValue("Option", "empty"));
            Assert.Equal("", ini.IniReadValue("LanInfo", "ConnectMode"));
        }
    }
}
