/*
 * Stand-in for BarcodeLib (not served on NuGet): only the members PrintProcessor calls
 * (Barcode, IncludeLabel, Encode, TYPE.CODE39). The bars are encoded and drawn by ZXing.Net.
 */
using System;
using System.Drawing;
using ZXing;
using ZXing.Common;
using ZXing.OneD;

namespace BarcodeLib
{
    public enum TYPE
    {
        CODE39
    }

    public class Barcode
    {
        public bool IncludeLabel { get; set; }

        public Image Encode(TYPE type, string data, Color foreColor, Color backColor, int width, int height)
        {
            Code39Writer writer = new Code39Writer();
            // the narrowest form of the code: one pixel per module
            var hints = new System.Collections.Generic.Dictionary<EncodeHintType, object> { { EncodeHintType.MARGIN, 0 } };
            BitMatrix bars = writer.encode(data, BarcodeFormat.CODE_39, 0, height, hints);
            if (bars.Width > width)
                throw new Exception("EGENERATE_IMAGE-3: Image size specified not large enough to draw image. (Bar size determined to be less than 1 pixel)");

            BarcodeWriter barcodeWriter = new BarcodeWriter
            {
                Format = BarcodeFormat.CODE_39,
                Options = new EncodingOptions { Width = width, Height = height, Margin = 0, PureBarcode = !IncludeLabel },
                Renderer = new ZXing.Rendering.BitmapRenderer { Foreground = foreColor, Background = backColor }
            };
            return barcodeWriter.Write(data);
        }
    }
}
