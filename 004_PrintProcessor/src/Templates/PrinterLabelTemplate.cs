/*
 * Renders a label bitmap in a stacked layout: an upper barcode at the top, optionally with a QR
 * code to its left, the text block below it, and an optional lower barcode at the bottom.
 * Deserialize adds the required upper and optional lower barcode definitions to the base template.
 * BuildBitmap measures the text first and gives the upper barcode the remaining height. When that
 * falls below the barcode's minimum height, the text is scaled down instead. Sizes are given in
 * points and converted to pixels as points × dpi / 72.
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
    public class PrinterLabelTemplate : DocumentBarcodeLabelTemplateBase
    {
        /// <summary>
        /// The context supplies the department id placed in the QR code payload.
        /// </summary>
        public PrinterLabelTemplate(TAppContext context)
        {
            m_Context = context;
            m_Logger = LogManager.GetLogger(typeof(PrinterLabelTemplate));
        }

        public bool HasLowerBarcode { get { return m_LowerBarcode != null; } }

        public override void Deserialize(XmlElement elem)
        {
            base.Deserialize(elem);

            // upper barcode
            XmlNodeList nodes = elem.GetElementsByTagName("upper-barcode");
            if (nodes.Count != 1) throw new Exception("Invalid upper-barcode elements count");

            m_UpperBarcode = new BarcodeInfo();
            m_UpperBarcode.Deserialize((XmlElement)(nodes[0]));

            // lower barcode
            nodes = elem.GetElementsByTagName("lower-barcode");
            // Any count other than exactly one, duplicates included, leaves the lower barcode
            // unset.
            if (nodes.Count == 1) {
                
                m_LowerBarcode = new BarcodeInfo();
                m_LowerBarcode.Deserialize((XmlElement)(nodes[0]));
            }
        }

        /// <summary>
        /// size is in points; dpi sets both the pixel size and the bitmap resolution. Passing
        /// drawLowerBarcode=false drops the lower barcode and gives its height to the upper one.
        /// Errors are logged and rethrown; on success the caller owns the returned bitmap.
        /// </summary>
        public Bitmap BuildBitmap(Dictionary<string, string> data, SizeF size, int dpi, bool drawLowerBarcode = true)
        {
            try {
                // limit the length of field values
                if (mBarcodeFieldCharactersLimit > 0)
                {
                    // Copying the keys to an array lets the loop write to the dictionary. Values
                    // are cut in the caller's own dictionary, so the caller also sees the
                    // shortened values afterwards.
                    foreach (var key in data.Keys.ToArray())
                    {
                        var stringValue = data[key];
                        if (!string.IsNullOrEmpty(stringValue) && stringValue.Length > mBarcodeFieldCharactersLimit)
                            data[key] = stringValue.Substring(0, mBarcodeFieldCharactersLimit);
                    }
                }

                // Converts points to pixels with rounding and a minimum of 1; for example, 144 pt
                // at 300 dpi gives 600 px.
                int width = Math.Max(1, (int)(size.Width * dpi / 72.0f + 0.5f));
                int height = Math.Max(1, (int)(size.Height * dpi / 72.0f + 0.5f));

                int qrcodeSize = 0;
                int qrcodeOffset = 0;
                int barcodeWidthPx = 0;

                // The QR code takes 20% of the label width, with a 5 pt gap on each side. For a
                // 200 pt label at 300 dpi, that is a 40 pt area (167 px) and a 21 px gap.
                float qrcodeWidthRatio = 0.2f;
                float qrcodeOffsetFixed = 5.0f;

                float qrcodeAreaWidth = qrcodeWidthRatio*size.Width;

                qrcodeSize = (int)(qrcodeAreaWidth * dpi / 72.0f + 0.5f);
                qrcodeOffset = (int)(qrcodeOffsetFixed * dpi / 72.0f + 0.5f);
                
                // If the QR area would span the whole bitmap width, the QR code and its gaps are
                // left out.
                if (qrcodeSize >= width) {
                    qrcodeSize = 0;
                    qrcodeOffset = 0;
                    qrcodeAreaWidth = 0.0f;
                    qrcodeOffsetFixed = 0.0f;
                }

                SizeF textSize = new SizeF(size.Width, 0.0f);
                SizeF upperBarcodeSize = new SizeF(size.Width, 0.0f);
                
                // The lower barcode's height is the label width times HeightToWidthCoef; for
                // example, 200 pt × 0.25 gives 50 pt.
                SizeF lowerBarcodeSize = (m_LowerBarcode != null && drawLowerBarcode)
                    ? new SizeF(size.Width, size.Width * m_LowerBarcode.HeightToWidthCoef)
                    : SizeF.Empty;

                Barcode barcode = new Barcode();
                barcode.IncludeLabel = false;

                // 32-bit: printing turns the label with RotateFlip, which crashes libgdiplus on a
                // drawn-on 24-bit bitmap
                Bitmap result = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                result.SetResolution(dpi, dpi);

                using (Graphics grp = Graphics.FromImage(result)) {
                    grp.Clear(Color.White);

                    float lineMaxHeight = 0.0f;

                    var textLines = processText(grp, m_Text.Content, data);

                    // Each line adds the height of its tallest span. An empty line repeats the
                    // previous line's height, so blank lines keep their spacing.
                    foreach (List<TextSpan> spans in textLines) {
                        if (spans.Count > 0) {
                            lineMaxHeight = spans.Max(span => span.Rect.Height);
                        }
                        textSize.Height += lineMaxHeight;
                    }

                    // Converts back to points, since the layout below compares point values.
                    textSize.Height *= 72.0f / dpi;


                    upperBarcodeSize.Height = size.Height - (lowerBarcodeSize.Height + textSize.Height);

                    float textScale = 1.0f;
                    // When the text would leave the upper barcode less than MinHeight, the barcode
                    // is held at MinHeight and the text shrinks into what is left. Example: a 100
                    // pt label with a 20 pt lower barcode, a 40 pt MinHeight and 60 pt of text
                    // gives a text scale of 40/60 ≈ 0.67.
                    if ((textSize.Height > 0) && (upperBarcodeSize.Height < m_UpperBarcode.MinHeight)) {
                        float smallerHeight = size.Height - (lowerBarcodeSize.Height + m_UpperBarcode.MinHeight);
                        if (smallerHeight <= 0) {
                            throw new Exception("Not space to draw the text.");
                        }

                        textScale = smallerHeight / textSize.Height;
                        upperBarcodeSize.Height = m_UpperBarcode.MinHeight;

                        // Each line's smallest scaled size is checked; a 9 pt style at scale 0.2
                        // becomes 1.8 pt and fails against a minimum of 2.
                        if (m_Text.MinFontSize > 0) {
                            foreach (List<TextSpan> spans in textLines) {
                                if (spans.Count > 0 && spans.Min(span => getFont(span.StyleId).SizeInPoints * textScale) < m_Text.MinFontSize) throw new Exception("Not enough space to scale the text.");
                            }
                        }
                    }


                    string barcodeContent = processDataForBarcode(m_UpperBarcode.Content, data);

                    int uBarcodeHeight = (int)(upperBarcodeSize.Height * dpi / 72.0f + 0.5f);

                    // A QR code taller than the barcode band is reduced to the band's height. The
                    // barcode then loses the QR area and both gaps from its width.
                    if (qrcodeAreaWidth > 0) {
                        if (qrcodeSize > uBarcodeHeight) {
                            qrcodeSize = uBarcodeHeight;
                            qrcodeAreaWidth = upperBarcodeSize.Height;
                        }
                        upperBarcodeSize.Width = upperBarcodeSize.Width - (qrcodeAreaWidth + 2*qrcodeOffsetFixed);
                    }
                    barcodeWidthPx = (int)(upperBarcodeSize.Width * dpi / 72.0f + 0.5f);

                    if (barcodeContent.Length > 0) {
                        try {
                            using (Image uBarcode = barcode.Encode(
                                m_UpperBarcode.Type, barcodeContent, Color.Black, Color.White, barcodeWidthPx, uBarcodeHeight)){

                                // Left to right: gap, QR code (drawn later), gap, then the
                                // barcode.
                                grp.DrawImage(uBarcode, new RectangleF(qrcodeSize + 2*qrcodeOffset, 0, barcodeWidthPx, uBarcodeHeight));
                            }
                            

                        }catch (Exception ex)
                        {
                            //EGENERATE_IMAGE-3: The size of the Image is bigger than the barcode width.
                            if (ex.Message.Contains("EGENERATE_IMAGE-3:"))
                            {
                                // Only the encoder's width-overflow error is rethrown with the
                                // upper barcode's text and template; other errors pass through
                                // unchanged.
                                m_Logger.Error("UpperBarcode too long for its width. text [" + barcodeContent + "]" + " template [" + m_UpperBarcode.Content + "]");
                                throw new Exception("EGENERATE_IMAGE-3: UpperBarcode too long for its width. text [" + barcodeContent + "]" + " template [" + m_UpperBarcode.Content + "]");
                            }
                            throw;
                        }
                    }
                    
                    // Running y position in pixels for the next text line, and finally for the
                    // lower barcode.
                    int uContentsHeight = uBarcodeHeight;

                    if (textSize.Height > 0) {
                        int offset = (int)(m_Text.LeftOffset * dpi / 72.0f + 0.5f);

                        // The left offset is applied as an inset on both sides through the clip,
                        // and the previous clip is restored after the text is drawn.
                        Region clip = grp.Clip;
                        if (offset > 0) {
                            Region newClip = clip.Clone();
                            newClip.Intersect(new Rectangle(offset, 0, width - (2 * offset), height));
                            grp.Clip = newClip;
                        }

                        float lineHeight = 0;

                        float totalHeight = 0;
                        Point point = new Point();

                        foreach (List<TextSpan> spans in textLines) {
                            point.X = offset;

                            if (spans.Count > 0) {
                                // The baseline sits below the line top by the largest ascent among
                                // the line's spans. Since Rect.Top is negative, a 20 px-ascent
                                // span on a line with 30 px ascent starts 10 px down.
                                lineHeight = spans.Max(span => Math.Abs(span.Rect.Top));
                            }
                            int baselineShift = (int)(lineHeight * textScale + 0.5f);
                            foreach (TextSpan span in spans) {
                                point.Y = (int)(uContentsHeight + baselineShift + (int)(span.Rect.Top * textScale + 0.5f));

                                Font origFont = getFont(span.StyleId);

                                // The font is rebuilt at the output dpi times textScale, so the
                                // drawn width matches the Rect.Width × textScale used to move x.
                                using (Font tempFont = new Font(origFont.FontFamily, origFont.SizeInPoints * dpi * textScale / 72.0f, origFont.Style, System.Drawing.GraphicsUnit.Pixel)) {
                                    TextRenderer.DrawText(grp, span.Text, tempFont, point, Color.Black, Color.Empty, TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding);
                                }
                                
                                point.X += (int)(span.Rect.Width * textScale + 0.5f);
                            }

                            if (spans.Count > 0) {
                                totalHeight = spans.Max(span => span.Rect.Height); ;
                            }
                            // Moves down by the tallest span in the line, or by the previous
                            // line's height when this line is empty.
                            uContentsHeight += (int)(totalHeight * textScale + 0.5f);
                        }

                        if (offset > 0) {
                            grp.Clip = clip;
                        }
                    }

                    if ((m_LowerBarcode != null && drawLowerBarcode)) {

                        // The lower barcode spans the full label width and starts right below the
                        // last text line.
                        barcodeWidthPx = (int)(lowerBarcodeSize.Width * dpi / 72.0f + 0.5f);
                        uBarcodeHeight = (int)(lowerBarcodeSize.Height * dpi / 72.0f + 0.5f);

                        barcodeContent = processDataForBarcode(m_LowerBarcode.Content, data);

                        if (barcodeContent.Length > 0) {
                            try {
                                using (Image lBarcode = barcode.Encode(
                                    m_LowerBarcode.Type, barcodeContent, Color.Black, Color.White, barcodeWidthPx, uBarcodeHeight)) {

                                    grp.DrawImage(lBarcode, new Rectangle(0, uContentsHeight, barcodeWidthPx, uBarcodeHeight));
                                }
                            }
                            catch (Exception ex)
                            {
                                //EGENERATE_IMAGE-3: The size of the Image is bigger than the barcode width.
                                if (ex.Message.Contains("EGENERATE_IMAGE-3:"))
                                {
                                    m_Logger.Error("LowerBarcode too long for its width. text [" + barcodeContent + "]" + " template [" + m_LowerBarcode.Content + "]");
                                    throw new Exception("EGENERATE_IMAGE-3: LowerBarcode too long for its width. text [" + barcodeContent + "]" + " template [" + m_LowerBarcode.Content + "]");
                                }
                                throw;
                            }

                        }

                    }

                    if (qrcodeAreaWidth > 0) {
                        BarcodeWriter writer = new BarcodeWriter {
                            Format = ZXing.BarcodeFormat.QR_CODE,
                            Options = new QrCodeEncodingOptions {
                                Width = qrcodeSize,
                                Height = qrcodeSize,
                                ErrorCorrection = ZXing.QrCode.Internal.ErrorCorrectionLevel.L,
                                Margin = 0,
                                // disable extra processing
                                PureBarcode = true
                            }
                        };

                        // The payload joins the department id from the context with the invoice
                        // value; a missing invoice key leaves that part empty.
                        string invoiceNumber = data.ContainsKey("invoice") ? data["invoice"] : "";
                        string contentRefId = "$EZT" + m_Context.GetDepartmentID() + "$INV" + invoiceNumber;

                        m_Logger.Info("Data to encode: " + contentRefId);

                        using (Bitmap qrcode = writer.Write(contentRefId)) {
                            // Centres the QR code vertically within the upper barcode band.
                            uBarcodeHeight = (int)(upperBarcodeSize.Height * dpi / 72.0f + 0.5f);
                            grp.DrawImage(qrcode, new RectangleF(qrcodeOffset, (uBarcodeHeight - qrcode.Height) / 2, qrcode.Width, qrcode.Height));
                        }
                    }
                }

                return result;

            } catch (Exception ex) {
                m_Logger.Error("BuildBitmap failed", ex);
                throw;
            }
        }


        private BarcodeInfo m_LowerBarcode;
        private BarcodeInfo m_UpperBarcode;

        private TAppContext m_Context;
    }
}
