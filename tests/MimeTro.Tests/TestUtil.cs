/*
 * Shared test helpers: new temp folders, file writing that creates parent folders, finding the
 * repo root by its stubs folder, and polling for a condition. Parallel test runs are disabled for
 * the whole assembly. When the sync collection ends, its fixture clears Program.runing.
 */
using System;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MimeTro.Tests
{
    //测试公用：临时目录、配置文件、等待条件
    static class TestUtil
    {
        public static string NewDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "mimetro-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        public static void WriteFile(string path, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        public static string RepoRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            return dir;
        }

        /// <summary>
        /// Checks the condition at least once, even with zero seconds, then polls every 100 ms. It
        /// returns false only after the deadline has passed.
        /// </summary>
        public static bool WaitFor(Func<bool> condition, int seconds = 20)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Thread.Sleep(100);
            }
            return true;
        }
    }

    //所有 BLLUpdate 测试结束后让同步线程退出
    public class SyncThreads : IDisposable
    {
        public void Dispose()
        {
            // Program.runing is a static field, so clearing it reaches every BLLUpdate created in
            // this test process.
            ObneZo.Program.runing = false;
        }
    }

    [CollectionDefinition("sync")]
    public class SyncCollection : ICollectionFixture<SyncThreads>
    {
    }
}
