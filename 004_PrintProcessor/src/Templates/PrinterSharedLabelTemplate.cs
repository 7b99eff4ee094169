/*
 * Renders a label with a framed QR code on the left and the text block centred vertically to its
 * right. The frame image comes from the context's barcode templates folder and is scaled to a
 * square of the label height minus padding. The QR code encodes a mailto address built from
 * comment_email and fills that square minus an inset that scales with the frame. Text is measured
 * by the base class and drawn at full size. On failure, BuildBitmap logs the error and returns
 * null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using BarcodeLib;
using Commons;
using log4net;
using ZXing;
using ZXing.QrCode;

namespace PrintProcessor.Templates
{
    public class PrinterSharedLabelTemplate : LabelTemplateBase
    {
        public PrinterSharedLabelTemplate(TAppContext context)
        {
            m_Context = context;
            m_Logger = LogManager.GetLogger(typeof(PrinterSharedLabelTemplate));
        }

        public override void Deserialize(XmlElement elem)
        {
            base.Deserialize(elem);

            // qrcode-offset, in points, is the frame's left margin; negative values throw.
            mQRCodeOffset = XmlUtils.GetElementValue(elem, "qrcode-offset", 0.0f);
            if (mQRCodeOffset < 0) throw new Exception("Invalid qrcode offset attribute value");
        }

        public Bitmap BuildBitmap(Dictionary<string, string> data, SizeF size, int dpi)
        {
            try {
                int width = Math.Max(1, (int)(size.Width * dpi / 72.0f + 0.5f));
                int height = Math.Max(1, (int)(size.Height * dpi / 72.0f + 0.5f));

                // 5 pt of padding above and below the frame; at 300 dpi that is 21 px.
                int padding = (int)(5.0f * dpi / 72.0f + 0.5f);
                int cornerOffset = (int)(mQRCodeOffset * dpi / 72.0f + 0.5f);

                SizeF textSize = SizeF.Empty;

                // 32-bit: printing turns the label with RotateFlip, which crashes libgdiplus on a
                // drawn-on 24-bit bitmap
                Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                result.SetResolution(dpi, dpi);

                using (Graphics grp = Graphics.FromImage(result)) {
                    grp.Clear(Color.White);

                    // split text lines into spans and measure spans
                    var textLines = processText(grp, m_Text.Content, data);

                    // estimate total height of text lines and max width of a text line
                    float textLineMaxHeight = 0;

                    // An empty line reuses the previous line's height. The text width is the
                    // widest line's right edge, taken from its last span's Rect.Right.
                    foreach (List<TextSpan> spans in textLines) {
                        if (spans.Count > 0) {
                            textLineMaxHeight = spans.Max(span => span.Rect.Height);
                        }
                        textSize.Height += textLineMaxHeight;
                        if (spans.Count > 0 && textSize.Width < spans[spans.Count - 1].Rect.Right) {
                            textSize.Width = spans[spans.Count - 1].Rect.Right;
                        }
                    }

                    // position and size for layer
                    int layerWidth = height - (2 * padding);

                    int qrCodeSize = 0;

                    using (Image frameImage = Image.FromFile(m_Context.GetBarcodeTemplatesFolder() + "frame_bw.png")) {

                        // Maps image pixels onto the frame square using the longer side of the
                        // image. For example, a 558 px square (600 px label at 300 dpi) and a 1000
                        // px image give a scale of 0.558.
                        float logoScale = (float)layerWidth / (float)Math.Max(frameImage.Width, frameImage.Height);

                        // draw layer at the left side of the label
                        grp.DrawImage(
                            frameImage,
                            new Rectangle(cornerOffset, padding, layerWidth, layerWidth),
                            new Rectangle(Point.Empty, frameImage.Size),
                            GraphicsUnit.Pixel
                        );

                        // inset of the QR code inside the layer
                        qrCodeSize = (int)(120.0f * logoScale + 0.5);
                    }

                    // The QR side is the frame side minus twice the inset, which keeps the code
                    // centred in the frame. With scale 0.558 the inset is 67 px, so a 558 px frame
                    // holds a 424 px code.
                    BarcodeWriter writer = new BarcodeWriter {
                        Format = ZXing.BarcodeFormat.QR_CODE,
                        Options = new ZXing.QrCode.QrCodeEncodingOptions {
                            Width = layerWidth - (2 * qrCodeSize),
                            Height = layerWidth - (2 * qrCodeSize),
                            ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L,
                            Margin = 0,
                            // disable extra processing
                            PureBarcode = true
                        }
                    };

                    // construct mailto address for the QR code
                    string urlAddress = (data.ContainsKey("comment_email") ? data["comment_email"] : null) ?? "";
                    // A missing or null comment_email still produces a bare "mailto:" payload.
                    string urlstr = "mailto:" + urlAddress;

                    m_Logger.Info("Data to encode: " + urlstr);

                    using (Bitmap qrcode = writer.Write(urlstr)) {
                        grp.DrawImage(qrcode,
                            new RectangleF(cornerOffset + qrCodeSize, padding + qrCodeSize, qrcode.Width, qrcode.Height));
                    }

                    //draw text
                    if (textSize.Width > 0 && textSize.Height > 0) {

                        int textOffset = (int)(m_Text.LeftOffset * dpi / 72.0f + 0.5f);
                        // Text starts after the frame, the left offset and the corner offset. The
                        // clip below keeps glyphs from spilling back over the frame.
                        int xBase = layerWidth + textOffset + cornerOffset;

                        // Scale stays 1, so the text is never shrunk to fit the label.
                        float textScale = 1;

                        // Centres the text block vertically; for example, a 600 px label with 200
                        // px of text starts at y=200.
                        int yBase = (int)((height - (textSize.Height * textScale)) / 2.0f);

                        Region origClipRegion = grp.Clip.Clone();
                        origClipRegion.Intersect(new Rectangle(xBase, 0, width - xBase, height));
                        grp.Clip = origClipRegion;

                        // draw lines
                        float lineHeight = 0;

                        float totalHeight = 0;

                        Point point = new Point();

                        foreach (List<TextSpan> spans in textLines) {
                            point.X = xBase;

                            if (spans.Count > 0) {
                                // The baseline sits below the line top by the largest ascent in
                                // the line, as in PrinterLabelTemplate.
                                lineHeight = spans.Max(span => Math.Abs(span.Rect.Top));
                            }
                            int baselineShift = (int)(lineHeight * textScale + 0.5f);
                            foreach (TextSpan span in spans) {
                                point.Y = (int)(yBase + baselineShift + (int)(span.Rect.Top * textScale + 0.5f));

                                Font origFont = getFont(span.StyleId);

                                using (Font tempFont = new Font(origFont.FontFamily, origFont.SizeInPoints * dpi * textScale / 72.0f, origFont.Style, System.Drawing.GraphicsUnit.Pixel)) {
                                    TextRenderer.DrawText(grp, span.Text, tempFont, point, Color.Black, Color.Empty, TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding);
                                }

                                point.X += (int)(span.Rect.Width * textScale + 0.5f);
                            }

                            if (spans.Count > 0) {
                                totalHeight = spans.Max(span => span.Rect.Height); ;
                            }
                            // Advances by the tallest span, or by the previous line's height when
                            // the line is empty.
                            yBase += (int)(totalHeight * textScale + 0.5f);
                        }
                    }
                }

                return result;

            } catch (Exception ex) {
                // Errors stop here after logging, so callers receive null and must check for it.
                m_Logger.Error("BuildBitmap() failed.", ex);
            }

            return null;
        }

        private TAppContext m_Context;
        private float mQRCodeOffset;
    }
}
