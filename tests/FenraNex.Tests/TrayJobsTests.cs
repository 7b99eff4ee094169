using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Linq;
using Commons;
using FenraNex.Services;
using Xunit;

namespace FenraNex.Tests
{
    [Collection("Tray")]
    public class TrayJobsTests
    {
        private readonly TrayFixture m_Tray;

        public TrayJobsTests(TrayFixture tray)
        {
            m_Tray = tray;
            File.Delete(Path.Combine(m_Tray.InstallDir, "PrintProcessor.args"));
        }

        private static bool waitFor(Func<bool> condition, int ms = 20000)
        {
            return TestServer.WaitFor(condition, ms);
        }

        private void assertTaskFolder(string taskId, int width, int height)
        {
            Assert.True(Guid.TryParse(taskId, out Guid id), "PrintProcessor started with " + taskId);
            string folder = Path.Combine(m_Tray.Context.GetTempFolder(), taskId);
            using (var stream = File.OpenRead(Path.Combine(folder, "page0.png")))
            using (var page = Image.FromStream(stream))
                Assert.Equal(new Size(width, height), page.Size);
            var pageElement = XDocument.Load(Path.Combine(folder, "texts.xml")).Root.Element("Page");
            Assert.Equal(width.ToString(), (string)pageElement.Attribute("width"));
            Assert.Equal(height.ToString(), (string)pageElement.Attribute("height"));
        }

        [Fact]
        public void DroppedRasterBecomesATaskFolderForPrintProcessor()
        {
            string png = m_Tray.CreatePng(Path.GetTempPath());
            try
            {
                new DroppedFilesProcessor(m_Tray.Context).Process(new[] { png });
                assertTaskFolder(m_Tray.PrintProcessorArgs, 40, 20);
                Assert.True(File.Exists(png));
            }
            finally
            {
                File.Delete(png);
            }
        }

        [Fact]
        public void ScreenshotSelectionBecomesATaskFolderForPrintProcessor()
        {
            string copy = Path.Combine(m_Tray.Context.GetLogFolder(), "screenshot.png");
            File.Delete(copy);
            new DroppedFilesProcessor(m_Tray.Context).ProcessScreenShot(new Rectangle(0, 0, 30, 10));
            assertTaskFolder(m_Tray.PrintProcessorArgs, 30, 10);
            Assert.True(File.Exists(copy));
        }

        [Fact]
        public void HotFolderProcessesWaitingAndNewFilesAndRemovesThem()
        {
            string hot = Path.Combine(Path.GetTempPath(), "hot-" + Guid.NewGuid());
            Directory.CreateDirectory(hot);
            m_Tray.Set("HotFolder", hot);
            m_Tray.Set("HotFolderDelay", 1);
            string waiting = m_Tray.CreatePng(hot);
            var hotFolder = new HotFolderProcessor(new DroppedFilesProcessor(m_Tray.Context));
            hotFolder.Start();
            try
            {
                Assert.True(waitFor(() => !File.Exists(waiting)));
                assertTaskFolder(m_Tray.PrintProcessorArgs, 40, 20);

                string created = m_Tray.CreatePng(Path.GetTempPath());
                string dropped = Path.Combine(hot, Path.GetFileName(created));
                File.Move(created, dropped);
                Assert.True(waitFor(() => !File.Exists(dropped)));
            }
            finally
            {
                hotFolder.Stop();
                Directory.Delete(hot, true);
            }
        }

        [Fact]
        public void ResetHotFoldersStartsTheWatcherWhenEnabledAndStopsItWhenDisabled()
        {
            string hot = Path.Combine(Path.GetTempPath(), "hot-" + Guid.NewGuid());
            Directory.CreateDirectory(hot);
            m_Tray.Set("HotFolder", hot);
            var hotFolder = new HotFolderProcessor(new DroppedFilesProcessor(m_Tray.Context));
            var form = (ServiceForm)FormatterServices.GetUninitializedObject(typeof(ServiceForm));
            typeof(ServiceForm).GetField("m_Context", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, m_Tray.Context);
            typeof(ServiceForm).GetField("m_HotFolderProcessor", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(form, hotFolder);
            try
            {
                m_Tray.Context.SetHotFolderEnabled(true);
                form.ResetHotFolders();
                Assert.True(hotFolder.IsStarted());

                m_Tray.Context.SetHotFolderEnabled(false);
                form.ResetHotFolders();
                Assert.False(hotFolder.IsStarted());
            }
            finally
            {
                hotFolder.Stop();
                m_Tray.Context.SetHotFolderEnabled(false);
                Directory.Delete(hot, true);
            }
        }

        [Fact]
        public void ExplorerContextMenuProcessorEnqueuesItsFileIntoThePublishedPdfUploader()
        {
            // Published as ServiceForm.registerRemoteProcessors publishes it.
            var uploader = new PdfUploadProcessor(m_Tray.Context);
            var enqueued = new List<string>();
            uploader.Progress += (s, e) => { if (e.State == TaskProcessor.TaskState.Enqueued) lock (enqueued) enqueued.Add(e.TaskId); };
            IDictionary props = new Hashtable();
            props["portName"] = "zenvorio_" + m_Tray.Context.GetSystemUserName().Replace('\\', '_') + ":9092";
            props["exclusiveAddressUse"] = false;
            props["typeFilterLevel"] = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low;
            props["authorizedGroup"] = (new SecurityIdentifier(WellKnownSidType.WorldSid, null).Translate(typeof(NTAccount)) as NTAccount).Value;
            var provider = new BinaryServerFormatterSinkProvider() { TypeFilterLevel = System.Runtime.Serialization.Formatters.TypeFilterLevel.Low };
            var channel = new IpcServerChannel(props, provider);
            ChannelServices.RegisterChannel(channel, false);
            RemotingServices.Marshal(uploader, "PdfUploader", typeof(IPdfUploader));
            string pdf = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf");
            File.WriteAllText(pdf, "%PDF-1.4");
            try
            {
                string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ExplorerContextMenuProcessor.exe");
                var info = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + pdf + "\"") { UseShellExecute = false };
                using (var process = Process.Start(info))
                    Assert.True(process.WaitForExit(30000));
                lock (enqueued)
                    Assert.Equal(new[] { pdf }, enqueued);
            }
            finally
            {
                RemotingServices.Disconnect(uploader);
                ChannelServices.UnregisterChannel(channel);
                uploader.ShutDown();
                File.Delete(pdf);
            }
        }

        [Fact]
        public void PrintOptionsFindsARunningPrintProcessor()
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(m_Tray.InstallDir, "PrintProcessor.exe") + "\"") { UseShellExecute = false };
            using (var process = Process.Start(info))
            {
                try
                {
                    Assert.True(waitFor(() => m_Tray.PrintProcessorArgs != null));
                    Assert.NotNull(SystemUtils.GetProcessByName("PrintProcessor"));
                }
                finally
                {
                    process.Kill();
                }
            }
        }

        [Fact]
        public void OldTaskFoldersAreRemovedAtStartAndNewOnesKept()
        {
            string oldFolder = Path.Combine(m_Tray.Context.GetTempFolder(), "old-" + Guid.NewGuid());
            string newFolder = Path.Combine(m_Tray.Context.GetTempFolder(), "new-" + Guid.NewGuid());
            Directory.CreateDirectory(oldFolder);
            Directory.CreateDirectory(newFolder);
            Directory.SetCreationTime(oldFolder, DateTime.Now.AddDays(-40));
            Directory.SetLastWriteTime(oldFolder, DateTime.Now.AddDays(-40));
            try
            {
                var type = typeof(ServiceForm).Assembly.GetType("FenraNex.OldFoldersRemovingProcessor");
                var processor = Activator.CreateInstance(type, m_Tray.Context);
                type.GetMethod("StartUp").Invoke(processor, null);
                Assert.False(Directory.Exists(oldFolder));
                Assert.True(Directory.Exists(newFolder));
            }
            finally
            {
                Directory.Delete(newFolder, true);
            }
        }

        [Fact]
        public void NotificationsListShowsSignInWhenSignedOutAndNoNotificationsWhenSignedIn()
        {
            TestServer.OnGuiThread(() =>
            {
                m_Tray.Set("AuthToken", "");
                using (var form = new NotificationsListForm(m_Tray.Context, null, new Point(100, 100)))
                    Assert.IsType<NonLoggedControl>(form.Controls[0].Controls.Cast<Control>().Single());

                m_Tray.Set("AuthToken", "token");
                using (var form = new NotificationsListForm(m_Tray.Context, null, new Point(100, 100)))
                    Assert.IsType<NoNotificationsLoggedControl>(form.Controls[0].Controls.Cast<Control>().Single());

                // A connected service's panel follows the logo events until its list is refreshed or closed.
                m_Tray.Set("SSTIntegrationEnabled", 1);
                FieldInfo logoChanged = typeof(ServiceContext).GetField("LogoChanged", BindingFlags.Instance | BindingFlags.NonPublic);
                Func<int> panels = () => ((Delegate)logoChanged.GetValue(m_Tray.Context)).GetInvocationList().Length;
                int before = panels();
                using (var form = new NotificationsListForm(m_Tray.Context, null, new Point(100, 100)))
                {
                    form.RefreshList(new List<EventNotifier.EventNotification>());
                    Assert.Equal(before + 1, panels());
                }
                Assert.Equal(before, panels());
                m_Tray.Set("SSTIntegrationEnabled", 0);
                m_Tray.Set("AuthToken", "");
            });
        }

        [Fact]
        public void MenuWindowsOpen()
        {
            TestServer.OnGuiThread(() =>
            {
                var dropped = new DroppedFilesProcessor(m_Tray.Context);
                var forms = new Form[]
                {
                    new DropTargetForm(dropped),
                    new PdfProgressUploadForm(dropped.PdfUploadProcessor),
                    new PrintedDataProgressUploadForm(new PrintedDataUploadProcessor(m_Tray.Context)),
                    new SettingsForm(m_Tray.Context),
                    new AboutForm(m_Tray.Context),
                };
                foreach (var form in forms)
                {
                    form.Show();
                    Assert.True(form.Visible, form.GetType().Name);
                    form.Close();
                }
            });
        }
    }
}
