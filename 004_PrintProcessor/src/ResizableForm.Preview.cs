/*
 * Shows the pages of a printed document as previews in the left panel and drives paging, zoom,
 * pan, login and logout around them. parsePrintedDocument counts the pages in the temp folder's
 * texts.xml and either loads page 0 through loadPreviewPage or draws a blank placeholder page.
 * Every page change, zoom change or scroll ends in drawFilePagePreview, which rebuilds the scaled
 * bitmap, shades the printer margins and lays out the scroll bars and the four barcode side
 * buttons. Zoom, scroll offsets and the preview DPI are shared fields, and zoom, the mouse wheel,
 * the scroll bars and the keyboard all update them. Offsets are kept in units of 72 per inch, so
 * they stay valid when the preview DPI changes.
 */
using System;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Commons;
using PrintProcessor.Document;
using System.Xml;
using System.Drawing;
using System.Drawing.Imaging;
using System.Management;

namespace PrintProcessor {
	public partial class ResizableForm : Form {
		/// <summary>
		/// Hides the login button and shows a waiting text, ends the current session, then shows
		/// the login dialog modally. A successful dialog refreshes the user data; a cancelled or
		/// failed one restores the login button. Exceptions are only logged, so the labels can be
		/// left in the waiting state.
		/// </summary>
		private void doLogIn() {
			try {
				mLoginButton.Visible = false;
				mLoggedUser.Text = "Requesting authentication...";
				mLoggedUser.Visible = true;
				// The session is ended before the dialog opens, so cancelling the dialog leaves
				// the user logged out.
				m_Context.LogOut();
				m_Logger.Info("Call login");
				LoginForm loginForm = new LoginForm(m_Context);
				loginForm.ShowDialog();
				if (loginForm.LoggedIn) {
					updateUserData();
				}
				else {
					mLoginButton.Visible = true;
					mLoggedUser.Visible = false;
				}
				loginForm.Dispose();
			}
			catch (Exception e) {
				m_Logger.Error("doLogIn() failed.", e);
			}
		}

		/// <summary>
		/// Asks for confirmation only when an uploader exists and still has queued tasks. Otherwise
		/// it logs out at once.
		/// </summary>
		protected void prepareLogOut() {
			Commons.IDataUploader uploader = getRemoteDataUploader();
			if (uploader != null) {
				int queue = uploader.GetProcessingTasksCount();
				if (queue > 0) {
					if (MessageBox.Show("You have [" + queue + "] not uploaded files. \n" +
						"Uploading will be cancelled on logging out. \n" +
						"Do you want to logout?", "Confirmation required", MessageBoxButtons.OKCancel) == DialogResult.Cancel) {
						return;
					}
				}
			}
			doLogOut();
		}

		/// <summary>
		/// Page count comes from the number of Page elements in texts.xml. When the folder name is
		/// empty or "login", no file is read and m_FilePagesCount keeps its earlier value.
		/// </summary>
		protected void parsePrintedDocument() {
			m_BasePath = null;
			if (!string.IsNullOrWhiteSpace(m_FolderName) && !m_FolderName.ToLower().Equals("login"))
			{
				m_BasePath = m_Context.GetTempFolder() + "\\" + m_FolderName + @"\";
				mXmlDocument = new XmlDocument();
				// With the resolver cleared, Load does not fetch external DTDs or entities named
				// in the XML.
				mXmlDocument.XmlResolver = null;
				mXmlDocument.Load(m_BasePath + "texts.xml");
				m_FilePagesCount = mXmlDocument.DocumentElement.GetElementsByTagName("Page").Count;
			}
			if (m_FilePagesCount > 0) {
				// Page images are indexed from zero, so the first page is page0.png and the pager
				// shows m_ViewPageIdx + 1.
				m_PagePreviewFilePattern = m_BasePath + "page{0}.png";
				m_PagePrintFilePattern = m_BasePath + "output_page{0}.png";

				m_PageIdxNumericUpDown.Maximum = m_FilePagesCount;
				m_PageIdxNumericUpDown.Value = m_ViewPageIdx + 1;
				// The Math.Max keeps the label at "of 1" or more.
				m_TotalPagesCountLabel.Text = "of " + Math.Max(m_FilePagesCount, 1);
				if (m_FilePagesCount > 1) {
					mPagerTableLayoutPanel.Visible = true;
				}
				else {
					mPagerTableLayoutPanel.Visible = false;
					mPagerTableLayoutPanel.Height = 0;
					// For a single page, the pager row's height is moved to the preview row, so
					// the preview panel grows by the same amount before the first draw.
					float adjustment = mLeftTableLayoutPanel.RowStyles[3].Height;
					mLeftTableLayoutPanel.RowStyles[3].Height = 0;
					mLeftTableLayoutPanel.RowStyles[1].Height += adjustment;
					mLeftPreviewPanel.Height += (int)adjustment;
					mLeftTableLayoutPanel.Invalidate();
				}
				loadPreviewPage(0);
			}
			else {
				// With no pages, the form goes into configuration mode with the OK buttons
				// unlocked and a blank placeholder preview.
				mPagerTableLayoutPanel.Visible = false;
	            m_ConfigurationMode = true;

				unlockOKButtons(true);
				createEmptyPreviewPage();
		}

		}
		/// <summary>
		/// Builds a white placeholder bitmap the size of the last printed page and then runs the
		/// normal draw and pager update on it. Example: 8.5 x 11 in at 200 DPI gives 1700 x 2200
		/// pixels, with +0.5 rounding to the nearest pixel.
		/// </summary>
		private void createEmptyPreviewPage()
		{
			try
			{
				m_FileDpi = m_Context.GetLastPrintedDpi();
				SizeF printedSize = m_Context.GetLastPrintedSize();
				int imageWidth = (int)(printedSize.Width * m_FileDpi + 0.5);
				int imageHeight = (int)(printedSize.Height * m_FileDpi + 0.5);
				m_Logger.Info("m_Context.GetLastPrintedDpi() " + m_Context.GetLastPrintedDpi());
				m_Logger.Info("m_Context.GetLastPrintedSize() " + m_Context.GetLastPrintedSize());

				mFilePreviewImage = new Bitmap(imageWidth, imageHeight);
				using (Graphics g = Graphics.FromImage(mFilePreviewImage))
				{
					g.FillRectangle(Brushes.White, 0, 0, imageWidth, imageHeight);
					using (Font f = new Font("Arial", 20))
					{
						StringFormat stringFormat = new StringFormat();
						stringFormat.Alignment = StringAlignment.Center;
						stringFormat.LineAlignment = StringAlignment.Center;
						g.DrawString("Preview of\nthe document", f, Brushes.Gray, new Rectangle(0, 0, imageWidth, imageHeight), stringFormat);
					}
				}
				drawFilePagePreview();
				updatePagerState();
			}
			catch (Exception e)
			{
				m_Logger.Error("createEmptyPreviewPage() failed.", e);
				// The error is logged and also passed to emitError, so a failure here does not
				// propagate to parsePrintedDocument.
				emitError(e.ToString(), "createEmptyPreviewPage() failed");
			}
		}
		/// <summary>
		/// Any parse failure of the selected item is swallowed, and the zoom stays unchanged.
		/// </summary>
		private void onZoomComboValueChanged(object sender, EventArgs e) {
			try {
				zoom(int.Parse((string)m_ZoomComboBox.SelectedItem));
			}
			catch {
			}

		}

		/// <summary>
		/// m_IgnoreChangeZoomEvent is set while code writes the combo text, so that write does not
		/// call zoom again. Text that cannot be parsed is ignored.
		/// </summary>
		private void onZoomTextChanged(object sender, EventArgs e) {
			try {
				if (!m_IgnoreChangeZoomEvent) {
					zoom(int.Parse(m_ZoomComboBox.Text));
				}
			}
			catch {
			}

		}

		/// <summary>
		/// setCheckBox is false when the call comes from the check box's own event, so the handler
		/// does not set Checked again. Turning pan on deselects the current field row, but only on
		/// the first page.
		/// </summary>
		private void setPanMode(bool value, bool setCheckBox = true) {
			if (setCheckBox) {
				m_PanCheckBox.Checked = value;
			}
			m_PanMode = value;
			if (m_PanMode) {
				if (m_ViewPageIdx == 0 && mExtractedDataFields.CurrentRow != null && mExtractedDataFields.CurrentRow.Selected) {
					mExtractedDataFields.CurrentRow.Selected = false;
				}
				// The grab cursors are loaded from the application folder the first time pan mode
				// is turned on, and then reused.
				if (m_GrabCursor == null) {
					m_GrabCursor = new Cursor(m_Context.GetAppFolder() + @"\grab.cur");
					m_GrabbingCursor = new Cursor(m_Context.GetAppFolder() + @"\grabbing.cur");
				}
				m_FieldsSelectionPictureBox.Cursor = m_GrabCursor;
			}
			else {
				m_FieldsSelectionPictureBox.Cursor = Cursors.Default;
			}
		}

		private void onPanChanged(object sender, EventArgs e) {
			setPanMode(m_PanCheckBox.Checked, false);
		}

		/// <summary>
		/// Clearing m_SizesDefined makes the next draw measure the panel again. The forced zoom at
		/// the current value redraws even though the value has not changed.
		/// </summary>
		private void resetZoom() {
			m_ZoomEnabled = true;
			m_SizesDefined = false;
			m_PreviewVScrollBar.Visible = false;
			m_PreviewHScrollBar.Visible = false;
			zoom(m_ZoomValue, true);
		}

		/// <summary>
		/// Clamps to 100–500 percent: 650 becomes 500 and 40 becomes 100. A change, or forced,
		/// resets the pan offsets and anchor to the top-left corner, then redraws the preview, the
		/// barcode preview and the field selection. Nothing happens while zoom is disabled or no
		/// image is loaded.
		/// </summary>
		private void zoom(int value, bool forced = false) {
			if (!m_ZoomEnabled || mFilePreviewImage == null) {
				return;
			}
			try {
				if (value > 500) {
					value = 500;
				} else if (value < 100) {
					value = 100;
				}
				if (value != m_ZoomValue || forced) {
					m_PreviewAnchor = new Point(0, 0);
					m_PreviewAnchorX = m_PreviewOffsetX = 0;
					m_PreviewAnchorY = m_PreviewOffsetY = 0;
					m_ZoomValue = value;
					// The flag brackets the Text write so that onZoomTextChanged ignores it.
					m_IgnoreChangeZoomEvent = true;
					m_ZoomComboBox.Text = m_ZoomValue.ToString();
					m_IgnoreChangeZoomEvent = false;
					drawFilePagePreview(true);
					buildDocumentBarcodePreview();
					updateFieldSelection(true);
				}
			}
			catch (Exception e) {
				m_Logger.Error("zoom() failed.", e);
			}
		}

		/// <summary>
		/// Zooms only with Ctrl or Alt held. One notch (Delta 120) with 3 scroll lines gives
		/// scrollLines 3, so the zoom moves by 30 points, clamped to 100–500.
		/// </summary>
		private void onMouseWheel(object sender, MouseEventArgs e) {
			if (m_ZoomEnabled && (ModifierKeys & (Keys.Control | Keys.Alt)) != 0) {
				try {
					int scrollLines = e.Delta * SystemInformation.MouseWheelScrollLines / 120;
					if (scrollLines != 0) {
						int zoomValue = m_ZoomValue + scrollLines * 10;
						if (zoomValue < 100) {
							zoomValue = 100;
						}
						else if (zoomValue > 500) {
							zoomValue = 500;
						}
						if (zoomValue != m_ZoomValue) {
							// Each wheel step restarts a one-second timer. disableZoom runs only
							// after the wheel has been still for that long.
							if (m_ZoomTimer == null) {
								m_ZoomTimer = new Timer();
								m_ZoomTimer.Tick += m_ZoomTimer_Tick;
								m_ZoomTimer.Interval = 1000;
							}
							if (m_ZoomTimer.Enabled) {
								m_ZoomTimer.Stop();
							}
							m_ZoomTimer.Start();

							// Only the first step of a burst records the anchor: the cursor point
							// in the panel and the document point under it, both in 72-per-inch
							// units. drawFilePagePreview then keeps that document point under the
							// cursor at each step. Example: picture box Left of -300 at 150
							// preview DPI gives an offset of 144.
							if (!m_ZoomInProgress) {
								m_ZoomInProgress = true;
								showDocumentBarcodes(false);
								m_PreviewAnchor = m_PicturePanel.PointToClient(Cursor.Position);
								m_PreviewOffsetX = m_PreviewDpi != 0 ? -m_PreviewPictureBox.Left * 72 / m_PreviewDpi : 0;
								m_PreviewOffsetY = m_PreviewDpi != 0 ? -m_PreviewPictureBox.Top * 72 / m_PreviewDpi : 0;
								m_PreviewAnchorX = m_PreviewOffsetX + m_PreviewAnchor.X * 72 / m_PreviewDpi;
								m_PreviewAnchorY = m_PreviewOffsetY + m_PreviewAnchor.Y * 72 / m_PreviewDpi;
							}

							m_ZoomValue = zoomValue;
							m_IgnoreChangeZoomEvent = true;
							m_ZoomComboBox.Text = m_ZoomValue.ToString();
							m_IgnoreChangeZoomEvent = false;

							// The image is redrawn without the barcode preview and field-selection
							// updates that zoom() performs, and barcodes stay hidden during the
							// burst.
							drawFilePagePreview(true);
						}
						((HandledMouseEventArgs)e).Handled = true;
					}
				}
				catch (Exception ex) {
					m_Logger.Error("m_FieldsSelectionPictureBox_MouseWheel() failed.", ex);
				}
			}
		}

		private void m_ZoomTimer_Tick(object sender, EventArgs e) {
			disableZoom();
		}

		/// <summary>
		/// Keeps the offsets in 72-per-inch units in step with the scroll bars and moves the
		/// picture box by the scroll values in pixels, without redrawing the bitmap.
		/// </summary>
		private void onPreviewScroll(object sender, ScrollEventArgs e) {
			m_PreviewOffsetX = m_PreviewHScrollBar.Value * 72 / m_PreviewDpi;
			m_PreviewOffsetY = m_PreviewVScrollBar.Value * 72 / m_PreviewDpi;
			m_PreviewPictureBox.Left = -m_PreviewHScrollBar.Value;
			m_PreviewPictureBox.Top = -m_PreviewVScrollBar.Value;
		}
		/// <summary>
		/// Returns a copy with the page shrunk uniformly and centred inside the printer margins.
		/// The margin is computed as margin × DPI / 100. Example: margin 25 at 200 DPI is 50 px;
		/// for 1700 x 2200 the scale is min(1600/1700, 2100/2200) ≈ 0.941, giving 1600 x 2071
		/// centred at (50, 65). Returns null when both margins are zero or less.
		/// </summary>
		private Image fitImageToPrinter(Image srcImage) {
			if (mFilePrinterMarginX > 0 || mFilePrinterMarginY > 0) {
				int marginX = (int)(mFilePrinterMarginX * m_FileDpi / 100.0f + 0.5f);
				int marginY = (int)(mFilePrinterMarginY * m_FileDpi / 100.0f + 0.5f);

				float scale = Math.Min((float)(srcImage.Width - 2.0f * marginX) / (float)srcImage.Width, (float)(srcImage.Height - 2.0f * marginY) / (float)srcImage.Height);
				int printWidth = (int)(srcImage.Width * scale + 0.5f);
				int printHeight = (int)(srcImage.Height * scale + 0.5f); 
				// The clone gives an image of the same size and format to draw on. It is cleared
				// to white before the scaled source is drawn into it.
				Image adjustedImage = (Image)srcImage.Clone();

				using (Graphics g = Graphics.FromImage(adjustedImage))
				{
					g.Clear(Color.White);
					Rectangle source = new Rectangle(0, 0, srcImage.Width, srcImage.Height);
					marginX = (int)((float)(srcImage.Width - printWidth) / 2.0f + 0.5f);
					marginY = (int)((float)(srcImage.Height - printHeight) / 2.0f + 0.5f);
					Rectangle destiny = new Rectangle(marginX, marginY, printWidth, printHeight);
					g.DrawImage(srcImage, destiny, source, GraphicsUnit.Pixel);
				}
				return adjustedImage;
			}
			return null;
		}
		private bool m_TopCentered;
		/// <summary>
		/// Scales the current page into the preview panel and lays out everything around it. It
		/// does nothing in background mode. The fit scale is measured once per reset; after that,
		/// zoom multiplies it. At 100% or less, the whole page is shown without scroll bars. Above
		/// 100%, the panel is limited to the free area, and scroll bars appear only on the axis
		/// that overflows.
		/// </summary>
		protected void drawFilePagePreview(bool redraw = false) {
			if (BackgroundMode) {
				return;
			}
			int imageWidth = mFilePreviewImage.Width;
			int imageHeight = mFilePreviewImage.Height;
			int pictureBoxWidth = imageWidth;
			int pictureBoxHeight = imageHeight;
			int panelWidth = 0;
			int panelHeight = 0;

			bool scrollsVisible = m_ZoomValue > 100;
			bool topCentered = m_TopCentered && !scrollsVisible;
			bool horzVisible = false;
			bool vertVisible = false;

			// First the page is fitted under the bottom button. If the fitted height misses the
			// available height by more than 5 px, the width is the limit, so the top button space
			// is also taken off and the picture is centred vertically. Example: w 760, h 580 and a
			// 1700 x 2200 page give scale min(0.447, 0.264), so the picture is 448 x 580.
			if (!m_SizesDefined) {
				topCentered = false;
				int w = mLeftPreviewPanel.Width - mBarcodeSideLeftButton.Width - mBarcodeSideRightButton.Width - 2;
				int h = mLeftPreviewPanel.Height - mBarcodeSideBottomButton.Height;
				m_PictureScale = Math.Min((float)w / (float)imageWidth, (float)h / (float)imageHeight);
				m_PictureSize = new Size((int)(imageWidth * m_PictureScale + 0.5f), (int)(imageHeight * m_PictureScale + 0.5f));
				if (Math.Abs(m_PictureSize.Height - h) > 5) {
					h = mLeftPreviewPanel.Height - mBarcodeSideTopButton.Height - mBarcodeSideBottomButton.Height;
					m_PictureScale = Math.Min((float)w / (float)imageWidth, (float)h / (float)imageHeight);
					m_PictureSize = new Size((int)(imageWidth * m_PictureScale + 0.5f), (int)(imageHeight * m_PictureScale + 0.5f));
					topCentered = true;
				}
				// A second scale leaves room for both scroll bars. It is used once zoom exceeds
				// 100%.
				m_PictureWithScrollScale = Math.Min((float)(w - m_PreviewVScrollBar.Width) / (float)imageWidth, (float)(h - m_PreviewHScrollBar.Height) / (float)imageHeight);
				m_PictureWithScrollSize = new Size(m_PictureSize.Width - m_PreviewVScrollBar.Width, m_PictureSize.Height - m_PreviewHScrollBar.Height);
				m_TopCentered = topCentered;
				m_SizesDefined = true;
			}
			m_PictureSize = new Size((int)(imageWidth * m_PictureScale + 0.5f), (int)(imageHeight * m_PictureScale + 0.5f));
			if (!scrollsVisible) {
				m_PreviewVScrollBar.Visible = false;
				m_PreviewHScrollBar.Visible = false;
			} 

			// Define picture panel size
			if (scrollsVisible) {
				int w = mLeftPreviewPanel.Width - mBarcodeSideLeftButton.Width - mBarcodeSideRightButton.Width - 2 - m_PreviewVScrollBar.Width;
				int h = mLeftPreviewPanel.Height - mBarcodeSideBottomButton.Height - m_PreviewHScrollBar.Height;
				float zoom = (float)m_ZoomValue / 100f;
				// Preview DPI is file DPI × fit scale × zoom. Example: 200 × 0.25 × 2.0 = 100 DPI,
				// which drives every pixel size and offset below.
				m_PreviewDpi = m_FileDpi * m_PictureWithScrollScale * zoom;
				if (m_PictureWithScrollSize.Width * zoom <= w) {
					panelWidth = (int)(m_PictureWithScrollSize.Width * zoom);
				}
				else {
					panelWidth = w;
					horzVisible = true;
				}
				if (m_PictureWithScrollSize.Height * zoom <= h) {
					panelHeight = (int)(m_PictureWithScrollSize.Height * zoom);
				}
				else {
					panelHeight = h;
					vertVisible = true;
				}
			}
			else {
				m_PreviewDpi = m_FileDpi * m_PictureScale;
				panelWidth = m_PictureSize.Width;
				panelHeight = m_PictureSize.Height;
			}
			m_PicturePanel.Width = panelWidth;
			m_PicturePanel.Height = panelHeight;

			int newWidth = (int)(imageWidth * m_PreviewDpi / m_FileDpi + 0.5f);
			int newHeight = (int)(imageHeight * m_PreviewDpi / m_FileDpi + 0.5f);

			m_Logger.Info("imageWidth=" + imageWidth + " imageHeight=" + imageHeight + " m_PreviewDpi=" + m_PreviewDpi + " m_PictureScale=" + m_PictureScale
				+ " scrollsVisible=" + scrollsVisible);
			// During a wheel burst, the offset is chosen so that the anchored document point lands
			// back under the cursor at the new DPI.
			if (m_ZoomInProgress)
			{
				int offsetX = (int)(m_PreviewAnchorX * m_PreviewDpi / 72 + 0.5f);
				int offsetY = (int)(m_PreviewAnchorY * m_PreviewDpi / 72 + 0.5f);
				int deltaX = offsetX - m_PreviewAnchor.X;
				int deltaY = offsetY - m_PreviewAnchor.Y;
				m_PreviewOffsetX = deltaX * 72 / m_PreviewDpi;
				m_PreviewOffsetY = deltaY * 72 / m_PreviewDpi;
			}
			int horzOffset = (int)(m_PreviewOffsetX * m_PreviewDpi / 72 + 0.5f);
			int vertOffset = (int)(m_PreviewOffsetY * m_PreviewDpi / 72 + 0.5f);
			// Offsets are clamped so that the view never leaves the bitmap. Example: bitmap width
			// 1000, panel 700, offset 400 is cut to 300. A negative offset also resets the anchor
			// on that axis.
			if (horzOffset < 0) { horzOffset = 0; m_PreviewAnchorX = m_PreviewOffsetX = 0; m_PreviewAnchor.X = 0; } else if (horzOffset + panelWidth > newWidth) { horzOffset = newWidth - panelWidth; m_PreviewOffsetX = horzOffset * 72 / m_PreviewDpi; }
			if (vertOffset < 0) { vertOffset = 0; m_PreviewAnchorY = m_PreviewOffsetY = 0; m_PreviewAnchor.Y = 0; } else if (vertOffset + panelHeight > newHeight) { vertOffset = newHeight - panelHeight; m_PreviewOffsetY = vertOffset * 72 / m_PreviewDpi; }
			// On redraw, the old bitmap is disposed and cleared, so a new one of the new size is
			// built below.
			if (redraw && m_PreviewPictureBox.Image != null) {
				m_PreviewPictureBox.Image.Dispose();
				m_PreviewPictureBox.Image = null; // To force cloned image generation
			}
			if (m_PreviewPictureBox.Image == null) {
				int marginX = (int)(mFilePrinterMarginX * m_PreviewDpi / 100.0f + 0.5f);
				int marginY = (int)(mFilePrinterMarginY * m_PreviewDpi / 100.0f + 0.5f);

				Bitmap previewImage = new Bitmap(newWidth, newHeight, PixelFormat.Format32bppPArgb);
				using (Graphics g = Graphics.FromImage(previewImage))
				{
					// During a wheel burst, only the visible window of the source page is scaled
					// into place. The rest of the new bitmap stays transparent, which keeps each
					// step fast.
					if (m_ZoomInProgress)
					{
						int offsetX = (int)(m_PreviewOffsetX * m_FileDpi / 72 + 0.5f);
						int offsetY = (int)(m_PreviewOffsetY * m_FileDpi / 72 + 0.5f);
						int srcWidth = (int)(panelWidth * m_FileDpi / m_PreviewDpi + 0.5);
						int srcHeight = (int)(panelHeight * m_FileDpi / m_PreviewDpi + 0.5);

						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
						g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
						g.DrawImage(mFilePreviewImage, new Rectangle(horzOffset, vertOffset, panelWidth, panelHeight), offsetX, offsetY, srcWidth, srcHeight, GraphicsUnit.Pixel);
					}
					else
					{
						g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighSpeed;
						g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Bilinear;
						g.DrawImage(mFilePreviewImage, new Rectangle(0, 0, newWidth, newHeight), 0, 0, imageWidth, imageHeight, GraphicsUnit.Pixel);
					}
					// Half-transparent gray bands shade the top, left, bottom and right printer
					// margins. The bottom and right bands are 2 px wider.
					using (SolidBrush grayBrush = new SolidBrush(Color.FromArgb(128, Color.LightGray)))
					{
						g.FillRectangle(grayBrush, new Rectangle(0, 0, newWidth, marginY));
						g.FillRectangle(grayBrush, new Rectangle(0, marginY, marginX, newHeight - 2 * marginY - 2));
						g.FillRectangle(grayBrush, new Rectangle(0, newHeight - marginY - 2, newWidth, marginY + 2));
						g.FillRectangle(grayBrush, new Rectangle(newWidth - marginX - 2, marginY, marginX + 2, newHeight - 2 * marginY - 2));
					}
				}
				m_PreviewPictureBox.Image = previewImage;
				m_PreviewPictureBox.Width = newWidth;
				m_PreviewPictureBox.Height = newHeight;
			}
			// Scroll maxima equal the zoomed bitmap size and LargeChange equals the panel size, so
			// a thumb at its end shows the last panel-width of the page.
			if (scrollsVisible) {
				float scale = (float)imageWidth * m_PreviewDpi / m_FileDpi;
				m_PreviewHScrollBar.Maximum = (int)(scale + 0.5f);
				m_PreviewHScrollBar.LargeChange = panelWidth;
				scale = (float)imageHeight * m_PreviewDpi / m_FileDpi;
				m_PreviewVScrollBar.Maximum = (int)(scale + 0.5f);
				m_PreviewVScrollBar.LargeChange = panelHeight;
				m_PreviewHScrollBar.Value = horzOffset;
				m_PreviewVScrollBar.Value = vertOffset;
			}
			m_PreviewPictureBox.Left = -horzOffset;
			m_PreviewPictureBox.Top = -vertOffset;
			m_PreviewPictureBox.Refresh();

			// Define size to show preview
			pictureBoxWidth = panelWidth;
			pictureBoxHeight = panelHeight;
			if (scrollsVisible) {
				pictureBoxWidth += m_PreviewVScrollBar.Width;
				pictureBoxHeight += m_PreviewHScrollBar.Height;
			}

			// The panel is centred horizontally, with room for the vertical scroll bar when
			// scrolling. It is centred vertically only in the width-limited case.
			m_PicturePanel.Left = (mLeftPreviewPanel.Width - pictureBoxWidth) / 2;
			m_PicturePanel.Top = topCentered ? (mLeftPreviewPanel.Height - pictureBoxHeight) / 2 : 0;
			if (scrollsVisible) {
				m_PreviewHScrollBar.Left = m_PicturePanel.Left;
				m_PreviewHScrollBar.Top = m_PicturePanel.Bottom;
				m_PreviewHScrollBar.Width = m_PicturePanel.Width;
				m_PreviewVScrollBar.Left = m_PicturePanel.Right;
				m_PreviewVScrollBar.Top = m_PicturePanel.Top;
				m_PreviewVScrollBar.Height = m_PicturePanel.Height;
				if (m_PreviewVScrollBar.Visible != vertVisible) {
					m_PreviewVScrollBar.Visible = vertVisible;
					m_PreviewVScrollBar.Refresh();
				}
				if (m_PreviewHScrollBar.Visible != horzVisible) {
					m_PreviewHScrollBar.Visible = horzVisible;
					m_PreviewHScrollBar.Refresh();
				}
			}
			m_FieldsSelectionPictureBox.Width = m_PreviewPictureBox.Width;
			m_FieldsSelectionPictureBox.Height = m_PreviewPictureBox.Height;
			m_FieldsSelectionPictureBox.Left = 0;
			m_FieldsSelectionPictureBox.Top = 0;
			// The selection layer is a same-size clone of the preview cleared to transparent, so
			// field highlights can be drawn over the page without touching it.
			Image oldSelectionImage = m_FieldsSelectionPictureBox.Image;
			m_FieldsSelectionPictureBox.Image = (Image)m_PreviewPictureBox.Image.Clone();
			if (oldSelectionImage != null) {
				oldSelectionImage.Dispose();
			}
			using (Graphics g = Graphics.FromImage(m_FieldsSelectionPictureBox.Image)) {
				g.Clear(Color.Transparent);
			}
			mBarcodeSideLeftButton.Left = m_PicturePanel.Left - mBarcodeSideLeftButton.Width - 1;
			mBarcodeSideLeftButton.Top = m_PicturePanel.Top + (pictureBoxHeight - mBarcodeSideLeftButton.Height) / 2;
			// When the picture is centred vertically, the top barcode button sits just above the
			// picture. Otherwise the alternate top button is placed at the bottom of the title
			// panel.
			if (topCentered) {
				mBarcodeSideTopButton.Visible = true;
				mBarcodeSideTopButton1.Visible = false;
				mBarcodeSideTopButton.Top = m_PicturePanel.Top - mBarcodeSideTopButton.Height - 1;
				mBarcodeSideTopButton.Left = m_PicturePanel.Left + (pictureBoxWidth - mBarcodeSideTopButton.Width) / 2;
			} else {
				mBarcodeSideTopButton.Visible = false;
				mBarcodeSideTopButton1.Visible = true;
				mBarcodeSideTopButton1.Top = mLeftTopTitlePanel.Bottom - mBarcodeSideTopButton1.Height - 1;
				mBarcodeSideTopButton1.Left = mLeftTopTitlePanel.Left + (mLeftTopTitlePanel.Width - mBarcodeSideTopButton.Width) / 2;
			}
			mBarcodeSideBottomButton.Top = m_PicturePanel.Top + pictureBoxHeight + 1;
			mBarcodeSideBottomButton.Left = m_PicturePanel.Left + (pictureBoxWidth - mBarcodeSideBottomButton.Width) / 2;
			mBarcodeSideRightButton.Left = m_PicturePanel.Left + pictureBoxWidth + 2;
			mBarcodeSideRightButton.Top = m_PicturePanel.Top + (pictureBoxHeight - mBarcodeSideRightButton.Height) / 2;
		}
		/// <summary>
		/// Loads page no from disk only when no image is loaded or reload is set. On a reload, the
		/// old image is disposed first. The file DPI is the larger of the two resolutions, and the
		/// printed size in inches is saved to the context for createEmptyPreviewPage. Errors are
		/// logged and passed to emitError.
		/// </summary>
		private void loadPreviewPage(int no, bool reload=false) {
			try {
				if (mFilePreviewImage == null || reload) {
					string pageFileName = string.Format(m_PagePreviewFilePattern, no);
					m_Logger.Info("loadPreviewPage pageFileName " + pageFileName);
					if (mOriginalFilePreviewImage != null) {
						mOriginalFilePreviewImage.Dispose();
					}
					mOriginalFilePreviewImage = null;
					if (mFilePreviewImage != null) {
						mFilePreviewImage.Dispose();
						mFilePreviewImage = null;
					}
					mFilePreviewImage = Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(pageFileName)));
					m_FileDpi = Math.Max(mFilePreviewImage.HorizontalResolution, mFilePreviewImage.VerticalResolution);
					m_Context.SetLastPrintedDpi(m_FileDpi);
					// When fitting to the printer is on and a margin exists, the adjusted copy
					// becomes the working image and the loaded file is kept as
					// mOriginalFilePreviewImage.
					if (mFilePreviewImage != null && m_Context.GetFitImageToPrinter())
					{
						Image adjustedImage = fitImageToPrinter(mFilePreviewImage);
						if (adjustedImage != null)
						{
							mOriginalFilePreviewImage = mFilePreviewImage;
							mFilePreviewImage = adjustedImage;
						}
					}
				}
				m_ZoomEnabled = true;
				m_Logger.Info("loadPreviewPage m_FileDpi " + m_FileDpi);
				m_Logger.Info("loadPreviewPage m_Context.GetLastPrintedDpi() "+ m_Context.GetLastPrintedDpi());
				m_Context.SetLastPrintedSize(new SizeF(mFilePreviewImage.Width / mFilePreviewImage.HorizontalResolution, mFilePreviewImage.Height / mFilePreviewImage.VerticalResolution));
				m_Logger.Info("loadPreviewPage m_Context.GetLastPrintedSize() " + m_Context.GetLastPrintedSize());

				m_ViewPageIdx = no;
				drawFilePagePreview(reload);
				updatePagerState();
				if (mExtractedDataFields.CurrentRow != null) {
					mExtractedDataFields.CurrentRow.Selected = false;
				}
			}
			catch (Exception e) {
				m_Logger.Error("loadPreviewPage failed", e);
				emitError(e.ToString(), "loadPreviewPage failed");
			}
		}

		/// <summary>
		/// ValueChanged is unsubscribed while Value is set, so the update does not start another
		/// page load. Only one end button is disabled: with a single page, only First is disabled.
		/// </summary>
		private void updatePagerState() {
			m_GoToFirstPageButton.Enabled = true;
			m_GoToLastPageButton.Enabled = true;

			m_PageIdxNumericUpDown.ValueChanged -= onPageIdxNumericUpDownValueChanged;
			m_PageIdxNumericUpDown.Value = m_ViewPageIdx + 1;
			m_PageIdxNumericUpDown.ValueChanged += onPageIdxNumericUpDownValueChanged;
			if (m_ViewPageIdx == 0) {
				m_GoToFirstPageButton.Enabled = false;
			} else if (m_ViewPageIdx == (m_FilePagesCount - 1)) {
				m_GoToLastPageButton.Enabled = false;
			}
		}
		/// <summary>
		/// The box is 1-based and the page index is 0-based. Choosing the page already shown does
		/// nothing.
		/// </summary>
		private void onPageIdxNumericUpDownValueChanged(object sender, EventArgs e) {
			if (m_ViewPageIdx != (int)m_PageIdxNumericUpDown.Value - 1) {
				loadPreviewPage((int)m_PageIdxNumericUpDown.Value - 1, true);
			}
		}

		/// <summary>
		/// F8 asks for confirmation only when custom values exist, then clears them. Each tagged
		/// row is reset to its resolved value, or to empty when nothing resolves, and gets its name
		/// cell's colour back; column 3 is unchecked on every row. The barcode, printer and
		/// shared-label previews and the field selection are then rebuilt.
		/// </summary>
		protected override void OnKeyDown(KeyEventArgs e) {
			base.OnKeyDown(e);
			if (e.KeyCode == Keys.F8) {
				if (m_Resolver != null && (m_Resolver.HasCustomValuesDefined() || m_Resolver.HasCustomValuesOcrDefined())
					&& DialogResult.Yes == MessageBox.Show("Do you really want to delete all the custom values defined ?",
					"ZenvoRio", MessageBoxButtons.YesNo, MessageBoxIcon.Question)) {
					m_Resolver.ClearCustomValues();
					for (int i = 0; i < mExtractedDataFields.Rows.Count; i++) {
						string textName = (string)mExtractedDataFields.Rows[i].Cells[0].Tag;
						if (!string.IsNullOrWhiteSpace(textName)) {
							string val = "";
							if (m_Resolver.GetResolvedPrintedText(textName) != null) {
								val = m_Resolver.GetResolvedValue(textName);
							}
							mExtractedDataFields.Rows[i].Cells[1].Value = val;
							mExtractedDataFields.Rows[i].Cells[1].Style.ForeColor = mExtractedDataFields.Rows[i].Cells[0].Style.ForeColor;
						}
						(mExtractedDataFields.Rows[i].Cells[3] as DataGridViewCheckBoxCell).Value = false;
					}
					buildDocumentBarcodePreview();
					if (m_PrintBarcodeToCheckBox.Checked) {
						buildBarcodePrinterPreview();
					}
					if (m_PrintSharedLabelToCheckBox.Checked) {
						buildSharedLabelPrinterPreview();
					}
					updateFieldSelection(false);
				}
			}
			else if (e.KeyCode == Keys.Oemplus || e.KeyCode== Keys.OemMinus || e.KeyCode== Keys.Add || e.KeyCode== Keys.Subtract) {
				// Ctrl+Alt with plus or minus changes the zoom by 30 points, and zoom() clamps the
				// result to 100–500.
				if ((e.Modifiers & Keys.Alt)!=0 && (e.Modifiers & Keys.Control)!=0) {
					zoom(m_ZoomValue + ((e.KeyCode == Keys.Oemplus || e.KeyCode == Keys.Add) ? 30 : -30));
				}

			}
		}

		/// <summary>
		/// Returns the downloaded bytes, or null after logging any download failure.
		/// </summary>
		private byte[] downloadLogo(string url) {
			try {
				using (System.Net.WebClient webClient = new System.Net.WebClient()) {
					return webClient.DownloadData(url);
				}
			}
			catch (Exception e) {
				m_Logger.Error("Logo downloading failed.", e);
			}
			return null;
		}

    }
}
