/*
 * Drives a document form through sign-in, department choice, document resolution, upload and
 * printing. A user-data request runs asynchronously, and its JSON reply is marshalled back to the
 * UI thread, where eligible groups fill the department list. Choosing a department resolves the
 * document on a pool thread and, in background mode, runs apply automatically. apply saves custom
 * values, builds barcodes and prints, then either uploads with onDataSuccessfullySent as the
 * completion callback or calls it directly; that method marks the invoice sent and prints the file
 * and shared label. Label previews are printer-resolution bitmaps scaled into a panel, cached in
 * mBarcodePreviewBitmap and mSharedLabelPreviewBitmap and rebuilt when null, while
 * mCurrentRequest, mDoCloseOnUploadComplete and mWasUploadSuccessfullyCompleted are shared across
 * these steps and decide when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Commons;
using BarcodeLib;
using log4net;
using System.Drawing.Printing;
using System.Net;
using System.Diagnostics;
using System.IO;
using PrintProcessor;
using PrintProcessor.Templates;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Net.NetworkInformation;
using System.Management;
using Newtonsoft.Json;
using System.Drawing.Drawing2D;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml;

namespace PrintProcessor
{
	//----------------------------------------------------------------------------------------------------------------------
	public partial class ResizableForm : Form
	{
        private const float cBarcodeMaxRealWidth = 2.5f;

        private ILog m_Logger = LogManager.GetLogger(typeof(ResizableForm));
        private TAppContext m_Context;
        private string m_FolderName;
        private string m_BasePath;
        private XmlDocument mXmlDocument;
        private Document.Resolver m_Resolver;
        private DocumentTemplatesManager mDocumentTemplatesManager;
        private EventWaitHandle mTemplatesLoadedEvent;
        private HttpWebRequest mCurrentRequest;
        private JObject mUserData;
        private bool mPreviewLoaded;
        private bool m_ConfigurationMode;

        private string m_PagePreviewFilePattern;
        private string m_PagePrintFilePattern;
        private int m_FilePagesCount;
        private int m_ViewPageIdx;
        private int m_PrintPageIdx;
        private float m_FileDpi;
        private int m_TextsDpi;
        private Image mFilePreviewImage;
        private Image mOriginalFilePreviewImage;
        private List<PrintedText> mPrintedStrings;

        private float m_PreviewDpi;
        private float m_PreviewOffsetX;
        private float m_PreviewOffsetY;
        private float m_PreviewAnchorX;
        private float m_PreviewAnchorY;
        private Point m_PreviewAnchor;
        private float m_PictureScale;
        private Size m_PictureSize;
        private float m_PictureWithScrollScale;
        private Size m_PictureWithScrollSize;
        private bool m_SizesDefined;
        private int m_ZoomValue = 100;
        private bool m_ZoomEnabled;
        private bool m_ZoomInProgress;
        private bool m_IgnoreChangeZoomEvent;
        private System.Windows.Forms.Timer m_ZoomTimer;
        private bool m_PanMode;
        private bool m_Panning;
        private Point m_PanAnchor;
        private Cursor m_GrabCursor;
        private Cursor m_GrabbingCursor;
        private bool m_OcrRectSelecting;
        private bool m_SelectionMouseDown;
        private Point m_SelectionBegin;
        private int m_SelectedStringIdx = -1;
        private int m_HoveredStringIdx = -1;
        private ComboBox m_DocumentTypeComboBox;

        private string m_FilePrinterName;
        private string m_BarcodePrinterName;
        private string m_SharedLabelPrinterName;
        private float mFilePrinterMarginX;
        private float mFilePrinterMarginY;
        private RectangleF mFilePrinterPrintableArea;
        private PaperSize mBarcodePrinterPaperSize;
        private RectangleF mBarcodePrinterPrintableArea;
        private int mBarcodePrinterResolution;
        private PaperSize mSharedLabelPrinterPaperSize;
        private RectangleF mSharedLabelPrinterPrintableArea;
        private int mSharedLabelPrinterResolution;
        private bool mIsBarcodeTemplateRotated;
        private bool mBarcodeTemplate_DrawSecondBarcode;
        private Bitmap mBarcodePrinterBitmap;
        private Bitmap mBarcodePreviewBitmap;
        private Bitmap mSharedLabelPrinterBitmap;
        private Bitmap mSharedLabelPreviewBitmap;
        private bool m_BarcodesAddedToFiles;
        private PointF mQRCodePosition;
        private PointF mFirstDocumentBarcodePosition;
        private PointF mSecondDocumentBarcodePosition;
        private bool mFirstDocumentBarcodeEnabled;
        private bool mSecondDocumentBarcodeEnabled;

        private OnDataSuccessfullySent m_OnDataSuccessfullySent;
        private bool mWasUploadSuccessfullyCompleted;
        private bool mDoCloseOnUploadComplete;
        private string m_ShipmentId;
        private string m_EMail;
        private string m_CommentEMail;
        private int m_RequestCommentEMailAttemptsCount;
        private string m_UserEMail;
        private string m_UserFirstName;
        private string m_UserLastName;
        private Document.Resolver.Product m_ProductToUpload;
        private int m_CurrentUploadingProductIdx;
        private bool m_ProductsUploadingFailed;
        private bool m_HaveVerifiedProductsSent;

        /// <summary>
        /// Set from the command line's third argument: the tray's auto-print starts the window to
        /// resolve, apply and close unattended.
        /// </summary>
        public bool BackgroundMode { get; private set; }

        private enum PrintDeviceCapabilities
        {
            PHYSICALOFFSETX = 112,
            PHYSICALOFFSETY = 113
        }

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, PrintDeviceCapabilities nIndex);

        /// <summary>
        /// project is the task folder under TmpDir (empty for the print options); autoOpenFlag
        /// runs the window in background mode.
        /// </summary>
        public ResizableForm(TAppContext context, string project, bool autoOpenFlag)
        {
            m_Context = context;
            m_FolderName = project;
            BackgroundMode = autoOpenFlag;

            InitializeComponent();

            // The page scrolls inside m_PicturePanel; the selection layer and the barcode and QR
            // overlays lie on the page and move with it.
            mLeftPreviewPanel.Controls.Remove(m_PreviewPictureBox);
            m_PicturePanel.Controls.Add(m_PreviewPictureBox);
            m_PreviewPictureBox.Location = new Point(0, 0);
            mLeftPreviewPanel.Controls.Remove(m_FieldsSelectionPictureBox);
            m_PreviewPictureBox.Controls.Add(m_FieldsSelectionPictureBox);
            m_FieldsSelectionPictureBox.Location = new Point(0, 0);
            mLeftPreviewPanel.Controls.Remove(m_QRCodePictureBox);
            mLeftPreviewPanel.Controls.Remove(m_BarcodePictureBox);
            mLeftPreviewPanel.Controls.Remove(mSecondDocumentBarcodePictureBox);
            m_FieldsSelectionPictureBox.Controls.Add(m_QRCodePictureBox);
            m_FieldsSelectionPictureBox.Controls.Add(m_BarcodePictureBox);
            m_FieldsSelectionPictureBox.Controls.Add(mSecondDocumentBarcodePictureBox);

            mTemplatesLoadedEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            mDocumentTemplatesManager = new DocumentTemplatesManager(m_Context);

            mQRCodePosition = m_Context.GetQRCodePosition();
            mFirstDocumentBarcodePosition = m_Context.GetLastBarcodePosition();
            mSecondDocumentBarcodePosition = m_Context.GetSecondDocumentBarcodePosition();
            mFirstDocumentBarcodeEnabled = !m_Context.GetDisableFirstDocumentBarcode();
            mSecondDocumentBarcodeEnabled = !m_Context.GetDisableSecondDocumentBarcode();

            // Wheel messages go to the focused control and pass up to the form unless handled.
            MouseWheel += onMouseWheel;

            checkUserState();
            initPrinters();
            parsePrintedDocument();
            resetZoom();

            // A user-data reply is applied once the window is shown: until its handle is made,
            // applyUserData and processDocument cannot marshal to the UI thread and would build the
            // department controls on the reply's thread (under Mono they then paint black and take
            // no clicks). Under Mono, Load comes while the handle is still being made.
            Shown += (sender, e) =>
            {
                mPreviewLoaded = true;
                if (mUserData != null)
                {
                    setUserDataRequestCompleted(mUserData);
                }
            };
        }

        /// <summary>
        /// Closes the form from any thread.
        /// </summary>
        public void SafeClose()
        {
            // The upload and print continuations may both ask to close; the second finds the form gone.
            if (IsDisposed)
            {
                return;
            }
            FormUtils.InvokeIfRequired(this, f => f.Close());
        }

        /// <summary>
        /// Aborts the pending web request, if any; the form may then close.
        /// </summary>
        private bool doCancelCurrentRequest()
        {
            if (mCurrentRequest != null)
            {
                mCurrentRequest.Abort();
                mCurrentRequest = null;
            }
            return true;
        }

        /// <summary>
        /// Shows the error on the UI thread; in background mode nobody sees the window, so the
        /// error goes to the tray's invoice list instead (SetInvoiceSendingError).
        /// </summary>
        private void emitError(string message, string title)
        {
            if (BackgroundMode)
            {
                m_Logger.Error(title + ": " + message);
                emitPrintingError(message, title);
                return;
            }
            if (InvokeRequired)
            {
                Invoke((Action)(() => emitError(message, title)));
                return;
            }
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void emitWarning(string message, string title)
        {
            if (BackgroundMode)
            {
                m_Logger.Warn(title + ": " + message);
                return;
            }
            if (InvokeRequired)
            {
                Invoke((Action)(() => emitWarning(message, title)));
                return;
            }
            MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void processException(string message, Exception ex)
        {
            m_Logger.Error(message, ex);
            emitError(ex.ToString(), message);
        }

        private void showProgressLabel(string text)
        {
            if (InvokeRequired)
            {
                SetStringCallback fn = showProgressLabel;
                Invoke(fn, new object[] { text });
                return;
            }
            mProgressLogLabel.Text = text;
            mProgressLogLabel.Visible = true;
        }

        private void hideProgressLabel()
        {
            if (InvokeRequired)
            {
                Invoke((Action)hideProgressLabel);
                return;
            }
            mProgressLogLabel.Visible = false;
        }

        private void unlockForm(bool value)
        {
            mRightLevel1TableLayoutPanel.Enabled = value;
        }

        private void unlockOKButtons(bool value)
        {
            m_OkButton.Enabled = value;
            m_ApplyButton.Enabled = value;
        }

        private void unlockPreview(bool value)
        {
            mLeftTableLayoutPanel.Enabled = value;
        }

	    /// <summary>
	    /// Renders the selected shared-label template into mSharedLabelPrinterBitmap at printer
	    /// resolution. Outside background mode it also builds a panel-sized preview with rounded
	    /// corners in mSharedLabelPreviewBitmap and shows it. Nothing happens in configuration
	    /// mode, while the extracted fields are hidden, or when no template is selected. Every
	    /// failure is only logged, so callers never see an exception and the bitmaps can stay null.
	    /// </summary>
	    protected void buildSharedLabelPrinterPreview()
        {
            try
            {
                if (!m_ConfigurationMode && mExtractedDataFields.Visible)
                {
                    if (mSharedLabelTemplateSelector.SelectedItem != null)
                    {        
                        // Both cached bitmaps are released before rebuilding, so each call
                        // replaces them, and updateLabelPreview treats a null preview as a signal
                        // to rebuild.
                        if (mSharedLabelPrinterBitmap != null)
                        {
                            mSharedLabelPrinterBitmap.Dispose();
                            mSharedLabelPrinterBitmap = null;
                        }
                        if (mSharedLabelPreviewBitmap != null)
                        {
                            if (mBarcodePreviewPictureBox.Image == mSharedLabelPreviewBitmap)
                            {
                                mBarcodePreviewPictureBox.Image = null;
                            }
                            mSharedLabelPreviewBitmap.Dispose();
                            mSharedLabelPreviewBitmap = null;
                        }
                        m_Logger.Info("buildSharedLabelPrinterPreview START mBarcodePrinterPrintableArea " + mSharedLabelPrinterPrintableArea);
                        m_Logger.Info("buildSharedLabelPrinterPreview mBarcodePrinterResolution " + mSharedLabelPrinterResolution);
                        m_Logger.Info("buildSharedLabelPrinterPreview mBarcodePrinterPaperSize " + mSharedLabelPrinterPaperSize);

                        Dictionary<string, string> fieldValues = getExtractedFieldValues();
                        // The template gets the extracted field values plus the comment e-mail
                        // under the key comment_email, which overwrites any extracted field of
                        // that name.
                        fieldValues["comment_email"] = m_CommentEMail;

                        // A printable area taller than it is wide counts as landscape here, and
                        // the width and height are swapped in every size computed below.
                        bool labelInLandscapeMode = mSharedLabelPrinterPrintableArea.Height > mSharedLabelPrinterPrintableArea.Width;


                        // The printable area is in hundredths of an inch, so multiplying by 72/100
                        // gives points. For example, a 400 x 600 area is treated as landscape and
                        // gives a 432 x 288 preview size.
                        SizeF previewSize;
                        if (labelInLandscapeMode) 
                        {
                            previewSize = new SizeF( mSharedLabelPrinterPrintableArea.Height * 72 / 100, mSharedLabelPrinterPrintableArea.Width * 72/ 100);
                        } 
                        else 
                        {
                            previewSize = new SizeF( mSharedLabelPrinterPrintableArea.Width * 72/ 100, mSharedLabelPrinterPrintableArea.Height * 72 / 100);
                        }
                       
                        m_Logger.Info("buildSharedLabelPrinterPreview after size " + previewSize );

                        PrinterSharedLabelTemplate labeldTemplate = ((SharedLabelTemplatesListItem)mSharedLabelTemplateSelector.SelectedItem).Template;
                        mSharedLabelPrinterBitmap = labeldTemplate.BuildBitmap(fieldValues, previewSize, mSharedLabelPrinterResolution);
                        if (mSharedLabelPrinterBitmap == null) 
                        {
                            // A null bitmap from the template becomes an exception so that it
                            // reaches the catch below and is logged, leaving both bitmaps null.
                            throw new Exception("Unable to build shared label.");
                        }

                        // In background mode only the printer bitmap is built; no preview is
                        // composed or shown.
                        if (!BackgroundMode) 
                        {
                            m_Logger.Info("after mBarcodeTemplateProcessor.Process " +
                                          "mBarcodePrinterBitmap.Width " + mSharedLabelPrinterBitmap.Width +
                                          " Height " + mSharedLabelPrinterBitmap.Height);

                            // One pixel is kept free on each axis so the composed image fits
                            // inside the panel.
                            int previewPanelWidth = mRightBarcodePreviewPanel.Width - 1;
                            int previewPanelHeight = mRightBarcodePreviewPanel.Height - 1;


                            m_Logger.Info("buildSharedLabelPrinterPreview previewPanelWidth " + previewPanelWidth +
                                          " previewPanelHeight " + previewPanelHeight);

                            int graphicsWidth;
                            int graphicsHeight;
                            int left;
                            int top;

                            // The canvas is the whole paper in printer pixels (resolution times
                            // hundredths of an inch, divided by 100), and the label is offset by
                            // the left and top margins of the printable area. In landscape mode
                            // each pair is swapped: at a resolution of 203 with 400 x 600 paper,
                            // the canvas is 1218 x 812.
                            if (!labelInLandscapeMode) 
                            {
                                graphicsWidth = mSharedLabelPrinterResolution * mSharedLabelPrinterPaperSize.Width / 100;
                                graphicsHeight = mSharedLabelPrinterResolution * mSharedLabelPrinterPaperSize.Height / 100;
                                left = (int)Math.Round((double) (mSharedLabelPrinterResolution * mSharedLabelPrinterPrintableArea.Left / 100));
                                top = (int) Math.Round((double) (mSharedLabelPrinterResolution * mSharedLabelPrinterPrintableArea.Top / 100));
                            } 
                            else 
                            {
                                graphicsHeight = mSharedLabelPrinterResolution * mSharedLabelPrinterPaperSize.Width / 100;
                                graphicsWidth = mSharedLabelPrinterResolution * mSharedLabelPrinterPaperSize.Height / 100;
                                top = (int) Math.Round ((double) (mSharedLabelPrinterResolution * mSharedLabelPrinterPrintableArea.Left / 100));
                                left = (int) Math.Round ((double) (mSharedLabelPrinterResolution * mSharedLabelPrinterPrintableArea.Top / 100));
                            }


                            // The label bitmap is drawn one pixel in from each edge of its offset
                            // position and two pixels smaller in each dimension.
                            Rectangle dstRect = new Rectangle(
                                left + 1, top + 1,
								mSharedLabelPrinterBitmap.Width - 2, mSharedLabelPrinterBitmap.Height - 2);
				
						    m_Logger.Info("buildSharedLabelPrinterPreview dstRect " + dstRect);
								
                            // Only a canvas larger than the usable panel is scaled; a smaller one
                            // keeps its printer size. The smaller of the two ratios keeps the
                            // aspect ratio and fits both sides: a 1218 x 812 canvas in a 400 x 300
                            // panel uses min(0.328, 0.369) = 0.328 and becomes 400 x 267. The
                            // destination rectangle is scaled by the same factor, and each value
                            // is rounded by adding 0.5 before truncating.
                            if (graphicsWidth > previewPanelWidth || graphicsHeight > previewPanelHeight) 
                            {
                                float scaleRatio = Math.Min(((float)previewPanelWidth) / graphicsWidth, ((float)previewPanelHeight) / graphicsHeight);
							
                                graphicsWidth   = (int)(graphicsWidth  * scaleRatio + 0.5);
                                graphicsHeight  = (int)(graphicsHeight * scaleRatio + 0.5);
                            
                                dstRect.X	  	= (int)(dstRect.X		* scaleRatio + 0.5);
                                dstRect.Y	  	= (int)(dstRect.Y		* scaleRatio + 0.5);
                                dstRect.Width 	= (int)(dstRect.Width 	* scaleRatio + 0.5);
                                dstRect.Height 	= (int)(dstRect.Height	* scaleRatio + 0.5);
                            }

						    m_Logger.Info("buildSharedLabelPrinterPreview dstRect #2 " + dstRect);

                            // The preview is a fresh 32-bit bitmap filled white, so anything
                            // outside the drawn label stays white (Mono's picture box shows no
                            // 24-bit bitmap).
                            mSharedLabelPreviewBitmap = new Bitmap(graphicsWidth, graphicsHeight, PixelFormat.Format32bppArgb);

                            using (Graphics previewGraphics = Graphics.FromImage(mSharedLabelPreviewBitmap)) 
                            {
                                previewGraphics.SmoothingMode = SmoothingMode.AntiAlias;
                                previewGraphics.FillRectangle(Brushes.White, 0, 0, graphicsWidth, graphicsHeight);

                                previewGraphics.DrawImage(mSharedLabelPrinterBitmap, 
                                                          dstRect,
                                                          0, 0, mSharedLabelPrinterBitmap.Width, mSharedLabelPrinterBitmap.Height,
                                                          GraphicsUnit.Pixel);

                                m_Logger.Info("buildSharedLabelPrinterPreview after previewGraphics.DrawImage");

                                // The template corner radius is converted to preview pixels using
                                // the ratio of preview width to template width. If that gives less
                                // than 2 pixels, 5% of the smaller preview side is used instead,
                                // for example 13 for a 400 x 267 preview.
                                int cornerRadius = (int)(labeldTemplate.CornerRadius * mSharedLabelPreviewBitmap.Width / labeldTemplate.Width);

                                if (cornerRadius < 2)
                                {
                                    cornerRadius = (int)(Math.Min(mSharedLabelPreviewBitmap.Width * 0.05, mSharedLabelPreviewBitmap.Height * 0.05) + 0.5);
                                }

                                // The path holds the rounded rectangle plus a rectangle one pixel
                                // beyond the bitmap edges. With an alternate fill mode, filling it
                                // paints only the band between the two, which whitens the corners
                                // outside the rounding and leaves the label alone. The outer
                                // rectangle's outline lies outside the bitmap, so only the rounded
                                // outline in dark green is visible.
                                using (GraphicsPath roundedRect = createRoundedRectangle(1, 1, mSharedLabelPreviewBitmap.Width - 2, mSharedLabelPreviewBitmap.Height - 2, cornerRadius))
                                {
                                roundedRect.AddRectangle(new Rectangle(-1, -1, mSharedLabelPreviewBitmap.Width + 1, mSharedLabelPreviewBitmap.Height + 1));

                                previewGraphics.FillPath(Brushes.White, roundedRect);
                                previewGraphics.DrawPath(Pens.DarkGreen, roundedRect);
                                }

                                m_Logger.Info("buildSharedLabelPrinterPreview after previewGraphics.DrawPath");
                            }

                            m_Logger.Info("buildSharedLabelPrinterPreview after set image");
                            // updateLabelPreview is called only after mSharedLabelPreviewBitmap
                            // has been set, so its rebuild-when-null branch does not call back
                            // into this method.
                            updateLabelPreview();
                            m_Logger.Info("buildSharedLabelPrinterPreview END");
                        } 
                    }
                }
            } 
            catch (Exception ex)
            {
                m_Logger.Error("buildSharedLabelPrinterPreview() failed.", ex);
            }

        }



        /// <summary>
        /// Picks which cached preview to show. The view-mode panel appears only when both print
        /// options are checked. The barcode radio button selects the barcode preview, and otherwise
        /// the shared label is shown; either bitmap is built first if it is null. The picture box
        /// is sized to the bitmap and centred in mRightBarcodePreviewPanel, and it is hidden when
        /// neither print option is checked.
        /// </summary>
        private void updateLabelPreview()
        {
            mViewModePanel.Visible =
                    m_PrintSharedLabelToCheckBox.Checked && m_PrintBarcodeToCheckBox.Checked;

            if (m_PrintSharedLabelToCheckBox.Checked || m_PrintBarcodeToCheckBox.Checked)
            {
                Bitmap bitmap = null;

                if (mViewBarcodeRadioButton.Checked)
                {
                    if (mBarcodePreviewBitmap == null)
                    {
                        buildBarcodePrinterPreview();
                    }

                    bitmap = mBarcodePreviewBitmap;
                }
                else
                {
                    if (mSharedLabelPreviewBitmap == null)
                    {
                        buildSharedLabelPrinterPreview();
                    }

                    bitmap = mSharedLabelPreviewBitmap;
                }

                // If a build failed, the bitmap is null and the picture box keeps its previous
                // image and visibility.
                if (bitmap != null)
                {
                    mBarcodePreviewPictureBox.Image = bitmap;

                    mBarcodePreviewPictureBox.Width = bitmap.Width;
                    mBarcodePreviewPictureBox.Height = bitmap.Height;

                    // Integer halving centres the picture box. A shared-label preview never
                    // exceeds the panel size minus one, so its offsets are at least zero.
                    mBarcodePreviewPictureBox.Left = (mRightBarcodePreviewPanel.Width - mBarcodePreviewPictureBox.Width) / 2;
                    mBarcodePreviewPictureBox.Top = (mRightBarcodePreviewPanel.Height - mBarcodePreviewPictureBox.Height) / 2;

                    mBarcodePreviewPictureBox.Visible = true;
                }
            }
            else
            {
                mBarcodePreviewPictureBox.Visible = false;
            }
        }

        private void onLabelViewModeChanged(object sender, EventArgs e)
        {
            updateLabelPreview();
        }

        /// <summary>
        /// The check box disables the second barcode, so its inverse becomes the draw flag. That
        /// flag is persisted in the context and applied by rebuilding the barcode preview.
        /// </summary>
        private void onDisableSecondBarcodeCheckedChanged(object sender, EventArgs e)
        {
            CheckBox checkBox = (CheckBox)sender;

            mBarcodeTemplate_DrawSecondBarcode = !checkBox.Checked;
            m_Context.SetSelectedBarCodeDrawSecondBarcode(mBarcodeTemplate_DrawSecondBarcode);
            buildBarcodePrinterPreview();
        }

        private void mBarcodeTemplateRotateButton_Click(object sender, EventArgs e)
        {
            // Each click flips the rotation, persists it in the context and rebuilds the preview,
            // so two clicks restore the original orientation.
            mIsBarcodeTemplateRotated = !mIsBarcodeTemplateRotated;
            m_Context.SetSelectedBarCodeRotate(mIsBarcodeTemplateRotated);
            buildBarcodePrinterPreview();
        }

     	//--------------------------------------------------------------------------
	    protected void setBarcodePrinterCheckedState(bool value)
	    {
            // BeginInvoke queues the change on the UI thread and returns at once. This can
            // therefore be called from any thread, but the check box may not show the value yet
            // when the method returns; its CheckedChanged handlers run later on the UI thread.
            BeginInvoke((Action)(() =>
                {
                    m_PrintBarcodeToCheckBox.Checked = value;
                    return;
                }
            ));
	    }
        
        //----------------------------------------------------------------------
		private void apply()
		{
            // Runs the Ok or Apply action. Outside configuration mode it saves custom values,
            // clears m_BarcodesAddedToFiles, and goes on only when checkForEmptyCustomFields
            // returns true. It then builds the document barcode preview, prints the barcode if
            // chosen, and continues in onDataSuccessfullySent, either after an upload or
            // immediately. Any exception is logged and reported through emitError.
            try
            {
                if (!m_ConfigurationMode)
				{
                    m_Logger.Info("Apply");

                    if (m_Resolver != null)
                    {
                        m_Resolver.SaveCustomValues();
                    }

                    m_BarcodesAddedToFiles = false;

                    if (checkForEmptyCustomFields())
                    {
                        buildDocumentBarcodePreview();

                        m_Logger.Info("m_PrintBarcodeToCheckBox.Checked=" + m_PrintBarcodeToCheckBox.Checked);

                        if (m_PrintBarcodeToCheckBox.Checked)
                        {
                            m_Logger.Info("Print barcode");
                            printBarcode(); 
                        }

                        // A completed upload is not repeated, so a second apply after success goes
                        // straight to the post-upload steps. doSendData receives
                        // onDataSuccessfullySent as its completion callback.
                        if (!mWasUploadSuccessfullyCompleted && mUploadToServerCheckBox.Checked)
    					{
                            doSendData(onDataSuccessfullySent);
    					}
                        else
                        {
                            // With no upload needed, the post-upload steps run synchronously here.
                            onDataSuccessfullySent();
                        }
                    }

                }
                else if (mDoCloseOnUploadComplete)
				{
                    // In configuration mode the form closes only for Ok, which sets
                    // mDoCloseOnUploadComplete first; Apply leaves it open.
                    m_Logger.Info("Close in apply 2");
					SafeClose();	
				}

            }
            catch (Exception ex)
            {
                m_Logger.Error("apply failed", ex);
                emitError(ex.ToString(), "apply failed");
            }

		}
        private void onDataSuccessfullySent()
        {
            // Post-upload steps. When uploading is enabled and the resolver has a predefined
            // document id, the invoice is marked sent together with the print-file flag. Then the
            // file is prepared and printed if chosen, and the shared label is printed if chosen.
            // Errors here go to emitPrintingError, not emitError.
            try
            {
                bool printDataFromPdf = m_PrintFileToCheckBox.Checked;

                if (mUploadToServerCheckBox.Checked)
                {
                    string predefinedDocumentId = m_Resolver.GetPredefinedDocumentId();

                    if (!string.IsNullOrWhiteSpace(predefinedDocumentId))
                    {
                        // A failure to mark the invoice sent is only logged as a warning, so
                        // printing still goes ahead.
                        try
                        {
                            getRemoteQuickBooks().SetInvoiceSent(predefinedDocumentId, printDataFromPdf);
                        }
                        catch (Exception ex)
                        {
                            m_Logger.Warn("getRemoteQuickBooks().SetInvoiceSent(" + predefinedDocumentId + ") failed", ex);
                        }
                    }

                }

                if (printDataFromPdf)
                {
                    // On this path prepareFiles always runs before printFile.
                    prepareFiles();
                    printFile();
                }

                // Printing the shared label returns early, so the close below is skipped on this
                // path even when mDoCloseOnUploadComplete is set.
                if (m_PrintSharedLabelToCheckBox.Checked)
                {
                    printSharedLabel();
                    return;
                }


                if (mDoCloseOnUploadComplete)  
                {
                    m_Logger.Info("Close in apply 1");
                    SafeClose();	
                }

            }
            catch (Exception ex)
            {
                m_Logger.Error("onDataSuccessfullySent failed", ex);
                emitPrintingError(ex.ToString(), "apply failed");
            }
        }
	
		//------------------------------------------------------------------------------		
		private void onButtonClick(object sender, EventArgs e)
		{
			// Buttons are routed by their Tag string. A Tag that is not a string makes the cast
			// throw, and a tag not listed below does nothing.
			Button button = (Button)sender;

			m_Logger.Info((string)(button.Tag) + " pressed");

			switch ((string)button.Tag)
			{ 				
				case "GoToFirstPage":
						loadPreviewPage(0, true);
					break;

				case "GoToLastPage":
						// Page indices start at zero, so the last page is m_FilePagesCount - 1.
						loadPreviewPage(m_FilePagesCount - 1, true);
					break;
				
				case "Ok":
                    // Ok closes at once if the upload already succeeded. Otherwise it sets
                    // mDoCloseOnUploadComplete so that the apply path closes the form when it
                    // finishes.
                    if(mWasUploadSuccessfullyCompleted)
                    {
                        m_Logger.Info("Close on Ok");
                        SafeClose();  
                    }
                    else
                    {
                        mDoCloseOnUploadComplete = true;
                        apply();
                    }
					break;
				
				case "Apply":
                    // Apply clears the close flag, so the form stays open after the same
                    // processing.
                    mDoCloseOnUploadComplete = false;
					apply();
					break;

				case "Cancel":
					// Cancel goes through close(), which saves custom values and closes only when
					// the pending request can be cancelled.
					close();
					break;

                case "cancelUploading":
                    doCancelCurrentRequest();
                    break;

				case "logout":
					prepareLogOut();
					break;
				
				case "login":
					doLogIn();
					break;
				
				case "Help":
					// Process.Start with a URL opens it through the shell, normally in the default
					// browser.
					Process.Start(m_Context.GetHelpUrl());
					break;
			}

		}

	
		//-------------------------
		private void close()
		{
		    // The form closes only when doCancelCurrentRequest returns true and otherwise stays
		    // open. Custom values are saved first, and exceptions are logged, not rethrown; if
		    // saving throws, the cancel and close are skipped.
		    m_Logger.Info("Close");
			try
			{
				if (m_Resolver != null)
				{
					m_Resolver.SaveCustomValues();
				}

				if (doCancelCurrentRequest())
				{
                    m_Logger.Info("Close on cancel");
					SafeClose();	
				}
			}
			catch (Exception ex)
			{
				m_Logger.Error("Close() failed", ex);
			}
		}

        protected void checkUserState()
        {
            // An empty user ID means nobody is signed in: the login button is shown and, in
            // background mode, an error is emitted. Otherwise the user's data is requested.
            if (string.IsNullOrEmpty(m_Context.GetUserID()))
            {
                mLoginButton.Visible = true;
				
				if (BackgroundMode)
				{	
   		            emitError("Not logged in", null);
				}
            }
            else
            {
                updateUserData();
            }        
        }

        protected void updateUserData()
        {
            // Starts the asynchronous user-data request. The login and logout buttons stay hidden
            // and the department list stays empty until the reply arrives. mCurrentRequest holds
            // the pending request until a completion or failure handler clears it. Setup failures
            // are reported right away through setUserDataRequestFailed and emitError.
            try
            {
                mLoginButton.Visible = false;
                mLogOutButton.Visible = false;
                mDepartmentsSelector.Items.Clear();

                showProgressLabel("Requesting user data...");
                
                m_Logger.Info("Requesting user data.");
                
                // The URL is built by plain concatenation, so the API URL from the context needs a
                // trailing slash; for user 42 the path becomes api/1/user/42/?format=json.
                mCurrentRequest = (HttpWebRequest)WebRequest.Create(m_Context.GetApiUrl() + "api/1/user/" + m_Context.GetUserID() + "/?format=json");
                
                mCurrentRequest.Method = "GET";
                // The Authorization header has the form ApiKey <user name>:<auth token>.
                mCurrentRequest.Headers.Set(HttpRequestHeader.Authorization, "ApiKey " + m_Context.GetUserName() + ":" + m_Context.GetAuthToken());

                // BeginGetResponse returns immediately. getUserDataResponseCallback runs later,
                // normally on a thread-pool thread, with the request passed as its state.
                mCurrentRequest.BeginGetResponse(getUserDataResponseCallback, mCurrentRequest);
            }
            catch (Exception ex)
            {
                m_Logger.Error("Request for user data failed", ex);
                
                setUserDataRequestFailed("Request for user data failed " + ex.Message);
                emitError(ex.ToString(), "Request for user data failed");
            }
        }

        /// <summary>
        /// Finishes the request started in updateUserData, away from the UI thread. The body is
        /// parsed as one JSON object and handed to setUserDataRequestCompleted. Failures are sorted
        /// by WebException status: a cancelled request fails with an empty message, a 401 reply
        /// asks the user to sign in again without emitting an error, and any other web or parsing
        /// failure is both shown and emitted.
        /// </summary>
        private void getUserDataResponseCallback(IAsyncResult asynchronousResult)
        {
            m_Logger.Info("getUserDataResponseCallback IsCompleted " + asynchronousResult.IsCompleted +
                          " CompletedSynchronously " + asynchronousResult.CompletedSynchronously);
            
            try
            {
                HttpWebRequest request = (HttpWebRequest)asynchronousResult.AsyncState;
                using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(asynchronousResult))
                {
                    using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                    {
                        var result = Newtonsoft.Json.Linq.JObject.Parse(streamReader.ReadToEnd());
                        m_Logger.Info("User data read");

                        setUserDataRequestCompleted(result);
                    }
                }
                
            }
            catch (WebException ex)
            {
                if (ex.Status == WebExceptionStatus.RequestCanceled)
                {
                    setUserDataRequestFailed("");
                }
                else if (ex.Status == WebExceptionStatus.ProtocolError)
                {
                    // A ProtocolError status means the server sent a response, so ex.Response
                    // carries the HTTP status code here.
                    if (((HttpWebResponse)ex.Response).StatusCode == HttpStatusCode.Unauthorized)
                    {
                        m_Logger.Error("Request for user data failed (unauthorized access 1). code=" + ex.Status, ex);
                        setUserDataRequestFailed("Unauthorized access. Please Sign In again.");
                    }
                    else
                    {
                        m_Logger.Error("Request for user data failed. code=" + ex.Status, ex);
                        setUserDataRequestFailed("Request for user data failed " + ex.Status);
                        emitError(ex.Message, "Request for user data failed");
                    }
                }
                else
                {
                    m_Logger.Error("Request for user data failed. code=" + ex.Status, ex);
                    setUserDataRequestFailed("Request for user data failed " + ex.Status);
                    emitError(ex.Message, "Request for user data failed");
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("Request for user data failed", ex);
                setUserDataRequestFailed("Request for user data failed " + ex.Message);
                emitError(ex.ToString(), "Request for user data failed");
            }
        }

        /// <summary>
        /// Switches to the UI thread with a synchronous Invoke when needed. It then clears the
        /// pending request, logs the user out and shows the message if it is not empty. An empty
        /// message, as sent for a cancelled request, leaves the progress label hidden by doLogOut.
        /// </summary>
        public void setUserDataRequestFailed(string value)
        {
            try
            {
                if (InvokeRequired)
                {
                    SetStringCallback fn = setUserDataRequestFailed;
                    Invoke(fn, new object[] { value });
                }
                else
                {
                    mCurrentRequest = null;

                    doLogOut();

                    if (value.Length > 0)
                    {
                        showProgressLabel(value);
                    }
                }
            }
            catch (Exception ex)
            {
                processException("setUserDataRequestFailed() failed", ex);
            }
        }

        /// <summary>
        /// Fills the department selector from the user-data JSON and restores the saved department.
        /// It re-enters itself on the UI thread through Invoke, so an exception raised there is
        /// logged and then rethrown to the calling thread.
        /// </summary>
        private void applyUserData(Newtonsoft.Json.Linq.JObject res)
        {
            try
            {
                m_Logger.Info("applyUserData()");
                if (InvokeRequired)
                {
                    m_Logger.Info("applyUserData(): invoke required");
                    
                    SetJObjectCallback fn = applyUserData;
                    
                    Invoke(fn, new object[] {res});
                }
                else
                {
                    m_Logger.Info("applyUserData(): invoked");

                    mCurrentRequest = null;

                    string departmentUserId = m_Context.GetDepartmentUserID();
                    string departmentId = m_Context.GetDepartmentID();
                    int departmentIndex = -1;

                    // A group adds departments only when it is not read-only, has both the notify
                    // and values permissions, and has either no carrier_rep_code or a JSON null
                    // one.
                    foreach (var group in res["groups"])
                    {
                        m_Logger.Info("group: " + group);

                        if (!(bool)group["perm_read_only"] &&
                            (bool) group["perm_notify"] &&
                            (bool) group["perm_values"])
                        {
                            if (group["carrier_rep_code"] == null ||
                                group["carrier_rep_code"].Type == JTokenType.Null)
                            {
                                // Each department is an array read by position. Element 1 is
                                // compared with the saved department id and element 2 with the
                                // saved department user id, and elements 0 to 2 are passed in
                                // order to DepartmentItem after the group id and name.
                                JArray departments = (JArray) group["departments"];

                                if (departments.Count > 0)
                                {
                                    foreach (var department in departments)
                                    {
                                        m_Logger.Info("department: " + department);

                                        if ((string) department[2] == departmentUserId &&
                                            (string) department[1] == departmentId)
                                        {
                                            // The index is taken before Add, so it equals the
                                            // position of the item about to be added; if several
                                            // departments match, the last one wins.
                                            departmentIndex = mDepartmentsSelector.Items.Count;
                                        }

                                        mDepartmentsSelector.Items.Add(new DepartmentItem((string)group["group_id"], 
                                                                                          (string)group["group_name"], 
                                                                                          (string)department[0], 
                                                                                          (string)department[1], 
                                                                                          (string)department[2]));
                                    }
                                }
                            }

                        }
                    }

                    // With exactly one eligible department and no saved match, that department is
                    // selected anyway. Its user id, department id and group id are stored in the
                    // context.
                    if(mDepartmentsSelector.Items.Count == 1 &&
                       departmentIndex == -1)
                    {
                        departmentIndex = 0;
                        m_Context.SetDepartmentUserID(((DepartmentItem)mDepartmentsSelector.Items[0]).department_user_id);
                        m_Context.SetDepartmentID(((DepartmentItem)mDepartmentsSelector.Items[0]).department_id);
                        m_Context.SetGroupID(((DepartmentItem)mDepartmentsSelector.Items[0]).group_id);
                    }

                    // A missing name field becomes an empty string, so the user label still shows
                    // first name, last name and <user name>.
                    m_UserEMail = res["username"] != null ? res["username"].ToString() : "";
                    m_UserFirstName = res["first_name"] != null ? res["first_name"].ToString() : "";
                    m_UserLastName = res["last_name"] != null ? res["last_name"].ToString() : "";
                    mLoggedUser.Text = m_UserFirstName + " " + m_UserLastName + " <" + m_UserEMail + ">";
                    mLoggedUser.Visible = true;
                    mLogOutButton.Visible = true;
                    
                    // Uploading can be turned back on only while no upload has succeeded.
                    mUploadToServerCheckBox.Enabled = !mWasUploadSuccessfullyCompleted;
                    
                    // If output.pdf is missing under m_BasePath and the folder name is not empty,
                    // only image upload is possible. Otherwise the stored preference picks the
                    // format: both beats PDF, and PDF beats image.
                    if (!File.Exists(m_BasePath + "output.pdf") && m_FolderName.Length > 0)
                    {
                        mUploadAsImageRadioButton.Checked = true;
                        mUploadAsPdfRadioButton.Enabled = false;
                        mUploadBothRadioButton.Enabled = false;
                    }
                    else
                    {
                        if (m_Context.GetSendPrintedBothData())
                        {
                            mUploadBothRadioButton.Checked = true;
                        }
                        else if (m_Context.GetSendPrintedPdfData())
                        {
                            mUploadAsPdfRadioButton.Checked = true;
                        }
                        else
                        {
                            mUploadAsImageRadioButton.Checked = true;
                        }
                    }
                    
                    mDepartmentsSelector.Enabled = true;

                    if (departmentIndex != -1)
                    {
                        m_Logger.Info("Department selected");
                        // The SelectedIndexChanged handler is detached while the index is set, so
                        // restoring the selection does not fire it. processDepartmentSelected then
                        // runs exactly once, through the direct call below.
                        mDepartmentsSelector.SelectedIndexChanged -= mDepartmentsSelector_SelectedIndexChanged;
                        mDepartmentsSelector.SelectedIndex = departmentIndex;
                        mDepartmentsSelector.SelectedIndexChanged += mDepartmentsSelector_SelectedIndexChanged;

                        processDepartmentSelected();
                    }
                    else
                    {
                        m_Logger.Info("Department not selected");
                        // Without a match, the saved department ids are cleared and the user is
                        // asked to choose a department.
                        m_Context.SetDepartmentUserID("");
                        m_Context.SetDepartmentID("");

                        showProgressLabel("Please select department");
                    }

                    m_Logger.Info("applyUserData(): invoke end");
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("applyUserData() failed", ex);
                throw;
            }
        }

        /// <summary>
        /// Applies the reply only once mPreviewLoaded is set; until then the JSON is kept in
        /// mUserData and nothing else happens here. applyUserData does its own thread switching, so
        /// this can be called from the response callback's thread.
        /// </summary>
        public void setUserDataRequestCompleted(Newtonsoft.Json.Linq.JObject res)
        {
            m_Logger.Info("setUserDataRequestCompleted()");

            if (mPreviewLoaded)
            {
                m_Logger.Info("setUserDataRequestCompleted() preview loaded. Invoke applyUserData.");
                mUserData = null;
                applyUserData(res);
            }
            else
            {
                m_Logger.Info("setUserDataRequestCompleted() preview not loaded yet. Store userData.");
                mUserData = res;
            }
        }

        /// <summary>
        /// Variant of applyUserData with fewer rules. It filters groups only on perm_read_only,
        /// ignores carrier_rep_code and builds the name from firstname and lastname. When called
        /// away from the UI thread, it passes the reply to setUserDataRequestCompleted instead of
        /// calling itself again.
        /// </summary>
        public void setUserDataRequestCompletedOld(Newtonsoft.Json.Linq.JObject res)
        {
            m_Logger.Info("setUserDataRequestCompleted()");
            if (mLoggedUser.InvokeRequired)
            {
                m_Logger.Info("setUserDataRequestCompleted(): invoke required");
                SetJObjectCallback fn = setUserDataRequestCompleted;
                Invoke(fn, new object[] { res });
            }
            else
            {
                m_Logger.Info("setUserDataRequestCompleted(): invoked");

                mCurrentRequest = null;

                string departmentUserId = m_Context.GetDepartmentUserID();
                string departmentId = m_Context.GetDepartmentID();
                int departmentIndex = -1;

                foreach (var group in res["groups"])
                {
                    if (!(bool)group["perm_read_only"])
                    {
                        JArray departments = (JArray)group["departments"];

                        if (departments.Count > 0)
                        {
                            foreach (var department in departments)
                            {
                                if ((string)department[2] == departmentUserId &&
                                    (string)department[1] == departmentId)
                                {
                                    departmentIndex = mDepartmentsSelector.Items.Count;
                                }

                                mDepartmentsSelector.Items.Add(new DepartmentItem((string)group["group_id"],
                                        (string)group["group_name"], (string)department[0], (string)department[1], (string)department[2]));
                            }
                        }
                    }
                }

                if (mDepartmentsSelector.Items.Count == 1 && departmentIndex == -1)
                {
                    departmentIndex = 0;
                    m_Context.SetDepartmentUserID(((DepartmentItem)mDepartmentsSelector.Items[0]).department_user_id);
                    m_Context.SetDepartmentID(((DepartmentItem)mDepartmentsSelector.Items[0]).department_id);
                    m_Context.SetGroupID(((DepartmentItem)mDepartmentsSelector.Items[0]).group_id);
                }

                // Concatenating the tokens uses each token's text, and a missing key adds empty
                // text.
                mLoggedUser.Text = res["firstname"] + " " + res["lastname"] + " <" + res["username"] + ">";
                mLoggedUser.Visible = true;
                mLogOutButton.Visible = true;
                
                mUploadToServerCheckBox.Enabled = !mWasUploadSuccessfullyCompleted;
                mDepartmentsSelector.Enabled = true;

                if (departmentIndex != -1)
                {
                    mDepartmentsSelector.SelectedIndexChanged -= mDepartmentsSelector_SelectedIndexChanged;
                    mDepartmentsSelector.SelectedIndex = departmentIndex;
                    mDepartmentsSelector.SelectedIndexChanged += mDepartmentsSelector_SelectedIndexChanged;

                    processDepartmentSelected();
                }
                else
                {
                    m_Logger.Info("Department not selected");
                    m_Context.SetDepartmentUserID("");
                    m_Context.SetDepartmentID("");

                    showProgressLabel("Please select department");
                }

                m_Logger.Info("setUserDataRequestCompleted(): invoke end");
            }
        }

        private void updateAccessMode()
        {
            // Restores the access-mode controls for the resolved document type, whose id is null
            // when there is no resolver or type. In auto mode the combo box is disabled.
            // Otherwise, if it has items, the stored index is selected. An index below -1 or past
            // the last item throws, and every exception is rethrown after logging.
            try
            {
                string documentTypeId = m_Resolver != null && m_Resolver.GetDocumentType() != null ? m_Resolver.GetDocumentType().Id : null;                
                
                if (m_Context.GetAccessModeAuto(documentTypeId))
                {
                    m_AutoAccessModeCheckBox.Checked = true;
                    m_AccessModeComboBox.Enabled = false;
                }
                else
                {
                    if (m_AccessModeComboBox.Items.Count > 0)
                    {
                        m_AutoAccessModeCheckBox.Checked = false;
                        m_AccessModeComboBox.Enabled = true;
                        m_AccessModeComboBox.SelectedIndex = m_Context.GetSelectedAccessMode(documentTypeId);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("updateAccessMode() failed", ex);
                throw;
            }
        }

        private void processDepartmentSelected()
        {
            // Stores the selected department's group id only when none is stored yet. It then
            // updates the access mode and resolves the document on a thread-pool task; exceptions
            // from that task are handled inside processDocument, not here.
            try
            {
                if (string.IsNullOrEmpty(m_Context.GetGroupID()) && mDepartmentsSelector.SelectedItem != null)
                {
                    m_Context.SetGroupID(((DepartmentItem) mDepartmentsSelector.SelectedItem).group_id);
                }
                
                updateAccessMode();

                showProgressLabel("Resolving document fields ...");
                m_Logger.Info("Resolving document fields ...");

                Task.Factory.StartNew(() => processDocument());
            }
            catch (Exception ex)
            {
                m_Logger.Error("processDepartmentSelected() failed", ex);
                throw;
            }
        }

        private void processDocument()
        {
            // Runs on the task started by processDepartmentSelected. Resolution and UI unlocking
            // go through FormUtils.InvokeIfRequired with the form. If barcodes or shared labels
            // are to be printed, checkForLatestBarcodeTemplate then runs on this task before the
            // second UI step. Purchase orders hide and disable the document barcodes, and every
            // other document type shows them and builds their preview.
            try
            {
                FormUtils.InvokeIfRequired(this, f =>
                {
                    doResoveDocument();
                    m_Logger.Info("Document resolved");
                    hideProgressLabel();
                    unlockForm(true);
                    unlockOKButtons(true);
                    unlockPreview(true);

                    m_Logger.Info("Begin barcodes building");

                    if (m_Resolver != null && m_Resolver.GetDocumentType() == DocumentType.PurchaseOrder)
                    {
                        m_Logger.Info("DOCUMENT IS RESOLVED AS PURCHASE ORDER");
                        showDocumentBarcodes(false);
                        mDocumentBarcodePropertiesFlowLayoutPanel.Enabled = false;
                    }
                    else
                    {
                        m_Logger.Info("DOCUMENT IS RESOLVED AS INVOICE");
                        mDocumentBarcodePropertiesFlowLayoutPanel.Enabled = true;
                        showDocumentBarcodes(true);
                        buildDocumentBarcodePreview();
                    }

                    m_Logger.Info("End barcodes building");
                });

                // waitForTemplates records whether templates were requested, so the
                // background-mode step knows whether to wait for them.
                bool waitForTemplates = false;

                if (m_PrintBarcodeToCheckBox.Checked || m_PrintSharedLabelToCheckBox.Checked)
                {
                    waitForTemplates = true;
                    checkForLatestBarcodeTemplate();
                    m_Logger.Info("Latest templates loaded");
                }

                FormUtils.InvokeIfRequired(this, f =>
                {
                    setPanMode(true, true);

                    // In background mode, apply runs automatically with close-on-completion set.
                    // When templates were requested, it runs only after mTemplatesLoadedEvent is
                    // signalled.
                    if (BackgroundMode)
                    {
                        if (waitForTemplates)
                        {
                            mTemplatesLoadedEvent.WaitOne();
                        }

                        mDoCloseOnUploadComplete = true;
                        apply();
                    }
                });
            }
            catch (Exception ex)
            {
                m_Logger.Error("processDocument() failed", ex);
            }
        }



        private void reprocessDocument()
        {
            // Resolves the document again, synchronously on the calling thread, and refreshes the
            // document barcodes the same way processDocument does. There are no progress messages
            // or unlocking here, and failures are only logged.
            try
            {
                doResoveDocument();
				
				if (m_Resolver.GetDocumentType() == DocumentType.PurchaseOrder)
                {
                    showDocumentBarcodes(false);
                    mDocumentBarcodePropertiesFlowLayoutPanel.Enabled = false;
                }
                else
                {
                    mDocumentBarcodePropertiesFlowLayoutPanel.Enabled = true;
                    showDocumentBarcodes(true);
                    buildDocumentBarcodePreview();
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("processDocument() failed", ex);
            }
        }

        protected void clearUserData()
        {
            // Once these are blank, checkUserState sees an empty user ID and treats the user as
            // signed out.
            m_Context.SetAuthToken("");
            m_Context.SetUserID("");
            m_Context.SetUserName("");
            m_Context.SetUserSessionID("");
        }

    /// <summary>
    /// Cancels all uploader tasks, clears the credentials and resets the form to its signed-out
    /// state, then calls m_Context.LogOut. The 'Requesting logout...' text is set just before that
    /// synchronous call and hidden right after it, and the login button is shown last.
    /// </summary>
    protected void doLogOut()
        {
            IDataUploader dataUploader = getRemoteDataUploader();

            // getRemoteDataUploader can return null, and then there are no tasks to cancel.
            if (dataUploader != null)
            {
                dataUploader.CancelAllTasks();
            }
            clearUserData();

            mLoginButton.Visible = false;
            mLogOutButton.Visible = false;

            mUploadToServerCheckBox.Enabled = false;
            mDepartmentsSelector.Enabled = false;
            mDepartmentsSelector.Items.Clear();
            mExtractedDataFields.Visible = false;
            mProducts.Visible = false;
            m_AccessPanel.Visible = false;
            hideProgressLabel();
            // The Ok and Apply buttons stay locked until processDocument unlocks them after a
            // department is processed again.
            unlockOKButtons(false);

            mLoggedUser.Text = "Requesting logout...";
            mLoggedUser.Visible = true;

            m_Context.LogOut();

            mLoginButton.Visible = true;
            mLoggedUser.Visible = false;
        }
	}
}
