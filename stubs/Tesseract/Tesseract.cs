/*
 * Stand-in for the Tesseract .NET wrapper (namespace Tesseract: TesseractEngine, Page, ResultIterator,
 * Rect, PageSegMode, PageIteratorLevel), which is not served for Linux. Only the members
 * PrintProcessor's Document.Resolver calls. The recognition itself is handed on to Debian's
 * tesseract-ocr program: the bitmap (or the region of it) is written to a temporary PNG and
 * `tesseract <png> stdout tsv` is read back as lines of words with their boxes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Tesseract
{
    public enum PageSegMode
    {
        Auto = 3,
        SingleBlock = 6
    }

    public enum PageIteratorLevel
    {
        TextLine = 2
    }

    public struct Rect
    {
        public Rect(int x, int y, int width, int height)
        {
            X1 = x;
            Y1 = y;
            Width = width;
            Height = height;
        }

        public int X1 { get; private set; }
        public int Y1 { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int X2 { get { return X1 + Width; } }
        public int Y2 { get { return Y1 + Height; } }
    }

    public class TesseractEngine : IDisposable
    {
        private string m_DataPath;
        private string m_Language;

        /// <summary>An empty datapath leaves the choice of tessdata to the tesseract program.</summary>
        public TesseractEngine(string datapath, string language)
        {
            m_DataPath = datapath;
            m_Language = language;
        }

        public Page Process(Bitmap image, PageSegMode? pageSegMode = null)
        {
            return Process(image, new Rect(0, 0, image.Width, image.Height), pageSegMode);
        }

        /// <summary>Recognises the region of the image; the boxes are in the coordinates of the whole image.</summary>
        public Page Process(Bitmap image, Rect region, PageSegMode? pageSegMode = null)
        {
            string png = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
            try
            {
                using (Bitmap part = image.Clone(new Rectangle(region.X1, region.Y1, region.Width, region.Height), PixelFormat.Format24bppRgb))
                using (FileStream stream = File.Create(png))
                {
                    part.Save(stream, ImageFormat.Png);
                }

                StringBuilder args = new StringBuilder();
                args.Append("\"" + png + "\" stdout");
                if (!string.IsNullOrEmpty(m_DataPath))
                    args.Append(" --tessdata-dir \"" + m_DataPath + "\"");
                args.Append(" -l " + m_Language);
                if (pageSegMode.HasValue)
                    args.Append(" --psm " + (int)pageSegMode.Value);
                int dpi = (int)Math.Max(image.HorizontalResolution, image.VerticalResolution);
                if (dpi >= 70)
                    args.Append(" --dpi " + dpi);
                args.Append(" tsv");

                ProcessStartInfo psi = new ProcessStartInfo("tesseract", args.ToString());
                psi.UseShellExecute = false;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;
                psi.StandardOutputEncoding = Encoding.UTF8;
                psi.CreateNoWindow = true;

                string tsv;
                using (System.Diagnostics.Process process = System.Diagnostics.Process.Start(psi))
                {
                    process.ErrorDataReceived += (s, e) => { };
                    process.BeginErrorReadLine();
                    tsv = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    if (process.ExitCode != 0)
                        throw new InvalidOperationException("tesseract exited with code " + process.ExitCode);
                }
                return new Page(tsv, region.X1, region.Y1);
            }
            finally
            {
                File.Delete(png);
            }
        }

        public void Dispose()
        {
        }
    }

    public class Page : IDisposable
    {
        internal class Line
        {
            public Rect Box;
            public List<string> Words = new List<string>();
        }

        internal List<Line> m_Lines = new List<Line>();

        /// <summary>Reads tesseract's tsv: level 4 rows are lines with their boxes, level 5 rows their words.</summary>
        internal Page(string tsv, int offsetX, int offsetY)
        {
            Dictionary<string, Line> lines = new Dictionary<string, Line>();
            foreach (string row in tsv.Split('\n'))
            {
                string[] cols = row.TrimEnd('\r').Split('\t');
                int level;
                if (cols.Length < 12 || !int.TryParse(cols[0], out level))
                    continue;
                string key = cols[1] + "." + cols[2] + "." + cols[3] + "." + cols[4];
                if (level == 4)
                {
                    Line line = new Line();
                    line.Box = new Rect(offsetX + int.Parse(cols[6], CultureInfo.InvariantCulture), offsetY + int.Parse(cols[7], CultureInfo.InvariantCulture),
                        int.Parse(cols[8], CultureInfo.InvariantCulture), int.Parse(cols[9], CultureInfo.InvariantCulture));
                    lines[key] = line;
                    m_Lines.Add(line);
                }
                else if (level == 5 && lines.ContainsKey(key) && cols[11].Trim().Length > 0)
                {
                    lines[key].Words.Add(cols[11].Trim());
                }
            }
            m_Lines.RemoveAll(l => l.Words.Count == 0);
        }

        public string GetText()
        {
            return string.Join("", m_Lines.Select(l => string.Join(" ", l.Words) + "\n"));
        }

        public ResultIterator GetIterator()
        {
            return new ResultIterator(this);
        }

        public void Dispose()
        {
        }
    }

    public class ResultIterator : IDisposable
    {
        private Page m_Page;
        private int m_Index;

        internal ResultIterator(Page page)
        {
            m_Page = page;
        }

        public void Begin()
        {
            m_Index = 0;
        }

        public bool Next(PageIteratorLevel level)
        {
            m_Index++;
            return m_Index < m_Page.m_Lines.Count;
        }

        public string GetText(PageIteratorLevel level)
        {
            if (m_Index >= m_Page.m_Lines.Count)
                return null;
            return string.Join(" ", m_Page.m_Lines[m_Index].Words) + "\n";
        }

        public bool TryGetBoundingBox(PageIteratorLevel level, out Rect bounds)
        {
            if (m_Index >= m_Page.m_Lines.Count)
            {
                bounds = new Rect();
                return false;
            }
            bounds = m_Page.m_Lines[m_Index].Box;
            return true;
        }

        public void Dispose()
        {
        }
    }
}
