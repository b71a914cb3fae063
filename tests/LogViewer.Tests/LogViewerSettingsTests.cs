/*
 * Points the private static settings path of LogViewerSettings at a temporary file for each test,
 * then checks how reading and saving share that file with other viewers through a named system
 * mutex. Test threads take the mutex themselves to act as another viewer, so the assertions hold
 * only if the settings code uses the same name. The constructor redirects the path, and Dispose
 * puts the earlier value back before deleting the folder.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Rendario.Infra.LogViewer;
using Xunit;

namespace LogViewer.Tests
{
    /// <summary>
    /// The shared settings file and its mutex, with the file's path pointed into a temporary
    /// folder for the test.
    /// </summary>
    public class LogViewerSettingsTests : IDisposable
    {
        private const string MutexName = "Global\\{LogViewerSettings}";
        /// <summary>
        /// GetField finds the private static path, and GetValue and SetValue take null because the
        /// field belongs to no instance.
        /// </summary>
        private static readonly FieldInfo PathField = typeof(LogViewerSettings).GetField("_appSettingsPath", BindingFlags.NonPublic | BindingFlags.Static);
        private readonly TestLogs folder = new TestLogs();
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the path as it was
        /// before the constructor redirects it.
        /// </summary>
        private readonly string realPath = (string)PathField.GetValue(null);
        private readonly string file;

        public LogViewerSettingsTests()
        {
            file = Path.Combine(folder.Folder, "logviewer.config");
            PathField.SetValue(null, file);
        }

        public void Dispose()
        {
            PathField.SetValue(null, realPath);
            folder.Dispose();
        }

        [Fact]
        public void ReadingTheFileWritesNothingToIt()
        {
            const string good = "<LogViewerSettings><alwaysOnTop>false</alwaysOnTop><refreshFrequency>7</refreshFrequency></LogViewerSettings>";
            File.WriteAllText(file, good);
            Assert.Equal(7u, LogViewerSettings.ReadSettings().RefreshFrequency);
            Assert.Equal(good, File.ReadAllText(file));

            // A value that does not parse fails the read, and the file stays as it was.
            const string bad = "<LogViewerSettings><alwaysOnTop>false</alwaysOnTop><refreshFrequency>x</refreshFrequency></LogViewerSettings>";
            File.WriteAllText(file, bad);
            Assert.Throws<InvalidOperationException>(() => LogViewerSettings.ReadSettings());
            Assert.Equal(bad, File.ReadAllText(file));
        }

        [Fact]
        public void SaveLeavesTheMutexFreeAfterAFailedWriteAndSavesAfterAnAbandonedOne()
        {
            Directory.CreateDirectory(file);
            Assert.Throws<UnauthorizedAccessException>(() => new LogViewerSettings().Save());
            bool taken = false;
            // Mutex ownership belongs to a thread, so the check runs on a fresh thread. On the
            // test thread, WaitOne would succeed even if Save had left the mutex held. WaitOne(0)
            // does not wait.
            var other = new Thread(() => { using var mutex = new Mutex(false, MutexName); if (taken = mutex.WaitOne(0)) mutex.ReleaseMutex(); });
            other.Start();
            other.Join();
            Assert.True(taken);

            // A viewer that ended while saving leaves the mutex abandoned.
            Directory.Delete(file);
            // The thread takes the mutex and ends without releasing it. The next wait on it from
            // another thread raises AbandonedMutexException, so the Save below passes only if it
            // gets past that.
            var ended = new Thread(() => new Mutex(false, MutexName).WaitOne());
            ended.Start();
            ended.Join();
            new LogViewerSettings().Save();
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void ReadWaitsWhileAnotherViewerWritesTheFile()
        {
            var truncated = new ManualResetEventSlim();
            var write = new ManualResetEventSlim();
            var writer = new Thread(() =>
            {
                using var mutex = new Mutex(false, MutexName);
                mutex.WaitOne();
                File.WriteAllText(file, "");
                truncated.Set();
                write.Wait();
                File.WriteAllText(file, "<LogViewerSettings><refreshFrequency>7</refreshFrequency></LogViewerSettings>");
                mutex.ReleaseMutex();
            }) { IsBackground = true };
            writer.Start();
            truncated.Wait();

            var read = Task.Factory.StartNew(LogViewerSettings.ReadSettings, TaskCreationOptions.LongRunning);
            // Not finishing within 300 ms shows that the read waits for the writer's mutex instead
            // of reading the truncated, empty file.
            Assert.False(read.Wait(300));
            write.Set();
            Assert.Equal(7u, read.Result.RefreshFrequency);
        }
    }
}
