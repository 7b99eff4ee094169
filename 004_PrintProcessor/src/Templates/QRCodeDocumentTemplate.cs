/*
 * Renders a QR code, optionally over a background image, into a bitmap for printing. Deserialize
 * reads a template's id, name, background image path, and QR size and offset in 1/72-inch units
 * from XML; BuildBitmap then combines those fields with a data dictionary and a target dpi.
 * Drawing happens at 300 dpi or more, and a lower requested dpi is reached by scaling the finished
 * bitmap down. The encoded text depends on the id: "large" gives a mailto link, any other id gives
 * a department and invoice string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Xml;
using Commons;
using log4net;
using ZXing;

namespace PrintProcessor.Templates
{
    public class QRCodeDocumentTemplate
    {

        private string mBackgroundImagePath;
        private TAppContext m_Context;
        /// <summary>
        /// Size and offset stay zero until Deserialize runs.
        /// </summary>
        private SizeF mQRCodeSize = SizeF.Empty;
        private PointF mQRCodeOffset = PointF.Empty;
        private ILog m_Logger = LogManager.GetLogger(typeof(QRCodeDocumentTemplate));



        public QRCodeDocumentTemplate(TAppContext context)
        {
            m_Context = context;
            Id = null;
            Name = null;

        }

        public string Id
        {
            get;
            private set;
        }

        public string Name
        {
            get;
            private set;
        }

        /// <summary>
        /// Missing elements fall back to an empty string or 0, so a missing width or height gives
        /// BuildBitmap a zero-sized QR area.
        /// </summary>
        public void Deserialize(XmlElement elem)
        {
            Id = XmlUtils.GetElementValue(elem, "id", "");
            Name = XmlUtils.GetElementValue(elem, "name", "");
            mBackgroundImagePath = XmlUtils.GetElementValue(elem, "image", "");
            mQRCodeSize = new SizeF(XmlUtils.GetElementValue(elem, "width", (float) 0), XmlUtils.GetElementValue(elem, "height", (float) 0));
            mQRCodeOffset = new PointF(XmlUtils.GetElementValue(elem, "x", (float)0), XmlUtils.GetElementValue(elem, "y", (float)0));
        }

        public Bitmap BuildBitmap(Dictionary<string, string> data, float dpi)
        {
            try
            {
                // Zero means no final downscale; otherwise it holds the requested dpi that was
                // below 300.
                float realDPI = 0;

                // For example, a dpi of 150 sets realDPI to 150, draws everything at 300, and
                // scales the result to half size at the end.
                if (dpi < 300)
                {
                    realDPI = dpi;
                    dpi = 300;
                }

                // Converts 1/72-inch units to pixels, rounding to the nearest; a width of 72 at
                // 300 dpi gives 300 px, and 36 gives 150.
                int w = (int)(mQRCodeSize.Width * dpi / 72f + 0.5f), h = (int)(mQRCodeSize.Height * dpi / 72f + 0.5f);
                int x = (int)(mQRCodeOffset.X * dpi / 72f + 0.5f), y = (int)(mQRCodeOffset.Y * dpi / 72f + 0.5f);

                //Add background pic.
	            Bitmap bitmap = null;

                if (!string.IsNullOrWhiteSpace(mBackgroundImagePath))
                {
                    using (Image bkgImage = Image.FromFile(m_Context.GetBarcodeTemplatesFolder() + mBackgroundImagePath))
                    {
                        // Rescales the background from its own resolution to dpi; a 600 px wide
                        // image at 96 dpi becomes 1875 px at 300.
                        int bkgWidth = (int)(bkgImage.Width * dpi / bkgImage.HorizontalResolution + 0.5f);
                        int bkgHeight = (int)(bkgImage.Height * dpi / bkgImage.VerticalResolution + 0.5f);

                        // Two extra pixels leave a one-pixel border on each side, matching the +1
                        // offsets used when drawing. The canvas size here comes only from the
                        // background, not from the QR offset.
                        bitmap = new Bitmap(bkgWidth + 2, bkgHeight + 2, PixelFormat.Format32bppArgb);
                        bitmap.SetResolution(dpi, dpi);

                        using (Graphics gBitmap = Graphics.FromImage(bitmap))
                        {
                            gBitmap.DrawImage(bkgImage, new Rectangle(1, 1, bkgWidth, bkgHeight), new Rectangle(0, 0, bkgImage.Width, bkgImage.Height), GraphicsUnit.Pixel);
                        }
                    }
                }
                else
                {
                    // Without a background the canvas is just large enough for the offset, the QR
                    // code and the border, filled white.
                    bitmap = new Bitmap(x + w + 2, y + h + 2, PixelFormat.Format24bppRgb);
                    bitmap.SetResolution(dpi, dpi);
                    using (Graphics gWhite = Graphics.FromImage(bitmap))
                    {
                        gWhite.Clear(Color.White);
                    }
                }
	            using (Graphics gBitmap = Graphics.FromImage(bitmap))
                {
                    BarcodeWriter barcodeWriter;
                    Dictionary<EncodeHintType, object> hints = new Dictionary<EncodeHintType, object>();
                    hints.Add(EncodeHintType.MARGIN, 0);
                    // The code is rendered at twice the target size and shrunk into w by h when
                    // drawn; with zero margin it fills that rectangle.
                    barcodeWriter = new ZXing.BarcodeWriter
                    {
                        Format = BarcodeFormat.QR_CODE,
                        Options = new ZXing.QrCode.QrCodeEncodingOptions
                        {
                            Width = w * 2, //Increase the width and height to get clearer BMP
                            Height = h * 2,
                            ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L,
                            Margin = 0,
                            PureBarcode = true
                        }
                    };

                    string qrString = null;

                    // The comparison is exact and case-sensitive; a missing email yields just
                    // "mailto:".
                    if (this.Id == "large")
                    {
                        string email = data.ContainsKey("comment_email") ? data["comment_email"] : null;
                        qrString = "mailto:" + (email ?? "");
                    }
                    else
                    {
                        // A missing invoice leaves nothing after "$INV".
                        string invoiceID = data.ContainsKey("invoice") ? data["invoice"] : "";

                        qrString = "$EZT" + m_Context.GetDepartmentID() + "$INV" + invoiceID;
                    }

                    m_Logger.Info("Data to encode: " + qrString);

                    using (Bitmap barcodebitmap = barcodeWriter.Write(qrString))
                    {
                        // White modules become transparent so the background shows between the
                        // dark ones.
                        barcodebitmap.MakeTransparent(Color.FromArgb(255, 255, 255));
                        gBitmap.DrawImage(barcodebitmap, new Rectangle(x+1, y+1, w, h), new Rectangle(0, 0, barcodebitmap.Width, barcodebitmap.Height), GraphicsUnit.Pixel);
                    }
                }

                if (realDPI > 0)
                {
                    // For example, a 1877 px wide bitmap at 300 dpi with realDPI 150 becomes 939
                    // px.
                    int bitmapWidth = (int)(bitmap.Width * realDPI / dpi + 0.5f);
                    int bitmapHeight = (int)(bitmap.Height * realDPI / dpi + 0.5f);

                    Bitmap bitmap2 = new Bitmap(bitmapWidth, bitmapHeight, PixelFormat.Format32bppArgb);
                    bitmap2.SetResolution(realDPI, realDPI);
                    
                    using (Graphics gBitmap = Graphics.FromImage(bitmap2))
                    {
                            gBitmap.DrawImage(bitmap, new Rectangle(0, 0, bitmapWidth, bitmapHeight), new Rectangle(0, 0, bitmap.Width, bitmap.Height), GraphicsUnit.Pixel);
                    }

                    // The caller owns and must dispose the returned bitmap.
                    bitmap.Dispose();
                    bitmap = bitmap2;
                }

                return bitmap;
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown unchanged.
                m_Logger.Error("BuildBitmap failed", ex);
                throw;
            }
        }

    }
}
