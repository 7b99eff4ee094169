/*
 * Stand-in for iTextSharp 4.x (not served on NuGet), namespace iTextSharp.text.pdf: only the members
 * PrintProcessor calls to stamp images on a PDF (PdfReader, PdfStamper, PdfWriter, PdfContentByte,
 * PdfName). The PDF is opened, drawn on and saved by PDFsharp.
 */
using System.IO;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace iTextSharp.text.pdf
{
    public class PdfName
    {
        internal PdfName(int version)
        {
            Version = version;
        }

        internal int Version { get; private set; }
    }

    public class PdfReader
    {
        internal PdfDocument Document { get; private set; }

        public PdfReader(string filename)
        {
            Document = PdfSharp.Pdf.IO.PdfReader.Open(filename, PdfDocumentOpenMode.Modify);
        }

        /// <summary>Size of page (1-based) in points.</summary>
        public Rectangle GetPageSize(int index)
        {
            PdfPage page = Document.Pages[index - 1];
            return new Rectangle((float)page.Width.Point, (float)page.Height.Point);
        }

        public void Close()
        {
            Document.Dispose();
        }
    }

    public class PdfWriter
    {
        public const char VERSION_1_4 = '4';
        public static readonly PdfName PDF_VERSION_1_4 = new PdfName(14);

        private readonly PdfDocument m_Document;

        internal PdfWriter(PdfDocument document)
        {
            m_Document = document;
        }

        public char PdfVersion
        {
            get { return (char)('0' + m_Document.Version % 10); }
            set { m_Document.Version = 10 + (value - '0'); }
        }

        public void SetPdfVersion(PdfName version)
        {
            m_Document.Version = version.Version;
        }
    }

    public class PdfContentByte
    {
        private readonly XGraphics m_Graphics;
        private readonly double m_PageHeight;
        private readonly System.Collections.Generic.Stack<XGraphicsState> m_States = new System.Collections.Generic.Stack<XGraphicsState>();

        internal PdfContentByte(PdfPage page)
        {
            m_Graphics = XGraphics.FromPdfPage(page, XGraphicsPdfPageOptions.Append);
            m_PageHeight = page.Height.Point;
        }

        internal void Dispose()
        {
            m_Graphics.Dispose();
        }

        public void SaveState()
        {
            m_States.Push(m_Graphics.Save());
        }

        public void RestoreState()
        {
            m_Graphics.Restore(m_States.Pop());
        }

        public void AddImage(Image image)
        {
            // iText places from the lower-left corner upwards, XGraphics from the upper-left corner downwards
            m_Graphics.DrawImage(image.XImage, image.AbsoluteX, m_PageHeight - image.AbsoluteY - image.ScaledHeight, image.ScaledWidth, image.ScaledHeight);
        }
    }

    public class PdfStamper
    {
        private readonly PdfReader m_Reader;
        private readonly Stream m_Output;
        private readonly System.Collections.Generic.List<PdfContentByte> m_Canvases = new System.Collections.Generic.List<PdfContentByte>();

        public PdfStamper(PdfReader reader, Stream os)
        {
            m_Reader = reader;
            m_Output = os;
            Writer = new PdfWriter(reader.Document);
        }

        public PdfWriter Writer { get; private set; }

        public PdfContentByte GetOverContent(int pageNum)
        {
            PdfContentByte canvas = new PdfContentByte(m_Reader.Document.Pages[pageNum - 1]);
            m_Canvases.Add(canvas);
            return canvas;
        }

        public void Close()
        {
            foreach (PdfContentByte canvas in m_Canvases)
                canvas.Dispose();
            m_Reader.Document.Save(m_Output, false);
            m_Output.Close();
        }
    }
}
