/*
 * Lets the user fill the extracted-data grid from the document preview, either by clicking a
 * printed text box or by dragging a rectangle that is sent to OCR. It also handles panning, zoom
 * cancellation, hover highlighting and grid value editing. The mouse handlers share three flags: a
 * press that moves past half the drag size becomes a rectangle drag, and mouse-up acts on
 * whichever flag is set. Field rectangles are kept in 1/72-inch units and converted with
 * m_PreviewDpi; in fit-to-printer mode the hard margins set by updateFilePrinter shrink and centre
 * the page, so each conversion repeats that scaling.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using ZXing;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

using PrintProcessor.Document;
using ZXing.Common;

namespace PrintProcessor
{
    public partial class ResizableForm : Form
    {
        /// <summary>
        /// Finishes whichever mouse gesture is active: it ends a pan, runs OCR on a dragged
        /// rectangle, or assigns the clicked printed text to the selected grid row. Only one branch
        /// runs, checked in the order pan, rectangle, click. A press that mouse-move already turned
        /// into a rectangle selection is therefore never also treated as a click.
        /// </summary>
        private void onSelectionPictureBoxMouseUp(object sender, MouseEventArgs e)
        {
            try
            {
                if (m_Panning)
                {
                    // Releasing capture lets other controls receive mouse events again, and the
                    // cursor goes back to m_GrabCursor.
                    m_Panning = false;
                    m_FieldsSelectionPictureBox.Capture = false;
                    m_FieldsSelectionPictureBox.Cursor = m_GrabCursor;
                }
                else if (m_OcrRectSelecting)
                {
                    // The flag is cleared first so that neither an early return below nor the
                    // exception handler leaves a rectangle selection pending.
                    m_OcrRectSelecting = false;

                    // The end point comes from the live cursor position, converted into the
                    // selection picture box's client coordinates.
                    Point endSelectPoint = m_FieldsSelectionPictureBox.PointToClient(Cursor.Position);

                    // Min and Abs turn a drag in any direction into a top-left corner plus a
                    // positive size. Multiplying by 72 and dividing by m_PreviewDpi turns preview
                    // pixels into 1/72-inch units. Example: with m_PreviewDpi 96, a drag from
                    // (192,144) back to (96,48) gives x 72, y 36, width 72 and height 72.
                    float x = (float)Math.Min(m_SelectionBegin.X, endSelectPoint.X) * 72f / m_PreviewDpi;
                    float y = (float)Math.Min(m_SelectionBegin.Y, endSelectPoint.Y) * 72f / m_PreviewDpi;
                    float width = (float)Math.Abs(endSelectPoint.X - m_SelectionBegin.X) * 72f / m_PreviewDpi;
                    float height = (float)Math.Abs(endSelectPoint.Y - m_SelectionBegin.Y) * 72f / m_PreviewDpi;

                    // When the image is fitted to the printer with non-zero hard margins, the
                    // preview shows the page shrunk and centred inside those margins. The
                    // rectangle is therefore mapped back to unscaled page coordinates, the inverse
                    // of the mapping onSelectionPictureBoxMouseMove uses to draw the OCR box.
                    if (m_Context.GetFitImageToPrinter())
                    {
                        if (mFilePrinterMarginX > 0 || mFilePrinterMarginY > 0)
                        {
                            if (mOriginalFilePreviewImage != null)
                            {
                                int width2 = mOriginalFilePreviewImage.Width;
                                int height2 = mOriginalFilePreviewImage.Height;
                                // Hard margins are in hundredths of an inch, so multiplying by
                                // m_FileDpi / 100 gives pixels of the original image. Example: a
                                // margin of 25 at 200 dpi is 50 px.
                                float leftMargin2 = mFilePrinterMarginX * m_FileDpi / 100f;
                                float topMargin2 = mFilePrinterMarginY * m_FileDpi / 100f;

                                // The page shrinks uniformly by the tighter of the two axes so
                                // that both margins fit. Example: a 1700 x 2200 image with 50 px
                                // margins gives min(1600/1700, 2100/2200) = min(0.941, 0.955) =
                                // 0.941.
                                float scaleFactorMargins = Math.Min(((float)width2 - 2 * leftMargin2) / width2, ((float)height2 - 2*topMargin2) / height2);

                                // A factor of zero or below means the margins cover the whole
                                // image. The rectangle is then left unadjusted, which also avoids
                                // dividing by zero.
                                if (scaleFactorMargins > 0)
                                {
                                    int scaledWidth2 = (int)(width2 * scaleFactorMargins + 0.5f);
                                    int scaledHeight2 = (int)(height2 * scaleFactorMargins + 0.5f);
                                    // Width and height only need rescaling, because the centring
                                    // offset does not change size.
                                    width /= scaleFactorMargins;
                                    height /= scaleFactorMargins;

                                    // The margins are recomputed as the actual centring offset of
                                    // the rounded, scaled image, which can differ from the hard
                                    // margin on the axis that did not limit the scale. Example:
                                    // continuing above, 2200 scales to 2071 px, so the top offset
                                    // becomes (2200 - 2071) / 2 rounded, which is 65 px instead of
                                    // 50.
                                    leftMargin2 = (int)((width2 - scaledWidth2) / 2.0f + 0.5f);
                                    topMargin2 = (int)((height2 - scaledHeight2) / 2.0f + 0.5f);

                                    // The centring offset is converted from original-image pixels
                                    // to 1/72-inch units and subtracted before dividing by the
                                    // scale. Example: at 200 dpi a 50 px offset is 18 units, so x
                                    // becomes (x - 18) / 0.941.
                                    x = (x - leftMargin2 * 72f / m_FileDpi) / scaleFactorMargins;
                                    y = (y - topMargin2 * 72f / m_FileDpi) / scaleFactorMargins;
                                }
                            }
                        }
                    }

                    RectangleF rect = new RectangleF(
                        x,
                        y,
                        width,
                        height);

                    // RectangleF.IsEmpty is true for a selection with zero width or zero height,
                    // so such a selection returns before the form is locked.
                    if (rect.IsEmpty)
                    {
                        return;
                    }

                    // The form, OK buttons and preview stay locked while OCR runs. The code below
                    // unlocks them once on the UI thread, whether or not OCR produced a value.
                    unlockForm(false);
                    unlockOKButtons(false);
                    unlockPreview(false);
                    showProgressLabel("Recognizing text ...");

                    // OCR runs on a thread-pool task so the UI stays responsive, and the result is
                    // posted back to the UI thread with BeginInvoke for the message boxes and grid
                    // updates.
                    Task.Factory.StartNew(() =>
                    {
                        // hasValue records whether a UI-thread continuation was posted. That
                        // continuation unlocks the form itself, so the finally block below unlocks
                        // only when no continuation was posted.
                        bool hasValue = false;
                        try
                        {
                            // The target is the current grid row, and only when that row is
                            // selected and the first view page is shown; otherwise -1 skips OCR.
                            int viewRowIdx = m_ViewPageIdx == 0 && mExtractedDataFields.CurrentRow != null && mExtractedDataFields.CurrentRow.Selected ? mExtractedDataFields.CurrentRow.Index : -1;
                            if (viewRowIdx >= 0)
                            {
                                // The Tag of column 0 holds the document item key that the
                                // resolver uses for every call below.
                                string docKey = (string)mExtractedDataFields.Rows[viewRowIdx].Cells[0].Tag;

                                string result = null;

                                // OCR prefers the original image over the preview image, which
                                // matches the rectangle having been mapped back to unscaled page
                                // coordinates above.
                                Image imageToApplyOcr = mOriginalFilePreviewImage != null ? mOriginalFilePreviewImage : mFilePreviewImage;

                                // When ProcessOcrItem returns false, hasValue stays false and
                                // nothing is posted, so the finally block unlocks the form.
                                if (m_Resolver.ProcessOcrItem(imageToApplyOcr, rect, docKey, out result))
                                {
                                    hasValue = true;

                                    BeginInvoke(new System.Action(() =>
                                    {
                                        try
                                        {
                                            // A successful call can still yield blank text. The
                                            // user is warned, and the finally block unlocks the
                                            // form without storing anything.
                                            if (string.IsNullOrWhiteSpace(result))
                                            {
                                                MessageBox.Show("No text found !", "ZenvoRio", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                                return;
                                            }

                                            string modifiedValue;

                                            IDocumentItem documentItem = m_Resolver.GetDocumentItemByKey(docKey);
                                            // OcrRemoveSpaces strips all whitespace, including
                                            // inner spaces and line breaks, before the pattern
                                            // check sees the text.
                                            if (documentItem.OcrRemoveSpaces)
                                            {
                                                result = Regex.Replace(result, @"\s+", "");
                                            }

                                            // Unless the item ignores patterns, the text must pass
                                            // CheckTextAndGetValue, which may also rewrite it. A
                                            // mismatch asks the user, and answering No stores
                                            // nothing.
                                            if (!documentItem.OcrIgnorePatterns)
                                            {
                                                if (m_Resolver.CheckTextAndGetValue(docKey, result, out modifiedValue))
                                                {
                                                    result = modifiedValue;
                                                }
                                                else
                                                {
                                                    if (MessageBox.Show(
                                                        "The text you clicked doesn't match selected value !\r" +
                                                        "Do you want to use it anyway?",
                                                        "ZenvoRio",
                                                        MessageBoxButtons.YesNo,
                                                        MessageBoxIcon.Question) == DialogResult.No)
                                                    {
                                                        return;
                                                    }

                                                    // Text that the user accepts despite the mismatch
                                                    // still goes through ValidateValue before it is
                                                    // stored.
                                                    result = m_Resolver.ValidateValue(docKey, result);
                                                }
                                            }

                                            // The value is stored together with the 1/72-inch
                                            // rectangle it was read from.
                                            m_Resolver.SetCustomValueOcr(docKey, result, rect);

                                            // Row 0 is left out of the grid update and preview
                                            // rebuild. For later rows the value goes into column 1
                                            // in red, the same marking the text-changed handler
                                            // uses for changes. The barcode printer and shared
                                            // label previews are rebuilt only when their options
                                            // are checked.
                                            if (viewRowIdx > 0)
                                            {
                                                mExtractedDataFields.Rows[viewRowIdx].Cells[1].Value = result;
                                                mExtractedDataFields.Rows[viewRowIdx].Cells[1].Style.ForeColor = Color.Red;
                                                buildDocumentBarcodePreview();
                                                if (m_PrintBarcodeToCheckBox.Checked)
                                                {
                                                    buildBarcodePrinterPreview();
                                                }

                                                if (m_PrintSharedLabelToCheckBox.Checked)
                                                {
                                                    buildSharedLabelPrinterPreview();
                                                }
                                            }

                                            // Passing false skips recalculating the printed text
                                            // boxes, because the view did not move; only the row
                                            // selection is reapplied.
                                            updateFieldSelection(false);
                                        }
                                        finally
                                        {
                                            // This runs on the UI thread for every outcome of the
                                            // continuation, including the early returns for blank
                                            // text or a rejected mismatch.
                                            unlockForm(true);
                                            unlockOKButtons(true);
                                            unlockPreview(true);
                                            hideProgressLabel();
                                        }
                                    }));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Exceptions from the background task are only logged; the finally
                            // block still restores the form.
                            m_Logger.Error("onSelectionPictureBoxMouseUp() task failed.", ex);
                        }
                        finally
                        {
                            // When no continuation was posted, the unlock must itself be posted,
                            // because this code runs on the task's thread.
                            if (!hasValue)
                            {
                                BeginInvoke(new System.Action(() =>
                                {
                                    unlockForm(true);
                                    unlockOKButtons(true);
                                    unlockPreview(true);
                                    hideProgressLabel();
                                }));
                            }
                        }
                    });
                }
                else if (m_SelectionMouseDown)
                {
                    // A press that is still flagged here never moved past the drag threshold, so
                    // it counts as a click on a printed text.
                    m_SelectionMouseDown = false;

                    int viewRowIdx = m_ViewPageIdx == 0 && mExtractedDataFields.CurrentRow != null && mExtractedDataFields.CurrentRow.Selected ? mExtractedDataFields.CurrentRow.Index : -1;
                    if (viewRowIdx >= 0)
                    {
                        // The first printed text whose on-screen box contains the release point
                        // wins. The break stops the scan there, so one click assigns one value.
                        for (int i = 0; i < mPrintedStrings.Count; i++)
                        {
                            PrintedText printedText = mPrintedStrings[i];
                            if (printedText.onScreenRect.Contains(e.Location))
                            {
                                string text = printedText.text;

                                // Without a resolver the clicked text is written to the grid as
                                // is, with no check or prompt.
                                if (m_Resolver != null)
                                {
                                    string modifiedValue;

                                    string docKey = (string)mExtractedDataFields.Rows[viewRowIdx].Cells[0].Tag;
                                    m_Logger.Info("Selected text[" + text + "] key = " + docKey);

                                    // This overload checks the PrintedText itself rather than a
                                    // plain string, and unlike the OCR path it has no
                                    // OcrIgnorePatterns bypass.
                                    if (m_Resolver.CheckTextAndGetValue(docKey, printedText, out modifiedValue))
                                    {
                                        text = modifiedValue;
                                    }
                                    else
                                    {
                                        if (MessageBox.Show(
                                            "The text you clicked doesn't match selected value !\r" +
                                            "Do you want to use it anyway?",
                                            "ZenvoRio",
                                            MessageBoxButtons.YesNo,
                                            MessageBoxIcon.Question) == DialogResult.No)
                                        {
                                            // Answering No drops the click entirely, leaving the
                                            // grid and resolver unchanged.
                                            return;
                                        }

                                        text = m_Resolver.ValidateValue(docKey, text);
                                    }

                                    // The resolver receives the PrintedText object, not the
                                    // possibly rewritten text; the rewritten text goes only into
                                    // the grid below.
                                    m_Resolver.SetCustomValue(docKey, printedText);
                                }

                                // This is the same grid update and preview rebuild as the OCR
                                // path, with row 0 excluded.
                                if (viewRowIdx > 0)
                                {
                                    mExtractedDataFields.Rows[viewRowIdx].Cells[1].Value = text;
                                    mExtractedDataFields.Rows[viewRowIdx].Cells[1].Style.ForeColor = Color.Red;
                                    buildDocumentBarcodePreview();
                                    if (m_PrintBarcodeToCheckBox.Checked)
                                    {
                                        buildBarcodePrinterPreview();
                                    }

                                    if (m_PrintSharedLabelToCheckBox.Checked)
                                    {
                                        buildSharedLabelPrinterPreview();
                                    }
                                }

                                // Reapplies the row selection without recalculating the text
                                // boxes.
                                updateFieldSelection(false);

                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Clearing the flag keeps a failed rectangle selection from leaving mouse-move in
                // rectangle-drawing mode.
                m_OcrRectSelecting = false;
                m_Logger.Error("onSelectionPictureBoxMouseUp() failed.", ex);
            }
        }

        /// <summary>
        /// Leaves zoom mode. It stops the pending zoom timer, makes the current offsets the new
        /// anchor, and redraws the page preview, document barcodes and field boxes for the final
        /// view. Document barcodes are shown only when a resolver exists and the document type is
        /// not a purchase order.
        /// </summary>
        private void disableZoom()
        {
            try
            {
                if (m_ZoomTimer.Enabled)
                {
                    m_ZoomTimer.Stop();
                }
                m_PreviewAnchorX = m_PreviewOffsetX;
                m_PreviewAnchorY = m_PreviewOffsetY;
                m_ZoomInProgress = false;
                drawFilePagePreview(true);

                buildDocumentBarcodePreview();
                showDocumentBarcodes(m_Resolver != null && m_Resolver.GetDocumentType() != DocumentType.PurchaseOrder);

                // Called with the default true, so the printed text boxes are recalculated for the
                // new view before the selection is reapplied.
                updateFieldSelection();
            }
            catch (Exception ex)
            {
                m_Logger.Error("disableZoom() failed.", ex);
            }
        }

        /// <summary>
        /// Tracks the pointer over the selection overlay. It cancels a zoom once the pointer
        /// strays, moves the preview while panning, and turns a press into a rectangle drag past
        /// the drag threshold. It then draws the drag rectangle, or otherwise highlights the
        /// printed text under the pointer along with the saved OCR box.
        /// </summary>
        private void onSelectionPictureBoxMouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                if (m_ZoomInProgress)
                {
                    Point panelPoint = m_PicturePanel.PointToClient(Cursor.Position);

                    // The zoom ends once the pointer moves more than 5 px from the anchor on
                    // either axis, measured in panel coordinates. Example: with the anchor at
                    // (100,100), a pointer at (104,106) ends it, because 6 > 5.
                    if (Math.Abs(panelPoint.X - m_PreviewAnchor.X) > 5 || Math.Abs(panelPoint.Y - m_PreviewAnchor.Y) > 5)
                    {
                        disableZoom();
                    }
                }
                if (m_Panning)
                {
                    // Each move shifts the preview box by the distance between m_PanAnchor and the
                    // pointer, measured in the selection picture box's coordinates.
                    Point newPoint = m_FieldsSelectionPictureBox.PointToClient(Cursor.Position);
                    int deltaX = newPoint.X - m_PanAnchor.X;
                    int deltaY = newPoint.Y - m_PanAnchor.Y;

                    int newLeft = m_PreviewPictureBox.Left + deltaX;
                    int newTop = m_PreviewPictureBox.Top + deltaY;

                    // Clamping keeps Left between the panel width minus the picture width and 0.
                    // Example: with an 800 px panel and a 1200 px picture, Left -100 moved by -500
                    // gives -600. Its right edge at 600 falls short of 800, so Left becomes -400.
                    // Top is clamped the same way against the panel height.
                    if (newLeft > 0)
                    {
                        newLeft = 0;
                    }
                    else if (newLeft + m_PreviewPictureBox.Width < m_PicturePanel.Width)
                    {
                        newLeft = m_PicturePanel.Width - m_PreviewPictureBox.Width;
                    }

                    if (newTop > 0)
                    {
                        newTop = 0;
                    }
                    else if (newTop + m_PreviewPictureBox.Height < m_PicturePanel.Height)
                    {
                        newTop = m_PicturePanel.Height - m_PreviewPictureBox.Height;
                    }

                    m_PreviewPictureBox.Left = newLeft;
                    m_PreviewPictureBox.Top = newTop;

                    // The scroll bars mirror the negated offsets. A value outside a scroll bar's
                    // range throws ArgumentOutOfRangeException, which the catch below logs.
                    m_PreviewHScrollBar.Value = -newLeft;
                    m_PreviewVScrollBar.Value = -newTop;

                    // The offsets are stored in 1/72-inch units. Example: Left -192 at 96 dpi
                    // gives an X offset of 144.
                    m_PreviewOffsetX = -newLeft * 72f / m_PreviewDpi;
                    m_PreviewOffsetY = -newTop * 72f / m_PreviewDpi;
                }
                else
                {
                    if (m_SelectionMouseDown)
                    {
                        Point movePoint = m_FieldsSelectionPictureBox.PointToClient(Cursor.Position);
                        // A press becomes a rectangle drag once it moves more than half the system
                        // drag size on either axis. With a 4 x 4 drag size, that means more than 2
                        // px.
                        Size dragSize = SystemInformation.DragSize;
                        if (Math.Abs(movePoint.X - m_SelectionBegin.X) > dragSize.Width / 2 || Math.Abs(movePoint.Y - m_SelectionBegin.Y) > dragSize.Height / 2)
                        {
                            m_SelectionMouseDown = false;
                            m_OcrRectSelecting = true;
                        }
                    }

                    // The rectangle is redrawn from scratch on each move. The overlay image is
                    // cleared to transparent, then outlined and filled with translucent blue, so
                    // the page stays visible beneath it.
                    if (m_OcrRectSelecting)
                    {
                        Point endSelectPoint = m_FieldsSelectionPictureBox.PointToClient(Cursor.Position);

                        int selectX = Math.Min(m_SelectionBegin.X, endSelectPoint.X);
                        int selectY = Math.Min(m_SelectionBegin.Y, endSelectPoint.Y);
                        int selectWidth = Math.Abs(endSelectPoint.X - m_SelectionBegin.X);
                        int selectHeight = Math.Abs(endSelectPoint.Y - m_SelectionBegin.Y);

                        Rectangle selectRect = new Rectangle(selectX, selectY, selectWidth, selectHeight);

                        // clear top layer
                        using (Graphics g = Graphics.FromImage(m_FieldsSelectionPictureBox.Image))
                        {
                            g.Clear(Color.Transparent);
                            using (Pen selectionPen = new Pen(Color.Blue, 1))
                            {
                                selectionPen.DashStyle = DashStyle.Solid;
                                g.DrawRectangle(selectionPen, selectRect);

                                using (SolidBrush brush = new SolidBrush(Color.FromArgb(50, Color.Blue)))
                                {
                                    g.FillRectangle(brush, selectRect);
                                }
                            }
                        }

                        m_FieldsSelectionPictureBox.Invalidate();
                    }
                    else
                    {
                        // Hover highlighting works only on the first view page, with a selected
                        // row and known printed texts; otherwise the overlay is left unchanged.
                        int rowIdx = m_ViewPageIdx == 0 && mExtractedDataFields.CurrentRow != null && mExtractedDataFields.CurrentRow.Selected ? mExtractedDataFields.CurrentRow.Index : -1;
                        if (rowIdx >= 0 && mPrintedStrings != null)
                        {
                            bool stringFound = false;

                            Point location = m_FieldsSelectionPictureBox.PointToClient(Cursor.Position);

                            // Check if OCR result is available
                            bool hasOcrData = false;
                            // Row 0 gets no document item, so hasOcrData stays false for it.
                            // Otherwise the saved OCR box is drawn only when the item has both a
                            // custom OCR value and a recognised OCR value for the current document
                            // type.
                            IDocumentItem documentItem = rowIdx > 0 ? m_Resolver.GetDocumentItemByKey((string)mExtractedDataFields.Rows[rowIdx].Cells[0].Tag) : null;
                            if (documentItem != null)
                            {
                                hasOcrData = documentItem.HasCustomValueOcrDefined(m_Resolver.GetDocumentType()) &&
                                    documentItem.HasOcrValueRecognized(m_Resolver.GetDocumentType());
                            }

                            // The first box that contains the pointer is the hovered one, and the
                            // break stops the scan there.
                            for (int i = 0; i < mPrintedStrings.Count; i++)
                            {
                                PrintedText printedText = mPrintedStrings[i];

                                if (printedText.onScreenRect.Contains(location))
                                {
                                    stringFound = true;

                                    // Redrawing happens only when the hovered index changes, so
                                    // moving within one box does not repaint the overlay.
                                    if (m_HoveredStringIdx != i)
                                    {
                                        m_HoveredStringIdx = i;

                                        // clear top layer
                                        using (Graphics g = Graphics.FromImage(m_FieldsSelectionPictureBox.Image))
                                        {
                                            g.Clear(Color.Transparent);
                                            using (Pen selectionPen = new Pen(Color.Blue, 1))
                                            {
                                                // Hovering the selected text shows only its outline.
                                                // Hovering any other text fills it with translucent
                                                // yellow and keeps the selected text's outline.
                                                if (i == m_SelectedStringIdx)
                                                {
                                                    selectionPen.DashStyle = DashStyle.Solid;
                                                    g.DrawRectangle(selectionPen, printedText.onScreenRect);
                                                }
                                                else
                                                {
                                                    using (SolidBrush brush = new SolidBrush(Color.FromArgb(60, Color.Yellow)))
                                                    {
                                                        g.FillRectangle(brush, printedText.onScreenRect);
                                                    }

                                                    if (m_SelectedStringIdx >= 0)
                                                    {
                                                        selectionPen.DashStyle = DashStyle.Solid;
                                                        g.DrawRectangle(selectionPen, mPrintedStrings[m_SelectedStringIdx].onScreenRect);
                                                    }
                                                }
                                            }

                                            // The saved OCR rectangle is in 1/72-inch page units.
                                            // It is converted to preview pixels using the preview
                                            // dpi times the margin scale, then shifted by the
                                            // centring offset, which reverses the mapping in
                                            // onSelectionPictureBoxMouseUp.
                                            if (hasOcrData)
                                            {
                                                RectangleF rect = documentItem.GetCustomValueOcrRect(m_Resolver.GetDocumentType());
                                                int leftMargin = 0;
                                                int topMargin = 0;
                                                float scaleFactor = m_PreviewDpi;
                                                if (m_Context.GetFitImageToPrinter())
                                                {
                                                    if (mFilePrinterMarginX > 0 || mFilePrinterMarginY > 0)
                                                    {
                                                        if (mOriginalFilePreviewImage != null)
                                                        {
                                                            int width = mOriginalFilePreviewImage.Width;
                                                            int height = mOriginalFilePreviewImage.Height;
                                                            float leftMargin2 = mFilePrinterMarginX * m_FileDpi / 100f;
                                                            float topMargin2 = mFilePrinterMarginY * m_FileDpi / 100f;

                                                            float scaleFactorMargins = Math.Min(((float)width - 2 * leftMargin2) / width, ((float)height - 2 * topMargin2) / height);

                                                            if (scaleFactorMargins > 0)
                                                            {
                                                                int scaledWidth2 = (int)(width * scaleFactorMargins + 0.5f);
                                                                int scaledHeight2 = (int)(height * scaleFactorMargins + 0.5f);
                                                                scaleFactor *= scaleFactorMargins;

                                                                leftMargin2 = (int)((width - scaledWidth2) / 2.0f + 0.5f);
                                                                topMargin2 = (int)((height - scaledHeight2) / 2.0f + 0.5f);

                                                                // The centring offset is converted from
                                                                // original-image pixels to preview pixels. Example:
                                                                // 65 px at file dpi 200 and preview dpi 96 gives 31
                                                                // px.
                                                                leftMargin = (int)(leftMargin2 * m_PreviewDpi / m_FileDpi + 0.5f);
                                                                topMargin = (int)(topMargin2 * m_PreviewDpi / m_FileDpi + 0.5f);
                                                            }
                                                        }
                                                    }
                                                }

                                                // Position is truncated while size is rounded.
                                                // Example: without margins at 96 dpi, a rectangle at
                                                // (72, 36) sized 72 x 18 becomes (96, 48) sized 96 x
                                                // 24.
                                                int x = (int)(rect.X * scaleFactor / 72f);
                                                int y = (int)(rect.Y * scaleFactor / 72f);
                                                int width2 = (int)(rect.Width * scaleFactor / 72f + 0.5f);
                                                int height2 = (int)(rect.Height * scaleFactor / 72f + 0.5f);
                                                Rectangle ocrRect = new Rectangle(x + leftMargin, y + topMargin, width2, height2);

                                                // Drawing the OCR box resets m_SelectedStringIdx to
                                                // -1, so a recognised OCR value replaces any
                                                // printed-text selection in later highlighting.
                                                if (!ocrRect.IsEmpty)
                                                {
                                                    using (Pen selectionPen = new Pen(Color.FromArgb(0, 162, 255), 1))
                                                    {
                                                        selectionPen.DashStyle = DashStyle.Solid;
                                                        g.DrawRectangle(selectionPen, ocrRect);
                                                        m_SelectedStringIdx = -1;
                                                    }
                                                }
                                            }
                                        }

                                        m_FieldsSelectionPictureBox.Invalidate();
                                    }
                                    break;
                                }
                            }

                            // When the pointer leaves every box, the overlay is redrawn once,
                            // guarded by m_HoveredStringIdx. The redraw keeps only the selected
                            // text's outline and the saved OCR box.
                            if (!stringFound)
                            {
                                if (m_HoveredStringIdx >= 0)
                                {
                                    m_HoveredStringIdx = -1;

                                    // clear top layer
                                    using (Graphics g = Graphics.FromImage(m_FieldsSelectionPictureBox.Image))
                                    {
                                        g.Clear(Color.Transparent);
                                        if (m_SelectedStringIdx >= 0)
                                        {
                                            using (Pen selectionPen = new Pen(Color.Blue, 1))
                                            {
                                                selectionPen.DashStyle = DashStyle.Solid;
                                                g.DrawRectangle(selectionPen, mPrintedStrings[m_SelectedStringIdx].onScreenRect);
                                            }
                                        }

                                        if (hasOcrData)
                                        {
                                            // Repeats the OCR box mapping used for a hovered text,
                                            // so the box stays visible after the pointer leaves
                                            // all texts.
                                            RectangleF rect = documentItem.GetCustomValueOcrRect(m_Resolver.GetDocumentType());
                                            int leftMargin = 0;
                                            int topMargin = 0;
                                            float scaleFactor = m_PreviewDpi;
                                            if (m_Context.GetFitImageToPrinter())
                                            {
                                                if (mFilePrinterMarginX > 0 || mFilePrinterMarginY > 0)
                                                {
                                                    if (mOriginalFilePreviewImage != null)
                                                    {
                                                        int width = mOriginalFilePreviewImage.Width;
                                                        int height = mOriginalFilePreviewImage.Height;
                                                        float leftMargin2 = mFilePrinterMarginX * m_FileDpi / 100f;
                                                        float topMargin2 = mFilePrinterMarginY * m_FileDpi / 100f;

                                                        float scaleFactorMargins = Math.Min(((float)width - 2 * leftMargin2) / width, ((float)height - 2 * topMargin2) / height);
                                                        if (scaleFactorMargins > 0)
                                                        {
                                                            int scaledWidth2 = (int)(width * scaleFactorMargins + 0.5f);
                                                            int scaledHeight2 = (int)(height * scaleFactorMargins + 0.5f);
                                                            scaleFactor *= scaleFactorMargins;

                                                            leftMargin2 = (int)((width - scaledWidth2) / 2.0f + 0.5f);
                                                            topMargin2 = (int)((height - scaledHeight2) / 2.0f + 0.5f);

                                                            leftMargin = (int)(leftMargin2 * m_PreviewDpi / m_FileDpi + 0.5f);
                                                            topMargin = (int)(topMargin2 * m_PreviewDpi / m_FileDpi + 0.5f);
                                                        }
                                                    }
                                                }
                                            }

                                            int x = (int)(rect.X * scaleFactor / 72f);
                                            int y = (int)(rect.Y * scaleFactor / 72f);
                                            int width2 = (int)(rect.Width * scaleFactor / 72f + 0.5f);
                                            int height2 = (int)(rect.Height * scaleFactor / 72f + 0.5f);
                                            Rectangle ocrRect = new Rectangle(x + leftMargin, y + topMargin, width2, height2);

                                            if (!ocrRect.IsEmpty)
                                            {
                                                using (Pen selectionPen = new Pen(Color.FromArgb(0, 162, 255), 1))
                                                {
                                                    selectionPen.DashStyle = DashStyle.Solid;
                                                    g.DrawRectangle(selectionPen, ocrRect);
                                                    m_SelectedStringIdx = -1;
                                                }
                                            }
                                        }
                                    }

                                    m_FieldsSelectionPictureBox.Invalidate();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("m_FieldsSelectionPictureBox_MouseMove() failed.", ex);
            }
        }

        /// <summary>
        /// Recomputes each printed text's on-screen box when asked, then reapplies the grid's
        /// current row selection through processRowSelected. In fit-to-printer mode, the texts' dpi
        /// is divided by the margin scale and the centring offset is converted to preview pixels,
        /// matching the shrunk, centred page that the mouse handlers map against.
        /// </summary>
        private void updateFieldSelection(bool recalcBoxes = true)
        {
            try
            {
                if (recalcBoxes)
                {
                    if (mPrintedStrings != null)
                    {
                        float dpi = m_TextsDpi;
                        int leftMargin = 0;
                        int topMargin = 0;
                        if (m_Context.GetFitImageToPrinter())
                        {
                            if (mFilePrinterMarginX > 0 || mFilePrinterMarginY > 0)
                            {
                                if (mOriginalFilePreviewImage != null)
                                {
                                    int width = mOriginalFilePreviewImage.Width;
                                    int height = mOriginalFilePreviewImage.Height;
                                    float leftMargin2 = mFilePrinterMarginX * m_FileDpi / 100f;
                                    float topMargin2 = mFilePrinterMarginY * m_FileDpi / 100f;

                                    float scaleFactor = Math.Min(((float)width - 2 * leftMargin2) / width, ((float)height - 2 * topMargin2) / height);
                                    if (scaleFactor > 0)
                                    {
                                        int scaledWidth2 = (int)(width * scaleFactor + 0.5f);
                                        int scaledHeight2 = (int)(height * scaleFactor + 0.5f);
                                        // Example: m_TextsDpi 200 with a scale of 0.941 passes
                                        // about 212.5 to CalcOnScreenCoords.
                                        dpi /= scaleFactor;

                                        leftMargin2 = (int)((width - scaledWidth2) / 2.0f + 0.5f);
                                        topMargin2 = (int)((height - scaledHeight2) / 2.0f + 0.5f);

                                        leftMargin = (int)(leftMargin2 * m_PreviewDpi / m_FileDpi + 0.5f);
                                        topMargin = (int)(topMargin2 * m_PreviewDpi / m_FileDpi + 0.5f);
                                    }
                                }
                            }
                        }

                        foreach (PrintedText printedText in mPrintedStrings)
                        {
                            printedText.CalcOnScreenCoords(dpi, m_PreviewDpi, leftMargin, topMargin);
                        }
                    }
                }

                // Unlike the mouse handlers, this does not check the view page; rowIdx is -1 when
                // no current row is selected.
                int rowIdx = mExtractedDataFields.CurrentRow != null && mExtractedDataFields.CurrentRow.Selected ? mExtractedDataFields.CurrentRow.Index : -1;
                processRowSelected(rowIdx);
            }
            catch (Exception ex)
            {
                m_Logger.Error("updateFieldSelection() failed.", ex);
            }
        }

        /// <summary>
        /// When a value in column 1 of any row after the first is edited, it goes through
        /// ValidateValue, and a null result becomes an empty string. The document barcode preview
        /// is then rebuilt, and the printer previews only when their options are checked.
        /// </summary>
        private void mExtractedDataFields_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                if (e.ColumnIndex == 1 && e.RowIndex > 0)
                {
                    if (m_Resolver != null)
                    {
                        string modifiedValue = m_Resolver.ValidateValue((string)mExtractedDataFields.CurrentRow.Cells[0].Tag, (string)mExtractedDataFields.Rows[e.RowIndex].Cells[1].Value);
                        mExtractedDataFields.Rows[e.RowIndex].Cells[1].Value = modifiedValue != null ? modifiedValue : "";
                    }
                    buildDocumentBarcodePreview();
                    if (m_PrintBarcodeToCheckBox.Checked)
                    {
                        buildBarcodePrinterPreview();
                    }

                    if (m_PrintSharedLabelToCheckBox.Checked)
                    {
                        buildSharedLabelPrinterPreview();
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("mExtractedDataFields_CellEndEdit() failed.", ex);
            }
        }

        /// <summary>
        /// DataGridView reuses its editing control, so each handler is removed before it is added;
        /// this keeps a single subscription however often editing starts. Row 0 gets no handlers.
        /// </summary>
        private void mExtractedDataFields_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {
            try
            {
                if (mExtractedDataFields.CurrentRow.Index > 0)
                {
                    e.Control.TextChanged -= new EventHandler(onExtractedDataFieldsTextChanged);
                    e.Control.TextChanged += new EventHandler(onExtractedDataFieldsTextChanged);
                    // For the value column, both key filters are detached first so a control
                    // reused from another row keeps no stale filter. Then value and freight get
                    // the decimal filter, invoice gets the invoice filter, and other keys accept
                    // any character.
                    if (mExtractedDataFields.CurrentCell.ColumnIndex == 1)
                    {
                        e.Control.KeyPress -= new KeyPressEventHandler(onInvoiceKeyPress);
                        e.Control.KeyPress -= new KeyPressEventHandler(onValueKeyPress);
                        string key = (string)mExtractedDataFields.CurrentRow.Cells[0].Tag;
                        if (key == "value" || key == "freight")
                            e.Control.KeyPress += new KeyPressEventHandler(onValueKeyPress);
                        else if (key == "invoice")
                            e.Control.KeyPress += new KeyPressEventHandler(onInvoiceKeyPress);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("mExtractedDataFields_EditingControlShowing() failed.", ex);
            }
        }

        /// <summary>
        /// Reacts to the user picking a document type. Picking the type already set only ends any
        /// grid edit; a new type is given to the resolver and the document is reprocessed.
        /// </summary>
        private void onSelectedDocumentTypeChanged(object sender, EventArgs e)
        {
            m_Logger.Info("onSelectedDocumentTypeChanged begin");

            try
            {
                ComboBox docType = (ComboBox)sender;

                m_Logger.Info("DOCUMENT TYPE IS MANUALLY CHANGED TO " + ((DocumentType)docType.SelectedItem).Name);

                if ((DocumentType)docType.SelectedItem == m_Resolver.GetDocumentType())
                {
                    mExtractedDataFields.EndEdit();
                    return;
                }

                m_Resolver.SetDocumentType((DocumentType)docType.SelectedItem);

                // Reprocessing is posted with BeginInvoke, so it runs after this selection-change
                // event returns. The check cell of row 0 is set after reprocessDocument returns.
                BeginInvoke(new System.Action(() =>
                {
                    reprocessDocument();
                    (mExtractedDataFields.Rows[0].Cells[3] as DataGridViewCheckBoxCell).Value = true; // regenerate barcode without suffix
                }));
            }
            catch (Exception ex)
            {
                m_Logger.Error("onSelectedDocumentTypeChanged() failed", ex);
            }
            finally
            {
                m_Logger.Info("onSelectedDocumentTypeChanged end");
            }
        }

        /// <summary>
        /// Filters invoice keystrokes. Digits, backspace (char 8) and hyphen always pass, letters
        /// pass anywhere except at the start, and anything else is rejected by setting Handled.
        /// Example: typing A with the caret at 0 is blocked, while 12A is allowed.
        /// </summary>
        private void onInvoiceKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8 && e.KeyChar != '-')
            {
                if (Char.IsLetter(e.KeyChar))
                {
                    if (((TextBox)sender).SelectionStart == 0)
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Filters amount keystrokes: digits and backspace pass, and a decimal point is rejected
        /// when the text already contains one. Example: after 12.5, another point is blocked.
        /// </summary>
        private void onValueKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!Char.IsDigit(e.KeyChar) && e.KeyChar != 8)
            {
                if (e.KeyChar == '.')
                {
                    if (((TextBox)sender).Text.IndexOf('.') >= 0)
                    {
                        e.Handled = true;
                    }
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Compares the stored cell value with the editing text, ignoring case, and only a real
        /// difference marks the cell red. Example: an existing abc edited to ABC counts as
        /// unchanged.
        /// </summary>
        private void onExtractedDataFieldsTextChanged(object sender, EventArgs e)
        {
            try
            {
                string key = (string)mExtractedDataFields.CurrentRow.Cells[0].Tag;
                string value = mExtractedDataFields.CurrentRow.Cells[1].Value as string;
                if (value != null)
                {
                    value = value.ToUpper();
                }

                string newValue = ((TextBox)sender).Text;
                if (newValue != null)
                {
                    newValue = newValue.ToUpper();
                }

                if (value != newValue)
                {
                    mExtractedDataFields.CurrentRow.Cells[1].Style.ForeColor = Color.Red;

                    (mExtractedDataFields.CurrentRow.Cells[3] as DataGridViewCheckBoxCell).Value = true; // regenerate barcode without suffix
                }
            }
            catch (Exception ex)
            {
                processException("onExtractedDataFieldsTextChanged failed", ex);
            }
        }

        /// <summary>
        /// Builds the key-to-value map of extracted fields. In configuration mode it returns fixed
        /// sample values. Otherwise each grid row after row 0 adds its key from the Tag of column 0
        /// and its value from column 1, plus an access entry holding the access mode combo index.
        /// Any failure, such as a repeated key rejected by Dictionary.Add, goes to processException
        /// and the method returns null.
        /// </summary>
        protected Dictionary<string, string> getExtractedFieldValues()
        {
            try
            {
                Dictionary<string, string> fields = new Dictionary<string, string>();

                if (m_ConfigurationMode)
                {
                    fields.Add("item_name", "item_name");
                    fields.Add("company", "company");
                    fields.Add("invoice", "12345");
                    fields.Add("value", "value");
                    fields.Add("freight", "value");
                    fields.Add("purchase_order", "purchase_order");
                }
                else
                {
                    for (int rowIdx = 1; rowIdx < mExtractedDataFields.Rows.Count; rowIdx++)
                    {
                        DataGridViewCell valueCell = mExtractedDataFields.Rows[rowIdx].Cells[1];
                        // A combo box cell stores an index into mPrintedStrings, so its value is
                        // looked up as that printed text. Other cells hold the string directly,
                        // and null becomes an empty string.
                        string value = valueCell is DataGridViewComboBoxCell ?
                            mPrintedStrings[(int)valueCell.Value].text :
                            (string)valueCell.Value;
                        if (value == null)
                        {
                            value = "";
                        }
                        string key = (string)mExtractedDataFields.Rows[rowIdx].Cells[0].Tag;
                        // Only the invoice value passes through trimInvoiceNumber.
                        fields.Add(key, key == "invoice" ? trimInvoiceNumber(value) : value);
                    }

                    fields.Add("access", m_AccessModeComboBox.SelectedIndex.ToString());
                }

                return fields;
            }
            catch (Exception ex)
            {
                processException("getExtractedFieldValues failed", ex);
            }

            return null;
        }

        /// <summary>
        /// Reads the file printer settings for the current document type. An unavailable printer
        /// clears the margins and the name; otherwise the printable area is kept. The hard margins,
        /// in hundredths of an inch, are used only when printing to the file printer is enabled,
        /// and they drive the fit-to-printer scaling in the mouse handlers and
        /// updateFieldSelection. The print checkbox and copy count are refreshed from the context
        /// in both cases.
        /// </summary>
        private void updateFilePrinter()
        {
            // docTypeId is null when there is no resolver or no document type, and the context
            // getters receive that null.
            string docTypeId = m_Resolver != null && m_Resolver.GetDocumentType() != null ? m_Resolver.GetDocumentType().Id : null;
            m_FilePrinterName = m_Context.GetFilePrinterName();
            PrinterSettings printerSettings = checkPrinter(m_FilePrinterName);
            if (printerSettings == null)
            {
                mFilePrinterMarginX = 0f;
                mFilePrinterMarginY = 0f;

                m_FilePrinterName = null;
            }
            else
            {
                mFilePrinterPrintableArea = printerSettings.DefaultPageSettings.PrintableArea;
                if (m_Context.GetDoPrintToFilePrinter(docTypeId))
                {
                    mFilePrinterMarginX = printerSettings.DefaultPageSettings.HardMarginX;
                    mFilePrinterMarginY = printerSettings.DefaultPageSettings.HardMarginY;
                }
                else
                {
                    mFilePrinterMarginX = 0f;
                    mFilePrinterMarginY = 0f;
                }
            }

            m_PrintFileToCheckBox.Checked = m_Context.GetDoPrintToFilePrinter(docTypeId);
            mFilePrinterCountNumericUpDown.Value = m_Context.GetFilePrinterCopiesCount(docTypeId);
        }
    }
}
