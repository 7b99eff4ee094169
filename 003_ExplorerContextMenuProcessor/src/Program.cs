using System;
using System.IO;
using System.Windows.Forms;
using Commons;
using log4net;

namespace ExplorerContextMenuProcessor {
  class Program {
    private static string[] _AllowedExts = new string[] { ".pdf", ".bmp", ".gif", ".jpg", ".jpeg", ".png", ".tif", ".tiff" };

    static void Main(string[] args) {
      ILog log = null;  
      try {
        var app = new TAppContext("ExplorerContextMenuProcessor", (Form)null);
        Logger.Init(app);
        log = LogManager.GetLogger(typeof(Program));
       if(args.Length == 0) {
        log.Error("Empty file name.");
        throw new Exception();
       }
       string file = args[0];
       if(!File.Exists(file)) {
        log.Error("Invalid file name: " + file);
        throw new Exception();
       }
       var ext = Path.GetExtension(file).ToLower();
       if(Array.IndexOf(_AllowedExts, ext) == -1) {
        log.Error("Invalid file type: " + file);
        throw new Exception();
       }
        var svcname = $"zenvorio_{app.GetSystemUserName().Replace('\\', '_')}:9092";
        bool started = false;
        while (true) {
          if(SystemUtils.RemoteServiceExists(svcname)) {
              IPdfUploader o = (IPdfUploader)Activator.GetObject(typeof(IPdfUploader), $"ipc://{svcname}/PdfUploader");
              if(o != null) {
                log.Info($"Enqueue {file}");
                o.EnqueueTask(file);
              }
              else {
                log.Warn($"Null ipc://{svcname}/PdfUploader");
              }
            return;
          }
          if (started)
            break;
          else {
            started = true;
            using (var proc = new System.Diagnostics.Process()) {
              proc.StartInfo.FileName = app.GetAppFolder() + "\\"
                + "FenraNex" + ".exe";
              proc.StartInfo.UseShellExecute = false;
              proc.Start();
            }
            System.Threading.Thread.Sleep(1000);
          }
        }
        log.Warn($"{svcname} not found");
      }
      catch(Exception ex) {
        if(log != null) {
          log.Error("ExplorerContextMenuProcessor failed.", ex);
        }
      }      
      finally {
        Logger.Destroy();
      }
    }
  }
}
