/*
 * Builds document barcode labels from XML layouts. The base class reads the barcode size, the
 * margin between barcode and text, and a per-field character limit; it also turns a data-filled
 * template into only the characters the barcode accepts. DocumentLabelTemplate also reads exactly
 * one upper-barcode element, and its BuildBitmap renders at a given dpi. It shortens data fields,
 * measures the text lines on a scratch bitmap, encodes the barcode with BarcodeLib, and sizes the
 * final bitmap so the text sits left of, right of, above, below or apart from the barcode. All
 * layout sizes are in millimetres and are converted to pixels using dpi / 25.4.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Drawing;
using System.Linq;
using System.Drawing.Imaging;
using System.Windows.Forms;
using log4net;

namespace PrintProcessor.Templates
{
	public class DocumentBarcodeLabelTemplateBase : LabelTemplateBase
	{
		/// <summary>
		/// Barcode width and height in millimetres, read with 0 as the fallback argument and
		/// converted to pixels in BuildBitmap.
		/// </summary>
		protected float mBarcodeWidth;
		protected float mBarcodeHeight;
		/// <summary>
		/// Gap between the barcode and the text in millimetres.
		/// </summary>
		protected float mBarcodeTextMargin;
		/// <summary>
		/// Maximum number of characters kept in each data field before rendering; 0 turns
		/// truncation off.
		/// </summary>
		protected int mBarcodeFieldCharactersLimit;

		public DocumentBarcodeLabelTemplateBase()
		{
		}

		public override void Deserialize(XmlElement elem)
		{
			base.Deserialize(elem);

			mBarcodeWidth = Commons.XmlUtils.GetElementValue<float>(elem, "barcode-width", 0);

			// Negative values are rejected, while zero is accepted for every one of these
			// settings.
			if (mBarcodeWidth < 0)
				throw (new Exception("Invalid barcode width attribute value"));

			mBarcodeHeight = Commons.XmlUtils.GetElementValue<float>(elem, "barcode-height", 0);

			if (mBarcodeHeight < 0)
				throw (new Exception("Invalid barcode height attribute value"));

			mBarcodeTextMargin = Commons.XmlUtils.GetElementValue<float>(elem, "barcode-text-margin", 0);

			if (mBarcodeTextMargin < 0)
				throw (new Exception("Invalid barcode-text margin attribute value"));

			mBarcodeFieldCharactersLimit = Commons.XmlUtils.GetElementValue<int>(elem, "barcode-field-characters-limit", 0);

			if (mBarcodeFieldCharactersLimit < 0)
				throw (new Exception("Invalid barcode-field-characters-limit attribute value"));
		}

		/// <summary>
		/// Fills the template, upper-cases it, keeps only digits, A-Z, period and space, and then
		/// trims the result. For example, "ab-12/c " becomes "AB-12/C ", then "AB12C ", then
		/// "AB12C". Other characters are dropped, not replaced.
		/// </summary>
		protected string processDataForBarcode(string dataStr, Dictionary<string, string> data)
		{
			string result = Commons.StringUtils.ProcessTemplate(dataStr, data).ToUpper();
			StringBuilder sb = new StringBuilder();

			for (int i = 0; i < result.Length; i++)
			{
				if (("1234567890ABCDEFGHIJKLMNOPQRSTUVWXYZ. ").Contains(result[i]))
				{
					sb.Append(result[i]);
				}
			}

			return sb.ToString().Trim();
		}

		protected class BarcodeInfo
		{
			/// <summary>
			/// Code 39 is the only symbology used, and Deserialize never changes it.
			/// </summary>
			public BarcodeLib.TYPE Type = BarcodeLib.TYPE.CODE39;

			public string Content;
			public float MinHeight;
			public float HeightToWidthCoef;

			public void Deserialize(XmlElement elem)
			{
				MinHeight = Commons.XmlUtils.GetAttributeValue<float>(elem, "min-height", 0);

				if (MinHeight < 0)
					throw (new Exception("Invalid min-height attribute value"));

				// The coefficient falls back to 1 and must be strictly positive, while min-height
				// may be zero.
				HeightToWidthCoef = Commons.XmlUtils.GetAttributeValue<float>(elem, "height-to-width-coef", 1);

				if (HeightToWidthCoef <= 0)
					throw (new Exception("Invalid height-to-width-coef attribute value"));

				// The element's inner text is the barcode data template, which
				// processDataForBarcode fills later.
				Content = elem.InnerText;
			}
		}
	}


	public class DocumentLabelTemplate : DocumentBarcodeLabelTemplateBase
	{
		/// <summary>
		/// Stays null until Deserialize runs, so BuildBitmap needs Deserialize to have been called
		/// first.
		/// </summary>
		BarcodeInfo m_Barcode;

		public DocumentLabelTemplate()
		{
			m_Logger = LogManager.GetLogger(typeof(DocumentLabelTemplate));
		}

		public override void Deserialize(XmlElement elem)
		{
			base.Deserialize(elem);

			XmlNodeList	barcodes = elem.GetElementsByTagName("upper-barcode");
			// Exactly one upper-barcode element, at any depth under the root, is required; none or
			// several throw.
			if (barcodes.Count != 1)
				throw (new Exception("Invalid upper-barcode elements count"));

			m_Barcode = new BarcodeInfo();
			m_Barcode.Deserialize((XmlElement)barcodes[0]);
		}

		public Bitmap BuildBitmap(Dictionary<string, string> data, float dpi, SidePosition textPosition)
		{
			try
			{
				// Millimetres become pixels as mm * dpi / 25.4, rounded half up. For example, 50
				// mm at 300 dpi gives 590.55, plus 0.5 is 591.05, truncated to 591.
				int width = (int)(this.Width * dpi / 25.4 + 0.5);
				int height = (int)(this.Height * dpi / 25.4 + 0.5);

				int barcodeWidth = (int)(this.mBarcodeWidth * dpi / 25.4 + 0.5);
				int barcodeHeight = (int)(this.mBarcodeHeight * dpi / 25.4 + 0.5);
				int margin = (int)(this.mBarcodeTextMargin * dpi / 25.4 + 0.5);

				SizeF size = new SizeF(0, 0);
				// This first bitmap and its Graphics serve only as a measuring surface for
				// processText, and both are disposed before the output bitmap is made.
				Bitmap bmp = new Bitmap(width, height, PixelFormat.Format24bppRgb);
				bmp.SetResolution(dpi, dpi);
				Graphics g = Graphics.FromImage(bmp);

				// Truncation writes back into the caller's dictionary, so both the barcode content
				// and the caller see the shortened values. For example, with a limit of 5,
				// "ABCDEFGH" becomes "ABCDE".
				if (mBarcodeFieldCharactersLimit > 0)
				{
					// The keys are copied to an array first, because assigning to the dictionary
					// while enumerating its Keys collection would throw.
					foreach (string key in data.Keys.ToArray())
					{
						string value = data[key];

						if (!string.IsNullOrEmpty(value) && (value.Length > mBarcodeFieldCharactersLimit))
						{
							data[key] = value.Substring(0, mBarcodeFieldCharactersLimit);
						}
					}
				}

				List<List<TextSpan>> lines = processText(g, m_Text.Content, data);

				foreach (List<TextSpan> line in lines)
				{
					// The text block's height is the sum of each line's tallest span, and its
					// width is the furthest right edge of any line's last span.
					size.Height += line.Max((TextSpan span) => span.Rect.Height);

					if (size.Width < line.Last().Rect.Right)
						size.Width = line.Last().Rect.Right;
				}

				g.Dispose();
				bmp.Dispose();

				// dx shifts the text horizontally, resultXOffset and yOffset place the barcode,
				// and resultYOffset is the top of the text, which advances line by line when the
				// text is drawn.
				int dx = 0;
				int resultXOffset = 0;
				int resultYOffset = 0;
				int yOffset = 0;

				BarcodeLib.Barcode code = new BarcodeLib.Barcode();
				code.IncludeLabel = false;
				string barCodeText = processDataForBarcode(m_Barcode.Content, data);
				try
				{
					Image barcode = null;
					// Empty barcode text skips encoding and uses a 1x1 bitmap, so the layout below
					// still has an image to measure and draw.
					if (barCodeText.Length > 0)
					{
						barcode = code.Encode(m_Barcode.Type, barCodeText, Color.Black, Color.White, barcodeWidth, barcodeHeight);
					}
					else
					{
						barcode = new Bitmap(1, 1);
					}

					// Each case centres the shorter of barcode and text along the axis they share,
					// then adds the margin between them. For example, with text on the left, text
					// 40 px tall and a barcode 100 px tall, the height is 100 and the text starts
					// at (100 - 40) / 2 = 30.
					switch (textPosition)
					{
						case SidePosition.Left:
						if (barcode.Height > size.Height)
						{
							height = barcode.Height;
							resultYOffset = (int)((barcode.Height - size.Height) / 2);
						}
						else
						{
							height = (int)(size.Height + 0.5);
							yOffset = (int)((size.Height - barcode.Height) / 2);
						}
						width = (int)(size.Width + 0.5) + barcode.Width + margin;
						resultXOffset = (int)(size.Width + 0.5) + margin;
						break;
						// The barcode stays at x 0, and the text moves right by the barcode width
						// plus the margin.
						case SidePosition.Right:
										if (barcode.Height > size.Height)
						{
							height = barcode.Height;
							resultYOffset = (int)((barcode.Height - size.Height) / 2);
						}
						else
						{
							height = (int)(size.Height + 0.5);
							yOffset = (int)((size.Height - barcode.Height) / 2);
						}
						width = (int)(size.Width + 0.5) + barcode.Width + margin;
						dx = barcode.Width + margin;
						break;
						// The text is placed on top, and the barcode starts below it at the text
						// height plus the margin.
						case SidePosition.Top:
										if (barcode.Width > size.Width)
						{
							width = barcode.Width;
							dx = (int)((barcode.Width - size.Width) / 2);
						}
						else
						{
							width = (int)(size.Width + 0.5);
							resultXOffset = (int)((size.Width - barcode.Width) / 2);
						}

						height = (int)(size.Height + 0.5) + barcode.Height + margin;
						yOffset = (int)(size.Height + 0.5) + margin;
						break;
						// The barcode is placed on top, and the text starts at the barcode height
						// plus the margin.
						case SidePosition.Bottom:
										if (barcode.Width > size.Width)
						{
							width = barcode.Width;
							dx = (int)((barcode.Width - size.Width) / 2);
						}
						else
						{
							width = (int)(size.Width + 0.5);
							resultXOffset = (int)((size.Width - barcode.Width) / 2);
						}

						height = (int)(barcode.Height + size.Height + margin + 0.5);
						resultYOffset = barcode.Height + margin;
						break;
						// With no text position, the bitmap is exactly the barcode's size and no
						// text is drawn.
						case SidePosition.None:
										width = barcode.Width;
						height = barcode.Height;
						break;
					}

					bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
					bmp.SetResolution(dpi, dpi);
					g = Graphics.FromImage(bmp);
					g.DrawImage(barcode, new RectangleF(resultXOffset, yOffset, barcode.Width, barcode.Height));
					barcode.Dispose();
				}
				catch(Exception ex)
				{
					// BarcodeLib's "too long for its width" error is rethrown with the barcode
					// text and template added to the message.
					if (ex.Message.Contains("EGENERATE_IMAGE-3:"))
					{
						m_Logger.Error("Document Barcode too long for its width. text [" + barCodeText + "] template [" + m_Barcode.Content + "]");
						throw (new Exception("EGENERATE_IMAGE-3: Document Barcode too long for its width. text [" + barCodeText + "] template [" + m_Barcode.Content + "]"));
					}
					throw;
				}



				if (textPosition != SidePosition.None)
				{
					Point pnt = new Point();

					foreach (List<TextSpan> line in lines)
					{
						pnt.X = dx;
						// Adding the line's largest absolute span Top to each span's Top keeps
						// spans with a negative Top from being drawn above the line's start.
						int dy = (int)(line.Max((TextSpan span) => Math.Abs(span.Rect.Top)) + 0.5f);

						foreach (TextSpan span in line)
						{
							pnt.Y = resultYOffset + dy + (int)(span.Rect.Top + 0.5f);

							Font font = getFont(span.StyleId);

							// The font size is converted from points to pixels at the target dpi
							// as points * dpi / 72. For example, 10 pt at 300 dpi gives 41.67 px.
							using (Font f = new Font(
								font.FontFamily,
								font.SizeInPoints * dpi / 72.0f,
								font.Style,
								GraphicsUnit.Pixel))
							{
								TextRenderer.DrawText(
									g,
									span.Text,
									f,
									pnt,
									Color.Black,
									Color.Empty,
									TextFormatFlags.PreserveGraphicsClipping | TextFormatFlags.NoPadding);
							}

							// Spans in a line are placed end to end by their measured widths.
							pnt.X += (int)(span.Rect.Width + 0.5f);
						}

						// The next line starts below this one by the height of its tallest span.
						resultYOffset += (int)(line.Max((TextSpan span) => span.Rect.Height) + 0.5f);
					}
				}

				g.Dispose();

				return bmp;
			}
			catch (Exception ex)
			{
				m_Logger.Error("BuildBitmap failed", ex);
				// Failures are logged and then rethrown to the caller.
				throw;
			}
		}
	}
}
