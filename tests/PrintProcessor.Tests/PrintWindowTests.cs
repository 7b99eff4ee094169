using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Commons;
using PrintProcessor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PrintProcessor.Tests
{
    /// <summary>
    /// The print window's jobs through ResizableForm as Program creates it: a task folder (or none) in, the
    /// window's state and the registry out.
    /// </summary>
    public class PrintWindowTests : IDisposable
    {
        private readonly TAppContext m_Context = new TAppContext("PrintProcessor", null);
        private ResizableForm m_Form;
        private readonly System.Collections.Generic.List<string> m_Folders = new System.Collections.Generic.List<string>();

        public void Dispose()
        {
            if (m_Form != null && !m_Form.IsDisposed)
                m_Form.Dispose();
            foreach (string folder in m_Folders.Where(Directory.Exists))
                Directory.Delete(folder, true);
        }

        private static T get<T>(object form, string name)
        {
            return (T)typeof(ResizableForm).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
        }

        private static void call(object form, string name, params object[] args)
        {
            typeof(ResizableForm).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, args);
        }

        /// <summary>A task folder as the tray writes it: texts.xml with one Page per page image.</summary>
        private string makeTask(int pages)
        {
            string id = Guid.NewGuid().ToString();
            string folder = Path.Combine(m_Context.GetTempFolder(), id);
            Directory.CreateDirectory(folder);
            m_Folders.Add(folder);
            string xml = "<Document appName=\"Tests\">";
            for (int i = 0; i < pages; i++)
            {
                xml += "<Page xdpi=\"100\" ydpi=\"100\"><Text left=\"10\" top=\"10\" right=\"90\" bottom=\"30\">PAGE " + (i + 1) + "</Text></Page>";
                using (Bitmap page = new Bitmap(850 + i, 1100))
                using (FileStream file = File.Create(Path.Combine(folder, "page" + i + ".png")))
                {
                    page.SetResolution(100, 100);
                    page.Save(file, ImageFormat.Png);
                }
            }
            File.WriteAllText(Path.Combine(folder, "texts.xml"), xml + "</Document>");
            return id;
        }

        private ResizableForm open(string project)
        {
            m_Form = new ResizableForm(m_Context, project, false);
            m_Form.Show();
            Application.DoEvents();
            return m_Form;
        }

        [Fact]
        public void PrintOptionsOpenOnABlankPageWithTheMachinesPrinters()
        {
            ResizableForm form = open("");

            SizeF size = m_Context.GetLastPrintedSize();
            float dpi = m_Context.GetLastPrintedDpi();
            Image page = get<Image>(form, "mFilePreviewImage");
            Assert.True(get<bool>(form, "m_ConfigurationMode"));
            Assert.Equal((int)(size.Width * dpi + 0.5), page.Width);
            Assert.Equal((int)(size.Height * dpi + 0.5), page.Height);
            Assert.True(get<Button>(form, "m_OkButton").Enabled);

            string[] printers = PrinterSettings.InstalledPrinters.Cast<string>().Where(p => !p.Equals(m_Context.GetPrinterName(), StringComparison.OrdinalIgnoreCase)).ToArray();
            Assert.NotEmpty(printers);
            Assert.Equal(printers, get<ComboBox>(form, "m_FilePrintersComboBox").Items.Cast<string>());
        }

        [Fact]
        public void PrintOptionsChoicesPersistAndComeBack()
        {
            ResizableForm form = open("");
            get<CheckBox>(form, "m_PrintFileToCheckBox").Checked = true;
            get<NumericUpDown>(form, "mFilePrinterCountNumericUpDown").Value = 3;
            get<CheckBox>(form, "mPrintFirstPageOnlyCheckBox").Checked = true;
            get<CheckBox>(form, "m_FitToPrinterCheckBox").Checked = true;
            string printer = (string)get<ComboBox>(form, "m_FilePrintersComboBox").SelectedItem;
            get<Button>(form, "m_OkButton").PerformClick();
            Assert.True(form.IsDisposed);

            form = open("");
            Assert.True(get<CheckBox>(form, "m_PrintFileToCheckBox").Checked);
            Assert.Equal(printer, get<ComboBox>(form, "m_FilePrintersComboBox").SelectedItem);
            Assert.Equal(3, get<NumericUpDown>(form, "mFilePrinterCountNumericUpDown").Value);
            Assert.True(get<CheckBox>(form, "mPrintFirstPageOnlyCheckBox").Checked);
            Assert.True(get<CheckBox>(form, "m_FitToPrinterCheckBox").Checked);

            get<CheckBox>(form, "m_PrintFileToCheckBox").Checked = false;
            get<CheckBox>(form, "mPrintFirstPageOnlyCheckBox").Checked = false;
            get<CheckBox>(form, "m_FitToPrinterCheckBox").Checked = false;
        }

        [Fact]
        public void ATaskOpensOnItsFirstPageAndPages()
        {
            ResizableForm form = open(makeTask(3));

            Assert.Equal(850, get<Image>(form, "mFilePreviewImage").Width);
            Assert.Equal("of 3", get<Label>(form, "m_TotalPagesCountLabel").Text);
            Assert.False(get<Button>(form, "m_GoToFirstPageButton").Enabled);

            get<Button>(form, "m_GoToLastPageButton").PerformClick();
            Assert.Equal(2, get<int>(form, "m_ViewPageIdx"));
            Assert.Equal(852, get<Image>(form, "mFilePreviewImage").Width);

            get<NumericUpDown>(form, "m_PageIdxNumericUpDown").Value = 2;
            Assert.Equal(1, get<int>(form, "m_ViewPageIdx"));
            Assert.Equal(851, get<Image>(form, "mFilePreviewImage").Width);

            get<Button>(form, "m_GoToFirstPageButton").PerformClick();
            Assert.Equal(0, get<int>(form, "m_ViewPageIdx"));
        }

        [Fact]
        public void ParsePrintedDocumentPageRules()
        {
            // "login" (like no argument) reads no folder: configuration mode on a blank page.
            ResizableForm form = open("login");
            Assert.Null(get<string>(form, "m_BasePath"));
            Assert.True(get<bool>(form, "m_ConfigurationMode"));
            form.Dispose();

            // One page: no pager, its row goes to the preview.
            form = open(makeTask(1));
            Assert.False(get<bool>(form, "m_ConfigurationMode"));
            Assert.False(get<TableLayoutPanel>(form, "mPagerTableLayoutPanel").Visible);
            Assert.Equal(0f, get<TableLayoutPanel>(form, "mLeftTableLayoutPanel").RowStyles[3].Height);
            form.Dispose();

            // Pages counted from texts.xml; images page<N>.png from 0, prints output_page<N>.png.
            form = open(makeTask(2));
            Assert.True(get<TableLayoutPanel>(form, "mPagerTableLayoutPanel").Visible);
            Assert.Equal(2, get<NumericUpDown>(form, "m_PageIdxNumericUpDown").Maximum);
            Assert.EndsWith("page{0}.png", get<string>(form, "m_PagePreviewFilePattern"));
            Assert.EndsWith("output_page{0}.png", get<string>(form, "m_PagePrintFilePattern"));
        }

        [Fact]
        public void ZoomScrollAndPanMoveThePage()
        {
            ResizableForm form = open(makeTask(1));
            PictureBox page = get<PictureBox>(form, "m_PreviewPictureBox");
            Panel panel = get<Panel>(form, "m_PicturePanel");
            int fitWidth = page.Width;

            get<ComboBox>(form, "m_ZoomComboBox").Text = "200";
            Assert.Equal(200, get<int>(form, "m_ZoomValue"));
            Assert.True(page.Width > fitWidth * 19 / 10);
            VScrollBar scroll = get<VScrollBar>(form, "m_PreviewVScrollBar");
            Assert.True(scroll.Visible);

            scroll.Value = 100;
            call(form, "onPreviewScroll", scroll, new ScrollEventArgs(ScrollEventType.ThumbPosition, 100));
            Assert.Equal(-100, page.Top);

            get<CheckBox>(form, "m_PanCheckBox").Checked = true;
            Assert.True(get<bool>(form, "m_PanMode"));
            Assert.NotNull(get<Cursor>(form, "m_GrabCursor"));
            Assert.Same(panel, page.Parent);
        }

        [Fact]
        public void CancelClosesTheWindow()
        {
            ResizableForm form = open(makeTask(1));
            get<Button>(form, "m_CancelButton").PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void ExitDeletesTheTaskFolderAndItsTempFiles()
        {
            string id = makeTask(1);
            string temp = Path.Combine(m_Context.GetTempFolder(), id + ".pdf");
            File.WriteAllText(temp, "%PDF-1.4");
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(m_Context.GetAppFolder(), "PrintProcessor.exe") + "\" " + id) { UseShellExecute = false };
            using (Process process = Process.Start(info))
            {
                try
                {
                    // The window is found on the display, then its Cancel button (bottom right) clicked.
                    // The window may still be laid out when first mapped: the geometry is read again before each try.
                    string window = xdotool("search --sync --name \"^ZenvoRio Printer$\"").Split('\n')[0];
                    for (int attempt = 0; attempt < 3 && !process.HasExited; attempt++)
                    {
                        string[] geometry = xdotool("getwindowgeometry --shell " + window).Split('\n');
                        int x = int.Parse(geometry.First(l => l.StartsWith("X=")).Substring(2));
                        int y = int.Parse(geometry.First(l => l.StartsWith("Y=")).Substring(2));
                        int w = int.Parse(geometry.First(l => l.StartsWith("WIDTH=")).Substring(6));
                        int h = int.Parse(geometry.First(l => l.StartsWith("HEIGHT=")).Substring(7));
                        xdotool("mousemove " + (x + w - 266) + " " + (y + h - 23) + " click 1");
                        process.WaitForExit(10000);
                    }
                    Assert.True(process.HasExited);
                }
                finally
                {
                    if (!process.HasExited)
                        process.Kill();
                }
            }
            Assert.False(Directory.Exists(Path.Combine(m_Context.GetTempFolder(), id)));
            Assert.False(File.Exists(temp));
        }

        private static string xdotool(string args)
        {
            var info = new ProcessStartInfo("timeout", "30 xdotool " + args) { UseShellExecute = false, RedirectStandardOutput = true };
            using (Process process = Process.Start(info))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
                return output.Trim();
            }
        }
    }
}
