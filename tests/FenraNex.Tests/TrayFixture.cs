using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Commons;
using Microsoft.CSharp;
using Xunit;

namespace FenraNex.Tests
{
    /// <summary>A ServiceContext whose settings the tests can write.</summary>
    public class TestContext : ServiceContext
    {
        public TestContext() : base(null, false) { }
        public void Write(string name, object value) { writeCommonValue(name, value); }
        public string Read(string name) { return readCommonValue<string>(name); }
    }

    /// <summary>
    /// Points InstallDir at a folder holding a recording PrintProcessor.exe (it writes its arguments to
    /// PrintProcessor.args; without arguments it stays up a while, like the print options window), and
    /// restores the settings it changes at the end.
    /// </summary>
    public class TrayFixture : IDisposable
    {
        public readonly TestContext Context = new TestContext();
        public readonly string InstallDir = Path.Combine(Path.GetTempPath(), "fenranex-tests-" + Guid.NewGuid());
        private readonly Dictionary<string, string> m_Saved = new Dictionary<string, string>();

        public TrayFixture()
        {
            Directory.CreateDirectory(InstallDir);
            Directory.CreateDirectory(Context.GetTempFolder());
            var result = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters { GenerateExecutable = true, OutputAssembly = Path.Combine(InstallDir, "PrintProcessor.exe") },
                "class P { static void Main(string[] a) { System.IO.File.WriteAllText(@\"" + Path.Combine(InstallDir, "PrintProcessor.args") + "\", string.Join(\" \", a));"
                + " if (a.Length == 0) System.Threading.Thread.Sleep(20000); } }");
            Assert.False(result.Errors.HasErrors);
            Set("InstallDir", InstallDir);
        }

        public void Set(string name, object value)
        {
            if (!m_Saved.ContainsKey(name))
                m_Saved[name] = Context.Read(name);
            Context.Write(name, value);
        }

        public string PrintProcessorArgs
        {
            get
            {
                string path = Path.Combine(InstallDir, "PrintProcessor.args");
                return File.Exists(path) ? File.ReadAllText(path) : null;
            }
        }

        public string CreatePng(string folder)
        {
            string path = Path.Combine(folder, Guid.NewGuid() + ".png");
            using (var bitmap = new Bitmap(40, 20))
            using (var stream = File.Create(path))
                bitmap.Save(stream, ImageFormat.Png);
            return path;
        }

        public void Dispose()
        {
            foreach (var saved in m_Saved)
                Context.Write(saved.Key, saved.Value ?? "");
            Directory.Delete(InstallDir, true);
        }
    }

    [CollectionDefinition("Tray")]
    public class TrayCollection : ICollectionFixture<TrayFixture> { }
}
