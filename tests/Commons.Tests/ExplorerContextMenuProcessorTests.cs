using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using Commons;
using Xunit;

namespace Commons.Tests
{
    /// <summary>Publishes a recording PdfUploader on the tray's IPC port for the whole class (one IPC channel per process).</summary>
    public class TrayPortFixture : IDisposable
    {
        public class RecordingUploader : MarshalByRefObject, IPdfUploader, IRemoteService
        {
            public readonly List<string> Tasks = new List<string>();
            public bool EnqueueTask(string taskId) { Tasks.Add(taskId); return true; }
            public void Ping() { }
        }

        public readonly string PortName = "zenvorio_" + new TAppContext("Tests").GetSystemUserName().Replace('\\', '_') + ":9092";
        public readonly RecordingUploader Uploader = new RecordingUploader();
        private readonly IpcServerChannel m_Channel;

        public TrayPortFixture()
        {
            IDictionary props = new Hashtable();
            props["portName"] = PortName;
            props["exclusiveAddressUse"] = false;
            m_Channel = new IpcServerChannel(props, new BinaryServerFormatterSinkProvider());
            ChannelServices.RegisterChannel(m_Channel, false);
            RemotingServices.Marshal(Uploader, "PdfUploader", typeof(IPdfUploader));
        }

        public void Dispose()
        {
            RemotingServices.Disconnect(Uploader);
            ChannelServices.UnregisterChannel(m_Channel);
        }
    }

    public class ExplorerContextMenuProcessorTests : IClassFixture<TrayPortFixture>
    {
        private readonly TrayPortFixture m_Tray;

        public ExplorerContextMenuProcessorTests(TrayPortFixture tray)
        {
            m_Tray = tray;
            m_Tray.Uploader.Tasks.Clear();
        }

        /// <summary>Runs the program in its own process, as Explorer does (Mono serves an IPC port and its client in two processes only).</summary>
        private static void runProgram(params string[] args)
        {
            string exe = Path.Combine(new TAppContext("Tests").GetAppFolder(), "ExplorerContextMenuProcessor.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")));
            info.UseShellExecute = false;
            using (var process = Process.Start(info))
            {
                Assert.True(process.WaitForExit(30000));
            }
        }

        [Fact]
        public void RefusesMissingArgumentMissingFileAndUnsupportedType()
        {
            string txt = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(txt, "not a document");
            try
            {
                runProgram();
                runProgram(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".pdf"));
                runProgram(txt);
            }
            finally
            {
                File.Delete(txt);
            }
            Assert.Empty(m_Tray.Uploader.Tasks);
        }
    }
}
