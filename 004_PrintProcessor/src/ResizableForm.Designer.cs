using System;
using System.Drawing;
using System.Windows.Forms;

namespace PrintProcessor {
    public partial class ResizableForm : Form {
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ResizableForm));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle5 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle6 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle9 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle15 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle17 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle18 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle21 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle22 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle25 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle26 = new System.Windows.Forms.DataGridViewCellStyle();
            this.mRootTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.mLeftTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.mLeftTopTitlePanel = new System.Windows.Forms.Panel();
            this.mBarcodeSideTopButton1 = new System.Windows.Forms.Button();
            this.label7 = new System.Windows.Forms.Label();
            this.m_ZoomComboBox = new System.Windows.Forms.ComboBox();
            this.m_FitToPrinterCheckBox = new System.Windows.Forms.CheckBox();
            this.label8 = new System.Windows.Forms.Label();
            this.m_PanCheckBox = new System.Windows.Forms.CheckBox();
            this.mLeftPreviewPanel = new System.Windows.Forms.Panel();
            this.m_PicturePanel = new System.Windows.Forms.Panel();
            this.m_PreviewHScrollBar = new System.Windows.Forms.HScrollBar();
            this.m_PreviewVScrollBar = new System.Windows.Forms.VScrollBar();
            this.mBarcodeSideLeftButton = new System.Windows.Forms.Button();
            this.mBarcodeSideBottomButton = new System.Windows.Forms.Button();
            this.mBarcodeSideRightButton = new System.Windows.Forms.Button();
            this.mBarcodeSideTopButton = new System.Windows.Forms.Button();
            this.m_PreviewPictureBox = new System.Windows.Forms.PictureBox();
            this.mLeftBottomPanel = new System.Windows.Forms.Panel();
            this.mPagerTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.mPageNavigatorPanel = new System.Windows.Forms.Panel();
            this.m_PageIdxNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.m_TotalPagesCountLabel = new System.Windows.Forms.Label();
            this.m_GoToFirstPageButton = new System.Windows.Forms.Button();
            this.m_GoToLastPageButton = new System.Windows.Forms.Button();
            this.mPrintFirstPageOnlyCheckBox = new System.Windows.Forms.CheckBox();
            this.mDocumentBarcodePropertiesFlowLayoutPanel = new System.Windows.Forms.FlowLayoutPanel();
            this.mDocumentBarcodeLabelPosition = new System.Windows.Forms.Label();
            this.mBarcodeLabelPlacementLeftRadioButton = new System.Windows.Forms.RadioButton();
            this.mBarcodeLabelPlacementTopRadioButton = new System.Windows.Forms.RadioButton();
            this.mBarcodeLabelPlacementRightRadioButton = new System.Windows.Forms.RadioButton();
            this.mBarcodeLabelPlacementBottomRadioButton = new System.Windows.Forms.RadioButton();
            this.mBarcodeLabelNoneRadioButton = new System.Windows.Forms.RadioButton();
            this.label10 = new System.Windows.Forms.Label();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.m_SmallQRCodeRadioButton = new System.Windows.Forms.RadioButton();
            this.m_MediumQRCodeRadioButton = new System.Windows.Forms.RadioButton();
            this.m_LargeQRCodeRadioButton = new System.Windows.Forms.RadioButton();
            this.mDisableFirstBarcodeCheckBox = new System.Windows.Forms.CheckBox();
            this.mDisableSecondBarcodeCheckBox = new System.Windows.Forms.CheckBox();
            this.mRightLevel0TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.mRightLevel1TableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.mRightTopSettingsPanel = new System.Windows.Forms.Panel();
            this.mSettingsTopTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.label5 = new System.Windows.Forms.Label();
            this.mDepartmentsSelector = new System.Windows.Forms.ComboBox();
            this.m_PrintFileToCheckBox = new System.Windows.Forms.CheckBox();
            this.m_FilePrintersComboBox = new System.Windows.Forms.ComboBox();
            this.m_PrintBarcodeToCheckBox = new System.Windows.Forms.CheckBox();
            this.m_BarcodePrintersComboBox = new System.Windows.Forms.ComboBox();
            this.mFilePrinterCopiesPanel = new System.Windows.Forms.Panel();
            this.mFilePrinterCountNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label6 = new System.Windows.Forms.Label();
            this.mBarcodePrinterCopiesPanel = new System.Windows.Forms.Panel();
            this.m_BarcodesCountNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label3 = new System.Windows.Forms.Label();
            this.mBarcodeTemplateLabel = new System.Windows.Forms.Label();
            this.mBarcodeTemplateSelector = new System.Windows.Forms.ComboBox();
            this.mBarcodeTemplateRotateButton = new System.Windows.Forms.Button();
            this.mDisableSecondBarcode = new System.Windows.Forms.CheckBox();
            this.mBarcodeLabelSize = new System.Windows.Forms.Label();
            this.mUploadToServerCheckBox = new System.Windows.Forms.CheckBox();
            this.m_PrintSharedLabelToCheckBox = new System.Windows.Forms.CheckBox();
            this.m_SharedLabelPrintersComboBox = new System.Windows.Forms.ComboBox();
            this.mSharedLabelPrintersCopiesPanel = new System.Windows.Forms.Panel();
            this.m_SharedLabelsCountNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.mSharedLabelTemplateSelector = new System.Windows.Forms.ComboBox();
            this.mSharedLabelSize = new System.Windows.Forms.Label();
            this.mViewModePanel = new System.Windows.Forms.Panel();
            this.mViewLabelRadioButton = new System.Windows.Forms.RadioButton();
            this.mViewBarcodeRadioButton = new System.Windows.Forms.RadioButton();
            this.label11 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.mUploadBothRadioButton = new System.Windows.Forms.RadioButton();
            this.mUploadAsPdfRadioButton = new System.Windows.Forms.RadioButton();
            this.mUploadAsImageRadioButton = new System.Windows.Forms.RadioButton();
            this.mAutoPrintLabel = new System.Windows.Forms.Label();
            this.mRightBottomLoginUploadPanel = new System.Windows.Forms.Panel();
            this.mProgressLogLabel = new System.Windows.Forms.Label();
            this.mLoginContainerTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.label4 = new System.Windows.Forms.Label();
            this.mLogOutButton = new System.Windows.Forms.Button();
            this.mLoginContainerCenterPanel = new System.Windows.Forms.Panel();
            this.mLoginButton = new System.Windows.Forms.Button();
            this.mLoggedUser = new System.Windows.Forms.Label();
            this.mRightDataFieldsPanel = new System.Windows.Forms.Panel();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.mExtractedDataFields = new System.Windows.Forms.DataGridView();
            this.dataGridViewButtonColumn1 = new System.Windows.Forms.DataGridViewButtonColumn();
            this.Custom = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.m_AccessPanel = new System.Windows.Forms.Panel();
            this.m_AutoAccessModeCheckBox = new System.Windows.Forms.CheckBox();
            this.m_AccessModeComboBox = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.mRightBarcodePreviewPanel = new System.Windows.Forms.Panel();
            this.mBarcodePreviewPictureBox = new System.Windows.Forms.PictureBox();
            this.mRightBottomButtonsTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.mButtonsContainerTableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.m_HelpButton = new System.Windows.Forms.Button();
            this.m_ApplyButton = new System.Windows.Forms.Button();
            this.m_CancelButton = new System.Windows.Forms.Button();
            this.m_OkButton = new System.Windows.Forms.Button();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.m_QRCodePictureBox = new PrintProcessor.TransparentPictureBox();
            this.m_FieldsSelectionPictureBox = new PrintProcessor.TransparentPictureBox();
            this.mSecondDocumentBarcodePictureBox = new PrintProcessor.TransparentPictureBox();
            this.m_BarcodePictureBox = new PrintProcessor.TransparentPictureBox();
            this.dataGridViewComboBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.mProducts = new PrintProcessor.RODataGridView();
            this.mPosColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.mProductNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.mScuColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.mUpcColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.mQuantityColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.mVerifiedColumn = new System.Windows.Forms.DataGridViewImageColumn();
            this.mRootTableLayoutPanel.SuspendLayout();
            this.mLeftTableLayoutPanel.SuspendLayout();
            this.mLeftTopTitlePanel.SuspendLayout();
            this.mLeftPreviewPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_PreviewPictureBox)).BeginInit();
            this.mLeftBottomPanel.SuspendLayout();
            this.mPagerTableLayoutPanel.SuspendLayout();
            this.mPageNavigatorPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_PageIdxNumericUpDown)).BeginInit();
            this.mDocumentBarcodePropertiesFlowLayoutPanel.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.mRightLevel0TableLayoutPanel.SuspendLayout();
            this.mRightLevel1TableLayoutPanel.SuspendLayout();
            this.mRightTopSettingsPanel.SuspendLayout();
            this.mSettingsTopTableLayoutPanel.SuspendLayout();
            this.mFilePrinterCopiesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mFilePrinterCountNumericUpDown)).BeginInit();
            this.mBarcodePrinterCopiesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_BarcodesCountNumericUpDown)).BeginInit();
            this.mSharedLabelPrintersCopiesPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_SharedLabelsCountNumericUpDown)).BeginInit();
            this.mViewModePanel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.mRightBottomLoginUploadPanel.SuspendLayout();
            this.mLoginContainerTableLayoutPanel.SuspendLayout();
            this.mLoginContainerCenterPanel.SuspendLayout();
            this.mRightDataFieldsPanel.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mExtractedDataFields)).BeginInit();
            this.m_AccessPanel.SuspendLayout();
            this.mRightBarcodePreviewPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mBarcodePreviewPictureBox)).BeginInit();
            this.mRightBottomButtonsTableLayoutPanel.SuspendLayout();
            this.mButtonsContainerTableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_QRCodePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_FieldsSelectionPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSecondDocumentBarcodePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_BarcodePictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mProducts)).BeginInit();
            this.SuspendLayout();
            // 
            // mRootTableLayoutPanel
            // 
            this.mRootTableLayoutPanel.ColumnCount = 2;
            this.mRootTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mRootTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mRootTableLayoutPanel.Controls.Add(this.mLeftTableLayoutPanel, 0, 0);
            this.mRootTableLayoutPanel.Controls.Add(this.mRightLevel0TableLayoutPanel, 1, 0);
            this.mRootTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mRootTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.mRootTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.mRootTableLayoutPanel.Name = "mRootTableLayoutPanel";
            this.mRootTableLayoutPanel.Padding = new System.Windows.Forms.Padding(4, 6, 4, 6);
            this.mRootTableLayoutPanel.RowCount = 1;
            this.mRootTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mRootTableLayoutPanel.Size = new System.Drawing.Size(1035, 742);
            this.mRootTableLayoutPanel.TabIndex = 0;
            // 
            // mLeftTableLayoutPanel
            // 
            this.mLeftTableLayoutPanel.BackColor = System.Drawing.SystemColors.Control;
            this.mLeftTableLayoutPanel.ColumnCount = 1;
            this.mLeftTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mLeftTableLayoutPanel.Controls.Add(this.mLeftTopTitlePanel, 0, 0);
            this.mLeftTableLayoutPanel.Controls.Add(this.mLeftPreviewPanel, 0, 1);
            this.mLeftTableLayoutPanel.Controls.Add(this.mLeftBottomPanel, 0, 3);
            this.mLeftTableLayoutPanel.Controls.Add(this.mDocumentBarcodePropertiesFlowLayoutPanel, 0, 2);
            this.mLeftTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mLeftTableLayoutPanel.Location = new System.Drawing.Point(6, 8);
            this.mLeftTableLayoutPanel.Margin = new System.Windows.Forms.Padding(2);
            this.mLeftTableLayoutPanel.Name = "mLeftTableLayoutPanel";
            this.mLeftTableLayoutPanel.RowCount = 4;
            this.mLeftTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.mLeftTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mLeftTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.mLeftTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.mLeftTableLayoutPanel.Size = new System.Drawing.Size(509, 726);
            this.mLeftTableLayoutPanel.TabIndex = 0;
            // 
            // mLeftTopTitlePanel
            // 
            this.mLeftTopTitlePanel.Controls.Add(this.mBarcodeSideTopButton1);
            this.mLeftTopTitlePanel.Controls.Add(this.label7);
            this.mLeftTopTitlePanel.Controls.Add(this.m_ZoomComboBox);
            this.mLeftTopTitlePanel.Controls.Add(this.m_FitToPrinterCheckBox);
            this.mLeftTopTitlePanel.Controls.Add(this.label8);
            this.mLeftTopTitlePanel.Controls.Add(this.m_PanCheckBox);
            this.mLeftTopTitlePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mLeftTopTitlePanel.Location = new System.Drawing.Point(2, 2);
            this.mLeftTopTitlePanel.Margin = new System.Windows.Forms.Padding(2);
            this.mLeftTopTitlePanel.Name = "mLeftTopTitlePanel";
            this.mLeftTopTitlePanel.Size = new System.Drawing.Size(505, 26);
            this.mLeftTopTitlePanel.TabIndex = 0;
            // 
            // mBarcodeSideTopButton1
            // 
            this.mBarcodeSideTopButton1.Image = global::PrintProcessor.Properties.Resources.arrow_up;
            this.mBarcodeSideTopButton1.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.mBarcodeSideTopButton1.Location = new System.Drawing.Point(243, 11);
            this.mBarcodeSideTopButton1.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodeSideTopButton1.Name = "mBarcodeSideTopButton1";
            this.mBarcodeSideTopButton1.Size = new System.Drawing.Size(18, 15);
            this.mBarcodeSideTopButton1.TabIndex = 22;
            this.mBarcodeSideTopButton1.TabStop = false;
            this.mBarcodeSideTopButton1.Tag = "Top";
            this.mBarcodeSideTopButton1.UseVisualStyleBackColor = true;
            this.mBarcodeSideTopButton1.Click += new System.EventHandler(this.BarcodeSideButton_Click);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Dock = System.Windows.Forms.DockStyle.Right;
            this.label7.Location = new System.Drawing.Point(383, 0);
            this.label7.Name = "label7";
            this.label7.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.label7.Size = new System.Drawing.Size(37, 16);
            this.label7.TabIndex = 4;
            this.label7.Text = "Zoom:";
            // 
            // m_ZoomComboBox
            // 
            this.m_ZoomComboBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_ZoomComboBox.FormatString = "N0";
            this.m_ZoomComboBox.FormattingEnabled = true;
            this.m_ZoomComboBox.Items.AddRange(new object[] {
            "100",
            "150",
            "200",
            "250",
            "300",
            "350",
            "400",
            "450",
            "500"});
            this.m_ZoomComboBox.Location = new System.Drawing.Point(420, 0);
            this.m_ZoomComboBox.Margin = new System.Windows.Forms.Padding(3, 10, 3, 3);
            this.m_ZoomComboBox.Name = "m_ZoomComboBox";
            this.m_ZoomComboBox.Size = new System.Drawing.Size(44, 21);
            this.m_ZoomComboBox.TabIndex = 5;
            this.m_ZoomComboBox.Text = "100";
            this.m_ZoomComboBox.SelectedIndexChanged += new System.EventHandler(this.onZoomComboValueChanged);
            this.m_ZoomComboBox.TextChanged += new System.EventHandler(this.onZoomTextChanged);
            // 
            // m_FitToPrinterCheckBox
            // 
            this.m_FitToPrinterCheckBox.AutoSize = true;
            this.m_FitToPrinterCheckBox.Location = new System.Drawing.Point(3, 2);
            this.m_FitToPrinterCheckBox.Margin = new System.Windows.Forms.Padding(2);
            this.m_FitToPrinterCheckBox.Name = "m_FitToPrinterCheckBox";
            this.m_FitToPrinterCheckBox.Size = new System.Drawing.Size(108, 17);
            this.m_FitToPrinterCheckBox.TabIndex = 16;
            this.m_FitToPrinterCheckBox.Text = "Fit page to printer";
            this.m_FitToPrinterCheckBox.UseVisualStyleBackColor = true;
            this.m_FitToPrinterCheckBox.CheckedChanged += new System.EventHandler(this.onFitToPrinterChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Dock = System.Windows.Forms.DockStyle.Right;
            this.label8.Location = new System.Drawing.Point(464, 0);
            this.label8.Name = "label8";
            this.label8.Padding = new System.Windows.Forms.Padding(0, 3, 0, 0);
            this.label8.Size = new System.Drawing.Size(15, 16);
            this.label8.TabIndex = 6;
            this.label8.Text = "%";
            // 
            // m_PanCheckBox
            // 
            this.m_PanCheckBox.Appearance = System.Windows.Forms.Appearance.Button;
            this.m_PanCheckBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.m_PanCheckBox.Image = ((System.Drawing.Image)(resources.GetObject("m_PanCheckBox.Image")));
            this.m_PanCheckBox.Location = new System.Drawing.Point(479, 0);
            this.m_PanCheckBox.Margin = new System.Windows.Forms.Padding(6);
            this.m_PanCheckBox.MaximumSize = new System.Drawing.Size(26, 26);
            this.m_PanCheckBox.Name = "m_PanCheckBox";
            this.m_PanCheckBox.Size = new System.Drawing.Size(26, 26);
            this.m_PanCheckBox.TabIndex = 7;
            this.m_PanCheckBox.UseVisualStyleBackColor = true;
            this.m_PanCheckBox.CheckedChanged += new System.EventHandler(this.onPanChanged);
            // 
            // mLeftPreviewPanel
            // 
            this.mLeftPreviewPanel.AutoSize = true;
            this.mLeftPreviewPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.mLeftPreviewPanel.Controls.Add(this.m_QRCodePictureBox);
            this.mLeftPreviewPanel.Controls.Add(this.m_PicturePanel);
            this.mLeftPreviewPanel.Controls.Add(this.m_PreviewHScrollBar);
            this.mLeftPreviewPanel.Controls.Add(this.m_PreviewVScrollBar);
            this.mLeftPreviewPanel.Controls.Add(this.m_FieldsSelectionPictureBox);
            this.mLeftPreviewPanel.Controls.Add(this.mSecondDocumentBarcodePictureBox);
            this.mLeftPreviewPanel.Controls.Add(this.m_BarcodePictureBox);
            this.mLeftPreviewPanel.Controls.Add(this.mBarcodeSideLeftButton);
            this.mLeftPreviewPanel.Controls.Add(this.mBarcodeSideBottomButton);
            this.mLeftPreviewPanel.Controls.Add(this.mBarcodeSideRightButton);
            this.mLeftPreviewPanel.Controls.Add(this.mBarcodeSideTopButton);
            this.mLeftPreviewPanel.Controls.Add(this.m_PreviewPictureBox);
            this.mLeftPreviewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mLeftPreviewPanel.Location = new System.Drawing.Point(2, 32);
            this.mLeftPreviewPanel.Margin = new System.Windows.Forms.Padding(2);
            this.mLeftPreviewPanel.Name = "mLeftPreviewPanel";
            this.mLeftPreviewPanel.Size = new System.Drawing.Size(505, 615);
            this.mLeftPreviewPanel.TabIndex = 1;
            // 
            // m_PicturePanel
            // 
            this.m_PicturePanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_PicturePanel.Location = new System.Drawing.Point(238, 19);
            this.m_PicturePanel.Margin = new System.Windows.Forms.Padding(0);
            this.m_PicturePanel.Name = "m_PicturePanel";
            this.m_PicturePanel.Size = new System.Drawing.Size(146, 100);
            this.m_PicturePanel.TabIndex = 32;
            // 
            // m_PreviewHScrollBar
            // 
            this.m_PreviewHScrollBar.Location = new System.Drawing.Point(270, 174);
            this.m_PreviewHScrollBar.Name = "m_PreviewHScrollBar";
            this.m_PreviewHScrollBar.Size = new System.Drawing.Size(80, 17);
            this.m_PreviewHScrollBar.TabIndex = 31;
            this.m_PreviewHScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.onPreviewScroll);
            // 
            // m_PreviewVScrollBar
            // 
            this.m_PreviewVScrollBar.Location = new System.Drawing.Point(368, 193);
            this.m_PreviewVScrollBar.Name = "m_PreviewVScrollBar";
            this.m_PreviewVScrollBar.Size = new System.Drawing.Size(17, 80);
            this.m_PreviewVScrollBar.TabIndex = 30;
            this.m_PreviewVScrollBar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.onPreviewScroll);
            // 
            // mBarcodeSideLeftButton
            // 
            this.mBarcodeSideLeftButton.Image = global::PrintProcessor.Properties.Resources.arrow_left;
            this.mBarcodeSideLeftButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.mBarcodeSideLeftButton.Location = new System.Drawing.Point(256, 128);
            this.mBarcodeSideLeftButton.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodeSideLeftButton.Name = "mBarcodeSideLeftButton";
            this.mBarcodeSideLeftButton.Size = new System.Drawing.Size(15, 18);
            this.mBarcodeSideLeftButton.TabIndex = 26;
            this.mBarcodeSideLeftButton.TabStop = false;
            this.mBarcodeSideLeftButton.Tag = "Left";
            this.mBarcodeSideLeftButton.UseVisualStyleBackColor = true;
            this.mBarcodeSideLeftButton.Click += new System.EventHandler(this.BarcodeSideButton_Click);
            // 
            // mBarcodeSideBottomButton
            // 
            this.mBarcodeSideBottomButton.Image = global::PrintProcessor.Properties.Resources.arrow_down;
            this.mBarcodeSideBottomButton.ImageAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.mBarcodeSideBottomButton.Location = new System.Drawing.Point(291, 128);
            this.mBarcodeSideBottomButton.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodeSideBottomButton.Name = "mBarcodeSideBottomButton";
            this.mBarcodeSideBottomButton.Size = new System.Drawing.Size(18, 15);
            this.mBarcodeSideBottomButton.TabIndex = 25;
            this.mBarcodeSideBottomButton.TabStop = false;
            this.mBarcodeSideBottomButton.Tag = "Bottom";
            this.mBarcodeSideBottomButton.UseVisualStyleBackColor = true;
            this.mBarcodeSideBottomButton.Click += new System.EventHandler(this.BarcodeSideButton_Click);
            // 
            // mBarcodeSideRightButton
            // 
            this.mBarcodeSideRightButton.Image = global::PrintProcessor.Properties.Resources.arrow_right;
            this.mBarcodeSideRightButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.mBarcodeSideRightButton.Location = new System.Drawing.Point(320, 127);
            this.mBarcodeSideRightButton.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodeSideRightButton.Name = "mBarcodeSideRightButton";
            this.mBarcodeSideRightButton.Size = new System.Drawing.Size(15, 18);
            this.mBarcodeSideRightButton.TabIndex = 24;
            this.mBarcodeSideRightButton.TabStop = false;
            this.mBarcodeSideRightButton.Tag = "Right";
            this.mBarcodeSideRightButton.UseVisualStyleBackColor = true;
            this.mBarcodeSideRightButton.Click += new System.EventHandler(this.BarcodeSideButton_Click);
            // 
            // mBarcodeSideTopButton
            // 
            this.mBarcodeSideTopButton.Image = global::PrintProcessor.Properties.Resources.arrow_up;
            this.mBarcodeSideTopButton.ImageAlign = System.Drawing.ContentAlignment.TopCenter;
            this.mBarcodeSideTopButton.Location = new System.Drawing.Point(225, 128);
            this.mBarcodeSideTopButton.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodeSideTopButton.Name = "mBarcodeSideTopButton";
            this.mBarcodeSideTopButton.Size = new System.Drawing.Size(18, 15);
            this.mBarcodeSideTopButton.TabIndex = 21;
            this.mBarcodeSideTopButton.TabStop = false;
            this.mBarcodeSideTopButton.Tag = "Top";
            this.mBarcodeSideTopButton.UseVisualStyleBackColor = true;
            this.mBarcodeSideTopButton.Click += new System.EventHandler(this.BarcodeSideButton_Click);
            // 
            // m_PreviewPictureBox
            // 
            this.m_PreviewPictureBox.Location = new System.Drawing.Point(26, 57);
            this.m_PreviewPictureBox.Margin = new System.Windows.Forms.Padding(0);
            this.m_PreviewPictureBox.Name = "m_PreviewPictureBox";
            this.m_PreviewPictureBox.Size = new System.Drawing.Size(197, 236);
            this.m_PreviewPictureBox.TabIndex = 22;
            this.m_PreviewPictureBox.TabStop = false;
            this.m_PreviewPictureBox.Click += new System.EventHandler(this.onPreviewPictureBoxClick);
            this.m_PreviewPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.onPreviewPictureBoxMouseMove);
            this.m_PreviewPictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.onPreviewPictureBoxMouseUp);
            // 
            // mLeftBottomPanel
            // 
            this.mLeftBottomPanel.Controls.Add(this.mPagerTableLayoutPanel);
            this.mLeftBottomPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mLeftBottomPanel.Location = new System.Drawing.Point(2, 696);
            this.mLeftBottomPanel.Margin = new System.Windows.Forms.Padding(2);
            this.mLeftBottomPanel.Name = "mLeftBottomPanel";
            this.mLeftBottomPanel.Size = new System.Drawing.Size(505, 28);
            this.mLeftBottomPanel.TabIndex = 2;
            // 
            // mPagerTableLayoutPanel
            // 
            this.mPagerTableLayoutPanel.ColumnCount = 3;
            this.mPagerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mPagerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 147F));
            this.mPagerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mPagerTableLayoutPanel.Controls.Add(this.mPageNavigatorPanel, 1, 0);
            this.mPagerTableLayoutPanel.Controls.Add(this.mPrintFirstPageOnlyCheckBox, 2, 0);
            this.mPagerTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mPagerTableLayoutPanel.Location = new System.Drawing.Point(0, 2);
            this.mPagerTableLayoutPanel.Margin = new System.Windows.Forms.Padding(2);
            this.mPagerTableLayoutPanel.Name = "mPagerTableLayoutPanel";
            this.mPagerTableLayoutPanel.RowCount = 1;
            this.mPagerTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mPagerTableLayoutPanel.Size = new System.Drawing.Size(505, 26);
            this.mPagerTableLayoutPanel.TabIndex = 14;
            // 
            // mPageNavigatorPanel
            // 
            this.mPageNavigatorPanel.Controls.Add(this.m_PageIdxNumericUpDown);
            this.mPageNavigatorPanel.Controls.Add(this.m_TotalPagesCountLabel);
            this.mPageNavigatorPanel.Controls.Add(this.m_GoToFirstPageButton);
            this.mPageNavigatorPanel.Controls.Add(this.m_GoToLastPageButton);
            this.mPageNavigatorPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mPageNavigatorPanel.Location = new System.Drawing.Point(181, 2);
            this.mPageNavigatorPanel.Margin = new System.Windows.Forms.Padding(2);
            this.mPageNavigatorPanel.Name = "mPageNavigatorPanel";
            this.mPageNavigatorPanel.Size = new System.Drawing.Size(143, 22);
            this.mPageNavigatorPanel.TabIndex = 14;
            // 
            // m_PageIdxNumericUpDown
            // 
            this.m_PageIdxNumericUpDown.Location = new System.Drawing.Point(43, 2);
            this.m_PageIdxNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_PageIdxNumericUpDown.Name = "m_PageIdxNumericUpDown";
            this.m_PageIdxNumericUpDown.Size = new System.Drawing.Size(38, 20);
            this.m_PageIdxNumericUpDown.TabIndex = 14;
            this.m_PageIdxNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // m_TotalPagesCountLabel
            // 
            this.m_TotalPagesCountLabel.Location = new System.Drawing.Point(80, 5);
            this.m_TotalPagesCountLabel.Name = "m_TotalPagesCountLabel";
            this.m_TotalPagesCountLabel.Size = new System.Drawing.Size(34, 13);
            this.m_TotalPagesCountLabel.TabIndex = 13;
            this.m_TotalPagesCountLabel.Text = "of 2";
            this.m_TotalPagesCountLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_GoToFirstPageButton
            // 
            this.m_GoToFirstPageButton.AutoSize = true;
            this.m_GoToFirstPageButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_GoToFirstPageButton.Location = new System.Drawing.Point(0, 0);
            this.m_GoToFirstPageButton.Name = "m_GoToFirstPageButton";
            this.m_GoToFirstPageButton.Size = new System.Drawing.Size(29, 23);
            this.m_GoToFirstPageButton.TabIndex = 12;
            this.m_GoToFirstPageButton.Tag = "GoToFirstPage";
            this.m_GoToFirstPageButton.Text = "<<";
            this.m_GoToFirstPageButton.UseVisualStyleBackColor = true;
            this.m_GoToFirstPageButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_GoToLastPageButton
            // 
            this.m_GoToLastPageButton.AutoSize = true;
            this.m_GoToLastPageButton.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_GoToLastPageButton.Location = new System.Drawing.Point(115, 0);
            this.m_GoToLastPageButton.Name = "m_GoToLastPageButton";
            this.m_GoToLastPageButton.Size = new System.Drawing.Size(29, 23);
            this.m_GoToLastPageButton.TabIndex = 11;
            this.m_GoToLastPageButton.Tag = "GoToLastPage";
            this.m_GoToLastPageButton.Text = ">>";
            this.m_GoToLastPageButton.UseVisualStyleBackColor = true;
            this.m_GoToLastPageButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // mPrintFirstPageOnlyCheckBox
            // 
            this.mPrintFirstPageOnlyCheckBox.AutoSize = true;
            this.mPrintFirstPageOnlyCheckBox.Dock = System.Windows.Forms.DockStyle.Right;
            this.mPrintFirstPageOnlyCheckBox.Location = new System.Drawing.Point(388, 2);
            this.mPrintFirstPageOnlyCheckBox.Margin = new System.Windows.Forms.Padding(2);
            this.mPrintFirstPageOnlyCheckBox.Name = "mPrintFirstPageOnlyCheckBox";
            this.mPrintFirstPageOnlyCheckBox.Size = new System.Drawing.Size(115, 22);
            this.mPrintFirstPageOnlyCheckBox.TabIndex = 15;
            this.mPrintFirstPageOnlyCheckBox.Text = "Print first page only";
            this.mPrintFirstPageOnlyCheckBox.UseVisualStyleBackColor = true;
            // 
            // mDocumentBarcodePropertiesFlowLayoutPanel
            // 
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Controls.Add(this.mDocumentBarcodeLabelPosition);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Controls.Add(this.mBarcodeLabelPlacementLeftRadioButton);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Controls.Add(this.mBarcodeLabelPlacementTopRadioButton);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Controls.Add(this.mBarcodeLabelPlacementRightRadioButton);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Controls.Add(this.mBarcodeLabelPlacementBottomRadioButton);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Controls.Add(this.mBarcodeLabelNoneRadioButton);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Controls.Add(this.label10);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Controls.Add(this.flowLayoutPanel1);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Controls.Add(this.mDisableFirstBarcodeCheckBox);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Controls.Add(this.mDisableSecondBarcodeCheckBox);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Location = new System.Drawing.Point(2, 651);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Margin = new System.Windows.Forms.Padding(2);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Name = "mDocumentBarcodePropertiesFlowLayoutPanel";
            this.mDocumentBarcodePropertiesFlowLayoutPanel.Size = new System.Drawing.Size(505, 41);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.TabIndex = 3;
            // 
            // mDocumentBarcodeLabelPosition
            // 
            this.mDocumentBarcodeLabelPosition.AutoSize = true;
            this.mDocumentBarcodeLabelPosition.Location = new System.Drawing.Point(2, 3);
            this.mDocumentBarcodeLabelPosition.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
            this.mDocumentBarcodeLabelPosition.Name = "mDocumentBarcodeLabelPosition";
            this.mDocumentBarcodeLabelPosition.Size = new System.Drawing.Size(148, 13);
            this.mDocumentBarcodeLabelPosition.TabIndex = 1;
            this.mDocumentBarcodeLabelPosition.Text = "Text around barcode position:";
            // 
            // mBarcodeLabelPlacementLeftRadioButton
            // 
            this.mBarcodeLabelPlacementLeftRadioButton.AutoSize = true;
            this.mBarcodeLabelPlacementLeftRadioButton.Location = new System.Drawing.Point(154, 2);
            this.mBarcodeLabelPlacementLeftRadioButton.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodeLabelPlacementLeftRadioButton.Name = "mBarcodeLabelPlacementLeftRadioButton";
            this.mBarcodeLabelPlacementLeftRadioButton.Size = new System.Drawing.Size(43, 17);
            this.mBarcodeLabelPlacementLeftRadioButton.TabIndex = 2;
            this.mBarcodeLabelPlacementLeftRadioButton.TabStop = true;
            this.mBarcodeLabelPlacementLeftRadioButton.Tag = "left";
            this.mBarcodeLabelPlacementLeftRadioButton.Text = "Left";
            this.mBarcodeLabelPlacementLeftRadioButton.UseVisualStyleBackColor = true;
            this.mBarcodeLabelPlacementLeftRadioButton.Click += new System.EventHandler(this.onBarcodeLabelPlacementChanged);
            this.mBarcodeLabelPlacementLeftRadioButton.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.onBarcodeLabelPlacementChanged);
            // 
            // mBarcodeLabelPlacementTopRadioButton
            // 
            this.mBarcodeLabelPlacementTopRadioButton.AutoSize = true;
            this.mBarcodeLabelPlacementTopRadioButton.Location = new System.Drawing.Point(201, 2);
            this.mBarcodeLabelPlacementTopRadioButton.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodeLabelPlacementTopRadioButton.Name = "mBarcodeLabelPlacementTopRadioButton";
            this.mBarcodeLabelPlacementTopRadioButton.Size = new System.Drawing.Size(44, 17);
            this.mBarcodeLabelPlacementTopRadioButton.TabIndex = 3;
            this.mBarcodeLabelPlacementTopRadioButton.TabStop = true;
            this.mBarcodeLabelPlacementTopRadioButton.Tag = "top";
            this.mBarcodeLabelPlacementTopRadioButton.Text = "Top";
            this.mBarcodeLabelPlacementTopRadioButton.UseVisualStyleBackColor = true;
            this.mBarcodeLabelPlacementTopRadioButton.Click += new System.EventHandler(this.onBarcodeLabelPlacementChanged);
            this.mBarcodeLabelPlacementTopRadioButton.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.onBarcodeLabelPlacementChanged);
            // 
            // mBarcodeLabelPlacementRightRadioButton
            // 
            this.mBarcodeLabelPlacementRightRadioButton.AutoSize = true;
            this.mBarcodeLabelPlacementRightRadioButton.Location = new System.Drawing.Point(249, 2);
            this.mBarcodeLabelPlacementRightRadioButton.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodeLabelPlacementRightRadioButton.Name = "mBarcodeLabelPlacementRightRadioButton";
            this.mBarcodeLabelPlacementRightRadioButton.Size = new System.Drawing.Size(50, 17);
            this.mBarcodeLabelPlacementRightRadioButton.TabIndex = 4;
            this.mBarcodeLabelPlacementRightRadioButton.TabStop = true;
            this.mBarcodeLabelPlacementRightRadioButton.Tag = "right";
            this.mBarcodeLabelPlacementRightRadioButton.Text = "Right";
            this.mBarcodeLabelPlacementRightRadioButton.UseVisualStyleBackColor = true;
            this.mBarcodeLabelPlacementRightRadioButton.Click += new System.EventHandler(this.onBarcodeLabelPlacementChanged);
            this.mBarcodeLabelPlacementRightRadioButton.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.onBarcodeLabelPlacementChanged);
            // 
            // mBarcodeLabelPlacementBottomRadioButton
            // 
            this.mBarcodeLabelPlacementBottomRadioButton.AutoSize = true;
            this.mBarcodeLabelPlacementBottomRadioButton.Location = new System.Drawing.Point(303, 2);
            this.mBarcodeLabelPlacementBottomRadioButton.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodeLabelPlacementBottomRadioButton.Name = "mBarcodeLabelPlacementBottomRadioButton";
            this.mBarcodeLabelPlacementBottomRadioButton.Size = new System.Drawing.Size(58, 17);
            this.mBarcodeLabelPlacementBottomRadioButton.TabIndex = 5;
            this.mBarcodeLabelPlacementBottomRadioButton.TabStop = true;
            this.mBarcodeLabelPlacementBottomRadioButton.Tag = "bottom";
            this.mBarcodeLabelPlacementBottomRadioButton.Text = "Bottom";
            this.mBarcodeLabelPlacementBottomRadioButton.UseVisualStyleBackColor = true;
            this.mBarcodeLabelPlacementBottomRadioButton.Click += new System.EventHandler(this.onBarcodeLabelPlacementChanged);
            this.mBarcodeLabelPlacementBottomRadioButton.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.onBarcodeLabelPlacementChanged);
            // 
            // mBarcodeLabelNoneRadioButton
            // 
            this.mBarcodeLabelNoneRadioButton.AutoSize = true;
            this.mDocumentBarcodePropertiesFlowLayoutPanel.SetFlowBreak(this.mBarcodeLabelNoneRadioButton, true);
            this.mBarcodeLabelNoneRadioButton.Location = new System.Drawing.Point(365, 2);
            this.mBarcodeLabelNoneRadioButton.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodeLabelNoneRadioButton.Name = "mBarcodeLabelNoneRadioButton";
            this.mBarcodeLabelNoneRadioButton.Size = new System.Drawing.Size(51, 17);
            this.mBarcodeLabelNoneRadioButton.TabIndex = 6;
            this.mBarcodeLabelNoneRadioButton.TabStop = true;
            this.mBarcodeLabelNoneRadioButton.Tag = "none";
            this.mBarcodeLabelNoneRadioButton.Text = "None";
            this.mBarcodeLabelNoneRadioButton.UseVisualStyleBackColor = true;
            this.mBarcodeLabelNoneRadioButton.Click += new System.EventHandler(this.onBarcodeLabelPlacementChanged);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(2, 24);
            this.label10.Margin = new System.Windows.Forms.Padding(2, 3, 2, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(53, 13);
            this.label10.TabIndex = 10;
            this.label10.Text = "QR-code:";
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.m_SmallQRCodeRadioButton);
            this.flowLayoutPanel1.Controls.Add(this.m_MediumQRCodeRadioButton);
            this.flowLayoutPanel1.Controls.Add(this.m_LargeQRCodeRadioButton);
            this.flowLayoutPanel1.Location = new System.Drawing.Point(60, 21);
            this.flowLayoutPanel1.Margin = new System.Windows.Forms.Padding(3, 0, 3, 3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.Size = new System.Drawing.Size(211, 20);
            this.flowLayoutPanel1.TabIndex = 13;
            // 
            // m_SmallQRCodeRadioButton
            // 
            this.m_SmallQRCodeRadioButton.AutoSize = true;
            this.m_SmallQRCodeRadioButton.Location = new System.Drawing.Point(2, 2);
            this.m_SmallQRCodeRadioButton.Margin = new System.Windows.Forms.Padding(2, 2, 2, 0);
            this.m_SmallQRCodeRadioButton.Name = "m_SmallQRCodeRadioButton";
            this.m_SmallQRCodeRadioButton.Size = new System.Drawing.Size(48, 17);
            this.m_SmallQRCodeRadioButton.TabIndex = 11;
            this.m_SmallQRCodeRadioButton.TabStop = true;
            this.m_SmallQRCodeRadioButton.Tag = "small";
            this.m_SmallQRCodeRadioButton.Text = "small";
            this.m_SmallQRCodeRadioButton.UseVisualStyleBackColor = true;
            this.m_SmallQRCodeRadioButton.CheckedChanged += new System.EventHandler(this.onQRCodeTemplateChanged);
            // 
            // m_MediumQRCodeRadioButton
            // 
            this.m_MediumQRCodeRadioButton.AutoSize = true;
            this.m_MediumQRCodeRadioButton.Location = new System.Drawing.Point(55, 2);
            this.m_MediumQRCodeRadioButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 0);
            this.m_MediumQRCodeRadioButton.Name = "m_MediumQRCodeRadioButton";
            this.m_MediumQRCodeRadioButton.Size = new System.Drawing.Size(61, 17);
            this.m_MediumQRCodeRadioButton.TabIndex = 12;
            this.m_MediumQRCodeRadioButton.TabStop = true;
            this.m_MediumQRCodeRadioButton.Tag = "medium";
            this.m_MediumQRCodeRadioButton.Text = "medium";
            this.m_MediumQRCodeRadioButton.UseVisualStyleBackColor = true;
            this.m_MediumQRCodeRadioButton.CheckedChanged += new System.EventHandler(this.onQRCodeTemplateChanged);
            // 
            // m_LargeQRCodeRadioButton
            // 
            this.m_LargeQRCodeRadioButton.AutoSize = true;
            this.m_LargeQRCodeRadioButton.Location = new System.Drawing.Point(122, 2);
            this.m_LargeQRCodeRadioButton.Margin = new System.Windows.Forms.Padding(3, 2, 3, 0);
            this.m_LargeQRCodeRadioButton.Name = "m_LargeQRCodeRadioButton";
            this.m_LargeQRCodeRadioButton.Size = new System.Drawing.Size(83, 17);
            this.m_LargeQRCodeRadioButton.TabIndex = 13;
            this.m_LargeQRCodeRadioButton.TabStop = true;
            this.m_LargeQRCodeRadioButton.Tag = "large";
            this.m_LargeQRCodeRadioButton.Text = "large shared";
            this.m_LargeQRCodeRadioButton.UseVisualStyleBackColor = true;
            this.m_LargeQRCodeRadioButton.CheckedChanged += new System.EventHandler(this.onQRCodeTemplateChanged);
            // 
            // mDisableFirstBarcodeCheckBox
            // 
            this.mDisableFirstBarcodeCheckBox.AutoSize = true;
            this.mDisableFirstBarcodeCheckBox.Location = new System.Drawing.Point(277, 24);
            this.mDisableFirstBarcodeCheckBox.Name = "mDisableFirstBarcodeCheckBox";
            this.mDisableFirstBarcodeCheckBox.Size = new System.Drawing.Size(120, 17);
            this.mDisableFirstBarcodeCheckBox.TabIndex = 9;
            this.mDisableFirstBarcodeCheckBox.Text = "Disable 1st barcode";
            this.mDisableFirstBarcodeCheckBox.UseVisualStyleBackColor = true;
            this.mDisableFirstBarcodeCheckBox.CheckedChanged += new System.EventHandler(this.onDisableFirstDocumentBarcodeCheckBoxCheckedChanged);
            // 
            // mDisableSecondBarcodeCheckBox
            // 
            this.mDisableSecondBarcodeCheckBox.AutoSize = true;
            this.mDisableSecondBarcodeCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.mDisableSecondBarcodeCheckBox.Location = new System.Drawing.Point(7, 46);
            this.mDisableSecondBarcodeCheckBox.Margin = new System.Windows.Forms.Padding(7, 2, 2, 2);
            this.mDisableSecondBarcodeCheckBox.Name = "mDisableSecondBarcodeCheckBox";
            this.mDisableSecondBarcodeCheckBox.Size = new System.Drawing.Size(124, 17);
            this.mDisableSecondBarcodeCheckBox.TabIndex = 7;
            this.mDisableSecondBarcodeCheckBox.Text = "Disable 2nd barcode";
            this.mDisableSecondBarcodeCheckBox.UseVisualStyleBackColor = true;
            // 
            // mRightLevel0TableLayoutPanel
            // 
            this.mRightLevel0TableLayoutPanel.ColumnCount = 1;
            this.mRightLevel0TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mRightLevel0TableLayoutPanel.Controls.Add(this.mRightLevel1TableLayoutPanel, 0, 0);
            this.mRightLevel0TableLayoutPanel.Controls.Add(this.mRightBottomButtonsTableLayoutPanel, 0, 1);
            this.mRightLevel0TableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mRightLevel0TableLayoutPanel.Location = new System.Drawing.Point(517, 6);
            this.mRightLevel0TableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.mRightLevel0TableLayoutPanel.Name = "mRightLevel0TableLayoutPanel";
            this.mRightLevel0TableLayoutPanel.RowCount = 2;
            this.mRightLevel0TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mRightLevel0TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 32F));
            this.mRightLevel0TableLayoutPanel.Size = new System.Drawing.Size(514, 730);
            this.mRightLevel0TableLayoutPanel.TabIndex = 1;
            // 
            // mRightLevel1TableLayoutPanel
            // 
            this.mRightLevel1TableLayoutPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.mRightLevel1TableLayoutPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.mRightLevel1TableLayoutPanel.ColumnCount = 1;
            this.mRightLevel1TableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mRightLevel1TableLayoutPanel.Controls.Add(this.mRightTopSettingsPanel, 0, 0);
            this.mRightLevel1TableLayoutPanel.Controls.Add(this.mRightBottomLoginUploadPanel, 0, 4);
            this.mRightLevel1TableLayoutPanel.Controls.Add(this.mRightDataFieldsPanel, 0, 3);
            this.mRightLevel1TableLayoutPanel.Controls.Add(this.mRightBarcodePreviewPanel, 0, 1);
            this.mRightLevel1TableLayoutPanel.Controls.Add(this.mProducts, 0, 2);
            this.mRightLevel1TableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mRightLevel1TableLayoutPanel.Location = new System.Drawing.Point(2, 2);
            this.mRightLevel1TableLayoutPanel.Margin = new System.Windows.Forms.Padding(2);
            this.mRightLevel1TableLayoutPanel.Name = "mRightLevel1TableLayoutPanel";
            this.mRightLevel1TableLayoutPanel.RowCount = 5;
            this.mRightLevel1TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 240F));
            this.mRightLevel1TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mRightLevel1TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 139F));
            this.mRightLevel1TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 207F));
            this.mRightLevel1TableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 58F));
            this.mRightLevel1TableLayoutPanel.Size = new System.Drawing.Size(510, 694);
            this.mRightLevel1TableLayoutPanel.TabIndex = 0;
            // 
            // mRightTopSettingsPanel
            // 
            this.mRightTopSettingsPanel.Controls.Add(this.mSettingsTopTableLayoutPanel);
            this.mRightTopSettingsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mRightTopSettingsPanel.Location = new System.Drawing.Point(2, 2);
            this.mRightTopSettingsPanel.Margin = new System.Windows.Forms.Padding(2);
            this.mRightTopSettingsPanel.Name = "mRightTopSettingsPanel";
            this.mRightTopSettingsPanel.Size = new System.Drawing.Size(504, 236);
            this.mRightTopSettingsPanel.TabIndex = 0;
            // 
            // mSettingsTopTableLayoutPanel
            // 
            this.mSettingsTopTableLayoutPanel.ColumnCount = 3;
            this.mSettingsTopTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 134F));
            this.mSettingsTopTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mSettingsTopTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F));
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.label5, 0, 1);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mDepartmentsSelector, 1, 1);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.m_PrintFileToCheckBox, 0, 2);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.m_FilePrintersComboBox, 1, 2);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.m_PrintBarcodeToCheckBox, 0, 3);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.m_BarcodePrintersComboBox, 1, 3);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mFilePrinterCopiesPanel, 2, 2);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mBarcodePrinterCopiesPanel, 2, 3);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mBarcodeTemplateLabel, 0, 4);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mBarcodeTemplateSelector, 1, 4);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mBarcodeTemplateRotateButton, 2, 4);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mDisableSecondBarcode, 1, 5);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mBarcodeLabelSize, 0, 5);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mUploadToServerCheckBox, 0, 0);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.m_PrintSharedLabelToCheckBox, 0, 6);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.m_SharedLabelPrintersComboBox, 1, 6);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mSharedLabelPrintersCopiesPanel, 2, 6);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.label2, 0, 7);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mSharedLabelTemplateSelector, 1, 7);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mSharedLabelSize, 0, 8);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mViewModePanel, 1, 8);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.panel1, 1, 0);
            this.mSettingsTopTableLayoutPanel.Controls.Add(this.mAutoPrintLabel, 2, 0);
            this.mSettingsTopTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mSettingsTopTableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.mSettingsTopTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.mSettingsTopTableLayoutPanel.Name = "mSettingsTopTableLayoutPanel";
            this.mSettingsTopTableLayoutPanel.RowCount = 9;
            this.mSettingsTopTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.mSettingsTopTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.mSettingsTopTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.mSettingsTopTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.mSettingsTopTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.mSettingsTopTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.mSettingsTopTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.mSettingsTopTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.mSettingsTopTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 11.11111F));
            this.mSettingsTopTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.mSettingsTopTableLayoutPanel.Size = new System.Drawing.Size(504, 236);
            this.mSettingsTopTableLayoutPanel.TabIndex = 0;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Dock = System.Windows.Forms.DockStyle.Left;
            this.label5.Location = new System.Drawing.Point(2, 26);
            this.label5.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(124, 26);
            this.label5.TabIndex = 15;
            this.label5.Text = "Department to upload to:";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mDepartmentsSelector
            // 
            this.mDepartmentsSelector.DisplayMember = "name";
            this.mDepartmentsSelector.Dock = System.Windows.Forms.DockStyle.Top;
            this.mDepartmentsSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mDepartmentsSelector.Enabled = false;
            this.mDepartmentsSelector.FormattingEnabled = true;
            this.mDepartmentsSelector.Location = new System.Drawing.Point(134, 26);
            this.mDepartmentsSelector.Margin = new System.Windows.Forms.Padding(0);
            this.mDepartmentsSelector.Name = "mDepartmentsSelector";
            this.mDepartmentsSelector.Size = new System.Drawing.Size(270, 21);
            this.mDepartmentsSelector.TabIndex = 16;
            this.mDepartmentsSelector.ValueMember = "department_user_id";
            this.mDepartmentsSelector.SelectedIndexChanged += new System.EventHandler(this.mDepartmentsSelector_SelectedIndexChanged);
            // 
            // m_PrintFileToCheckBox
            // 
            this.m_PrintFileToCheckBox.AutoSize = true;
            this.m_PrintFileToCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_PrintFileToCheckBox.Location = new System.Drawing.Point(9, 55);
            this.m_PrintFileToCheckBox.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
            this.m_PrintFileToCheckBox.Name = "m_PrintFileToCheckBox";
            this.m_PrintFileToCheckBox.Size = new System.Drawing.Size(97, 20);
            this.m_PrintFileToCheckBox.TabIndex = 17;
            this.m_PrintFileToCheckBox.Tag = "PrintFile";
            this.m_PrintFileToCheckBox.Text = "Print this file to:";
            this.m_PrintFileToCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_FilePrintersComboBox
            // 
            this.m_FilePrintersComboBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_FilePrintersComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_FilePrintersComboBox.Enabled = false;
            this.m_FilePrintersComboBox.FormattingEnabled = true;
            this.m_FilePrintersComboBox.Location = new System.Drawing.Point(134, 52);
            this.m_FilePrintersComboBox.Margin = new System.Windows.Forms.Padding(0);
            this.m_FilePrintersComboBox.Name = "m_FilePrintersComboBox";
            this.m_FilePrintersComboBox.Size = new System.Drawing.Size(270, 21);
            this.m_FilePrintersComboBox.TabIndex = 18;
            this.m_FilePrintersComboBox.Tag = "PrintFile";
            // 
            // m_PrintBarcodeToCheckBox
            // 
            this.m_PrintBarcodeToCheckBox.AutoSize = true;
            this.m_PrintBarcodeToCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_PrintBarcodeToCheckBox.Location = new System.Drawing.Point(9, 81);
            this.m_PrintBarcodeToCheckBox.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
            this.m_PrintBarcodeToCheckBox.Name = "m_PrintBarcodeToCheckBox";
            this.m_PrintBarcodeToCheckBox.Size = new System.Drawing.Size(104, 20);
            this.m_PrintBarcodeToCheckBox.TabIndex = 19;
            this.m_PrintBarcodeToCheckBox.Tag = "PrintBarcode";
            this.m_PrintBarcodeToCheckBox.Text = "Print barcode to:";
            this.m_PrintBarcodeToCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_BarcodePrintersComboBox
            // 
            this.m_BarcodePrintersComboBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_BarcodePrintersComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_BarcodePrintersComboBox.Enabled = false;
            this.m_BarcodePrintersComboBox.FormattingEnabled = true;
            this.m_BarcodePrintersComboBox.Location = new System.Drawing.Point(134, 78);
            this.m_BarcodePrintersComboBox.Margin = new System.Windows.Forms.Padding(0);
            this.m_BarcodePrintersComboBox.Name = "m_BarcodePrintersComboBox";
            this.m_BarcodePrintersComboBox.Size = new System.Drawing.Size(270, 21);
            this.m_BarcodePrintersComboBox.TabIndex = 20;
            this.m_BarcodePrintersComboBox.Tag = "PrintBarcode";
            // 
            // mFilePrinterCopiesPanel
            // 
            this.mFilePrinterCopiesPanel.Controls.Add(this.mFilePrinterCountNumericUpDown);
            this.mFilePrinterCopiesPanel.Controls.Add(this.label6);
            this.mFilePrinterCopiesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mFilePrinterCopiesPanel.Location = new System.Drawing.Point(407, 52);
            this.mFilePrinterCopiesPanel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.mFilePrinterCopiesPanel.Name = "mFilePrinterCopiesPanel";
            this.mFilePrinterCopiesPanel.Size = new System.Drawing.Size(97, 26);
            this.mFilePrinterCopiesPanel.TabIndex = 21;
            // 
            // mFilePrinterCountNumericUpDown
            // 
            this.mFilePrinterCountNumericUpDown.Enabled = false;
            this.mFilePrinterCountNumericUpDown.Location = new System.Drawing.Point(50, 0);
            this.mFilePrinterCountNumericUpDown.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.mFilePrinterCountNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.mFilePrinterCountNumericUpDown.Name = "mFilePrinterCountNumericUpDown";
            this.mFilePrinterCountNumericUpDown.Size = new System.Drawing.Size(41, 20);
            this.mFilePrinterCountNumericUpDown.TabIndex = 26;
            this.mFilePrinterCountNumericUpDown.Tag = "PrintFile";
            this.mFilePrinterCountNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(6, 2);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(42, 13);
            this.label6.TabIndex = 25;
            this.label6.Text = "Copies:";
            // 
            // mBarcodePrinterCopiesPanel
            // 
            this.mBarcodePrinterCopiesPanel.Controls.Add(this.m_BarcodesCountNumericUpDown);
            this.mBarcodePrinterCopiesPanel.Controls.Add(this.label3);
            this.mBarcodePrinterCopiesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mBarcodePrinterCopiesPanel.Location = new System.Drawing.Point(407, 78);
            this.mBarcodePrinterCopiesPanel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.mBarcodePrinterCopiesPanel.Name = "mBarcodePrinterCopiesPanel";
            this.mBarcodePrinterCopiesPanel.Size = new System.Drawing.Size(97, 26);
            this.mBarcodePrinterCopiesPanel.TabIndex = 22;
            // 
            // m_BarcodesCountNumericUpDown
            // 
            this.m_BarcodesCountNumericUpDown.Enabled = false;
            this.m_BarcodesCountNumericUpDown.Location = new System.Drawing.Point(50, 0);
            this.m_BarcodesCountNumericUpDown.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.m_BarcodesCountNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_BarcodesCountNumericUpDown.Name = "m_BarcodesCountNumericUpDown";
            this.m_BarcodesCountNumericUpDown.Size = new System.Drawing.Size(41, 20);
            this.m_BarcodesCountNumericUpDown.TabIndex = 10;
            this.m_BarcodesCountNumericUpDown.Tag = "PrintBarcode";
            this.m_BarcodesCountNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 2);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(42, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "Copies:";
            // 
            // mBarcodeTemplateLabel
            // 
            this.mBarcodeTemplateLabel.AutoSize = true;
            this.mBarcodeTemplateLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.mBarcodeTemplateLabel.Enabled = false;
            this.mBarcodeTemplateLabel.Location = new System.Drawing.Point(2, 104);
            this.mBarcodeTemplateLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.mBarcodeTemplateLabel.Name = "mBarcodeTemplateLabel";
            this.mBarcodeTemplateLabel.Size = new System.Drawing.Size(93, 26);
            this.mBarcodeTemplateLabel.TabIndex = 23;
            this.mBarcodeTemplateLabel.Text = "Barcode template:";
            this.mBarcodeTemplateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mBarcodeTemplateSelector
            // 
            this.mBarcodeTemplateSelector.DisplayMember = "name";
            this.mBarcodeTemplateSelector.Dock = System.Windows.Forms.DockStyle.Top;
            this.mBarcodeTemplateSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mBarcodeTemplateSelector.Enabled = false;
            this.mBarcodeTemplateSelector.FormattingEnabled = true;
            this.mBarcodeTemplateSelector.Location = new System.Drawing.Point(134, 104);
            this.mBarcodeTemplateSelector.Margin = new System.Windows.Forms.Padding(0);
            this.mBarcodeTemplateSelector.Name = "mBarcodeTemplateSelector";
            this.mBarcodeTemplateSelector.Size = new System.Drawing.Size(270, 21);
            this.mBarcodeTemplateSelector.TabIndex = 24;
            this.mBarcodeTemplateSelector.ValueMember = "id";
            // 
            // mBarcodeTemplateRotateButton
            // 
            this.mBarcodeTemplateRotateButton.Enabled = false;
            this.mBarcodeTemplateRotateButton.Image = global::PrintProcessor.Properties.Resources.shape_rotate_clockwise;
            this.mBarcodeTemplateRotateButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.mBarcodeTemplateRotateButton.Location = new System.Drawing.Point(407, 104);
            this.mBarcodeTemplateRotateButton.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.mBarcodeTemplateRotateButton.Name = "mBarcodeTemplateRotateButton";
            this.mBarcodeTemplateRotateButton.Size = new System.Drawing.Size(62, 20);
            this.mBarcodeTemplateRotateButton.TabIndex = 25;
            this.mBarcodeTemplateRotateButton.Text = "Rotate";
            this.mBarcodeTemplateRotateButton.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.mBarcodeTemplateRotateButton.UseVisualStyleBackColor = true;
            this.mBarcodeTemplateRotateButton.Click += new System.EventHandler(this.mBarcodeTemplateRotateButton_Click);
            // 
            // mDisableSecondBarcode
            // 
            this.mDisableSecondBarcode.AutoSize = true;
            this.mDisableSecondBarcode.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mDisableSecondBarcode.Enabled = false;
            this.mDisableSecondBarcode.Location = new System.Drawing.Point(136, 132);
            this.mDisableSecondBarcode.Margin = new System.Windows.Forms.Padding(2);
            this.mDisableSecondBarcode.Name = "mDisableSecondBarcode";
            this.mDisableSecondBarcode.Size = new System.Drawing.Size(266, 22);
            this.mDisableSecondBarcode.TabIndex = 26;
            this.mDisableSecondBarcode.Text = "Disable second barcode";
            this.mDisableSecondBarcode.UseVisualStyleBackColor = true;
            // 
            // mBarcodeLabelSize
            // 
            this.mBarcodeLabelSize.AutoSize = true;
            this.mBarcodeLabelSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mBarcodeLabelSize.Enabled = false;
            this.mBarcodeLabelSize.Location = new System.Drawing.Point(2, 130);
            this.mBarcodeLabelSize.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.mBarcodeLabelSize.Name = "mBarcodeLabelSize";
            this.mBarcodeLabelSize.Size = new System.Drawing.Size(130, 26);
            this.mBarcodeLabelSize.TabIndex = 27;
            this.mBarcodeLabelSize.Text = "Label size:";
            this.mBarcodeLabelSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mUploadToServerCheckBox
            // 
            this.mUploadToServerCheckBox.AutoSize = true;
            this.mUploadToServerCheckBox.Checked = true;
            this.mUploadToServerCheckBox.CheckState = System.Windows.Forms.CheckState.Checked;
            this.mUploadToServerCheckBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.mUploadToServerCheckBox.Enabled = false;
            this.mUploadToServerCheckBox.Location = new System.Drawing.Point(9, 3);
            this.mUploadToServerCheckBox.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
            this.mUploadToServerCheckBox.Name = "mUploadToServerCheckBox";
            this.mUploadToServerCheckBox.Size = new System.Drawing.Size(117, 20);
            this.mUploadToServerCheckBox.TabIndex = 28;
            this.mUploadToServerCheckBox.Tag = "Upload";
            this.mUploadToServerCheckBox.Text = "Upload to ZenvoRio";
            this.mUploadToServerCheckBox.UseVisualStyleBackColor = true;
            this.mUploadToServerCheckBox.CheckedChanged += new System.EventHandler(this.onCheckBoxCheckedChanged);
            // 
            // m_PrintSharedLabelToCheckBox
            // 
            this.m_PrintSharedLabelToCheckBox.AutoSize = true;
            this.m_PrintSharedLabelToCheckBox.Location = new System.Drawing.Point(9, 159);
            this.m_PrintSharedLabelToCheckBox.Margin = new System.Windows.Forms.Padding(9, 3, 3, 3);
            this.m_PrintSharedLabelToCheckBox.Name = "m_PrintSharedLabelToCheckBox";
            this.m_PrintSharedLabelToCheckBox.Size = new System.Drawing.Size(122, 17);
            this.m_PrintSharedLabelToCheckBox.TabIndex = 27;
            this.m_PrintSharedLabelToCheckBox.Tag = "PrintSharedLabel";
            this.m_PrintSharedLabelToCheckBox.Text = "Print shared label to:";
            this.m_PrintSharedLabelToCheckBox.UseVisualStyleBackColor = true;
            // 
            // m_SharedLabelPrintersComboBox
            // 
            this.m_SharedLabelPrintersComboBox.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_SharedLabelPrintersComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_SharedLabelPrintersComboBox.Enabled = false;
            this.m_SharedLabelPrintersComboBox.FormattingEnabled = true;
            this.m_SharedLabelPrintersComboBox.Location = new System.Drawing.Point(134, 156);
            this.m_SharedLabelPrintersComboBox.Margin = new System.Windows.Forms.Padding(0);
            this.m_SharedLabelPrintersComboBox.Name = "m_SharedLabelPrintersComboBox";
            this.m_SharedLabelPrintersComboBox.Size = new System.Drawing.Size(270, 21);
            this.m_SharedLabelPrintersComboBox.TabIndex = 28;
            this.m_SharedLabelPrintersComboBox.Tag = "PrintSharedLabel";
            // 
            // mSharedLabelPrintersCopiesPanel
            // 
            this.mSharedLabelPrintersCopiesPanel.Controls.Add(this.m_SharedLabelsCountNumericUpDown);
            this.mSharedLabelPrintersCopiesPanel.Controls.Add(this.label1);
            this.mSharedLabelPrintersCopiesPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mSharedLabelPrintersCopiesPanel.Location = new System.Drawing.Point(407, 156);
            this.mSharedLabelPrintersCopiesPanel.Margin = new System.Windows.Forms.Padding(3, 0, 0, 0);
            this.mSharedLabelPrintersCopiesPanel.Name = "mSharedLabelPrintersCopiesPanel";
            this.mSharedLabelPrintersCopiesPanel.Size = new System.Drawing.Size(97, 26);
            this.mSharedLabelPrintersCopiesPanel.TabIndex = 29;
            // 
            // m_SharedLabelsCountNumericUpDown
            // 
            this.m_SharedLabelsCountNumericUpDown.Enabled = false;
            this.m_SharedLabelsCountNumericUpDown.Location = new System.Drawing.Point(50, 0);
            this.m_SharedLabelsCountNumericUpDown.Maximum = new decimal(new int[] {
            999,
            0,
            0,
            0});
            this.m_SharedLabelsCountNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_SharedLabelsCountNumericUpDown.Name = "m_SharedLabelsCountNumericUpDown";
            this.m_SharedLabelsCountNumericUpDown.Size = new System.Drawing.Size(41, 20);
            this.m_SharedLabelsCountNumericUpDown.TabIndex = 29;
            this.m_SharedLabelsCountNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 2);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(42, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Copies:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Dock = System.Windows.Forms.DockStyle.Left;
            this.label2.Location = new System.Drawing.Point(2, 182);
            this.label2.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(79, 26);
            this.label2.TabIndex = 30;
            this.label2.Text = "Label template:";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mSharedLabelTemplateSelector
            // 
            this.mSharedLabelTemplateSelector.DisplayMember = "name";
            this.mSharedLabelTemplateSelector.Dock = System.Windows.Forms.DockStyle.Top;
            this.mSharedLabelTemplateSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.mSharedLabelTemplateSelector.Enabled = false;
            this.mSharedLabelTemplateSelector.FormattingEnabled = true;
            this.mSharedLabelTemplateSelector.Location = new System.Drawing.Point(134, 182);
            this.mSharedLabelTemplateSelector.Margin = new System.Windows.Forms.Padding(0);
            this.mSharedLabelTemplateSelector.Name = "mSharedLabelTemplateSelector";
            this.mSharedLabelTemplateSelector.Size = new System.Drawing.Size(270, 21);
            this.mSharedLabelTemplateSelector.TabIndex = 31;
            this.mSharedLabelTemplateSelector.ValueMember = "id";
            // 
            // mSharedLabelSize
            // 
            this.mSharedLabelSize.AutoSize = true;
            this.mSharedLabelSize.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mSharedLabelSize.Location = new System.Drawing.Point(3, 208);
            this.mSharedLabelSize.Name = "mSharedLabelSize";
            this.mSharedLabelSize.Size = new System.Drawing.Size(128, 28);
            this.mSharedLabelSize.TabIndex = 32;
            this.mSharedLabelSize.Text = "Label size:";
            this.mSharedLabelSize.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mViewModePanel
            // 
            this.mViewModePanel.Controls.Add(this.mViewLabelRadioButton);
            this.mViewModePanel.Controls.Add(this.mViewBarcodeRadioButton);
            this.mViewModePanel.Controls.Add(this.label11);
            this.mViewModePanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mViewModePanel.Location = new System.Drawing.Point(137, 211);
            this.mViewModePanel.Name = "mViewModePanel";
            this.mViewModePanel.Size = new System.Drawing.Size(264, 22);
            this.mViewModePanel.TabIndex = 33;
            this.mViewModePanel.Visible = false;
            // 
            // mViewLabelRadioButton
            // 
            this.mViewLabelRadioButton.AutoSize = true;
            this.mViewLabelRadioButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.mViewLabelRadioButton.Location = new System.Drawing.Point(106, 0);
            this.mViewLabelRadioButton.Name = "mViewLabelRadioButton";
            this.mViewLabelRadioButton.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.mViewLabelRadioButton.Size = new System.Drawing.Size(51, 22);
            this.mViewLabelRadioButton.TabIndex = 2;
            this.mViewLabelRadioButton.TabStop = true;
            this.mViewLabelRadioButton.Tag = "ViewLabel";
            this.mViewLabelRadioButton.Text = "Label";
            this.mViewLabelRadioButton.UseVisualStyleBackColor = true;
            this.mViewLabelRadioButton.CheckedChanged += new System.EventHandler(this.onLabelViewModeChanged);
            // 
            // mViewBarcodeRadioButton
            // 
            this.mViewBarcodeRadioButton.AutoSize = true;
            this.mViewBarcodeRadioButton.Checked = true;
            this.mViewBarcodeRadioButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.mViewBarcodeRadioButton.Location = new System.Drawing.Point(41, 0);
            this.mViewBarcodeRadioButton.Name = "mViewBarcodeRadioButton";
            this.mViewBarcodeRadioButton.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
            this.mViewBarcodeRadioButton.Size = new System.Drawing.Size(65, 22);
            this.mViewBarcodeRadioButton.TabIndex = 1;
            this.mViewBarcodeRadioButton.TabStop = true;
            this.mViewBarcodeRadioButton.Tag = "ViewBarcode";
            this.mViewBarcodeRadioButton.Text = "Barcode";
            this.mViewBarcodeRadioButton.UseVisualStyleBackColor = true;
            this.mViewBarcodeRadioButton.CheckedChanged += new System.EventHandler(this.onLabelViewModeChanged);
            // 
            // label11
            // 
            this.label11.Dock = System.Windows.Forms.DockStyle.Left;
            this.label11.Location = new System.Drawing.Point(0, 0);
            this.label11.Margin = new System.Windows.Forms.Padding(2, 0, 3, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(41, 22);
            this.label11.TabIndex = 0;
            this.label11.Text = "View:";
            this.label11.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.mUploadBothRadioButton);
            this.panel1.Controls.Add(this.mUploadAsPdfRadioButton);
            this.panel1.Controls.Add(this.mUploadAsImageRadioButton);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(137, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(264, 20);
            this.panel1.TabIndex = 34;
            // 
            // mUploadBothRadioButton
            // 
            this.mUploadBothRadioButton.AutoSize = true;
            this.mUploadBothRadioButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.mUploadBothRadioButton.Location = new System.Drawing.Point(127, 0);
            this.mUploadBothRadioButton.Name = "mUploadBothRadioButton";
            this.mUploadBothRadioButton.Size = new System.Drawing.Size(46, 20);
            this.mUploadBothRadioButton.TabIndex = 2;
            this.mUploadBothRadioButton.Tag = "UploadBoth";
            this.mUploadBothRadioButton.Text = "both";
            this.mUploadBothRadioButton.UseVisualStyleBackColor = true;
            this.mUploadBothRadioButton.CheckedChanged += new System.EventHandler(this.onUploadDataFormatChanged);
            // 
            // mUploadAsPdfRadioButton
            // 
            this.mUploadAsPdfRadioButton.AutoSize = true;
            this.mUploadAsPdfRadioButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.mUploadAsPdfRadioButton.Location = new System.Drawing.Point(67, 0);
            this.mUploadAsPdfRadioButton.Name = "mUploadAsPdfRadioButton";
            this.mUploadAsPdfRadioButton.Size = new System.Drawing.Size(60, 20);
            this.mUploadAsPdfRadioButton.TabIndex = 1;
            this.mUploadAsPdfRadioButton.Tag = "UploadAsPdf";
            this.mUploadAsPdfRadioButton.Text = "as PDF";
            this.mUploadAsPdfRadioButton.UseVisualStyleBackColor = true;
            this.mUploadAsPdfRadioButton.CheckedChanged += new System.EventHandler(this.onUploadDataFormatChanged);
            // 
            // mUploadAsImageRadioButton
            // 
            this.mUploadAsImageRadioButton.AutoSize = true;
            this.mUploadAsImageRadioButton.Checked = true;
            this.mUploadAsImageRadioButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.mUploadAsImageRadioButton.Location = new System.Drawing.Point(0, 0);
            this.mUploadAsImageRadioButton.Name = "mUploadAsImageRadioButton";
            this.mUploadAsImageRadioButton.Size = new System.Drawing.Size(67, 20);
            this.mUploadAsImageRadioButton.TabIndex = 0;
            this.mUploadAsImageRadioButton.TabStop = true;
            this.mUploadAsImageRadioButton.Tag = "UploadAsImage";
            this.mUploadAsImageRadioButton.Text = "as image";
            this.mUploadAsImageRadioButton.UseVisualStyleBackColor = true;
            this.mUploadAsImageRadioButton.CheckedChanged += new System.EventHandler(this.onUploadDataFormatChanged);
            // 
            // mAutoPrintLabel
            // 
            this.mAutoPrintLabel.AutoSize = true;
            this.mAutoPrintLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mAutoPrintLabel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mAutoPrintLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mAutoPrintLabel.Location = new System.Drawing.Point(407, 0);
            this.mAutoPrintLabel.Name = "mAutoPrintLabel";
            this.mAutoPrintLabel.Size = new System.Drawing.Size(94, 26);
            this.mAutoPrintLabel.TabIndex = 35;
            this.mAutoPrintLabel.Text = "Auto Print: OFF";
            this.mAutoPrintLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mRightBottomLoginUploadPanel
            // 
            this.mRightBottomLoginUploadPanel.Controls.Add(this.mProgressLogLabel);
            this.mRightBottomLoginUploadPanel.Controls.Add(this.mLoginContainerTableLayoutPanel);
            this.mRightBottomLoginUploadPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mRightBottomLoginUploadPanel.Location = new System.Drawing.Point(2, 636);
            this.mRightBottomLoginUploadPanel.Margin = new System.Windows.Forms.Padding(2);
            this.mRightBottomLoginUploadPanel.Name = "mRightBottomLoginUploadPanel";
            this.mRightBottomLoginUploadPanel.Size = new System.Drawing.Size(504, 54);
            this.mRightBottomLoginUploadPanel.TabIndex = 1;
            // 
            // mProgressLogLabel
            // 
            this.mProgressLogLabel.BackColor = System.Drawing.Color.Transparent;
            this.mProgressLogLabel.ForeColor = System.Drawing.Color.Red;
            this.mProgressLogLabel.Location = new System.Drawing.Point(0, 0);
            this.mProgressLogLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.mProgressLogLabel.Name = "mProgressLogLabel";
            this.mProgressLogLabel.Size = new System.Drawing.Size(394, 32);
            this.mProgressLogLabel.TabIndex = 25;
            this.mProgressLogLabel.Text = "Uploading progress";
            this.mProgressLogLabel.Visible = false;
            // 
            // mLoginContainerTableLayoutPanel
            // 
            this.mLoginContainerTableLayoutPanel.ColumnCount = 3;
            this.mLoginContainerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 74F));
            this.mLoginContainerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mLoginContainerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 67F));
            this.mLoginContainerTableLayoutPanel.Controls.Add(this.label4, 0, 0);
            this.mLoginContainerTableLayoutPanel.Controls.Add(this.mLogOutButton, 2, 0);
            this.mLoginContainerTableLayoutPanel.Controls.Add(this.mLoginContainerCenterPanel, 1, 0);
            this.mLoginContainerTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.mLoginContainerTableLayoutPanel.Location = new System.Drawing.Point(0, 31);
            this.mLoginContainerTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.mLoginContainerTableLayoutPanel.Name = "mLoginContainerTableLayoutPanel";
            this.mLoginContainerTableLayoutPanel.RowCount = 1;
            this.mLoginContainerTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mLoginContainerTableLayoutPanel.Size = new System.Drawing.Size(504, 23);
            this.mLoginContainerTableLayoutPanel.TabIndex = 0;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.label4.Location = new System.Drawing.Point(0, 0);
            this.label4.Margin = new System.Windows.Forms.Padding(0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(74, 23);
            this.label4.TabIndex = 29;
            this.label4.Text = "Logged in as:";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // mLogOutButton
            // 
            this.mLogOutButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mLogOutButton.Location = new System.Drawing.Point(437, 0);
            this.mLogOutButton.Margin = new System.Windows.Forms.Padding(0);
            this.mLogOutButton.Name = "mLogOutButton";
            this.mLogOutButton.Size = new System.Drawing.Size(67, 23);
            this.mLogOutButton.TabIndex = 13;
            this.mLogOutButton.Tag = "logout";
            this.mLogOutButton.Text = "Log out";
            this.mLogOutButton.UseVisualStyleBackColor = true;
            this.mLogOutButton.Visible = false;
            this.mLogOutButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // mLoginContainerCenterPanel
            // 
            this.mLoginContainerCenterPanel.Controls.Add(this.mLoginButton);
            this.mLoginContainerCenterPanel.Controls.Add(this.mLoggedUser);
            this.mLoginContainerCenterPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mLoginContainerCenterPanel.Location = new System.Drawing.Point(74, 0);
            this.mLoginContainerCenterPanel.Margin = new System.Windows.Forms.Padding(0);
            this.mLoginContainerCenterPanel.Name = "mLoginContainerCenterPanel";
            this.mLoginContainerCenterPanel.Padding = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.mLoginContainerCenterPanel.Size = new System.Drawing.Size(363, 23);
            this.mLoginContainerCenterPanel.TabIndex = 11;
            // 
            // mLoginButton
            // 
            this.mLoginButton.Dock = System.Windows.Forms.DockStyle.Left;
            this.mLoginButton.Location = new System.Drawing.Point(2, 0);
            this.mLoginButton.Margin = new System.Windows.Forms.Padding(0);
            this.mLoginButton.Name = "mLoginButton";
            this.mLoginButton.Size = new System.Drawing.Size(67, 23);
            this.mLoginButton.TabIndex = 30;
            this.mLoginButton.Tag = "login";
            this.mLoginButton.Text = "Log in";
            this.mLoginButton.UseVisualStyleBackColor = true;
            this.mLoginButton.Visible = false;
            this.mLoginButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // mLoggedUser
            // 
            this.mLoggedUser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)));
            this.mLoggedUser.AutoSize = true;
            this.mLoggedUser.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mLoggedUser.Location = new System.Drawing.Point(0, 5);
            this.mLoggedUser.Margin = new System.Windows.Forms.Padding(0);
            this.mLoggedUser.Name = "mLoggedUser";
            this.mLoggedUser.Size = new System.Drawing.Size(140, 13);
            this.mLoggedUser.TabIndex = 29;
            this.mLoggedUser.Text = "Requesting user data...";
            this.mLoggedUser.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.mLoggedUser.Visible = false;
            // 
            // mRightDataFieldsPanel
            // 
            this.mRightDataFieldsPanel.Controls.Add(this.tableLayoutPanel1);
            this.mRightDataFieldsPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mRightDataFieldsPanel.Location = new System.Drawing.Point(2, 429);
            this.mRightDataFieldsPanel.Margin = new System.Windows.Forms.Padding(2);
            this.mRightDataFieldsPanel.Name = "mRightDataFieldsPanel";
            this.mRightDataFieldsPanel.Size = new System.Drawing.Size(504, 203);
            this.mRightDataFieldsPanel.TabIndex = 2;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.mExtractedDataFields, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.m_AccessPanel, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(504, 203);
            this.tableLayoutPanel1.TabIndex = 0;
            this.tableLayoutPanel1.Tag = "UploadBoth";
            // 
            // mExtractedDataFields
            // 
            this.mExtractedDataFields.AllowUserToAddRows = false;
            this.mExtractedDataFields.AllowUserToDeleteRows = false;
            this.mExtractedDataFields.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.mExtractedDataFields.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.mExtractedDataFields.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.mExtractedDataFields.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.mExtractedDataFields.BackgroundColor = System.Drawing.SystemColors.Window;
            this.mExtractedDataFields.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mExtractedDataFields.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleVertical;
            dataGridViewCellStyle5.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle5.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle5.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle5.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle5.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle5.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.mExtractedDataFields.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle5;
            this.mExtractedDataFields.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mExtractedDataFields.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewComboBoxColumn1,
            this.dataGridViewButtonColumn1,
            this.Custom});
            dataGridViewCellStyle6.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle6.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            dataGridViewCellStyle6.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle6.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle6.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle6.SelectionForeColor = System.Drawing.SystemColors.ControlLightLight;
            dataGridViewCellStyle6.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.mExtractedDataFields.DefaultCellStyle = dataGridViewCellStyle6;
            this.mExtractedDataFields.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mExtractedDataFields.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
            this.mExtractedDataFields.GridColor = System.Drawing.SystemColors.Window;
            this.mExtractedDataFields.Location = new System.Drawing.Point(0, 0);
            this.mExtractedDataFields.Margin = new System.Windows.Forms.Padding(0);
            this.mExtractedDataFields.MultiSelect = false;
            this.mExtractedDataFields.Name = "mExtractedDataFields";
            this.mExtractedDataFields.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
            dataGridViewCellStyle9.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle9.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            dataGridViewCellStyle9.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle9.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle9.SelectionBackColor = System.Drawing.SystemColors.ControlLightLight;
            dataGridViewCellStyle9.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle9.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.mExtractedDataFields.RowHeadersDefaultCellStyle = dataGridViewCellStyle9;
            this.mExtractedDataFields.RowHeadersVisible = false;
            dataGridViewCellStyle15.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            dataGridViewCellStyle15.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle15.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle15.SelectionForeColor = System.Drawing.SystemColors.ControlLightLight;
            this.mExtractedDataFields.RowsDefaultCellStyle = dataGridViewCellStyle15;
            this.mExtractedDataFields.RowTemplate.Height = 25;
            this.mExtractedDataFields.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.mExtractedDataFields.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.mExtractedDataFields.ShowEditingIcon = false;
            this.mExtractedDataFields.Size = new System.Drawing.Size(504, 173);
            this.mExtractedDataFields.TabIndex = 20;
            this.mExtractedDataFields.Visible = false;
            this.mExtractedDataFields.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.mExtractedDataFields_CellContentDoubleClick);
            this.mExtractedDataFields.CellEndEdit += new System.Windows.Forms.DataGridViewCellEventHandler(this.mExtractedDataFields_CellEndEdit);
            this.mExtractedDataFields.CurrentCellDirtyStateChanged += new System.EventHandler(this.mExtractedDataFields_CurrentCellDirtyStateChanged);
            this.mExtractedDataFields.EditingControlShowing += new System.Windows.Forms.DataGridViewEditingControlShowingEventHandler(this.mExtractedDataFields_EditingControlShowing);
            this.mExtractedDataFields.SelectionChanged += new System.EventHandler(this.onExtractedDataFieldsSelectionChanged);
            // 
            // dataGridViewButtonColumn1
            // 
            this.dataGridViewButtonColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.dataGridViewButtonColumn1.HeaderText = "Edit";
            this.dataGridViewButtonColumn1.MinimumWidth = 40;
            this.dataGridViewButtonColumn1.Name = "dataGridViewButtonColumn1";
            this.dataGridViewButtonColumn1.ReadOnly = true;
            this.dataGridViewButtonColumn1.Text = "Edit";
            this.dataGridViewButtonColumn1.Visible = false;
            this.dataGridViewButtonColumn1.Width = 40;
            // 
            // Custom
            // 
            this.Custom.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Custom.HeaderText = "Custom";
            this.Custom.MinimumWidth = 30;
            this.Custom.Name = "Custom";
            this.Custom.Width = 48;
            // 
            // m_AccessPanel
            // 
            this.m_AccessPanel.Controls.Add(this.m_AutoAccessModeCheckBox);
            this.m_AccessPanel.Controls.Add(this.m_AccessModeComboBox);
            this.m_AccessPanel.Controls.Add(this.label9);
            this.m_AccessPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_AccessPanel.Location = new System.Drawing.Point(3, 176);
            this.m_AccessPanel.Name = "m_AccessPanel";
            this.m_AccessPanel.Size = new System.Drawing.Size(498, 24);
            this.m_AccessPanel.TabIndex = 21;
            this.m_AccessPanel.Visible = false;
            // 
            // m_AutoAccessModeCheckBox
            // 
            this.m_AutoAccessModeCheckBox.AutoSize = true;
            this.m_AutoAccessModeCheckBox.Location = new System.Drawing.Point(178, 5);
            this.m_AutoAccessModeCheckBox.Name = "m_AutoAccessModeCheckBox";
            this.m_AutoAccessModeCheckBox.Size = new System.Drawing.Size(48, 17);
            this.m_AutoAccessModeCheckBox.TabIndex = 2;
            this.m_AutoAccessModeCheckBox.Text = "Auto";
            this.m_AutoAccessModeCheckBox.UseVisualStyleBackColor = true;
            this.m_AutoAccessModeCheckBox.CheckedChanged += new System.EventHandler(this.onAccessModeAutoChanged);
            // 
            // m_AccessModeComboBox
            // 
            this.m_AccessModeComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_AccessModeComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_AccessModeComboBox.FormattingEnabled = true;
            this.m_AccessModeComboBox.Items.AddRange(new object[] {
            "Shared",
            "Internal Use",
            "Restricted"});
            this.m_AccessModeComboBox.Location = new System.Drawing.Point(53, 2);
            this.m_AccessModeComboBox.Name = "m_AccessModeComboBox";
            this.m_AccessModeComboBox.Size = new System.Drawing.Size(121, 21);
            this.m_AccessModeComboBox.TabIndex = 1;
            this.m_AccessModeComboBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.onDrawAccessModeComboItem);
            this.m_AccessModeComboBox.SelectedIndexChanged += new System.EventHandler(this.onSelectedAccessModeChanged);
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(4, 6);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(45, 13);
            this.label9.TabIndex = 0;
            this.label9.Text = "Access:";
            // 
            // mRightBarcodePreviewPanel
            // 
            this.mRightBarcodePreviewPanel.Controls.Add(this.mBarcodePreviewPictureBox);
            this.mRightBarcodePreviewPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mRightBarcodePreviewPanel.Location = new System.Drawing.Point(7, 240);
            this.mRightBarcodePreviewPanel.Margin = new System.Windows.Forms.Padding(7, 0, 7, 6);
            this.mRightBarcodePreviewPanel.Name = "mRightBarcodePreviewPanel";
            this.mRightBarcodePreviewPanel.Size = new System.Drawing.Size(494, 42);
            this.mRightBarcodePreviewPanel.TabIndex = 3;
            // 
            // mBarcodePreviewPictureBox
            // 
            this.mBarcodePreviewPictureBox.Location = new System.Drawing.Point(75, 18);
            this.mBarcodePreviewPictureBox.Margin = new System.Windows.Forms.Padding(2);
            this.mBarcodePreviewPictureBox.Name = "mBarcodePreviewPictureBox";
            this.mBarcodePreviewPictureBox.Size = new System.Drawing.Size(67, 32);
            this.mBarcodePreviewPictureBox.TabIndex = 0;
            this.mBarcodePreviewPictureBox.TabStop = false;
            // 
            // mRightBottomButtonsTableLayoutPanel
            // 
            this.mRightBottomButtonsTableLayoutPanel.ColumnCount = 3;
            this.mRightBottomButtonsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mRightBottomButtonsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 333F));
            this.mRightBottomButtonsTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.mRightBottomButtonsTableLayoutPanel.Controls.Add(this.mButtonsContainerTableLayoutPanel, 1, 0);
            this.mRightBottomButtonsTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mRightBottomButtonsTableLayoutPanel.Location = new System.Drawing.Point(0, 703);
            this.mRightBottomButtonsTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0, 5, 0, 5);
            this.mRightBottomButtonsTableLayoutPanel.Name = "mRightBottomButtonsTableLayoutPanel";
            this.mRightBottomButtonsTableLayoutPanel.RowCount = 1;
            this.mRightBottomButtonsTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mRightBottomButtonsTableLayoutPanel.Size = new System.Drawing.Size(514, 22);
            this.mRightBottomButtonsTableLayoutPanel.TabIndex = 1;
            // 
            // mButtonsContainerTableLayoutPanel
            // 
            this.mButtonsContainerTableLayoutPanel.AutoSize = true;
            this.mButtonsContainerTableLayoutPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.mButtonsContainerTableLayoutPanel.ColumnCount = 4;
            this.mButtonsContainerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.mButtonsContainerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.mButtonsContainerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.mButtonsContainerTableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 25F));
            this.mButtonsContainerTableLayoutPanel.Controls.Add(this.m_HelpButton, 0, 0);
            this.mButtonsContainerTableLayoutPanel.Controls.Add(this.m_ApplyButton, 0, 0);
            this.mButtonsContainerTableLayoutPanel.Controls.Add(this.m_CancelButton, 0, 0);
            this.mButtonsContainerTableLayoutPanel.Controls.Add(this.m_OkButton, 0, 0);
            this.mButtonsContainerTableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mButtonsContainerTableLayoutPanel.Location = new System.Drawing.Point(90, 0);
            this.mButtonsContainerTableLayoutPanel.Margin = new System.Windows.Forms.Padding(0);
            this.mButtonsContainerTableLayoutPanel.Name = "mButtonsContainerTableLayoutPanel";
            this.mButtonsContainerTableLayoutPanel.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
            this.mButtonsContainerTableLayoutPanel.RowCount = 1;
            this.mButtonsContainerTableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.mButtonsContainerTableLayoutPanel.Size = new System.Drawing.Size(333, 22);
            this.mButtonsContainerTableLayoutPanel.TabIndex = 0;
            // 
            // m_HelpButton
            // 
            this.m_HelpButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_HelpButton.Location = new System.Drawing.Point(167, 0);
            this.m_HelpButton.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_HelpButton.Name = "m_HelpButton";
            this.m_HelpButton.Size = new System.Drawing.Size(77, 22);
            this.m_HelpButton.TabIndex = 6;
            this.m_HelpButton.Tag = "Help";
            this.m_HelpButton.Text = "Help";
            this.m_HelpButton.UseVisualStyleBackColor = true;
            this.m_HelpButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_ApplyButton
            // 
            this.m_ApplyButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_ApplyButton.Enabled = false;
            this.m_ApplyButton.Location = new System.Drawing.Point(248, 0);
            this.m_ApplyButton.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_ApplyButton.Name = "m_ApplyButton";
            this.m_ApplyButton.Size = new System.Drawing.Size(80, 22);
            this.m_ApplyButton.TabIndex = 5;
            this.m_ApplyButton.Tag = "Apply";
            this.m_ApplyButton.Text = "Apply";
            this.m_ApplyButton.UseVisualStyleBackColor = true;
            this.m_ApplyButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_CancelButton
            // 
            this.m_CancelButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_CancelButton.Location = new System.Drawing.Point(5, 0);
            this.m_CancelButton.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_CancelButton.Name = "m_CancelButton";
            this.m_CancelButton.Size = new System.Drawing.Size(77, 22);
            this.m_CancelButton.TabIndex = 4;
            this.m_CancelButton.Tag = "Cancel";
            this.m_CancelButton.Text = "Cancel";
            this.m_CancelButton.UseVisualStyleBackColor = true;
            this.m_CancelButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // m_OkButton
            // 
            this.m_OkButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_OkButton.Enabled = false;
            this.m_OkButton.Location = new System.Drawing.Point(86, 0);
            this.m_OkButton.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_OkButton.Name = "m_OkButton";
            this.m_OkButton.Size = new System.Drawing.Size(77, 22);
            this.m_OkButton.TabIndex = 3;
            this.m_OkButton.Tag = "Ok";
            this.m_OkButton.Text = "OK";
            this.m_OkButton.UseVisualStyleBackColor = true;
            this.m_OkButton.Click += new System.EventHandler(this.onButtonClick);
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            dataGridViewCellStyle17.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dataGridViewTextBoxColumn1.DefaultCellStyle = dataGridViewCellStyle17;
            this.dataGridViewTextBoxColumn1.HeaderText = "Data Fields";
            this.dataGridViewTextBoxColumn1.MinimumWidth = 130;
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewTextBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            this.dataGridViewTextBoxColumn1.Width = 130;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewTextBoxColumn2.DataPropertyName = "Name";
            this.dataGridViewTextBoxColumn2.HeaderText = "Value";
            this.dataGridViewTextBoxColumn2.MinimumWidth = 50;
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewTextBoxColumn2.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // m_QRCodePictureBox
            // 
            this.m_QRCodePictureBox.BackColor = System.Drawing.Color.Transparent;
            this.m_QRCodePictureBox.Location = new System.Drawing.Point(0, 44);
            this.m_QRCodePictureBox.Name = "m_QRCodePictureBox";
            this.m_QRCodePictureBox.Size = new System.Drawing.Size(53, 46);
            this.m_QRCodePictureBox.TabIndex = 33;
            this.m_QRCodePictureBox.TabStop = false;
            this.m_QRCodePictureBox.Tag = "QRCode";
            this.m_QRCodePictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.onBarcodePictureBoxMouseDown);
            // 
            // m_FieldsSelectionPictureBox
            // 
            this.m_FieldsSelectionPictureBox.BackColor = System.Drawing.Color.Transparent;
            this.m_FieldsSelectionPictureBox.Location = new System.Drawing.Point(238, 223);
            this.m_FieldsSelectionPictureBox.Name = "m_FieldsSelectionPictureBox";
            this.m_FieldsSelectionPictureBox.Size = new System.Drawing.Size(100, 50);
            this.m_FieldsSelectionPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.m_FieldsSelectionPictureBox.TabIndex = 29;
            this.m_FieldsSelectionPictureBox.TabStop = false;
            this.m_FieldsSelectionPictureBox.Tag = "fieldsSelection";
            this.m_FieldsSelectionPictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.onSelectionPictureBoxMouseDown);
            this.m_FieldsSelectionPictureBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.onSelectionPictureBoxMouseMove);
            this.m_FieldsSelectionPictureBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.onSelectionPictureBoxMouseUp);
            // 
            // mSecondDocumentBarcodePictureBox
            // 
            this.mSecondDocumentBarcodePictureBox.BackColor = System.Drawing.Color.Transparent;
            this.mSecondDocumentBarcodePictureBox.Location = new System.Drawing.Point(81, 32);
            this.mSecondDocumentBarcodePictureBox.Margin = new System.Windows.Forms.Padding(2);
            this.mSecondDocumentBarcodePictureBox.Name = "mSecondDocumentBarcodePictureBox";
            this.mSecondDocumentBarcodePictureBox.Size = new System.Drawing.Size(67, 32);
            this.mSecondDocumentBarcodePictureBox.TabIndex = 28;
            this.mSecondDocumentBarcodePictureBox.TabStop = false;
            this.mSecondDocumentBarcodePictureBox.Tag = "secondDocumentBarcode";
            this.mSecondDocumentBarcodePictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.onBarcodePictureBoxMouseDown);
            // 
            // m_BarcodePictureBox
            // 
            this.m_BarcodePictureBox.BackColor = System.Drawing.Color.Transparent;
            this.m_BarcodePictureBox.Location = new System.Drawing.Point(0, 0);
            this.m_BarcodePictureBox.Margin = new System.Windows.Forms.Padding(2);
            this.m_BarcodePictureBox.Name = "m_BarcodePictureBox";
            this.m_BarcodePictureBox.Size = new System.Drawing.Size(67, 32);
            this.m_BarcodePictureBox.TabIndex = 27;
            this.m_BarcodePictureBox.TabStop = false;
            this.m_BarcodePictureBox.Tag = "firstDocumentBarcode";
            this.m_BarcodePictureBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.onBarcodePictureBoxMouseDown);
            // 
            // dataGridViewComboBoxColumn1
            // 
            this.dataGridViewComboBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.dataGridViewComboBoxColumn1.DataPropertyName = "Name";
            this.dataGridViewComboBoxColumn1.HeaderText = "Value";
            this.dataGridViewComboBoxColumn1.MinimumWidth = 50;
            this.dataGridViewComboBoxColumn1.Name = "dataGridViewComboBoxColumn1";
            this.dataGridViewComboBoxColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridViewComboBoxColumn1.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // mProducts
            // 
            this.mProducts.AllowUserToAddRows = false;
            this.mProducts.AllowUserToDeleteRows = false;
            this.mProducts.AllowUserToResizeRows = false;
            dataGridViewCellStyle18.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            dataGridViewCellStyle18.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle18.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(248)))), ((int)(((byte)(248)))), ((int)(((byte)(248)))));
            dataGridViewCellStyle18.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.mProducts.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle18;
            this.mProducts.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.mProducts.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.mProducts.BackgroundColor = System.Drawing.SystemColors.Window;
            this.mProducts.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.mProducts.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleVertical;
            dataGridViewCellStyle21.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle21.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle21.Font = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            dataGridViewCellStyle21.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle21.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(240)))), ((int)(((byte)(240)))), ((int)(((byte)(240)))));
            dataGridViewCellStyle21.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle21.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.mProducts.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle21;
            this.mProducts.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.mProducts.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.mPosColumn,
            this.mProductNameColumn,
            this.mScuColumn,
            this.mUpcColumn,
            this.mQuantityColumn,
            this.mVerifiedColumn});
            this.mProducts.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mProducts.GridColor = System.Drawing.SystemColors.Window;
            this.mProducts.Location = new System.Drawing.Point(3, 291);
            this.mProducts.MultiSelect = false;
            this.mProducts.Name = "mProducts";
            this.mProducts.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Sunken;
            this.mProducts.RowHeadersVisible = false;
            dataGridViewCellStyle22.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            dataGridViewCellStyle22.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle22.SelectionBackColor = System.Drawing.Color.FromArgb(((int)(((byte)(238)))), ((int)(((byte)(238)))), ((int)(((byte)(238)))));
            dataGridViewCellStyle22.SelectionForeColor = System.Drawing.SystemColors.ControlText;
            this.mProducts.RowsDefaultCellStyle = dataGridViewCellStyle22;
            this.mProducts.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.mProducts.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.mProducts.ShowEditingIcon = false;
            this.mProducts.Size = new System.Drawing.Size(502, 133);
            this.mProducts.TabIndex = 4;
            this.mProducts.Visible = false;
            this.mProducts.CellContentDoubleClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.mProducts_CellContentDoubleClick);
            this.mProducts.SelectionChanged += new System.EventHandler(this.mProducts_SelectionChanged);
            // 
            // mPosColumn
            // 
            this.mPosColumn.DataPropertyName = "Pos";
            dataGridViewCellStyle25.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.mPosColumn.DefaultCellStyle = dataGridViewCellStyle25;
            this.mPosColumn.FillWeight = 1F;
            this.mPosColumn.HeaderText = "Pos";
            this.mPosColumn.Name = "mPosColumn";
            this.mPosColumn.ReadOnly = true;
            // 
            // mProductNameColumn
            // 
            this.mProductNameColumn.DataPropertyName = "Name";
            this.mProductNameColumn.FillWeight = 10F;
            this.mProductNameColumn.HeaderText = "Product Name";
            this.mProductNameColumn.Name = "mProductNameColumn";
            // 
            // mScuColumn
            // 
            this.mScuColumn.DataPropertyName = "Sku";
            this.mScuColumn.FillWeight = 2.5F;
            this.mScuColumn.HeaderText = "      SKU";
            this.mScuColumn.Name = "mScuColumn";
            // 
            // mUpcColumn
            // 
            this.mUpcColumn.DataPropertyName = "Upc";
            this.mUpcColumn.FillWeight = cBarcodeMaxRealWidth;
            this.mUpcColumn.HeaderText = "      UPC";
            this.mUpcColumn.Name = "mUpcColumn";
            // 
            // mQuantityColumn
            // 
            this.mQuantityColumn.DataPropertyName = "Qty";
            dataGridViewCellStyle26.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.mQuantityColumn.DefaultCellStyle = dataGridViewCellStyle26;
            this.mQuantityColumn.FillWeight = 1.5F;
            this.mQuantityColumn.HeaderText = "Quantity";
            this.mQuantityColumn.Name = "mQuantityColumn";
            this.mQuantityColumn.ReadOnly = true;
            // 
            // mVerifiedColumn
            // 
            this.mVerifiedColumn.FillWeight = 1.5F;
            this.mVerifiedColumn.HeaderText = "Verified";
            this.mVerifiedColumn.Name = "mVerifiedColumn";
            this.mVerifiedColumn.ReadOnly = true;
            this.mVerifiedColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.mVerifiedColumn.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // ResizableForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1035, 742);
            this.Controls.Add(this.mRootTableLayoutPanel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimumSize = new System.Drawing.Size(803, 489);
            this.Name = "ResizableForm";
            this.Text = "ZenvoRio Printer";
            this.TopMost = true;
            this.mRootTableLayoutPanel.ResumeLayout(false);
            this.mLeftTableLayoutPanel.ResumeLayout(false);
            this.mLeftTableLayoutPanel.PerformLayout();
            this.mLeftTopTitlePanel.ResumeLayout(false);
            this.mLeftTopTitlePanel.PerformLayout();
            this.mLeftPreviewPanel.ResumeLayout(false);
            this.mLeftPreviewPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_PreviewPictureBox)).EndInit();
            this.mLeftBottomPanel.ResumeLayout(false);
            this.mPagerTableLayoutPanel.ResumeLayout(false);
            this.mPagerTableLayoutPanel.PerformLayout();
            this.mPageNavigatorPanel.ResumeLayout(false);
            this.mPageNavigatorPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_PageIdxNumericUpDown)).EndInit();
            this.mDocumentBarcodePropertiesFlowLayoutPanel.ResumeLayout(false);
            this.mDocumentBarcodePropertiesFlowLayoutPanel.PerformLayout();
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.mRightLevel0TableLayoutPanel.ResumeLayout(false);
            this.mRightLevel1TableLayoutPanel.ResumeLayout(false);
            this.mRightTopSettingsPanel.ResumeLayout(false);
            this.mSettingsTopTableLayoutPanel.ResumeLayout(false);
            this.mSettingsTopTableLayoutPanel.PerformLayout();
            this.mFilePrinterCopiesPanel.ResumeLayout(false);
            this.mFilePrinterCopiesPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.mFilePrinterCountNumericUpDown)).EndInit();
            this.mBarcodePrinterCopiesPanel.ResumeLayout(false);
            this.mBarcodePrinterCopiesPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_BarcodesCountNumericUpDown)).EndInit();
            this.mSharedLabelPrintersCopiesPanel.ResumeLayout(false);
            this.mSharedLabelPrintersCopiesPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_SharedLabelsCountNumericUpDown)).EndInit();
            this.mViewModePanel.ResumeLayout(false);
            this.mViewModePanel.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.mRightBottomLoginUploadPanel.ResumeLayout(false);
            this.mLoginContainerTableLayoutPanel.ResumeLayout(false);
            this.mLoginContainerTableLayoutPanel.PerformLayout();
            this.mLoginContainerCenterPanel.ResumeLayout(false);
            this.mLoginContainerCenterPanel.PerformLayout();
            this.mRightDataFieldsPanel.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mExtractedDataFields)).EndInit();
            this.m_AccessPanel.ResumeLayout(false);
            this.m_AccessPanel.PerformLayout();
            this.mRightBarcodePreviewPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.mBarcodePreviewPictureBox)).EndInit();
            this.mRightBottomButtonsTableLayoutPanel.ResumeLayout(false);
            this.mRightBottomButtonsTableLayoutPanel.PerformLayout();
            this.mButtonsContainerTableLayoutPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_QRCodePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_FieldsSelectionPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mSecondDocumentBarcodePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_BarcodePictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mProducts)).EndInit();
            this.ResumeLayout(false);

        }

        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.TableLayoutPanel mRootTableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel mLeftTableLayoutPanel;
        private System.Windows.Forms.Panel mLeftTopTitlePanel;
        private System.Windows.Forms.Button mBarcodeSideTopButton1;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox m_ZoomComboBox;
        private System.Windows.Forms.CheckBox m_FitToPrinterCheckBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.CheckBox m_PanCheckBox;
        private System.Windows.Forms.Panel mLeftPreviewPanel;
        private System.Windows.Forms.Panel m_PicturePanel;
        private System.Windows.Forms.HScrollBar m_PreviewHScrollBar;
        private System.Windows.Forms.VScrollBar m_PreviewVScrollBar;
        private System.Windows.Forms.Button mBarcodeSideLeftButton;
        private System.Windows.Forms.Button mBarcodeSideBottomButton;
        private System.Windows.Forms.Button mBarcodeSideRightButton;
        private System.Windows.Forms.Button mBarcodeSideTopButton;
        private System.Windows.Forms.PictureBox m_PreviewPictureBox;
        private System.Windows.Forms.Panel mLeftBottomPanel;
        private System.Windows.Forms.TableLayoutPanel mPagerTableLayoutPanel;
        private System.Windows.Forms.Panel mPageNavigatorPanel;
        private System.Windows.Forms.NumericUpDown m_PageIdxNumericUpDown;
        private System.Windows.Forms.Label m_TotalPagesCountLabel;
        private System.Windows.Forms.Button m_GoToFirstPageButton;
        private System.Windows.Forms.Button m_GoToLastPageButton;
        private System.Windows.Forms.CheckBox mPrintFirstPageOnlyCheckBox;
        private System.Windows.Forms.FlowLayoutPanel mDocumentBarcodePropertiesFlowLayoutPanel;
        private System.Windows.Forms.Label mDocumentBarcodeLabelPosition;
        private System.Windows.Forms.RadioButton mBarcodeLabelPlacementLeftRadioButton;
        private System.Windows.Forms.RadioButton mBarcodeLabelPlacementTopRadioButton;
        private System.Windows.Forms.RadioButton mBarcodeLabelPlacementRightRadioButton;
        private System.Windows.Forms.RadioButton mBarcodeLabelPlacementBottomRadioButton;
        private System.Windows.Forms.RadioButton mBarcodeLabelNoneRadioButton;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.RadioButton m_SmallQRCodeRadioButton;
        private System.Windows.Forms.RadioButton m_MediumQRCodeRadioButton;
        private System.Windows.Forms.RadioButton m_LargeQRCodeRadioButton;
        private System.Windows.Forms.CheckBox mDisableFirstBarcodeCheckBox;
        private System.Windows.Forms.CheckBox mDisableSecondBarcodeCheckBox;
        private System.Windows.Forms.TableLayoutPanel mRightLevel0TableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel mRightLevel1TableLayoutPanel;
        private System.Windows.Forms.Panel mRightTopSettingsPanel;
        private System.Windows.Forms.TableLayoutPanel mSettingsTopTableLayoutPanel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox mDepartmentsSelector;
        private System.Windows.Forms.CheckBox m_PrintFileToCheckBox;
        private System.Windows.Forms.ComboBox m_FilePrintersComboBox;
        private System.Windows.Forms.CheckBox m_PrintBarcodeToCheckBox;
        private System.Windows.Forms.ComboBox m_BarcodePrintersComboBox;
        private System.Windows.Forms.Panel mFilePrinterCopiesPanel;
        private System.Windows.Forms.NumericUpDown mFilePrinterCountNumericUpDown;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel mBarcodePrinterCopiesPanel;
        private System.Windows.Forms.NumericUpDown m_BarcodesCountNumericUpDown;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label mBarcodeTemplateLabel;
        private System.Windows.Forms.ComboBox mBarcodeTemplateSelector;
        private System.Windows.Forms.Button mBarcodeTemplateRotateButton;
        private System.Windows.Forms.CheckBox mDisableSecondBarcode;
        private System.Windows.Forms.Label mBarcodeLabelSize;
        private System.Windows.Forms.CheckBox mUploadToServerCheckBox;
        private System.Windows.Forms.CheckBox m_PrintSharedLabelToCheckBox;
        private System.Windows.Forms.ComboBox m_SharedLabelPrintersComboBox;
        private System.Windows.Forms.Panel mSharedLabelPrintersCopiesPanel;
        private System.Windows.Forms.NumericUpDown m_SharedLabelsCountNumericUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox mSharedLabelTemplateSelector;
        private System.Windows.Forms.Label mSharedLabelSize;
        private System.Windows.Forms.Panel mViewModePanel;
        private System.Windows.Forms.RadioButton mViewLabelRadioButton;
        private System.Windows.Forms.RadioButton mViewBarcodeRadioButton;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.RadioButton mUploadBothRadioButton;
        private System.Windows.Forms.RadioButton mUploadAsPdfRadioButton;
        private System.Windows.Forms.RadioButton mUploadAsImageRadioButton;
        private System.Windows.Forms.Label mAutoPrintLabel;
        private System.Windows.Forms.Panel mRightBottomLoginUploadPanel;
        private System.Windows.Forms.Label mProgressLogLabel;
        private System.Windows.Forms.TableLayoutPanel mLoginContainerTableLayoutPanel;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button mLogOutButton;
        private System.Windows.Forms.Panel mLoginContainerCenterPanel;
        private System.Windows.Forms.Button mLoginButton;
        private System.Windows.Forms.Label mLoggedUser;
        private System.Windows.Forms.Panel mRightDataFieldsPanel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.DataGridView mExtractedDataFields;
        private System.Windows.Forms.DataGridViewButtonColumn dataGridViewButtonColumn1;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Custom;
        private System.Windows.Forms.Panel m_AccessPanel;
        private System.Windows.Forms.CheckBox m_AutoAccessModeCheckBox;
        private System.Windows.Forms.ComboBox m_AccessModeComboBox;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Panel mRightBarcodePreviewPanel;
        private System.Windows.Forms.PictureBox mBarcodePreviewPictureBox;
        private System.Windows.Forms.TableLayoutPanel mRightBottomButtonsTableLayoutPanel;
        private System.Windows.Forms.TableLayoutPanel mButtonsContainerTableLayoutPanel;
        private System.Windows.Forms.Button m_HelpButton;
        private System.Windows.Forms.Button m_ApplyButton;
        private System.Windows.Forms.Button m_CancelButton;
        private System.Windows.Forms.Button m_OkButton;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private PrintProcessor.TransparentPictureBox m_QRCodePictureBox;
        private PrintProcessor.TransparentPictureBox m_FieldsSelectionPictureBox;
        private PrintProcessor.TransparentPictureBox mSecondDocumentBarcodePictureBox;
        private PrintProcessor.TransparentPictureBox m_BarcodePictureBox;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewComboBoxColumn1;
        private PrintProcessor.RODataGridView mProducts;
        private System.Windows.Forms.DataGridViewTextBoxColumn mPosColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn mProductNameColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn mScuColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn mUpcColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn mQuantityColumn;
        private System.Windows.Forms.DataGridViewImageColumn mVerifiedColumn;
    }
}
