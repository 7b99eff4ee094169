/*
 * Document barcodes and QR code on the page, the label template selectors and the printer label
 * preview. Positions on the page are kept in inches from the page's top-left corner (sendPdf
 * multiplies them by 72), the overlay picture boxes (children of the selection layer, which lies
 * on the page at (0, 0)) show the stamps at the preview DPI, and
 * prepareFiles stamps them into output_page<N>.png at the page's own DPI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

using Commons;
using PrintProcessor.Templates;

namespace PrintProcessor
{
    public partial class ResizableForm : Form
    {
        /// <summary>
        /// Shows the stored document barcode options, loads the local document templates and,
        /// when labels are printed, the label templates; the overlays appear once a document is
        /// resolved.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            string qrCodeTemplateId = m_Context.GetQRCodeTemplateId() ?? (string)m_SmallQRCodeRadioButton.Tag;
            foreach (RadioButton radioButton in new RadioButton[] { m_SmallQRCodeRadioButton, m_MediumQRCodeRadioButton, m_LargeQRCodeRadioButton })
            {
                radioButton.Checked = (string)radioButton.Tag == qrCodeTemplateId;
            }

            string textPosition = ((SidePosition)m_Context.GetFirstDocumentBarcodeSidePosition()).ToString().ToLower();
            foreach (RadioButton radioButton in new RadioButton[] { mBarcodeLabelPlacementLeftRadioButton, mBarcodeLabelPlacementTopRadioButton,
                mBarcodeLabelPlacementRightRadioButton, mBarcodeLabelPlacementBottomRadioButton, mBarcodeLabelNoneRadioButton })
            {
                radioButton.Checked = (string)radioButton.Tag == textPosition;
            }

            mDisableFirstBarcodeCheckBox.Checked = !mFirstDocumentBarcodeEnabled;
            showDocumentBarcodes(false);

            mDocumentTemplatesManager.LoadLocalTemplates();
            if (m_PrintBarcodeToCheckBox.Checked || m_PrintSharedLabelToCheckBox.Checked)
            {
                checkForLatestBarcodeTemplate();
            }
        }

        protected Bitmap createDocumentQRCodeBitmap(Dictionary<string, string> fields, float dpi, bool preview)
        {
            List<QRCodeDocumentTemplate> templates = mDocumentTemplatesManager.GetQRCodeDocumentTemplates();
            if (templates == null)
            {
                return null;
            }

            string templateId = m_Context.GetQRCodeTemplateId();
            QRCodeDocumentTemplate template = templates.Find(t => t.Id == templateId) ?? templates[0];

            // the large (shared) QR code carries the comment e-mail of the shipment
            fields["comment_email"] = m_CommentEMail;

            return template.BuildBitmap(fields, dpi);
        }

        protected Bitmap createDocumentBarcodeBitmap(bool first, Dictionary<string, string> fields, float dpi)
        {
            DocumentLabelTemplate template = first ? mDocumentTemplatesManager.GetFirstDocumentLabelTemplate() : mDocumentTemplatesManager.GetSecondDocumentLabelTemplate();
            SidePosition textPosition = (SidePosition)(first ? m_Context.GetFirstDocumentBarcodeSidePosition() : m_Context.GetSecondDocumentBarcodeSidePosition());

            Bitmap bitmap = template.BuildBitmap(fields, dpi, textPosition);
            bitmap.RotateFlip(first ? m_Context.GetLastBarcodeOrientation() : m_Context.GetSecondDocumentBarcodeOrientation());

            return bitmap;
        }

        protected void buildDocumentBarcodePreview()
        {
            try
            {
                if (m_Resolver == null || BackgroundMode)
                {
                    return;
                }

                Dictionary<string, string> fields = getExtractedFieldValues();

                placeDocumentBarcode(m_QRCodePictureBox, createDocumentQRCodeBitmap(fields, m_FileDpi, true), mQRCodePosition);
                placeDocumentBarcode(m_BarcodePictureBox, createDocumentBarcodeBitmap(true, fields, m_FileDpi), mFirstDocumentBarcodePosition);
                placeDocumentBarcode(mSecondDocumentBarcodePictureBox, createDocumentBarcodeBitmap(false, fields, m_FileDpi), mSecondDocumentBarcodePosition);
            }
            catch (Exception ex)
            {
                m_Logger.Error("buildDocumentBarcodePreview() failed.", ex);
            }
        }

        // The bitmap is built at the file DPI and shown stretched to the preview DPI, so the overlay
        // is the stamp as it lands in the output files.
        private void placeDocumentBarcode(PictureBox box, Bitmap bitmap, PointF position)
        {
            if (box.Image != null)
            {
                box.Image.Dispose();
            }
            box.Image = bitmap;

            if (bitmap != null)
            {
                box.SizeMode = PictureBoxSizeMode.StretchImage;
                box.Width = (int)(bitmap.Width * m_PreviewDpi / m_FileDpi + 0.5f);
                box.Height = (int)(bitmap.Height * m_PreviewDpi / m_FileDpi + 0.5f);
                box.Left = (int)(position.X * m_PreviewDpi + 0.5f);
                box.Top = (int)(position.Y * m_PreviewDpi + 0.5f);
            }
        }

        protected void updateBarcodePreview()
        {
            buildDocumentBarcodePreview();
        }

        protected void showDocumentBarcodes(bool show)
        {
            m_QRCodePictureBox.Visible = show;
            m_BarcodePictureBox.Visible = show && mFirstDocumentBarcodeEnabled;
            mSecondDocumentBarcodePictureBox.Visible = show && mSecondDocumentBarcodeEnabled;

            mBarcodeSideTopButton.Enabled = show && mFirstDocumentBarcodeEnabled;
            mBarcodeSideTopButton1.Enabled = show && mFirstDocumentBarcodeEnabled;
            mBarcodeSideLeftButton.Enabled = show && mFirstDocumentBarcodeEnabled;
            mBarcodeSideRightButton.Enabled = show && mFirstDocumentBarcodeEnabled;
            mBarcodeSideBottomButton.Enabled = show && mFirstDocumentBarcodeEnabled;
        }

        // Left and right turn the first barcode along that edge; it is centred on the side, inside
        // the printer margins.
        private void BarcodeSideButton_Click(object sender, EventArgs e)
        {
            try
            {
                SidePosition side = (SidePosition)Enum.Parse(typeof(SidePosition), (string)((Button)sender).Tag);

                m_Context.SetLastBarcodeOrientation(side == SidePosition.Left ? RotateFlipType.Rotate270FlipNone :
                    side == SidePosition.Right ? RotateFlipType.Rotate90FlipNone : RotateFlipType.RotateNoneFlipNone);

                SizeF size;
                using (Bitmap bitmap = createDocumentBarcodeBitmap(true, getExtractedFieldValues(), m_FileDpi))
                {
                    size = new SizeF(bitmap.Width / m_FileDpi, bitmap.Height / m_FileDpi);
                }

                float pageWidth = mFilePreviewImage.Width / m_FileDpi;
                float pageHeight = mFilePreviewImage.Height / m_FileDpi;
                float marginX = mFilePrinterMarginX / 100.0f;
                float marginY = mFilePrinterMarginY / 100.0f;

                PointF position = mFirstDocumentBarcodePosition;
                switch (side)
                {
                    case SidePosition.Top:
                        position = new PointF((pageWidth - size.Width) / 2, marginY);
                        break;
                    case SidePosition.Bottom:
                        position = new PointF((pageWidth - size.Width) / 2, pageHeight - size.Height - marginY);
                        break;
                    case SidePosition.Left:
                        position = new PointF(marginX, (pageHeight - size.Height) / 2);
                        break;
                    case SidePosition.Right:
                        position = new PointF(pageWidth - size.Width - marginX, (pageHeight - size.Height) / 2);
                        break;
                }

                mFirstDocumentBarcodePosition = position;
                m_Context.SetLastBarcodePosition(position);
                m_Logger.Info("First document barcode moved to " + side + " " + position);

                buildDocumentBarcodePreview();
            }
            catch (Exception ex)
            {
                m_Logger.Error("BarcodeSideButton_Click() failed.", ex);
            }
        }

        // Dragging: the overlay follows the mouse while the button is down (the box keeps the
        // capture), and the position is stored when it is released.
        private void onBarcodePictureBoxMouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            PictureBox box = (PictureBox)sender;
            Point grab = e.Location;
            MouseEventHandler onMove = null;
            MouseEventHandler onUp = null;

            onMove = (s, me) =>
            {
                box.Left += me.X - grab.X;
                box.Top += me.Y - grab.Y;
            };
            onUp = (s, me) =>
            {
                box.MouseMove -= onMove;
                box.MouseUp -= onUp;

                PointF position = new PointF(box.Left / m_PreviewDpi, box.Top / m_PreviewDpi);
                m_Logger.Info((string)box.Tag + " moved to " + position);

                switch ((string)box.Tag)
                {
                    case "QRCode":
                        mQRCodePosition = position;
                        m_Context.SetQRCodePosition(position);
                        break;
                    case "firstDocumentBarcode":
                        mFirstDocumentBarcodePosition = position;
                        m_Context.SetLastBarcodePosition(position);
                        break;
                    case "secondDocumentBarcode":
                        mSecondDocumentBarcodePosition = position;
                        m_Context.SetSecondDocumentBarcodePosition(position);
                        break;
                }
            };

            box.MouseMove += onMove;
            box.MouseUp += onUp;
        }

        // Click and KeyPress of the "Text around barcode position" radio buttons (Tags left, top,
        // right, bottom, none)
        private void onBarcodeLabelPlacementChanged(object sender, EventArgs e)
        {
            SidePosition side = (SidePosition)Enum.Parse(typeof(SidePosition), (string)((Control)sender).Tag, true);
            m_Context.SetFirstDocumentBarcodeSidePosition((int)side);
            buildDocumentBarcodePreview();
        }

        private void onQRCodeTemplateChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (radioButton.Checked)
            {
                m_Context.SetQRCodeTemplateId((string)radioButton.Tag);
                buildDocumentBarcodePreview();
            }
        }

        private void onDisableFirstDocumentBarcodeCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            mFirstDocumentBarcodeEnabled = !mDisableFirstBarcodeCheckBox.Checked;
            m_Context.SetDisableFirstDocumentBarcode(mDisableFirstBarcodeCheckBox.Checked);
            showDocumentBarcodes(m_QRCodePictureBox.Visible);
        }

        // The selection layer covers the preview box and handles the mouse (onSelectionPictureBox*).
        private void onPreviewPictureBoxClick(object sender, EventArgs e)
        {
        }

        private void onPreviewPictureBoxMouseMove(object sender, MouseEventArgs e)
        {
        }

        private void onPreviewPictureBoxMouseUp(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Counterpart of buildSharedLabelPrinterPreview for the selected barcode label template.
        /// A rotated template is built on the swapped printable area and turned when printed.
        /// </summary>
        protected void buildBarcodePrinterPreview()
        {
            try
            {
                if ((m_ConfigurationMode || mExtractedDataFields.Visible) && mBarcodeTemplateSelector.SelectedItem != null)
                {
                    if (mBarcodePrinterBitmap != null)
                    {
                        mBarcodePrinterBitmap.Dispose();
                        mBarcodePrinterBitmap = null;
                    }
                    if (mBarcodePreviewBitmap != null)
                    {
                        if (mBarcodePreviewPictureBox.Image == mBarcodePreviewBitmap)
                        {
                            mBarcodePreviewPictureBox.Image = null;
                        }
                        mBarcodePreviewBitmap.Dispose();
                        mBarcodePreviewBitmap = null;
                    }

                    SizeF labelSize;
                    if (mIsBarcodeTemplateRotated)
                    {
                        labelSize = new SizeF(mBarcodePrinterPrintableArea.Height * 72 / 100, mBarcodePrinterPrintableArea.Width * 72 / 100);
                    }
                    else
                    {
                        labelSize = new SizeF(mBarcodePrinterPrintableArea.Width * 72 / 100, mBarcodePrinterPrintableArea.Height * 72 / 100);
                    }
                    m_Logger.Info("buildBarcodePrinterPreview size " + labelSize + " resolution " + mBarcodePrinterResolution);

                    PrinterLabelTemplate template = ((BarcodeTemplatesListItem)mBarcodeTemplateSelector.SelectedItem).Template;
                    mBarcodePrinterBitmap = template.BuildBitmap(getExtractedFieldValues(), labelSize, mBarcodePrinterResolution, mBarcodeTemplate_DrawSecondBarcode);

                    if (!BackgroundMode)
                    {
                        float scale = Math.Min(1.0f, Math.Min((float)(mRightBarcodePreviewPanel.Width - 1) / mBarcodePrinterBitmap.Width, (float)(mRightBarcodePreviewPanel.Height - 1) / mBarcodePrinterBitmap.Height));
                        int width = Math.Max(3, (int)(mBarcodePrinterBitmap.Width * scale + 0.5f));
                        int height = Math.Max(3, (int)(mBarcodePrinterBitmap.Height * scale + 0.5f));

                        mBarcodePreviewBitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
                        using (Graphics previewGraphics = Graphics.FromImage(mBarcodePreviewBitmap))
                        {
                            previewGraphics.Clear(Color.White);
                            previewGraphics.DrawImage(mBarcodePrinterBitmap, new Rectangle(1, 1, width - 2, height - 2), 0, 0, mBarcodePrinterBitmap.Width, mBarcodePrinterBitmap.Height, GraphicsUnit.Pixel);
                            previewGraphics.DrawRectangle(Pens.DarkGreen, 0, 0, width - 1, height - 1);
                        }

                        updateLabelPreview();
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("buildBarcodePrinterPreview() failed.", ex);
            }
        }

        // Mono leaves PageSettings.PrintableArea empty; the paper less the hard margins is that area.
        private static RectangleF getPrintableArea(PageSettings settings)
        {
            if (settings.PrintableArea.IsEmpty)
            {
                return new RectangleF(settings.HardMarginX, settings.HardMarginY, settings.PaperSize.Width - 2 * settings.HardMarginX, settings.PaperSize.Height - 2 * settings.HardMarginY);
            }
            return settings.PrintableArea;
        }

        /// <summary>
        /// Fills the barcode template selector from the loaded label templates and selects the
        /// stored choice (id, else name), else the template nearest to the label size in mm.
        /// </summary>
        protected void updateBarcodeTemplateSelector()
        {
            mBarcodeTemplateSelector.SelectedIndexChanged -= onBarcodeTemplateSelectorChanged;
            mBarcodeTemplateSelector.Items.Clear();

            List<PrinterLabelTemplate> templates = mDocumentTemplatesManager.GetPrinterLabelTemplates();
            if (templates != null)
            {
                foreach (PrinterLabelTemplate template in templates)
                {
                    mBarcodeTemplateSelector.Items.Add(new BarcodeTemplatesListItem() { Template = template, Name = template.Name, Id = template.Id });
                }
                mBarcodeTemplateSelector.SelectedIndex = findTemplateIndex(templates,
                    m_Context.GetSelectedBarCodeTemplateID(), m_Context.GetSelectedBarCodeTemplateName(), mBarcodePrinterPaperSize);
            }

            mBarcodeTemplateSelector.SelectedIndexChanged += onBarcodeTemplateSelectorChanged;
            buildBarcodePrinterPreview();
        }

        protected void updateSharedLabelTemplateSelector()
        {
            mSharedLabelTemplateSelector.SelectedIndexChanged -= onSharedLabelTemplateSelectorChanged;
            mSharedLabelTemplateSelector.Items.Clear();

            List<PrinterSharedLabelTemplate> templates = mDocumentTemplatesManager.GetPrinterSharedLabelTemplates();
            if (templates != null)
            {
                foreach (PrinterSharedLabelTemplate template in templates)
                {
                    mSharedLabelTemplateSelector.Items.Add(new SharedLabelTemplatesListItem() { Template = template, Name = template.Name, Id = template.Id });
                }
                mSharedLabelTemplateSelector.SelectedIndex = findTemplateIndex(templates,
                    m_Context.GetSelectedSharedLabelTemplateID(), m_Context.GetSelectedSharedLabelTemplateName(), mSharedLabelPrinterPaperSize);
            }

            mSharedLabelTemplateSelector.SelectedIndexChanged += onSharedLabelTemplateSelectorChanged;
            buildSharedLabelPrinterPreview();
        }

        private int findTemplateIndex(IReadOnlyList<LabelTemplateBase> templates, string id, string name, PaperSize paperSize)
        {
            for (int i = 0; i < templates.Count; i++)
            {
                if (templates[i].Id == id)
                {
                    return i;
                }
            }
            for (int i = 0; i < templates.Count; i++)
            {
                if (templates[i].Name == name)
                {
                    return i;
                }
            }

            int index = templates.Count > 0 ? 0 : -1;
            if (paperSize != null)
            {
                int width = (int)(paperSize.Width * 25.4 / 100);
                int height = (int)(paperSize.Height * 25.4 / 100);
                for (int i = 1; i < templates.Count; i++)
                {
                    if (templates[i].GetSizeDiff(width, height) < templates[index].GetSizeDiff(width, height))
                    {
                        index = i;
                    }
                }
            }
            return index;
        }

        private void onBarcodeTemplateSelectorChanged(object sender, EventArgs e)
        {
            BarcodeTemplatesListItem item = (BarcodeTemplatesListItem)mBarcodeTemplateSelector.SelectedItem;
            m_Context.SetSelectedBarCodeTemplateID(item.Id);
            m_Context.SetSelectedBarCodeTemplateName(item.Name);
            buildBarcodePrinterPreview();
        }

        private void onSharedLabelTemplateSelectorChanged(object sender, EventArgs e)
        {
            SharedLabelTemplatesListItem item = (SharedLabelTemplatesListItem)mSharedLabelTemplateSelector.SelectedItem;
            m_Context.SetSelectedSharedLabelTemplateID(item.Id);
            m_Context.SetSelectedSharedLabelTemplateName(item.Name);
            buildSharedLabelPrinterPreview();
        }

        /// <summary>
        /// Reloads the local document templates and asks the server for the label templates. The
        /// answer arrives on a pool thread, refreshes the selectors on the UI thread and sets
        /// mTemplatesLoadedEvent; called off the UI thread, this waits for it.
        /// </summary>
        protected void checkForLatestBarcodeTemplate()
        {
            mTemplatesLoadedEvent.Reset();

            mDocumentTemplatesManager.TemplatesLoadingCompleted -= onTemplatesLoadingCompleted;
            mDocumentTemplatesManager.TemplatesLoadingCompleted += onTemplatesLoadingCompleted;
            mDocumentTemplatesManager.TemplatesLoadingFailed -= onTemplatesLoadingFailed;
            mDocumentTemplatesManager.TemplatesLoadingFailed += onTemplatesLoadingFailed;

            mDocumentTemplatesManager.LoadLocalTemplates();
            mDocumentTemplatesManager.LoadServerTemplates();

            if (InvokeRequired)
            {
                mTemplatesLoadedEvent.WaitOne();
            }
        }

        private void onTemplatesLoadingCompleted(object sender, DocumentTemplatesManager.TemplatesLoadingCompletedEventArgs e)
        {
            FormUtils.InvokeIfRequired(this, f =>
            {
                updateBarcodeTemplateSelector();
                updateSharedLabelTemplateSelector();
            });
            mTemplatesLoadedEvent.Set();
        }

        private void onTemplatesLoadingFailed(object sender, DocumentTemplatesManager.TemplatesLoadingFailedEventArgs e)
        {
            m_Logger.Warn("Templates loading failed: " + e.ErrorMessage);
            mTemplatesLoadedEvent.Set();
        }

        /// <summary>
        /// Writes output_page<N>.png for every page: the page (fitted into the printer margins when
        /// that is chosen) with the QR code and the enabled document barcodes stamped on the first
        /// page of an invoice. Done once per apply.
        /// </summary>
        protected void prepareFiles()
        {
            if (m_BarcodesAddedToFiles)
            {
                return;
            }

            Dictionary<string, string> fields = getExtractedFieldValues();

            for (int i = 0; i < m_FilePagesCount; i++)
            {
                Bitmap output;
                using (FileStream stream = File.OpenRead(string.Format(m_PagePreviewFilePattern, i)))
                using (Image page = Image.FromStream(stream))
                {
                    output = new Bitmap(page.Width, page.Height, PixelFormat.Format24bppRgb);
                    output.SetResolution(page.HorizontalResolution, page.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(output))
                    {
                        g.Clear(Color.White);
                        g.DrawImage(page, new Rectangle(0, 0, page.Width, page.Height));
                    }
                }

                if (m_Context.GetFitImageToPrinter())
                {
                    Image fitted = fitImageToPrinter(output);
                    if (fitted != null)
                    {
                        output.Dispose();
                        output = (Bitmap)fitted;
                    }
                }

                if (i == 0 && m_Resolver.GetDocumentType() != DocumentType.PurchaseOrder)
                {
                    float dpi = Math.Max(output.HorizontalResolution, output.VerticalResolution);
                    using (Graphics g = Graphics.FromImage(output))
                    {
                        stampDocumentBarcode(g, createDocumentQRCodeBitmap(fields, dpi, false), mQRCodePosition, dpi);
                        if (mFirstDocumentBarcodeEnabled)
                        {
                            stampDocumentBarcode(g, createDocumentBarcodeBitmap(true, fields, dpi), mFirstDocumentBarcodePosition, dpi);
                        }
                        if (mSecondDocumentBarcodeEnabled)
                        {
                            stampDocumentBarcode(g, createDocumentBarcodeBitmap(false, fields, dpi), mSecondDocumentBarcodePosition, dpi);
                        }
                    }
                }

                using (FileStream stream = File.Create(string.Format(m_PagePrintFilePattern, i)))
                {
                    output.Save(stream, ImageFormat.Png);
                }
                output.Dispose();
                m_Logger.Info("prepareFiles: " + string.Format(m_PagePrintFilePattern, i) + " written");
            }

            m_BarcodesAddedToFiles = true;
        }

        private void stampDocumentBarcode(Graphics g, Bitmap bitmap, PointF position, float dpi)
        {
            if (bitmap != null)
            {
                g.DrawImage(bitmap, new Rectangle((int)(position.X * dpi + 0.5f), (int)(position.Y * dpi + 0.5f), bitmap.Width, bitmap.Height));
                bitmap.Dispose();
            }
        }
    }
}
