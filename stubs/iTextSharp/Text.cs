/*
 * Stand-in for iTextSharp 4.x (not served on NuGet), namespace iTextSharp.text: only the members
 * PrintProcessor calls (Rectangle, Color, Image). The PDF work is done by PDFsharp.
 */
using System.Drawing.Imaging;
using System.IO;
using PdfSharp.Drawing;

namespace iTextSharp.text
{
    public class Rectangle
    {
        public Rectangle(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; private set; }
        public float Height { get; private set; }
    }

    public class Color
    {
    }

    public class Image
    {
        internal XImage XImage { get; private set; }
        internal float AbsoluteX { get; private set; }
        internal float AbsoluteY { get; private set; }
        internal float ScaledWidth { get; private set; }
        internal float ScaledHeight { get; private set; }

        public static Image GetInstance(System.Drawing.Image image, Color color)
        {
            MemoryStream png = new MemoryStream();
            image.Save(png, ImageFormat.Png);
            png.Position = 0;
            XImage xImage = XImage.FromStream(png);
            return new Image { XImage = xImage, ScaledWidth = image.Width, ScaledHeight = image.Height };
        }

        public void ScaleAbsolute(float newWidth, float newHeight)
        {
            ScaledWidth = newWidth;
            ScaledHeight = newHeight;
        }

        /// <summary>Lower-left corner in points, origin at the page's lower-left corner.</summary>
        public void SetAbsolutePosition(float absoluteX, float absoluteY)
        {
            AbsoluteX = absoluteX;
            AbsoluteY = absoluteY;
        }
    }
}
