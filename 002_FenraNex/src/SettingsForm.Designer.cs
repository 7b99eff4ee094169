namespace FenraNex
{
    partial class SettingsForm
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SettingsForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.m_OKButton = new System.Windows.Forms.Button();
            this.m_CancelButton = new System.Windows.Forms.Button();
            this.m_StateLabel = new System.Windows.Forms.Label();
            this.m_TabControl = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.mSaveDocumentsDataCheckBox = new System.Windows.Forms.CheckBox();
            this.m_NoNotLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveNotLogoButton = new System.Windows.Forms.Button();
            this.m_SetNotLogoButton = new System.Windows.Forms.Button();
            this.m_CompanyNotLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.label15 = new System.Windows.Forms.Label();
            this.m_NoLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveLogoButton = new System.Windows.Forms.Button();
            this.m_SetLogoButton = new System.Windows.Forms.Button();
            this.label16 = new System.Windows.Forms.Label();
            this.m_CompanyLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.m_LoginButton = new System.Windows.Forms.Button();
            this.m_LoginStateLabel = new System.Windows.Forms.Label();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.label2 = new System.Windows.Forms.Label();
            this.m_ShowNotificationPeriodNumericUpDown = new System.Windows.Forms.NumericUpDown();
            this.label1 = new System.Windows.Forms.Label();
            this.m_ShowNotificationUntilClickedCheckBox = new System.Windows.Forms.CheckBox();
            this.m_ShowNotificationsCheckBox = new System.Windows.Forms.CheckBox();
            this.m_HotFolderTabPage = new System.Windows.Forms.TabPage();
            this.label3 = new System.Windows.Forms.Label();
            this.m_HotFolderDelayUpDown = new System.Windows.Forms.NumericUpDown();
            this.label4 = new System.Windows.Forms.Label();
            this.m_SelectHotFolderButton = new System.Windows.Forms.Button();
            this.m_HotFolderTextBox = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.m_HotFolderEnabledCheckBox = new System.Windows.Forms.CheckBox();
            this.m_QuickBooksTabPage = new System.Windows.Forms.TabPage();
            this.m_PrintLineNumbersQBOPOs = new System.Windows.Forms.CheckBox();
            this.m_PrintLineNumbersQBOInvoices = new System.Windows.Forms.CheckBox();
            this.label33 = new System.Windows.Forms.Label();
            this.mQBRenewTokenButton = new System.Windows.Forms.Button();
            this.m_PrintItemCodesQBOPOs = new System.Windows.Forms.CheckBox();
            this.m_PrintItemCodesQBOInvoices = new System.Windows.Forms.CheckBox();
            this.label29 = new System.Windows.Forms.Label();
            this.m_AutoPrintUpdatedQBOPOs = new System.Windows.Forms.CheckBox();
            this.m_AutoPrintNewQBOPOs = new System.Windows.Forms.CheckBox();
            this.label22 = new System.Windows.Forms.Label();
            this.m_AutoPrintUpdatedQBOInvoices = new System.Windows.Forms.CheckBox();
            this.m_AutoPrintNewQBOInvoices = new System.Windows.Forms.CheckBox();
            this.label13 = new System.Windows.Forms.Label();
            this.m_NoQBNotLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveQBNotLogoButton = new System.Windows.Forms.Button();
            this.m_SetQBNotLogoButton = new System.Windows.Forms.Button();
            this.m_QBCompanyNotLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.label8 = new System.Windows.Forms.Label();
            this.m_NoQBLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveQBLogoButton = new System.Windows.Forms.Button();
            this.m_SetQBLogoButton = new System.Windows.Forms.Button();
            this.label11 = new System.Windows.Forms.Label();
            this.m_QBCompanyLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.m_QBConnectButton = new System.Windows.Forms.Button();
            this.m_QBCompanyName = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.m_QBPeriodUpDown = new System.Windows.Forms.NumericUpDown();
            this.label7 = new System.Windows.Forms.Label();
            this.m_AutoCheckQBInvoices = new System.Windows.Forms.CheckBox();
            this.m_QBCustomFieldsList = new System.Windows.Forms.ComboBox();
            this.label9 = new System.Windows.Forms.Label();
            this.m_QuickBooksDTabPage = new System.Windows.Forms.TabPage();
            this.m_PrintLineNumbersQBDPOs = new System.Windows.Forms.CheckBox();
            this.m_PrintLineNumbersQBDInvoices = new System.Windows.Forms.CheckBox();
            this.label34 = new System.Windows.Forms.Label();
            this.m_PrintItemCodesQBDPOs = new System.Windows.Forms.CheckBox();
            this.m_PrintItemCodesQBDInvoices = new System.Windows.Forms.CheckBox();
            this.label30 = new System.Windows.Forms.Label();
            this.m_AutoPrintUpdatedQBDPOs = new System.Windows.Forms.CheckBox();
            this.m_AutoPrintNewQBDPOs = new System.Windows.Forms.CheckBox();
            this.label24 = new System.Windows.Forms.Label();
            this.m_AutoPrintUpdatedQBDInvoices = new System.Windows.Forms.CheckBox();
            this.m_AutoPrintNewQBDInvoices = new System.Windows.Forms.CheckBox();
            this.label26 = new System.Windows.Forms.Label();
            this.m_NoQBDNotLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveQBDNotLogoButton = new System.Windows.Forms.Button();
            this.m_SetQBDNotLogoButton = new System.Windows.Forms.Button();
            this.m_QBDCompanyNotLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.label18 = new System.Windows.Forms.Label();
            this.m_NoQBDLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveQBDLogoButton = new System.Windows.Forms.Button();
            this.m_SetQBDLogoButton = new System.Windows.Forms.Button();
            this.label20 = new System.Windows.Forms.Label();
            this.m_QBDCompanyLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.m_QBDConnectButton = new System.Windows.Forms.Button();
            this.m_QBDCompanyName = new System.Windows.Forms.Label();
            this.label17 = new System.Windows.Forms.Label();
            this.m_ShopifyTabPage = new System.Windows.Forms.TabPage();
            this.m_PrintLineNumbersShopifyInvoices = new System.Windows.Forms.CheckBox();
            this.label35 = new System.Windows.Forms.Label();
            this.m_PrintItemCodesShopifyInvoices = new System.Windows.Forms.CheckBox();
            this.label31 = new System.Windows.Forms.Label();
            this.m_AutoPrintUpdatedShopifyInvoices = new System.Windows.Forms.CheckBox();
            this.m_AutoPrintNewShopifyInvoices = new System.Windows.Forms.CheckBox();
            this.label27 = new System.Windows.Forms.Label();
            this.m_NoShopifyNotLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveShopifyNotLogoButton = new System.Windows.Forms.Button();
            this.m_SetShopifyNotLogoButton = new System.Windows.Forms.Button();
            this.m_ShopifyCompanyNotLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.label14 = new System.Windows.Forms.Label();
            this.m_NoShopifyLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveShopifyLogoButton = new System.Windows.Forms.Button();
            this.m_SetShopifyLogoButton = new System.Windows.Forms.Button();
            this.label19 = new System.Windows.Forms.Label();
            this.m_ShopifyCompanyLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.m_ShopifyConnectButton = new System.Windows.Forms.Button();
            this.m_ShopifyCompanyName = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.m_FreshBooksTabPage = new System.Windows.Forms.TabPage();
            this.m_PrintLineNumbersFBInvoices = new System.Windows.Forms.CheckBox();
            this.label36 = new System.Windows.Forms.Label();
            this.m_PrintItemCodesFBInvoices = new System.Windows.Forms.CheckBox();
            this.label32 = new System.Windows.Forms.Label();
            this.m_AutoPrintUpdatedFBInvoices = new System.Windows.Forms.CheckBox();
            this.m_AutoPrintNewFBInvoices = new System.Windows.Forms.CheckBox();
            this.label28 = new System.Windows.Forms.Label();
            this.m_NoFBNotLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveFBNotLogoButton = new System.Windows.Forms.Button();
            this.m_SetFBNotLogoButton = new System.Windows.Forms.Button();
            this.m_FBCompanyNotLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.label21 = new System.Windows.Forms.Label();
            this.m_NoFBLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveFBLogoButton = new System.Windows.Forms.Button();
            this.m_SetFBLogoButton = new System.Windows.Forms.Button();
            this.label23 = new System.Windows.Forms.Label();
            this.m_FBCompanyLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.m_FBConnectButton = new System.Windows.Forms.Button();
            this.m_FBCompanyName = new System.Windows.Forms.Label();
            this.label25 = new System.Windows.Forms.Label();
            this.m_ShipStationTabPage = new System.Windows.Forms.TabPage();
            this.m_RemoveSSTNotLogoButton = new System.Windows.Forms.Button();
            this.m_PrintLineNumbersSSTInvoices = new System.Windows.Forms.CheckBox();
            this.label37 = new System.Windows.Forms.Label();
            this.m_PrintItemCodesSSTInvoices = new System.Windows.Forms.CheckBox();
            this.label38 = new System.Windows.Forms.Label();
            this.m_AutoPrintUpdatedSSTInvoices = new System.Windows.Forms.CheckBox();
            this.m_AutoPrintNewSSTInvoices = new System.Windows.Forms.CheckBox();
            this.label39 = new System.Windows.Forms.Label();
            this.m_NoSSTNotLogoLabel = new System.Windows.Forms.Label();
            this.m_SetSSTNotLogoButton = new System.Windows.Forms.Button();
            this.m_SSTCompanyNotLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.label41 = new System.Windows.Forms.Label();
            this.m_NoSSTLogoLabel = new System.Windows.Forms.Label();
            this.m_RemoveSSTLogoButton = new System.Windows.Forms.Button();
            this.m_SetSSTLogoButton = new System.Windows.Forms.Button();
            this.label43 = new System.Windows.Forms.Label();
            this.m_SSTCompanyLogoPictureBox = new System.Windows.Forms.PictureBox();
            this.m_SSTConnectButton = new System.Windows.Forms.Button();
            this.m_SSTCompanyName = new System.Windows.Forms.Label();
            this.label45 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.m_TabControl.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_CompanyNotLogoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_CompanyLogoPictureBox)).BeginInit();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_ShowNotificationPeriodNumericUpDown)).BeginInit();
            this.m_HotFolderTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_HotFolderDelayUpDown)).BeginInit();
            this.m_QuickBooksTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_QBCompanyNotLogoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_QBCompanyLogoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_QBPeriodUpDown)).BeginInit();
            this.m_QuickBooksDTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_QBDCompanyNotLogoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_QBDCompanyLogoPictureBox)).BeginInit();
            this.m_ShopifyTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_ShopifyCompanyNotLogoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ShopifyCompanyLogoPictureBox)).BeginInit();
            this.m_FreshBooksTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_FBCompanyNotLogoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_FBCompanyLogoPictureBox)).BeginInit();
            this.m_ShipStationTabPage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_SSTCompanyNotLogoPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_SSTCompanyLogoPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_TabControl, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(634, 610);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanel2.Controls.Add(this.m_OKButton, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.m_CancelButton, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.m_StateLabel, 0, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 578);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(628, 29);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // m_OKButton
            // 
            this.m_OKButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_OKButton.Location = new System.Drawing.Point(521, 3);
            this.m_OKButton.Name = "m_OKButton";
            this.m_OKButton.Size = new System.Drawing.Size(44, 23);
            this.m_OKButton.TabIndex = 0;
            this.m_OKButton.Text = "OK";
            this.m_OKButton.UseVisualStyleBackColor = true;
            this.m_OKButton.Click += new System.EventHandler(this.onOKButtonClick);
            // 
            // m_CancelButton
            // 
            this.m_CancelButton.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_CancelButton.Location = new System.Drawing.Point(571, 3);
            this.m_CancelButton.Name = "m_CancelButton";
            this.m_CancelButton.Size = new System.Drawing.Size(54, 23);
            this.m_CancelButton.TabIndex = 1;
            this.m_CancelButton.Text = "Cancel";
            this.m_CancelButton.UseVisualStyleBackColor = true;
            this.m_CancelButton.Click += new System.EventHandler(this.onCancelButtonClick);
            // 
            // m_StateLabel
            // 
            this.m_StateLabel.AutoSize = true;
            this.m_StateLabel.Dock = System.Windows.Forms.DockStyle.Left;
            this.m_StateLabel.Location = new System.Drawing.Point(3, 0);
            this.m_StateLabel.Name = "m_StateLabel";
            this.m_StateLabel.Size = new System.Drawing.Size(38, 29);
            this.m_StateLabel.TabIndex = 2;
            this.m_StateLabel.Text = "Ready";
            this.m_StateLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_TabControl
            // 
            this.m_TabControl.Controls.Add(this.tabPage1);
            this.m_TabControl.Controls.Add(this.tabPage2);
            this.m_TabControl.Controls.Add(this.m_HotFolderTabPage);
            this.m_TabControl.Controls.Add(this.m_QuickBooksTabPage);
            this.m_TabControl.Controls.Add(this.m_QuickBooksDTabPage);
            this.m_TabControl.Controls.Add(this.m_ShopifyTabPage);
            this.m_TabControl.Controls.Add(this.m_FreshBooksTabPage);
            this.m_TabControl.Controls.Add(this.m_ShipStationTabPage);
            this.m_TabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_TabControl.Location = new System.Drawing.Point(3, 3);
            this.m_TabControl.Multiline = true;
            this.m_TabControl.Name = "m_TabControl";
            this.m_TabControl.SelectedIndex = 0;
            this.m_TabControl.Size = new System.Drawing.Size(628, 569);
            this.m_TabControl.TabIndex = 1;
            this.m_TabControl.SelectedIndexChanged += new System.EventHandler(this.onSelectedTabChanged);
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.mSaveDocumentsDataCheckBox);
            this.tabPage1.Controls.Add(this.m_NoNotLogoLabel);
            this.tabPage1.Controls.Add(this.m_RemoveNotLogoButton);
            this.tabPage1.Controls.Add(this.m_SetNotLogoButton);
            this.tabPage1.Controls.Add(this.m_CompanyNotLogoPictureBox);
            this.tabPage1.Controls.Add(this.label15);
            this.tabPage1.Controls.Add(this.m_NoLogoLabel);
            this.tabPage1.Controls.Add(this.m_RemoveLogoButton);
            this.tabPage1.Controls.Add(this.m_SetLogoButton);
            this.tabPage1.Controls.Add(this.label16);
            this.tabPage1.Controls.Add(this.m_CompanyLogoPictureBox);
            this.tabPage1.Controls.Add(this.m_LoginButton);
            this.tabPage1.Controls.Add(this.m_LoginStateLabel);
            this.tabPage1.Location = new System.Drawing.Point(4, 22);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(620, 543);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Account";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // mSaveDocumentsDataCheckBox
            // 
            this.mSaveDocumentsDataCheckBox.AutoSize = true;
            this.mSaveDocumentsDataCheckBox.Location = new System.Drawing.Point(14, 374);
            this.mSaveDocumentsDataCheckBox.Name = "mSaveDocumentsDataCheckBox";
            this.mSaveDocumentsDataCheckBox.Size = new System.Drawing.Size(273, 17);
            this.mSaveDocumentsDataCheckBox.TabIndex = 47;
            this.mSaveDocumentsDataCheckBox.Text = "Save incoming documents data (For debug purpose)";
            this.mSaveDocumentsDataCheckBox.UseVisualStyleBackColor = true;
            this.mSaveDocumentsDataCheckBox.CheckedChanged += new System.EventHandler(this.mSaveDocumentsDataCheckBox_CheckedChanged);
            // 
            // m_NoNotLogoLabel
            // 
            this.m_NoNotLogoLabel.AutoSize = true;
            this.m_NoNotLogoLabel.Location = new System.Drawing.Point(283, 190);
            this.m_NoNotLogoLabel.Name = "m_NoNotLogoLabel";
            this.m_NoNotLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoNotLogoLabel.TabIndex = 46;
            this.m_NoNotLogoLabel.Text = "No logo";
            // 
            // m_RemoveNotLogoButton
            // 
            this.m_RemoveNotLogoButton.Enabled = false;
            this.m_RemoveNotLogoButton.Location = new System.Drawing.Point(346, 113);
            this.m_RemoveNotLogoButton.Name = "m_RemoveNotLogoButton";
            this.m_RemoveNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveNotLogoButton.TabIndex = 45;
            this.m_RemoveNotLogoButton.Tag = "Remove";
            this.m_RemoveNotLogoButton.Text = "Remove";
            this.m_RemoveNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetNotLogoButton
            // 
            this.m_SetNotLogoButton.Location = new System.Drawing.Point(253, 113);
            this.m_SetNotLogoButton.Name = "m_SetNotLogoButton";
            this.m_SetNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetNotLogoButton.TabIndex = 44;
            this.m_SetNotLogoButton.Tag = "Upload";
            this.m_SetNotLogoButton.Text = "Setup";
            this.m_SetNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_CompanyNotLogoPictureBox
            // 
            this.m_CompanyNotLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_CompanyNotLogoPictureBox.Location = new System.Drawing.Point(254, 145);
            this.m_CompanyNotLogoPictureBox.Name = "m_CompanyNotLogoPictureBox";
            this.m_CompanyNotLogoPictureBox.Size = new System.Drawing.Size(100, 100);
            this.m_CompanyNotLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_CompanyNotLogoPictureBox.TabIndex = 43;
            this.m_CompanyNotLogoPictureBox.TabStop = false;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(252, 89);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(86, 13);
            this.label15.TabIndex = 42;
            this.label15.Text = "Thumbnail Logo:";
            // 
            // m_NoLogoLabel
            // 
            this.m_NoLogoLabel.AutoSize = true;
            this.m_NoLogoLabel.Location = new System.Drawing.Point(107, 250);
            this.m_NoLogoLabel.Name = "m_NoLogoLabel";
            this.m_NoLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoLogoLabel.TabIndex = 31;
            this.m_NoLogoLabel.Text = "No logo";
            // 
            // m_RemoveLogoButton
            // 
            this.m_RemoveLogoButton.Enabled = false;
            this.m_RemoveLogoButton.Location = new System.Drawing.Point(106, 112);
            this.m_RemoveLogoButton.Name = "m_RemoveLogoButton";
            this.m_RemoveLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveLogoButton.TabIndex = 30;
            this.m_RemoveLogoButton.Tag = "Remove";
            this.m_RemoveLogoButton.Text = "Remove";
            this.m_RemoveLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetLogoButton
            // 
            this.m_SetLogoButton.Location = new System.Drawing.Point(13, 112);
            this.m_SetLogoButton.Name = "m_SetLogoButton";
            this.m_SetLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetLogoButton.TabIndex = 29;
            this.m_SetLogoButton.Tag = "Upload";
            this.m_SetLogoButton.Text = "Setup";
            this.m_SetLogoButton.UseVisualStyleBackColor = true;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(13, 89);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(81, 13);
            this.label16.TabIndex = 28;
            this.label16.Text = "Company Logo:";
            // 
            // m_CompanyLogoPictureBox
            // 
            this.m_CompanyLogoPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_CompanyLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_CompanyLogoPictureBox.Location = new System.Drawing.Point(13, 145);
            this.m_CompanyLogoPictureBox.Name = "m_CompanyLogoPictureBox";
            this.m_CompanyLogoPictureBox.Size = new System.Drawing.Size(222, 222);
            this.m_CompanyLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_CompanyLogoPictureBox.TabIndex = 27;
            this.m_CompanyLogoPictureBox.TabStop = false;
            // 
            // m_LoginButton
            // 
            this.m_LoginButton.Location = new System.Drawing.Point(12, 46);
            this.m_LoginButton.Name = "m_LoginButton";
            this.m_LoginButton.Size = new System.Drawing.Size(75, 23);
            this.m_LoginButton.TabIndex = 1;
            this.m_LoginButton.Text = "button1";
            this.m_LoginButton.UseVisualStyleBackColor = true;
            this.m_LoginButton.Click += new System.EventHandler(this.onLoginButtonClick);
            // 
            // m_LoginStateLabel
            // 
            this.m_LoginStateLabel.AutoSize = true;
            this.m_LoginStateLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_LoginStateLabel.Location = new System.Drawing.Point(11, 18);
            this.m_LoginStateLabel.Name = "m_LoginStateLabel";
            this.m_LoginStateLabel.Size = new System.Drawing.Size(41, 15);
            this.m_LoginStateLabel.TabIndex = 0;
            this.m_LoginStateLabel.Text = "label1";
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.label2);
            this.tabPage2.Controls.Add(this.m_ShowNotificationPeriodNumericUpDown);
            this.tabPage2.Controls.Add(this.label1);
            this.tabPage2.Controls.Add(this.m_ShowNotificationUntilClickedCheckBox);
            this.tabPage2.Controls.Add(this.m_ShowNotificationsCheckBox);
            this.tabPage2.Location = new System.Drawing.Point(4, 22);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(599, 543);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Notifications";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(121, 72);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(32, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "secs.";
            // 
            // m_ShowNotificationPeriodNumericUpDown
            // 
            this.m_ShowNotificationPeriodNumericUpDown.Location = new System.Drawing.Point(67, 70);
            this.m_ShowNotificationPeriodNumericUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.m_ShowNotificationPeriodNumericUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_ShowNotificationPeriodNumericUpDown.Name = "m_ShowNotificationPeriodNumericUpDown";
            this.m_ShowNotificationPeriodNumericUpDown.Size = new System.Drawing.Size(48, 20);
            this.m_ShowNotificationPeriodNumericUpDown.TabIndex = 3;
            this.m_ShowNotificationPeriodNumericUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(29, 72);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(34, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Show";
            // 
            // m_ShowNotificationUntilClickedCheckBox
            // 
            this.m_ShowNotificationUntilClickedCheckBox.AutoSize = true;
            this.m_ShowNotificationUntilClickedCheckBox.Location = new System.Drawing.Point(28, 43);
            this.m_ShowNotificationUntilClickedCheckBox.Name = "m_ShowNotificationUntilClickedCheckBox";
            this.m_ShowNotificationUntilClickedCheckBox.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.m_ShowNotificationUntilClickedCheckBox.Size = new System.Drawing.Size(112, 17);
            this.m_ShowNotificationUntilClickedCheckBox.TabIndex = 1;
            this.m_ShowNotificationUntilClickedCheckBox.Text = "Show until clicked";
            this.m_ShowNotificationUntilClickedCheckBox.UseVisualStyleBackColor = true;
            this.m_ShowNotificationUntilClickedCheckBox.CheckedChanged += new System.EventHandler(this.onShowNotificationUntilClickedCheckBoxChanged);
            // 
            // m_ShowNotificationsCheckBox
            // 
            this.m_ShowNotificationsCheckBox.AutoSize = true;
            this.m_ShowNotificationsCheckBox.Location = new System.Drawing.Point(13, 16);
            this.m_ShowNotificationsCheckBox.Name = "m_ShowNotificationsCheckBox";
            this.m_ShowNotificationsCheckBox.Size = new System.Drawing.Size(114, 17);
            this.m_ShowNotificationsCheckBox.TabIndex = 0;
            this.m_ShowNotificationsCheckBox.Text = "Show Notifications";
            this.m_ShowNotificationsCheckBox.UseVisualStyleBackColor = true;
            this.m_ShowNotificationsCheckBox.CheckedChanged += new System.EventHandler(this.onShowNotificationsCheckBoxChanged);
            // 
            // m_HotFolderTabPage
            // 
            this.m_HotFolderTabPage.Controls.Add(this.label3);
            this.m_HotFolderTabPage.Controls.Add(this.m_HotFolderDelayUpDown);
            this.m_HotFolderTabPage.Controls.Add(this.label4);
            this.m_HotFolderTabPage.Controls.Add(this.m_SelectHotFolderButton);
            this.m_HotFolderTabPage.Controls.Add(this.m_HotFolderTextBox);
            this.m_HotFolderTabPage.Controls.Add(this.label5);
            this.m_HotFolderTabPage.Controls.Add(this.m_HotFolderEnabledCheckBox);
            this.m_HotFolderTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_HotFolderTabPage.Name = "m_HotFolderTabPage";
            this.m_HotFolderTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.m_HotFolderTabPage.Size = new System.Drawing.Size(599, 543);
            this.m_HotFolderTabPage.TabIndex = 2;
            this.m_HotFolderTabPage.Text = "Hot Folder";
            this.m_HotFolderTabPage.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(127, 76);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(29, 13);
            this.label3.TabIndex = 13;
            this.label3.Text = "secs";
            // 
            // m_HotFolderDelayUpDown
            // 
            this.m_HotFolderDelayUpDown.Location = new System.Drawing.Point(53, 74);
            this.m_HotFolderDelayUpDown.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.m_HotFolderDelayUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_HotFolderDelayUpDown.Name = "m_HotFolderDelayUpDown";
            this.m_HotFolderDelayUpDown.Size = new System.Drawing.Size(72, 20);
            this.m_HotFolderDelayUpDown.TabIndex = 11;
            this.m_HotFolderDelayUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(10, 76);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(34, 13);
            this.label4.TabIndex = 12;
            this.label4.Text = "Dealy";
            // 
            // m_SelectHotFolderButton
            // 
            this.m_SelectHotFolderButton.Location = new System.Drawing.Point(330, 38);
            this.m_SelectHotFolderButton.Name = "m_SelectHotFolderButton";
            this.m_SelectHotFolderButton.Size = new System.Drawing.Size(26, 23);
            this.m_SelectHotFolderButton.TabIndex = 10;
            this.m_SelectHotFolderButton.Tag = "SelectFolder";
            this.m_SelectHotFolderButton.Text = "...";
            this.m_SelectHotFolderButton.UseVisualStyleBackColor = true;
            this.m_SelectHotFolderButton.Click += new System.EventHandler(this.onSelectHotFolderButtonClick);
            // 
            // m_HotFolderTextBox
            // 
            this.m_HotFolderTextBox.Location = new System.Drawing.Point(53, 40);
            this.m_HotFolderTextBox.Name = "m_HotFolderTextBox";
            this.m_HotFolderTextBox.ReadOnly = true;
            this.m_HotFolderTextBox.Size = new System.Drawing.Size(271, 20);
            this.m_HotFolderTextBox.TabIndex = 8;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(10, 43);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(36, 13);
            this.label5.TabIndex = 9;
            this.label5.Text = "Folder";
            // 
            // m_HotFolderEnabledCheckBox
            // 
            this.m_HotFolderEnabledCheckBox.AutoSize = true;
            this.m_HotFolderEnabledCheckBox.Location = new System.Drawing.Point(12, 12);
            this.m_HotFolderEnabledCheckBox.Name = "m_HotFolderEnabledCheckBox";
            this.m_HotFolderEnabledCheckBox.Size = new System.Drawing.Size(117, 17);
            this.m_HotFolderEnabledCheckBox.TabIndex = 7;
            this.m_HotFolderEnabledCheckBox.Text = "Hot Folder Enabled";
            this.m_HotFolderEnabledCheckBox.UseVisualStyleBackColor = true;
            this.m_HotFolderEnabledCheckBox.CheckedChanged += new System.EventHandler(this.onHotFolderEnabledCheckBoxCheckedChanged);
            // 
            // m_QuickBooksTabPage
            // 
            this.m_QuickBooksTabPage.Controls.Add(this.m_PrintLineNumbersQBOPOs);
            this.m_QuickBooksTabPage.Controls.Add(this.m_PrintLineNumbersQBOInvoices);
            this.m_QuickBooksTabPage.Controls.Add(this.label33);
            this.m_QuickBooksTabPage.Controls.Add(this.mQBRenewTokenButton);
            this.m_QuickBooksTabPage.Controls.Add(this.m_PrintItemCodesQBOPOs);
            this.m_QuickBooksTabPage.Controls.Add(this.m_PrintItemCodesQBOInvoices);
            this.m_QuickBooksTabPage.Controls.Add(this.label29);
            this.m_QuickBooksTabPage.Controls.Add(this.m_AutoPrintUpdatedQBOPOs);
            this.m_QuickBooksTabPage.Controls.Add(this.m_AutoPrintNewQBOPOs);
            this.m_QuickBooksTabPage.Controls.Add(this.label22);
            this.m_QuickBooksTabPage.Controls.Add(this.m_AutoPrintUpdatedQBOInvoices);
            this.m_QuickBooksTabPage.Controls.Add(this.m_AutoPrintNewQBOInvoices);
            this.m_QuickBooksTabPage.Controls.Add(this.label13);
            this.m_QuickBooksTabPage.Controls.Add(this.m_NoQBNotLogoLabel);
            this.m_QuickBooksTabPage.Controls.Add(this.m_RemoveQBNotLogoButton);
            this.m_QuickBooksTabPage.Controls.Add(this.m_SetQBNotLogoButton);
            this.m_QuickBooksTabPage.Controls.Add(this.m_QBCompanyNotLogoPictureBox);
            this.m_QuickBooksTabPage.Controls.Add(this.label8);
            this.m_QuickBooksTabPage.Controls.Add(this.m_NoQBLogoLabel);
            this.m_QuickBooksTabPage.Controls.Add(this.m_RemoveQBLogoButton);
            this.m_QuickBooksTabPage.Controls.Add(this.m_SetQBLogoButton);
            this.m_QuickBooksTabPage.Controls.Add(this.label11);
            this.m_QuickBooksTabPage.Controls.Add(this.m_QBCompanyLogoPictureBox);
            this.m_QuickBooksTabPage.Controls.Add(this.m_QBConnectButton);
            this.m_QuickBooksTabPage.Controls.Add(this.m_QBCompanyName);
            this.m_QuickBooksTabPage.Controls.Add(this.label10);
            this.m_QuickBooksTabPage.Controls.Add(this.label6);
            this.m_QuickBooksTabPage.Controls.Add(this.m_QBPeriodUpDown);
            this.m_QuickBooksTabPage.Controls.Add(this.label7);
            this.m_QuickBooksTabPage.Controls.Add(this.m_AutoCheckQBInvoices);
            this.m_QuickBooksTabPage.Controls.Add(this.m_QBCustomFieldsList);
            this.m_QuickBooksTabPage.Controls.Add(this.label9);
            this.m_QuickBooksTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_QuickBooksTabPage.Name = "m_QuickBooksTabPage";
            this.m_QuickBooksTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.m_QuickBooksTabPage.Size = new System.Drawing.Size(599, 543);
            this.m_QuickBooksTabPage.TabIndex = 3;
            this.m_QuickBooksTabPage.Text = "QuickBooks Online";
            this.m_QuickBooksTabPage.UseVisualStyleBackColor = true;
            // 
            // m_PrintLineNumbersQBOPOs
            // 
            this.m_PrintLineNumbersQBOPOs.AutoSize = true;
            this.m_PrintLineNumbersQBOPOs.Location = new System.Drawing.Point(193, 184);
            this.m_PrintLineNumbersQBOPOs.Name = "m_PrintLineNumbersQBOPOs";
            this.m_PrintLineNumbersQBOPOs.Size = new System.Drawing.Size(105, 17);
            this.m_PrintLineNumbersQBOPOs.TabIndex = 54;
            this.m_PrintLineNumbersQBOPOs.Text = "Purchase Orders";
            this.m_PrintLineNumbersQBOPOs.UseVisualStyleBackColor = true;
            // 
            // m_PrintLineNumbersQBOInvoices
            // 
            this.m_PrintLineNumbersQBOInvoices.AutoSize = true;
            this.m_PrintLineNumbersQBOInvoices.Location = new System.Drawing.Point(122, 184);
            this.m_PrintLineNumbersQBOInvoices.Name = "m_PrintLineNumbersQBOInvoices";
            this.m_PrintLineNumbersQBOInvoices.Size = new System.Drawing.Size(66, 17);
            this.m_PrintLineNumbersQBOInvoices.TabIndex = 53;
            this.m_PrintLineNumbersQBOInvoices.Text = "Invoices";
            this.m_PrintLineNumbersQBOInvoices.UseVisualStyleBackColor = true;
            // 
            // label33
            // 
            this.label33.AutoSize = true;
            this.label33.Location = new System.Drawing.Point(12, 185);
            this.label33.Name = "label33";
            this.label33.Size = new System.Drawing.Size(107, 13);
            this.label33.TabIndex = 52;
            this.label33.Text = "Print Line Numbers in";
            // 
            // mQBRenewTokenButton
            // 
            this.mQBRenewTokenButton.Location = new System.Drawing.Point(109, 11);
            this.mQBRenewTokenButton.Name = "mQBRenewTokenButton";
            this.mQBRenewTokenButton.Size = new System.Drawing.Size(108, 23);
            this.mQBRenewTokenButton.TabIndex = 51;
            this.mQBRenewTokenButton.Text = "Renew Token";
            this.mQBRenewTokenButton.UseVisualStyleBackColor = true;
            this.mQBRenewTokenButton.Visible = false;
            // 
            // m_PrintItemCodesQBOPOs
            // 
            this.m_PrintItemCodesQBOPOs.AutoSize = true;
            this.m_PrintItemCodesQBOPOs.Location = new System.Drawing.Point(193, 156);
            this.m_PrintItemCodesQBOPOs.Name = "m_PrintItemCodesQBOPOs";
            this.m_PrintItemCodesQBOPOs.Size = new System.Drawing.Size(105, 17);
            this.m_PrintItemCodesQBOPOs.TabIndex = 50;
            this.m_PrintItemCodesQBOPOs.Text = "Purchase Orders";
            this.m_PrintItemCodesQBOPOs.UseVisualStyleBackColor = true;
            // 
            // m_PrintItemCodesQBOInvoices
            // 
            this.m_PrintItemCodesQBOInvoices.AutoSize = true;
            this.m_PrintItemCodesQBOInvoices.Location = new System.Drawing.Point(122, 156);
            this.m_PrintItemCodesQBOInvoices.Name = "m_PrintItemCodesQBOInvoices";
            this.m_PrintItemCodesQBOInvoices.Size = new System.Drawing.Size(66, 17);
            this.m_PrintItemCodesQBOInvoices.TabIndex = 49;
            this.m_PrintItemCodesQBOInvoices.Text = "Invoices";
            this.m_PrintItemCodesQBOInvoices.UseVisualStyleBackColor = true;
            // 
            // label29
            // 
            this.label29.AutoSize = true;
            this.label29.Location = new System.Drawing.Point(12, 157);
            this.label29.Name = "label29";
            this.label29.Size = new System.Drawing.Size(95, 13);
            this.label29.TabIndex = 48;
            this.label29.Text = "Print Item Codes in";
            // 
            // m_AutoPrintUpdatedQBOPOs
            // 
            this.m_AutoPrintUpdatedQBOPOs.AutoSize = true;
            this.m_AutoPrintUpdatedQBOPOs.Location = new System.Drawing.Point(122, 126);
            this.m_AutoPrintUpdatedQBOPOs.Name = "m_AutoPrintUpdatedQBOPOs";
            this.m_AutoPrintUpdatedQBOPOs.Size = new System.Drawing.Size(147, 17);
            this.m_AutoPrintUpdatedQBOPOs.TabIndex = 47;
            this.m_AutoPrintUpdatedQBOPOs.Text = "updated Purchase Orders";
            this.m_AutoPrintUpdatedQBOPOs.UseVisualStyleBackColor = true;
            // 
            // m_AutoPrintNewQBOPOs
            // 
            this.m_AutoPrintNewQBOPOs.AutoSize = true;
            this.m_AutoPrintNewQBOPOs.Location = new System.Drawing.Point(73, 126);
            this.m_AutoPrintNewQBOPOs.Name = "m_AutoPrintNewQBOPOs";
            this.m_AutoPrintNewQBOPOs.Size = new System.Drawing.Size(46, 17);
            this.m_AutoPrintNewQBOPOs.TabIndex = 46;
            this.m_AutoPrintNewQBOPOs.Text = "new";
            this.m_AutoPrintNewQBOPOs.UseVisualStyleBackColor = true;
            // 
            // label22
            // 
            this.label22.AutoSize = true;
            this.label22.Location = new System.Drawing.Point(12, 127);
            this.label22.Name = "label22";
            this.label22.Size = new System.Drawing.Size(52, 13);
            this.label22.TabIndex = 45;
            this.label22.Text = "Auto print";
            // 
            // m_AutoPrintUpdatedQBOInvoices
            // 
            this.m_AutoPrintUpdatedQBOInvoices.AutoSize = true;
            this.m_AutoPrintUpdatedQBOInvoices.Location = new System.Drawing.Point(122, 96);
            this.m_AutoPrintUpdatedQBOInvoices.Name = "m_AutoPrintUpdatedQBOInvoices";
            this.m_AutoPrintUpdatedQBOInvoices.Size = new System.Drawing.Size(108, 17);
            this.m_AutoPrintUpdatedQBOInvoices.TabIndex = 44;
            this.m_AutoPrintUpdatedQBOInvoices.Text = "updated Invoices";
            this.m_AutoPrintUpdatedQBOInvoices.UseVisualStyleBackColor = true;
            // 
            // m_AutoPrintNewQBOInvoices
            // 
            this.m_AutoPrintNewQBOInvoices.AutoSize = true;
            this.m_AutoPrintNewQBOInvoices.Location = new System.Drawing.Point(73, 96);
            this.m_AutoPrintNewQBOInvoices.Name = "m_AutoPrintNewQBOInvoices";
            this.m_AutoPrintNewQBOInvoices.Size = new System.Drawing.Size(46, 17);
            this.m_AutoPrintNewQBOInvoices.TabIndex = 43;
            this.m_AutoPrintNewQBOInvoices.Text = "new";
            this.m_AutoPrintNewQBOInvoices.UseVisualStyleBackColor = true;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(12, 97);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(52, 13);
            this.label13.TabIndex = 42;
            this.label13.Text = "Auto print";
            // 
            // m_NoQBNotLogoLabel
            // 
            this.m_NoQBNotLogoLabel.AutoSize = true;
            this.m_NoQBNotLogoLabel.Location = new System.Drawing.Point(285, 346);
            this.m_NoQBNotLogoLabel.Name = "m_NoQBNotLogoLabel";
            this.m_NoQBNotLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoQBNotLogoLabel.TabIndex = 41;
            this.m_NoQBNotLogoLabel.Text = "No logo";
            // 
            // m_RemoveQBNotLogoButton
            // 
            this.m_RemoveQBNotLogoButton.Enabled = false;
            this.m_RemoveQBNotLogoButton.Location = new System.Drawing.Point(348, 269);
            this.m_RemoveQBNotLogoButton.Name = "m_RemoveQBNotLogoButton";
            this.m_RemoveQBNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveQBNotLogoButton.TabIndex = 40;
            this.m_RemoveQBNotLogoButton.Tag = "Remove";
            this.m_RemoveQBNotLogoButton.Text = "Remove";
            this.m_RemoveQBNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetQBNotLogoButton
            // 
            this.m_SetQBNotLogoButton.Location = new System.Drawing.Point(255, 269);
            this.m_SetQBNotLogoButton.Name = "m_SetQBNotLogoButton";
            this.m_SetQBNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetQBNotLogoButton.TabIndex = 39;
            this.m_SetQBNotLogoButton.Tag = "Upload";
            this.m_SetQBNotLogoButton.Text = "Setup";
            this.m_SetQBNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_QBCompanyNotLogoPictureBox
            // 
            this.m_QBCompanyNotLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_QBCompanyNotLogoPictureBox.Location = new System.Drawing.Point(256, 302);
            this.m_QBCompanyNotLogoPictureBox.Name = "m_QBCompanyNotLogoPictureBox";
            this.m_QBCompanyNotLogoPictureBox.Size = new System.Drawing.Size(100, 100);
            this.m_QBCompanyNotLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_QBCompanyNotLogoPictureBox.TabIndex = 38;
            this.m_QBCompanyNotLogoPictureBox.TabStop = false;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(254, 245);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(86, 13);
            this.label8.TabIndex = 37;
            this.label8.Text = "Thumbnail Logo:";
            // 
            // m_NoQBLogoLabel
            // 
            this.m_NoQBLogoLabel.AutoSize = true;
            this.m_NoQBLogoLabel.Location = new System.Drawing.Point(105, 405);
            this.m_NoQBLogoLabel.Name = "m_NoQBLogoLabel";
            this.m_NoQBLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoQBLogoLabel.TabIndex = 36;
            this.m_NoQBLogoLabel.Text = "No logo";
            // 
            // m_RemoveQBLogoButton
            // 
            this.m_RemoveQBLogoButton.Enabled = false;
            this.m_RemoveQBLogoButton.Location = new System.Drawing.Point(107, 268);
            this.m_RemoveQBLogoButton.Name = "m_RemoveQBLogoButton";
            this.m_RemoveQBLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveQBLogoButton.TabIndex = 35;
            this.m_RemoveQBLogoButton.Tag = "Remove";
            this.m_RemoveQBLogoButton.Text = "Remove";
            this.m_RemoveQBLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetQBLogoButton
            // 
            this.m_SetQBLogoButton.Location = new System.Drawing.Point(14, 268);
            this.m_SetQBLogoButton.Name = "m_SetQBLogoButton";
            this.m_SetQBLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetQBLogoButton.TabIndex = 34;
            this.m_SetQBLogoButton.Tag = "Upload";
            this.m_SetQBLogoButton.Text = "Setup";
            this.m_SetQBLogoButton.UseVisualStyleBackColor = true;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(12, 245);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(104, 13);
            this.label11.TabIndex = 33;
            this.label11.Text = "Company Title Logo:";
            // 
            // m_QBCompanyLogoPictureBox
            // 
            this.m_QBCompanyLogoPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_QBCompanyLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_QBCompanyLogoPictureBox.Location = new System.Drawing.Point(12, 302);
            this.m_QBCompanyLogoPictureBox.Name = "m_QBCompanyLogoPictureBox";
            this.m_QBCompanyLogoPictureBox.Size = new System.Drawing.Size(222, 222);
            this.m_QBCompanyLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_QBCompanyLogoPictureBox.TabIndex = 32;
            this.m_QBCompanyLogoPictureBox.TabStop = false;
            // 
            // m_QBConnectButton
            // 
            this.m_QBConnectButton.Location = new System.Drawing.Point(13, 10);
            this.m_QBConnectButton.Name = "m_QBConnectButton";
            this.m_QBConnectButton.Size = new System.Drawing.Size(75, 23);
            this.m_QBConnectButton.TabIndex = 29;
            this.m_QBConnectButton.Tag = "QBO";
            this.m_QBConnectButton.Text = "button1";
            this.m_QBConnectButton.UseVisualStyleBackColor = true;
            this.m_QBConnectButton.Click += new System.EventHandler(this.onServiceConnectButtonClick);
            // 
            // m_QBCompanyName
            // 
            this.m_QBCompanyName.AutoSize = true;
            this.m_QBCompanyName.Location = new System.Drawing.Point(104, 41);
            this.m_QBCompanyName.Name = "m_QBCompanyName";
            this.m_QBCompanyName.Size = new System.Drawing.Size(53, 13);
            this.m_QBCompanyName.TabIndex = 28;
            this.m_QBCompanyName.Text = "Unknown";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(11, 41);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(85, 13);
            this.label10.TabIndex = 27;
            this.label10.Text = "Company Name:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(302, 69);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(26, 13);
            this.label6.TabIndex = 24;
            this.label6.Text = "min.";
            // 
            // m_QBPeriodUpDown
            // 
            this.m_QBPeriodUpDown.Location = new System.Drawing.Point(232, 66);
            this.m_QBPeriodUpDown.Maximum = new decimal(new int[] {
            10000,
            0,
            0,
            0});
            this.m_QBPeriodUpDown.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.m_QBPeriodUpDown.Name = "m_QBPeriodUpDown";
            this.m_QBPeriodUpDown.Size = new System.Drawing.Size(68, 20);
            this.m_QBPeriodUpDown.TabIndex = 23;
            this.m_QBPeriodUpDown.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(189, 69);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(40, 13);
            this.label7.TabIndex = 22;
            this.label7.Text = "Period:";
            // 
            // m_AutoCheckQBInvoices
            // 
            this.m_AutoCheckQBInvoices.AutoSize = true;
            this.m_AutoCheckQBInvoices.Location = new System.Drawing.Point(13, 68);
            this.m_AutoCheckQBInvoices.Name = "m_AutoCheckQBInvoices";
            this.m_AutoCheckQBInvoices.Size = new System.Drawing.Size(176, 17);
            this.m_AutoCheckQBInvoices.TabIndex = 21;
            this.m_AutoCheckQBInvoices.Text = "Automatically check documents";
            this.m_AutoCheckQBInvoices.UseVisualStyleBackColor = true;
            // 
            // m_QBCustomFieldsList
            // 
            this.m_QBCustomFieldsList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_QBCustomFieldsList.FormattingEnabled = true;
            this.m_QBCustomFieldsList.Location = new System.Drawing.Point(103, 211);
            this.m_QBCustomFieldsList.Name = "m_QBCustomFieldsList";
            this.m_QBCustomFieldsList.Size = new System.Drawing.Size(149, 21);
            this.m_QBCustomFieldsList.TabIndex = 16;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(12, 214);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(90, 13);
            this.label9.TabIndex = 15;
            this.label9.Text = "PO Number Field:";
            // 
            // m_QuickBooksDTabPage
            // 
            this.m_QuickBooksDTabPage.Controls.Add(this.m_PrintLineNumbersQBDPOs);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_PrintLineNumbersQBDInvoices);
            this.m_QuickBooksDTabPage.Controls.Add(this.label34);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_PrintItemCodesQBDPOs);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_PrintItemCodesQBDInvoices);
            this.m_QuickBooksDTabPage.Controls.Add(this.label30);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_AutoPrintUpdatedQBDPOs);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_AutoPrintNewQBDPOs);
            this.m_QuickBooksDTabPage.Controls.Add(this.label24);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_AutoPrintUpdatedQBDInvoices);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_AutoPrintNewQBDInvoices);
            this.m_QuickBooksDTabPage.Controls.Add(this.label26);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_NoQBDNotLogoLabel);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_RemoveQBDNotLogoButton);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_SetQBDNotLogoButton);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_QBDCompanyNotLogoPictureBox);
            this.m_QuickBooksDTabPage.Controls.Add(this.label18);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_NoQBDLogoLabel);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_RemoveQBDLogoButton);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_SetQBDLogoButton);
            this.m_QuickBooksDTabPage.Controls.Add(this.label20);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_QBDCompanyLogoPictureBox);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_QBDConnectButton);
            this.m_QuickBooksDTabPage.Controls.Add(this.m_QBDCompanyName);
            this.m_QuickBooksDTabPage.Controls.Add(this.label17);
            this.m_QuickBooksDTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_QuickBooksDTabPage.Name = "m_QuickBooksDTabPage";
            this.m_QuickBooksDTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.m_QuickBooksDTabPage.Size = new System.Drawing.Size(599, 543);
            this.m_QuickBooksDTabPage.TabIndex = 5;
            this.m_QuickBooksDTabPage.Text = "QuickBooks Desktop";
            this.m_QuickBooksDTabPage.UseVisualStyleBackColor = true;
            // 
            // m_PrintLineNumbersQBDPOs
            // 
            this.m_PrintLineNumbersQBDPOs.AutoSize = true;
            this.m_PrintLineNumbersQBDPOs.Location = new System.Drawing.Point(193, 156);
            this.m_PrintLineNumbersQBDPOs.Name = "m_PrintLineNumbersQBDPOs";
            this.m_PrintLineNumbersQBDPOs.Size = new System.Drawing.Size(105, 17);
            this.m_PrintLineNumbersQBDPOs.TabIndex = 72;
            this.m_PrintLineNumbersQBDPOs.Text = "Purchase Orders";
            this.m_PrintLineNumbersQBDPOs.UseVisualStyleBackColor = true;
            // 
            // m_PrintLineNumbersQBDInvoices
            // 
            this.m_PrintLineNumbersQBDInvoices.AutoSize = true;
            this.m_PrintLineNumbersQBDInvoices.Location = new System.Drawing.Point(122, 156);
            this.m_PrintLineNumbersQBDInvoices.Name = "m_PrintLineNumbersQBDInvoices";
            this.m_PrintLineNumbersQBDInvoices.Size = new System.Drawing.Size(66, 17);
            this.m_PrintLineNumbersQBDInvoices.TabIndex = 71;
            this.m_PrintLineNumbersQBDInvoices.Text = "Invoices";
            this.m_PrintLineNumbersQBDInvoices.UseVisualStyleBackColor = true;
            // 
            // label34
            // 
            this.label34.AutoSize = true;
            this.label34.Location = new System.Drawing.Point(12, 157);
            this.label34.Name = "label34";
            this.label34.Size = new System.Drawing.Size(107, 13);
            this.label34.TabIndex = 70;
            this.label34.Text = "Print Line Numbers in";
            // 
            // m_PrintItemCodesQBDPOs
            // 
            this.m_PrintItemCodesQBDPOs.AutoSize = true;
            this.m_PrintItemCodesQBDPOs.Location = new System.Drawing.Point(193, 127);
            this.m_PrintItemCodesQBDPOs.Name = "m_PrintItemCodesQBDPOs";
            this.m_PrintItemCodesQBDPOs.Size = new System.Drawing.Size(105, 17);
            this.m_PrintItemCodesQBDPOs.TabIndex = 69;
            this.m_PrintItemCodesQBDPOs.Text = "Purchase Orders";
            this.m_PrintItemCodesQBDPOs.UseVisualStyleBackColor = true;
            // 
            // m_PrintItemCodesQBDInvoices
            // 
            this.m_PrintItemCodesQBDInvoices.AutoSize = true;
            this.m_PrintItemCodesQBDInvoices.Location = new System.Drawing.Point(122, 127);
            this.m_PrintItemCodesQBDInvoices.Name = "m_PrintItemCodesQBDInvoices";
            this.m_PrintItemCodesQBDInvoices.Size = new System.Drawing.Size(66, 17);
            this.m_PrintItemCodesQBDInvoices.TabIndex = 68;
            this.m_PrintItemCodesQBDInvoices.Text = "Invoices";
            this.m_PrintItemCodesQBDInvoices.UseVisualStyleBackColor = true;
            // 
            // label30
            // 
            this.label30.AutoSize = true;
            this.label30.Location = new System.Drawing.Point(12, 128);
            this.label30.Name = "label30";
            this.label30.Size = new System.Drawing.Size(95, 13);
            this.label30.TabIndex = 67;
            this.label30.Text = "Print Item Codes in";
            // 
            // m_AutoPrintUpdatedQBDPOs
            // 
            this.m_AutoPrintUpdatedQBDPOs.AutoSize = true;
            this.m_AutoPrintUpdatedQBDPOs.Location = new System.Drawing.Point(122, 97);
            this.m_AutoPrintUpdatedQBDPOs.Name = "m_AutoPrintUpdatedQBDPOs";
            this.m_AutoPrintUpdatedQBDPOs.Size = new System.Drawing.Size(147, 17);
            this.m_AutoPrintUpdatedQBDPOs.TabIndex = 66;
            this.m_AutoPrintUpdatedQBDPOs.Text = "updated Purchase Orders";
            this.m_AutoPrintUpdatedQBDPOs.UseVisualStyleBackColor = true;
            // 
            // m_AutoPrintNewQBDPOs
            // 
            this.m_AutoPrintNewQBDPOs.AutoSize = true;
            this.m_AutoPrintNewQBDPOs.Location = new System.Drawing.Point(73, 97);
            this.m_AutoPrintNewQBDPOs.Name = "m_AutoPrintNewQBDPOs";
            this.m_AutoPrintNewQBDPOs.Size = new System.Drawing.Size(46, 17);
            this.m_AutoPrintNewQBDPOs.TabIndex = 65;
            this.m_AutoPrintNewQBDPOs.Text = "new";
            this.m_AutoPrintNewQBDPOs.UseVisualStyleBackColor = true;
            // 
            // label24
            // 
            this.label24.AutoSize = true;
            this.label24.Location = new System.Drawing.Point(12, 98);
            this.label24.Name = "label24";
            this.label24.Size = new System.Drawing.Size(52, 13);
            this.label24.TabIndex = 64;
            this.label24.Text = "Auto print";
            // 
            // m_AutoPrintUpdatedQBDInvoices
            // 
            this.m_AutoPrintUpdatedQBDInvoices.AutoSize = true;
            this.m_AutoPrintUpdatedQBDInvoices.Location = new System.Drawing.Point(122, 67);
            this.m_AutoPrintUpdatedQBDInvoices.Name = "m_AutoPrintUpdatedQBDInvoices";
            this.m_AutoPrintUpdatedQBDInvoices.Size = new System.Drawing.Size(108, 17);
            this.m_AutoPrintUpdatedQBDInvoices.TabIndex = 63;
            this.m_AutoPrintUpdatedQBDInvoices.Text = "updated Invoices";
            this.m_AutoPrintUpdatedQBDInvoices.UseVisualStyleBackColor = true;
            // 
            // m_AutoPrintNewQBDInvoices
            // 
            this.m_AutoPrintNewQBDInvoices.AutoSize = true;
            this.m_AutoPrintNewQBDInvoices.Location = new System.Drawing.Point(73, 67);
            this.m_AutoPrintNewQBDInvoices.Name = "m_AutoPrintNewQBDInvoices";
            this.m_AutoPrintNewQBDInvoices.Size = new System.Drawing.Size(46, 17);
            this.m_AutoPrintNewQBDInvoices.TabIndex = 62;
            this.m_AutoPrintNewQBDInvoices.Text = "new";
            this.m_AutoPrintNewQBDInvoices.UseVisualStyleBackColor = true;
            // 
            // label26
            // 
            this.label26.AutoSize = true;
            this.label26.Location = new System.Drawing.Point(12, 68);
            this.label26.Name = "label26";
            this.label26.Size = new System.Drawing.Size(52, 13);
            this.label26.TabIndex = 61;
            this.label26.Text = "Auto print";
            // 
            // m_NoQBDNotLogoLabel
            // 
            this.m_NoQBDNotLogoLabel.AutoSize = true;
            this.m_NoQBDNotLogoLabel.Location = new System.Drawing.Point(285, 284);
            this.m_NoQBDNotLogoLabel.Name = "m_NoQBDNotLogoLabel";
            this.m_NoQBDNotLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoQBDNotLogoLabel.TabIndex = 60;
            this.m_NoQBDNotLogoLabel.Text = "No logo";
            // 
            // m_RemoveQBDNotLogoButton
            // 
            this.m_RemoveQBDNotLogoButton.Enabled = false;
            this.m_RemoveQBDNotLogoButton.Location = new System.Drawing.Point(348, 207);
            this.m_RemoveQBDNotLogoButton.Name = "m_RemoveQBDNotLogoButton";
            this.m_RemoveQBDNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveQBDNotLogoButton.TabIndex = 59;
            this.m_RemoveQBDNotLogoButton.Tag = "Remove";
            this.m_RemoveQBDNotLogoButton.Text = "Remove";
            this.m_RemoveQBDNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetQBDNotLogoButton
            // 
            this.m_SetQBDNotLogoButton.Location = new System.Drawing.Point(255, 207);
            this.m_SetQBDNotLogoButton.Name = "m_SetQBDNotLogoButton";
            this.m_SetQBDNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetQBDNotLogoButton.TabIndex = 58;
            this.m_SetQBDNotLogoButton.Tag = "Upload";
            this.m_SetQBDNotLogoButton.Text = "Setup";
            this.m_SetQBDNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_QBDCompanyNotLogoPictureBox
            // 
            this.m_QBDCompanyNotLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_QBDCompanyNotLogoPictureBox.Location = new System.Drawing.Point(256, 240);
            this.m_QBDCompanyNotLogoPictureBox.Name = "m_QBDCompanyNotLogoPictureBox";
            this.m_QBDCompanyNotLogoPictureBox.Size = new System.Drawing.Size(100, 100);
            this.m_QBDCompanyNotLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_QBDCompanyNotLogoPictureBox.TabIndex = 57;
            this.m_QBDCompanyNotLogoPictureBox.TabStop = false;
            // 
            // label18
            // 
            this.label18.AutoSize = true;
            this.label18.Location = new System.Drawing.Point(254, 183);
            this.label18.Name = "label18";
            this.label18.Size = new System.Drawing.Size(86, 13);
            this.label18.TabIndex = 56;
            this.label18.Text = "Thumbnail Logo:";
            // 
            // m_NoQBDLogoLabel
            // 
            this.m_NoQBDLogoLabel.AutoSize = true;
            this.m_NoQBDLogoLabel.Location = new System.Drawing.Point(105, 343);
            this.m_NoQBDLogoLabel.Name = "m_NoQBDLogoLabel";
            this.m_NoQBDLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoQBDLogoLabel.TabIndex = 55;
            this.m_NoQBDLogoLabel.Text = "No logo";
            // 
            // m_RemoveQBDLogoButton
            // 
            this.m_RemoveQBDLogoButton.Enabled = false;
            this.m_RemoveQBDLogoButton.Location = new System.Drawing.Point(107, 206);
            this.m_RemoveQBDLogoButton.Name = "m_RemoveQBDLogoButton";
            this.m_RemoveQBDLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveQBDLogoButton.TabIndex = 54;
            this.m_RemoveQBDLogoButton.Tag = "Remove";
            this.m_RemoveQBDLogoButton.Text = "Remove";
            this.m_RemoveQBDLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetQBDLogoButton
            // 
            this.m_SetQBDLogoButton.Location = new System.Drawing.Point(14, 206);
            this.m_SetQBDLogoButton.Name = "m_SetQBDLogoButton";
            this.m_SetQBDLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetQBDLogoButton.TabIndex = 53;
            this.m_SetQBDLogoButton.Tag = "Upload";
            this.m_SetQBDLogoButton.Text = "Setup";
            this.m_SetQBDLogoButton.UseVisualStyleBackColor = true;
            // 
            // label20
            // 
            this.label20.AutoSize = true;
            this.label20.Location = new System.Drawing.Point(12, 183);
            this.label20.Name = "label20";
            this.label20.Size = new System.Drawing.Size(104, 13);
            this.label20.TabIndex = 52;
            this.label20.Text = "Company Title Logo:";
            // 
            // m_QBDCompanyLogoPictureBox
            // 
            this.m_QBDCompanyLogoPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_QBDCompanyLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_QBDCompanyLogoPictureBox.Location = new System.Drawing.Point(12, 240);
            this.m_QBDCompanyLogoPictureBox.Name = "m_QBDCompanyLogoPictureBox";
            this.m_QBDCompanyLogoPictureBox.Size = new System.Drawing.Size(222, 222);
            this.m_QBDCompanyLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_QBDCompanyLogoPictureBox.TabIndex = 51;
            this.m_QBDCompanyLogoPictureBox.TabStop = false;
            // 
            // m_QBDConnectButton
            // 
            this.m_QBDConnectButton.Location = new System.Drawing.Point(13, 10);
            this.m_QBDConnectButton.Name = "m_QBDConnectButton";
            this.m_QBDConnectButton.Size = new System.Drawing.Size(75, 23);
            this.m_QBDConnectButton.TabIndex = 48;
            this.m_QBDConnectButton.Tag = "QBD";
            this.m_QBDConnectButton.Text = "button1";
            this.m_QBDConnectButton.UseVisualStyleBackColor = true;
            this.m_QBDConnectButton.Click += new System.EventHandler(this.onServiceConnectButtonClick);
            // 
            // m_QBDCompanyName
            // 
            this.m_QBDCompanyName.AutoSize = true;
            this.m_QBDCompanyName.Location = new System.Drawing.Point(104, 41);
            this.m_QBDCompanyName.Name = "m_QBDCompanyName";
            this.m_QBDCompanyName.Size = new System.Drawing.Size(53, 13);
            this.m_QBDCompanyName.TabIndex = 47;
            this.m_QBDCompanyName.Text = "Unknown";
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(11, 41);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(85, 13);
            this.label17.TabIndex = 46;
            this.label17.Text = "Company Name:";
            // 
            // m_ShopifyTabPage
            // 
            this.m_ShopifyTabPage.Controls.Add(this.m_PrintLineNumbersShopifyInvoices);
            this.m_ShopifyTabPage.Controls.Add(this.label35);
            this.m_ShopifyTabPage.Controls.Add(this.m_PrintItemCodesShopifyInvoices);
            this.m_ShopifyTabPage.Controls.Add(this.label31);
            this.m_ShopifyTabPage.Controls.Add(this.m_AutoPrintUpdatedShopifyInvoices);
            this.m_ShopifyTabPage.Controls.Add(this.m_AutoPrintNewShopifyInvoices);
            this.m_ShopifyTabPage.Controls.Add(this.label27);
            this.m_ShopifyTabPage.Controls.Add(this.m_NoShopifyNotLogoLabel);
            this.m_ShopifyTabPage.Controls.Add(this.m_RemoveShopifyNotLogoButton);
            this.m_ShopifyTabPage.Controls.Add(this.m_SetShopifyNotLogoButton);
            this.m_ShopifyTabPage.Controls.Add(this.m_ShopifyCompanyNotLogoPictureBox);
            this.m_ShopifyTabPage.Controls.Add(this.label14);
            this.m_ShopifyTabPage.Controls.Add(this.m_NoShopifyLogoLabel);
            this.m_ShopifyTabPage.Controls.Add(this.m_RemoveShopifyLogoButton);
            this.m_ShopifyTabPage.Controls.Add(this.m_SetShopifyLogoButton);
            this.m_ShopifyTabPage.Controls.Add(this.label19);
            this.m_ShopifyTabPage.Controls.Add(this.m_ShopifyCompanyLogoPictureBox);
            this.m_ShopifyTabPage.Controls.Add(this.m_ShopifyConnectButton);
            this.m_ShopifyTabPage.Controls.Add(this.m_ShopifyCompanyName);
            this.m_ShopifyTabPage.Controls.Add(this.label12);
            this.m_ShopifyTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_ShopifyTabPage.Margin = new System.Windows.Forms.Padding(2);
            this.m_ShopifyTabPage.Name = "m_ShopifyTabPage";
            this.m_ShopifyTabPage.Padding = new System.Windows.Forms.Padding(2);
            this.m_ShopifyTabPage.Size = new System.Drawing.Size(599, 543);
            this.m_ShopifyTabPage.TabIndex = 4;
            this.m_ShopifyTabPage.Text = "Shopify";
            this.m_ShopifyTabPage.UseVisualStyleBackColor = true;
            // 
            // m_PrintLineNumbersShopifyInvoices
            // 
            this.m_PrintLineNumbersShopifyInvoices.AutoSize = true;
            this.m_PrintLineNumbersShopifyInvoices.Location = new System.Drawing.Point(123, 123);
            this.m_PrintLineNumbersShopifyInvoices.Name = "m_PrintLineNumbersShopifyInvoices";
            this.m_PrintLineNumbersShopifyInvoices.Size = new System.Drawing.Size(66, 17);
            this.m_PrintLineNumbersShopifyInvoices.TabIndex = 77;
            this.m_PrintLineNumbersShopifyInvoices.Text = "Invoices";
            this.m_PrintLineNumbersShopifyInvoices.UseVisualStyleBackColor = true;
            // 
            // label35
            // 
            this.label35.AutoSize = true;
            this.label35.Location = new System.Drawing.Point(13, 124);
            this.label35.Name = "label35";
            this.label35.Size = new System.Drawing.Size(107, 13);
            this.label35.TabIndex = 76;
            this.label35.Text = "Print Line Numbers in";
            // 
            // m_PrintItemCodesShopifyInvoices
            // 
            this.m_PrintItemCodesShopifyInvoices.AutoSize = true;
            this.m_PrintItemCodesShopifyInvoices.Location = new System.Drawing.Point(123, 95);
            this.m_PrintItemCodesShopifyInvoices.Name = "m_PrintItemCodesShopifyInvoices";
            this.m_PrintItemCodesShopifyInvoices.Size = new System.Drawing.Size(66, 17);
            this.m_PrintItemCodesShopifyInvoices.TabIndex = 75;
            this.m_PrintItemCodesShopifyInvoices.Text = "Invoices";
            this.m_PrintItemCodesShopifyInvoices.UseVisualStyleBackColor = true;
            // 
            // label31
            // 
            this.label31.AutoSize = true;
            this.label31.Location = new System.Drawing.Point(13, 96);
            this.label31.Name = "label31";
            this.label31.Size = new System.Drawing.Size(95, 13);
            this.label31.TabIndex = 74;
            this.label31.Text = "Print Item Codes in";
            // 
            // m_AutoPrintUpdatedShopifyInvoices
            // 
            this.m_AutoPrintUpdatedShopifyInvoices.AutoSize = true;
            this.m_AutoPrintUpdatedShopifyInvoices.Location = new System.Drawing.Point(123, 67);
            this.m_AutoPrintUpdatedShopifyInvoices.Name = "m_AutoPrintUpdatedShopifyInvoices";
            this.m_AutoPrintUpdatedShopifyInvoices.Size = new System.Drawing.Size(108, 17);
            this.m_AutoPrintUpdatedShopifyInvoices.TabIndex = 73;
            this.m_AutoPrintUpdatedShopifyInvoices.Text = "updated Invoices";
            this.m_AutoPrintUpdatedShopifyInvoices.UseVisualStyleBackColor = true;
            // 
            // m_AutoPrintNewShopifyInvoices
            // 
            this.m_AutoPrintNewShopifyInvoices.AutoSize = true;
            this.m_AutoPrintNewShopifyInvoices.Location = new System.Drawing.Point(74, 67);
            this.m_AutoPrintNewShopifyInvoices.Name = "m_AutoPrintNewShopifyInvoices";
            this.m_AutoPrintNewShopifyInvoices.Size = new System.Drawing.Size(46, 17);
            this.m_AutoPrintNewShopifyInvoices.TabIndex = 72;
            this.m_AutoPrintNewShopifyInvoices.Text = "new";
            this.m_AutoPrintNewShopifyInvoices.UseVisualStyleBackColor = true;
            // 
            // label27
            // 
            this.label27.AutoSize = true;
            this.label27.Location = new System.Drawing.Point(13, 68);
            this.label27.Name = "label27";
            this.label27.Size = new System.Drawing.Size(52, 13);
            this.label27.TabIndex = 71;
            this.label27.Text = "Auto print";
            // 
            // m_NoShopifyNotLogoLabel
            // 
            this.m_NoShopifyNotLogoLabel.AutoSize = true;
            this.m_NoShopifyNotLogoLabel.Location = new System.Drawing.Point(286, 250);
            this.m_NoShopifyNotLogoLabel.Name = "m_NoShopifyNotLogoLabel";
            this.m_NoShopifyNotLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoShopifyNotLogoLabel.TabIndex = 70;
            this.m_NoShopifyNotLogoLabel.Text = "No logo";
            // 
            // m_RemoveShopifyNotLogoButton
            // 
            this.m_RemoveShopifyNotLogoButton.Enabled = false;
            this.m_RemoveShopifyNotLogoButton.Location = new System.Drawing.Point(349, 173);
            this.m_RemoveShopifyNotLogoButton.Name = "m_RemoveShopifyNotLogoButton";
            this.m_RemoveShopifyNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveShopifyNotLogoButton.TabIndex = 69;
            this.m_RemoveShopifyNotLogoButton.Tag = "Remove";
            this.m_RemoveShopifyNotLogoButton.Text = "Remove";
            this.m_RemoveShopifyNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetShopifyNotLogoButton
            // 
            this.m_SetShopifyNotLogoButton.Location = new System.Drawing.Point(256, 173);
            this.m_SetShopifyNotLogoButton.Name = "m_SetShopifyNotLogoButton";
            this.m_SetShopifyNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetShopifyNotLogoButton.TabIndex = 68;
            this.m_SetShopifyNotLogoButton.Tag = "Upload";
            this.m_SetShopifyNotLogoButton.Text = "Setup";
            this.m_SetShopifyNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_ShopifyCompanyNotLogoPictureBox
            // 
            this.m_ShopifyCompanyNotLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_ShopifyCompanyNotLogoPictureBox.Location = new System.Drawing.Point(257, 206);
            this.m_ShopifyCompanyNotLogoPictureBox.Name = "m_ShopifyCompanyNotLogoPictureBox";
            this.m_ShopifyCompanyNotLogoPictureBox.Size = new System.Drawing.Size(100, 100);
            this.m_ShopifyCompanyNotLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_ShopifyCompanyNotLogoPictureBox.TabIndex = 67;
            this.m_ShopifyCompanyNotLogoPictureBox.TabStop = false;
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(255, 149);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(86, 13);
            this.label14.TabIndex = 66;
            this.label14.Text = "Thumbnail Logo:";
            // 
            // m_NoShopifyLogoLabel
            // 
            this.m_NoShopifyLogoLabel.AutoSize = true;
            this.m_NoShopifyLogoLabel.Location = new System.Drawing.Point(106, 309);
            this.m_NoShopifyLogoLabel.Name = "m_NoShopifyLogoLabel";
            this.m_NoShopifyLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoShopifyLogoLabel.TabIndex = 65;
            this.m_NoShopifyLogoLabel.Text = "No logo";
            // 
            // m_RemoveShopifyLogoButton
            // 
            this.m_RemoveShopifyLogoButton.Enabled = false;
            this.m_RemoveShopifyLogoButton.Location = new System.Drawing.Point(108, 172);
            this.m_RemoveShopifyLogoButton.Name = "m_RemoveShopifyLogoButton";
            this.m_RemoveShopifyLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveShopifyLogoButton.TabIndex = 64;
            this.m_RemoveShopifyLogoButton.Tag = "Remove";
            this.m_RemoveShopifyLogoButton.Text = "Remove";
            this.m_RemoveShopifyLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetShopifyLogoButton
            // 
            this.m_SetShopifyLogoButton.Location = new System.Drawing.Point(15, 172);
            this.m_SetShopifyLogoButton.Name = "m_SetShopifyLogoButton";
            this.m_SetShopifyLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetShopifyLogoButton.TabIndex = 63;
            this.m_SetShopifyLogoButton.Tag = "Upload";
            this.m_SetShopifyLogoButton.Text = "Setup";
            this.m_SetShopifyLogoButton.UseVisualStyleBackColor = true;
            // 
            // label19
            // 
            this.label19.AutoSize = true;
            this.label19.Location = new System.Drawing.Point(13, 149);
            this.label19.Name = "label19";
            this.label19.Size = new System.Drawing.Size(104, 13);
            this.label19.TabIndex = 62;
            this.label19.Text = "Company Title Logo:";
            // 
            // m_ShopifyCompanyLogoPictureBox
            // 
            this.m_ShopifyCompanyLogoPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_ShopifyCompanyLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_ShopifyCompanyLogoPictureBox.Location = new System.Drawing.Point(13, 206);
            this.m_ShopifyCompanyLogoPictureBox.Name = "m_ShopifyCompanyLogoPictureBox";
            this.m_ShopifyCompanyLogoPictureBox.Size = new System.Drawing.Size(222, 222);
            this.m_ShopifyCompanyLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_ShopifyCompanyLogoPictureBox.TabIndex = 61;
            this.m_ShopifyCompanyLogoPictureBox.TabStop = false;
            // 
            // m_ShopifyConnectButton
            // 
            this.m_ShopifyConnectButton.Location = new System.Drawing.Point(15, 10);
            this.m_ShopifyConnectButton.Name = "m_ShopifyConnectButton";
            this.m_ShopifyConnectButton.Size = new System.Drawing.Size(75, 23);
            this.m_ShopifyConnectButton.TabIndex = 38;
            this.m_ShopifyConnectButton.Tag = "Shopify";
            this.m_ShopifyConnectButton.Text = "button1";
            this.m_ShopifyConnectButton.UseVisualStyleBackColor = true;
            this.m_ShopifyConnectButton.Click += new System.EventHandler(this.onServiceConnectButtonClick);
            // 
            // m_ShopifyCompanyName
            // 
            this.m_ShopifyCompanyName.AutoSize = true;
            this.m_ShopifyCompanyName.Location = new System.Drawing.Point(106, 41);
            this.m_ShopifyCompanyName.Name = "m_ShopifyCompanyName";
            this.m_ShopifyCompanyName.Size = new System.Drawing.Size(53, 13);
            this.m_ShopifyCompanyName.TabIndex = 37;
            this.m_ShopifyCompanyName.Text = "Unknown";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(14, 41);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(85, 13);
            this.label12.TabIndex = 36;
            this.label12.Text = "Company Name:";
            // 
            // m_FreshBooksTabPage
            // 
            this.m_FreshBooksTabPage.Controls.Add(this.m_PrintLineNumbersFBInvoices);
            this.m_FreshBooksTabPage.Controls.Add(this.label36);
            this.m_FreshBooksTabPage.Controls.Add(this.m_PrintItemCodesFBInvoices);
            this.m_FreshBooksTabPage.Controls.Add(this.label32);
            this.m_FreshBooksTabPage.Controls.Add(this.m_AutoPrintUpdatedFBInvoices);
            this.m_FreshBooksTabPage.Controls.Add(this.m_AutoPrintNewFBInvoices);
            this.m_FreshBooksTabPage.Controls.Add(this.label28);
            this.m_FreshBooksTabPage.Controls.Add(this.m_NoFBNotLogoLabel);
            this.m_FreshBooksTabPage.Controls.Add(this.m_RemoveFBNotLogoButton);
            this.m_FreshBooksTabPage.Controls.Add(this.m_SetFBNotLogoButton);
            this.m_FreshBooksTabPage.Controls.Add(this.m_FBCompanyNotLogoPictureBox);
            this.m_FreshBooksTabPage.Controls.Add(this.label21);
            this.m_FreshBooksTabPage.Controls.Add(this.m_NoFBLogoLabel);
            this.m_FreshBooksTabPage.Controls.Add(this.m_RemoveFBLogoButton);
            this.m_FreshBooksTabPage.Controls.Add(this.m_SetFBLogoButton);
            this.m_FreshBooksTabPage.Controls.Add(this.label23);
            this.m_FreshBooksTabPage.Controls.Add(this.m_FBCompanyLogoPictureBox);
            this.m_FreshBooksTabPage.Controls.Add(this.m_FBConnectButton);
            this.m_FreshBooksTabPage.Controls.Add(this.m_FBCompanyName);
            this.m_FreshBooksTabPage.Controls.Add(this.label25);
            this.m_FreshBooksTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_FreshBooksTabPage.Name = "m_FreshBooksTabPage";
            this.m_FreshBooksTabPage.Padding = new System.Windows.Forms.Padding(3);
            this.m_FreshBooksTabPage.Size = new System.Drawing.Size(599, 543);
            this.m_FreshBooksTabPage.TabIndex = 6;
            this.m_FreshBooksTabPage.Text = "FreshBooks";
            this.m_FreshBooksTabPage.UseVisualStyleBackColor = true;
            // 
            // m_PrintLineNumbersFBInvoices
            // 
            this.m_PrintLineNumbersFBInvoices.AutoSize = true;
            this.m_PrintLineNumbersFBInvoices.Location = new System.Drawing.Point(124, 122);
            this.m_PrintLineNumbersFBInvoices.Name = "m_PrintLineNumbersFBInvoices";
            this.m_PrintLineNumbersFBInvoices.Size = new System.Drawing.Size(66, 17);
            this.m_PrintLineNumbersFBInvoices.TabIndex = 90;
            this.m_PrintLineNumbersFBInvoices.Text = "Invoices";
            this.m_PrintLineNumbersFBInvoices.UseVisualStyleBackColor = true;
            // 
            // label36
            // 
            this.label36.AutoSize = true;
            this.label36.Location = new System.Drawing.Point(13, 123);
            this.label36.Name = "label36";
            this.label36.Size = new System.Drawing.Size(107, 13);
            this.label36.TabIndex = 89;
            this.label36.Text = "Print Line Numbers in";
            // 
            // m_PrintItemCodesFBInvoices
            // 
            this.m_PrintItemCodesFBInvoices.AutoSize = true;
            this.m_PrintItemCodesFBInvoices.Location = new System.Drawing.Point(124, 95);
            this.m_PrintItemCodesFBInvoices.Name = "m_PrintItemCodesFBInvoices";
            this.m_PrintItemCodesFBInvoices.Size = new System.Drawing.Size(66, 17);
            this.m_PrintItemCodesFBInvoices.TabIndex = 88;
            this.m_PrintItemCodesFBInvoices.Text = "Invoices";
            this.m_PrintItemCodesFBInvoices.UseVisualStyleBackColor = true;
            // 
            // label32
            // 
            this.label32.AutoSize = true;
            this.label32.Location = new System.Drawing.Point(13, 96);
            this.label32.Name = "label32";
            this.label32.Size = new System.Drawing.Size(95, 13);
            this.label32.TabIndex = 87;
            this.label32.Text = "Print Item Codes in";
            // 
            // m_AutoPrintUpdatedFBInvoices
            // 
            this.m_AutoPrintUpdatedFBInvoices.AutoSize = true;
            this.m_AutoPrintUpdatedFBInvoices.Location = new System.Drawing.Point(124, 67);
            this.m_AutoPrintUpdatedFBInvoices.Name = "m_AutoPrintUpdatedFBInvoices";
            this.m_AutoPrintUpdatedFBInvoices.Size = new System.Drawing.Size(108, 17);
            this.m_AutoPrintUpdatedFBInvoices.TabIndex = 86;
            this.m_AutoPrintUpdatedFBInvoices.Text = "updated Invoices";
            this.m_AutoPrintUpdatedFBInvoices.UseVisualStyleBackColor = true;
            // 
            // m_AutoPrintNewFBInvoices
            // 
            this.m_AutoPrintNewFBInvoices.AutoSize = true;
            this.m_AutoPrintNewFBInvoices.Location = new System.Drawing.Point(74, 67);
            this.m_AutoPrintNewFBInvoices.Name = "m_AutoPrintNewFBInvoices";
            this.m_AutoPrintNewFBInvoices.Size = new System.Drawing.Size(46, 17);
            this.m_AutoPrintNewFBInvoices.TabIndex = 85;
            this.m_AutoPrintNewFBInvoices.Text = "new";
            this.m_AutoPrintNewFBInvoices.UseVisualStyleBackColor = true;
            // 
            // label28
            // 
            this.label28.AutoSize = true;
            this.label28.Location = new System.Drawing.Point(13, 68);
            this.label28.Name = "label28";
            this.label28.Size = new System.Drawing.Size(52, 13);
            this.label28.TabIndex = 84;
            this.label28.Text = "Auto print";
            // 
            // m_NoFBNotLogoLabel
            // 
            this.m_NoFBNotLogoLabel.AutoSize = true;
            this.m_NoFBNotLogoLabel.Location = new System.Drawing.Point(286, 249);
            this.m_NoFBNotLogoLabel.Name = "m_NoFBNotLogoLabel";
            this.m_NoFBNotLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoFBNotLogoLabel.TabIndex = 83;
            this.m_NoFBNotLogoLabel.Text = "No logo";
            // 
            // m_RemoveFBNotLogoButton
            // 
            this.m_RemoveFBNotLogoButton.Enabled = false;
            this.m_RemoveFBNotLogoButton.Location = new System.Drawing.Point(349, 172);
            this.m_RemoveFBNotLogoButton.Name = "m_RemoveFBNotLogoButton";
            this.m_RemoveFBNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveFBNotLogoButton.TabIndex = 82;
            this.m_RemoveFBNotLogoButton.Tag = "Remove";
            this.m_RemoveFBNotLogoButton.Text = "Remove";
            this.m_RemoveFBNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetFBNotLogoButton
            // 
            this.m_SetFBNotLogoButton.Location = new System.Drawing.Point(256, 172);
            this.m_SetFBNotLogoButton.Name = "m_SetFBNotLogoButton";
            this.m_SetFBNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetFBNotLogoButton.TabIndex = 81;
            this.m_SetFBNotLogoButton.Tag = "Upload";
            this.m_SetFBNotLogoButton.Text = "Setup";
            this.m_SetFBNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_FBCompanyNotLogoPictureBox
            // 
            this.m_FBCompanyNotLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_FBCompanyNotLogoPictureBox.Location = new System.Drawing.Point(257, 205);
            this.m_FBCompanyNotLogoPictureBox.Name = "m_FBCompanyNotLogoPictureBox";
            this.m_FBCompanyNotLogoPictureBox.Size = new System.Drawing.Size(100, 100);
            this.m_FBCompanyNotLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_FBCompanyNotLogoPictureBox.TabIndex = 80;
            this.m_FBCompanyNotLogoPictureBox.TabStop = false;
            // 
            // label21
            // 
            this.label21.AutoSize = true;
            this.label21.Location = new System.Drawing.Point(255, 148);
            this.label21.Name = "label21";
            this.label21.Size = new System.Drawing.Size(86, 13);
            this.label21.TabIndex = 79;
            this.label21.Text = "Thumbnail Logo:";
            // 
            // m_NoFBLogoLabel
            // 
            this.m_NoFBLogoLabel.AutoSize = true;
            this.m_NoFBLogoLabel.Location = new System.Drawing.Point(106, 308);
            this.m_NoFBLogoLabel.Name = "m_NoFBLogoLabel";
            this.m_NoFBLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoFBLogoLabel.TabIndex = 78;
            this.m_NoFBLogoLabel.Text = "No logo";
            // 
            // m_RemoveFBLogoButton
            // 
            this.m_RemoveFBLogoButton.Enabled = false;
            this.m_RemoveFBLogoButton.Location = new System.Drawing.Point(108, 171);
            this.m_RemoveFBLogoButton.Name = "m_RemoveFBLogoButton";
            this.m_RemoveFBLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveFBLogoButton.TabIndex = 77;
            this.m_RemoveFBLogoButton.Tag = "Remove";
            this.m_RemoveFBLogoButton.Text = "Remove";
            this.m_RemoveFBLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetFBLogoButton
            // 
            this.m_SetFBLogoButton.Location = new System.Drawing.Point(15, 171);
            this.m_SetFBLogoButton.Name = "m_SetFBLogoButton";
            this.m_SetFBLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetFBLogoButton.TabIndex = 76;
            this.m_SetFBLogoButton.Tag = "Upload";
            this.m_SetFBLogoButton.Text = "Setup";
            this.m_SetFBLogoButton.UseVisualStyleBackColor = true;
            // 
            // label23
            // 
            this.label23.AutoSize = true;
            this.label23.Location = new System.Drawing.Point(13, 148);
            this.label23.Name = "label23";
            this.label23.Size = new System.Drawing.Size(104, 13);
            this.label23.TabIndex = 75;
            this.label23.Text = "Company Title Logo:";
            // 
            // m_FBCompanyLogoPictureBox
            // 
            this.m_FBCompanyLogoPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_FBCompanyLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_FBCompanyLogoPictureBox.Location = new System.Drawing.Point(13, 205);
            this.m_FBCompanyLogoPictureBox.Name = "m_FBCompanyLogoPictureBox";
            this.m_FBCompanyLogoPictureBox.Size = new System.Drawing.Size(222, 222);
            this.m_FBCompanyLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_FBCompanyLogoPictureBox.TabIndex = 74;
            this.m_FBCompanyLogoPictureBox.TabStop = false;
            // 
            // m_FBConnectButton
            // 
            this.m_FBConnectButton.Location = new System.Drawing.Point(15, 10);
            this.m_FBConnectButton.Name = "m_FBConnectButton";
            this.m_FBConnectButton.Size = new System.Drawing.Size(75, 23);
            this.m_FBConnectButton.TabIndex = 73;
            this.m_FBConnectButton.Tag = "FB";
            this.m_FBConnectButton.Text = "button1";
            this.m_FBConnectButton.UseVisualStyleBackColor = true;
            this.m_FBConnectButton.Click += new System.EventHandler(this.onServiceConnectButtonClick);
            // 
            // m_FBCompanyName
            // 
            this.m_FBCompanyName.AutoSize = true;
            this.m_FBCompanyName.Location = new System.Drawing.Point(106, 41);
            this.m_FBCompanyName.Name = "m_FBCompanyName";
            this.m_FBCompanyName.Size = new System.Drawing.Size(53, 13);
            this.m_FBCompanyName.TabIndex = 72;
            this.m_FBCompanyName.Text = "Unknown";
            // 
            // label25
            // 
            this.label25.AutoSize = true;
            this.label25.Location = new System.Drawing.Point(14, 41);
            this.label25.Name = "label25";
            this.label25.Size = new System.Drawing.Size(85, 13);
            this.label25.TabIndex = 71;
            this.label25.Text = "Company Name:";
            // 
            // m_ShipStationTabPage
            // 
            this.m_ShipStationTabPage.Controls.Add(this.m_RemoveSSTNotLogoButton);
            this.m_ShipStationTabPage.Controls.Add(this.m_PrintLineNumbersSSTInvoices);
            this.m_ShipStationTabPage.Controls.Add(this.label37);
            this.m_ShipStationTabPage.Controls.Add(this.m_PrintItemCodesSSTInvoices);
            this.m_ShipStationTabPage.Controls.Add(this.label38);
            this.m_ShipStationTabPage.Controls.Add(this.m_AutoPrintUpdatedSSTInvoices);
            this.m_ShipStationTabPage.Controls.Add(this.m_AutoPrintNewSSTInvoices);
            this.m_ShipStationTabPage.Controls.Add(this.label39);
            this.m_ShipStationTabPage.Controls.Add(this.m_NoSSTNotLogoLabel);
            this.m_ShipStationTabPage.Controls.Add(this.m_SetSSTNotLogoButton);
            this.m_ShipStationTabPage.Controls.Add(this.m_SSTCompanyNotLogoPictureBox);
            this.m_ShipStationTabPage.Controls.Add(this.label41);
            this.m_ShipStationTabPage.Controls.Add(this.m_NoSSTLogoLabel);
            this.m_ShipStationTabPage.Controls.Add(this.m_RemoveSSTLogoButton);
            this.m_ShipStationTabPage.Controls.Add(this.m_SetSSTLogoButton);
            this.m_ShipStationTabPage.Controls.Add(this.label43);
            this.m_ShipStationTabPage.Controls.Add(this.m_SSTCompanyLogoPictureBox);
            this.m_ShipStationTabPage.Controls.Add(this.m_SSTConnectButton);
            this.m_ShipStationTabPage.Controls.Add(this.m_SSTCompanyName);
            this.m_ShipStationTabPage.Controls.Add(this.label45);
            this.m_ShipStationTabPage.Location = new System.Drawing.Point(4, 22);
            this.m_ShipStationTabPage.Margin = new System.Windows.Forms.Padding(2);
            this.m_ShipStationTabPage.Name = "m_ShipStationTabPage";
            this.m_ShipStationTabPage.Padding = new System.Windows.Forms.Padding(2);
            this.m_ShipStationTabPage.Size = new System.Drawing.Size(599, 543);
            this.m_ShipStationTabPage.TabIndex = 7;
            this.m_ShipStationTabPage.Text = "ShipStation";
            this.m_ShipStationTabPage.UseVisualStyleBackColor = true;
            // 
            // m_RemoveSSTNotLogoButton
            // 
            this.m_RemoveSSTNotLogoButton.Enabled = false;
            this.m_RemoveSSTNotLogoButton.Location = new System.Drawing.Point(348, 172);
            this.m_RemoveSSTNotLogoButton.Name = "m_RemoveSSTNotLogoButton";
            this.m_RemoveSSTNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveSSTNotLogoButton.TabIndex = 110;
            this.m_RemoveSSTNotLogoButton.Tag = "Remove";
            this.m_RemoveSSTNotLogoButton.Text = "Remove";
            this.m_RemoveSSTNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_PrintLineNumbersSSTInvoices
            // 
            this.m_PrintLineNumbersSSTInvoices.AutoSize = true;
            this.m_PrintLineNumbersSSTInvoices.Location = new System.Drawing.Point(124, 122);
            this.m_PrintLineNumbersSSTInvoices.Name = "m_PrintLineNumbersSSTInvoices";
            this.m_PrintLineNumbersSSTInvoices.Size = new System.Drawing.Size(66, 17);
            this.m_PrintLineNumbersSSTInvoices.TabIndex = 109;
            this.m_PrintLineNumbersSSTInvoices.Text = "Invoices";
            this.m_PrintLineNumbersSSTInvoices.UseVisualStyleBackColor = true;
            // 
            // label37
            // 
            this.label37.AutoSize = true;
            this.label37.Location = new System.Drawing.Point(13, 123);
            this.label37.Name = "label37";
            this.label37.Size = new System.Drawing.Size(107, 13);
            this.label37.TabIndex = 108;
            this.label37.Text = "Print Line Numbers in";
            // 
            // m_PrintItemCodesSSTInvoices
            // 
            this.m_PrintItemCodesSSTInvoices.AutoSize = true;
            this.m_PrintItemCodesSSTInvoices.Location = new System.Drawing.Point(124, 95);
            this.m_PrintItemCodesSSTInvoices.Name = "m_PrintItemCodesSSTInvoices";
            this.m_PrintItemCodesSSTInvoices.Size = new System.Drawing.Size(66, 17);
            this.m_PrintItemCodesSSTInvoices.TabIndex = 107;
            this.m_PrintItemCodesSSTInvoices.Text = "Invoices";
            this.m_PrintItemCodesSSTInvoices.UseVisualStyleBackColor = true;
            // 
            // label38
            // 
            this.label38.AutoSize = true;
            this.label38.Location = new System.Drawing.Point(13, 96);
            this.label38.Name = "label38";
            this.label38.Size = new System.Drawing.Size(95, 13);
            this.label38.TabIndex = 106;
            this.label38.Text = "Print Item Codes in";
            // 
            // m_AutoPrintUpdatedSSTInvoices
            // 
            this.m_AutoPrintUpdatedSSTInvoices.AutoSize = true;
            this.m_AutoPrintUpdatedSSTInvoices.Location = new System.Drawing.Point(124, 67);
            this.m_AutoPrintUpdatedSSTInvoices.Name = "m_AutoPrintUpdatedSSTInvoices";
            this.m_AutoPrintUpdatedSSTInvoices.Size = new System.Drawing.Size(108, 17);
            this.m_AutoPrintUpdatedSSTInvoices.TabIndex = 105;
            this.m_AutoPrintUpdatedSSTInvoices.Text = "updated Invoices";
            this.m_AutoPrintUpdatedSSTInvoices.UseVisualStyleBackColor = true;
            // 
            // m_AutoPrintNewSSTInvoices
            // 
            this.m_AutoPrintNewSSTInvoices.AutoSize = true;
            this.m_AutoPrintNewSSTInvoices.Location = new System.Drawing.Point(74, 67);
            this.m_AutoPrintNewSSTInvoices.Name = "m_AutoPrintNewSSTInvoices";
            this.m_AutoPrintNewSSTInvoices.Size = new System.Drawing.Size(46, 17);
            this.m_AutoPrintNewSSTInvoices.TabIndex = 104;
            this.m_AutoPrintNewSSTInvoices.Text = "new";
            this.m_AutoPrintNewSSTInvoices.UseVisualStyleBackColor = true;
            // 
            // label39
            // 
            this.label39.AutoSize = true;
            this.label39.Location = new System.Drawing.Point(13, 68);
            this.label39.Name = "label39";
            this.label39.Size = new System.Drawing.Size(52, 13);
            this.label39.TabIndex = 103;
            this.label39.Text = "Auto print";
            // 
            // m_NoSSTNotLogoLabel
            // 
            this.m_NoSSTNotLogoLabel.AutoSize = true;
            this.m_NoSSTNotLogoLabel.Location = new System.Drawing.Point(286, 249);
            this.m_NoSSTNotLogoLabel.Name = "m_NoSSTNotLogoLabel";
            this.m_NoSSTNotLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoSSTNotLogoLabel.TabIndex = 102;
            this.m_NoSSTNotLogoLabel.Text = "No logo";
            // 
            // m_SetSSTNotLogoButton
            // 
            this.m_SetSSTNotLogoButton.Location = new System.Drawing.Point(256, 172);
            this.m_SetSSTNotLogoButton.Name = "m_SetSSTNotLogoButton";
            this.m_SetSSTNotLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetSSTNotLogoButton.TabIndex = 101;
            this.m_SetSSTNotLogoButton.Tag = "Upload";
            this.m_SetSSTNotLogoButton.Text = "Setup";
            this.m_SetSSTNotLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SSTCompanyNotLogoPictureBox
            // 
            this.m_SSTCompanyNotLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_SSTCompanyNotLogoPictureBox.Location = new System.Drawing.Point(257, 205);
            this.m_SSTCompanyNotLogoPictureBox.Name = "m_SSTCompanyNotLogoPictureBox";
            this.m_SSTCompanyNotLogoPictureBox.Size = new System.Drawing.Size(100, 100);
            this.m_SSTCompanyNotLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_SSTCompanyNotLogoPictureBox.TabIndex = 100;
            this.m_SSTCompanyNotLogoPictureBox.TabStop = false;
            // 
            // label41
            // 
            this.label41.AutoSize = true;
            this.label41.Location = new System.Drawing.Point(255, 148);
            this.label41.Name = "label41";
            this.label41.Size = new System.Drawing.Size(86, 13);
            this.label41.TabIndex = 99;
            this.label41.Text = "Thumbnail Logo:";
            // 
            // m_NoSSTLogoLabel
            // 
            this.m_NoSSTLogoLabel.AutoSize = true;
            this.m_NoSSTLogoLabel.Location = new System.Drawing.Point(106, 308);
            this.m_NoSSTLogoLabel.Name = "m_NoSSTLogoLabel";
            this.m_NoSSTLogoLabel.Size = new System.Drawing.Size(44, 13);
            this.m_NoSSTLogoLabel.TabIndex = 98;
            this.m_NoSSTLogoLabel.Text = "No logo";
            // 
            // m_RemoveSSTLogoButton
            // 
            this.m_RemoveSSTLogoButton.Enabled = false;
            this.m_RemoveSSTLogoButton.Location = new System.Drawing.Point(108, 171);
            this.m_RemoveSSTLogoButton.Name = "m_RemoveSSTLogoButton";
            this.m_RemoveSSTLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_RemoveSSTLogoButton.TabIndex = 97;
            this.m_RemoveSSTLogoButton.Tag = "Remove";
            this.m_RemoveSSTLogoButton.Text = "Remove";
            this.m_RemoveSSTLogoButton.UseVisualStyleBackColor = true;
            // 
            // m_SetSSTLogoButton
            // 
            this.m_SetSSTLogoButton.Location = new System.Drawing.Point(15, 171);
            this.m_SetSSTLogoButton.Name = "m_SetSSTLogoButton";
            this.m_SetSSTLogoButton.Size = new System.Drawing.Size(83, 23);
            this.m_SetSSTLogoButton.TabIndex = 96;
            this.m_SetSSTLogoButton.Tag = "Upload";
            this.m_SetSSTLogoButton.Text = "Setup";
            this.m_SetSSTLogoButton.UseVisualStyleBackColor = true;
            // 
            // label43
            // 
            this.label43.AutoSize = true;
            this.label43.Location = new System.Drawing.Point(13, 148);
            this.label43.Name = "label43";
            this.label43.Size = new System.Drawing.Size(104, 13);
            this.label43.TabIndex = 95;
            this.label43.Text = "Company Title Logo:";
            // 
            // m_SSTCompanyLogoPictureBox
            // 
            this.m_SSTCompanyLogoPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.m_SSTCompanyLogoPictureBox.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.m_SSTCompanyLogoPictureBox.Location = new System.Drawing.Point(13, 205);
            this.m_SSTCompanyLogoPictureBox.Name = "m_SSTCompanyLogoPictureBox";
            this.m_SSTCompanyLogoPictureBox.Size = new System.Drawing.Size(222, 222);
            this.m_SSTCompanyLogoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_SSTCompanyLogoPictureBox.TabIndex = 94;
            this.m_SSTCompanyLogoPictureBox.TabStop = false;
            // 
            // m_SSTConnectButton
            // 
            this.m_SSTConnectButton.Location = new System.Drawing.Point(15, 10);
            this.m_SSTConnectButton.Name = "m_SSTConnectButton";
            this.m_SSTConnectButton.Size = new System.Drawing.Size(75, 23);
            this.m_SSTConnectButton.TabIndex = 93;
            this.m_SSTConnectButton.Tag = "SST";
            this.m_SSTConnectButton.Text = "button1";
            this.m_SSTConnectButton.UseVisualStyleBackColor = true;
            this.m_SSTConnectButton.Click += new System.EventHandler(this.onServiceConnectButtonClick);
            // 
            // m_SSTCompanyName
            // 
            this.m_SSTCompanyName.AutoSize = true;
            this.m_SSTCompanyName.Location = new System.Drawing.Point(106, 41);
            this.m_SSTCompanyName.Name = "m_SSTCompanyName";
            this.m_SSTCompanyName.Size = new System.Drawing.Size(53, 13);
            this.m_SSTCompanyName.TabIndex = 92;
            this.m_SSTCompanyName.Text = "Unknown";
            // 
            // label45
            // 
            this.label45.AutoSize = true;
            this.label45.Location = new System.Drawing.Point(14, 41);
            this.label45.Name = "label45";
            this.label45.Size = new System.Drawing.Size(85, 13);
            this.label45.TabIndex = 91;
            this.label45.Text = "Company Name:";
            // 
            // SettingsForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 610);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "SettingsForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZenvoRio: Settings";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            this.m_TabControl.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_CompanyNotLogoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_CompanyLogoPictureBox)).EndInit();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_ShowNotificationPeriodNumericUpDown)).EndInit();
            this.m_HotFolderTabPage.ResumeLayout(false);
            this.m_HotFolderTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_HotFolderDelayUpDown)).EndInit();
            this.m_QuickBooksTabPage.ResumeLayout(false);
            this.m_QuickBooksTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_QBCompanyNotLogoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_QBCompanyLogoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_QBPeriodUpDown)).EndInit();
            this.m_QuickBooksDTabPage.ResumeLayout(false);
            this.m_QuickBooksDTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_QBDCompanyNotLogoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_QBDCompanyLogoPictureBox)).EndInit();
            this.m_ShopifyTabPage.ResumeLayout(false);
            this.m_ShopifyTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_ShopifyCompanyNotLogoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_ShopifyCompanyLogoPictureBox)).EndInit();
            this.m_FreshBooksTabPage.ResumeLayout(false);
            this.m_FreshBooksTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_FBCompanyNotLogoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_FBCompanyLogoPictureBox)).EndInit();
            this.m_ShipStationTabPage.ResumeLayout(false);
            this.m_ShipStationTabPage.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_SSTCompanyNotLogoPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_SSTCompanyLogoPictureBox)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.Button m_OKButton;
        private System.Windows.Forms.Button m_CancelButton;
        private System.Windows.Forms.Label m_StateLabel;
        private System.Windows.Forms.TabControl m_TabControl;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.TabPage m_HotFolderTabPage;
        private System.Windows.Forms.TabPage m_QuickBooksTabPage;
        private System.Windows.Forms.Button m_LoginButton;
        private System.Windows.Forms.Label m_LoginStateLabel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.NumericUpDown m_ShowNotificationPeriodNumericUpDown;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox m_ShowNotificationUntilClickedCheckBox;
        private System.Windows.Forms.CheckBox m_ShowNotificationsCheckBox;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.NumericUpDown m_HotFolderDelayUpDown;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button m_SelectHotFolderButton;
        private System.Windows.Forms.TextBox m_HotFolderTextBox;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox m_HotFolderEnabledCheckBox;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.NumericUpDown m_QBPeriodUpDown;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox m_AutoCheckQBInvoices;
        private System.Windows.Forms.ComboBox m_QBCustomFieldsList;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Label m_QBCompanyName;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.Button m_QBConnectButton;
        private System.Windows.Forms.TabPage m_ShopifyTabPage;
        private System.Windows.Forms.Label m_NoLogoLabel;
        private System.Windows.Forms.Button m_RemoveLogoButton;
        private System.Windows.Forms.Button m_SetLogoButton;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.PictureBox m_CompanyLogoPictureBox;
        private System.Windows.Forms.Button m_ShopifyConnectButton;
        private System.Windows.Forms.Label m_ShopifyCompanyName;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label m_NoQBLogoLabel;
        private System.Windows.Forms.Button m_RemoveQBLogoButton;
        private System.Windows.Forms.Button m_SetQBLogoButton;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.PictureBox m_QBCompanyLogoPictureBox;
        private System.Windows.Forms.TabPage m_QuickBooksDTabPage;
        private System.Windows.Forms.Button m_QBDConnectButton;
        private System.Windows.Forms.Label m_QBDCompanyName;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.Label m_NoQBNotLogoLabel;
        private System.Windows.Forms.Button m_RemoveQBNotLogoButton;
        private System.Windows.Forms.Button m_SetQBNotLogoButton;
        private System.Windows.Forms.PictureBox m_QBCompanyNotLogoPictureBox;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label m_NoQBDNotLogoLabel;
        private System.Windows.Forms.Button m_RemoveQBDNotLogoButton;
        private System.Windows.Forms.Button m_SetQBDNotLogoButton;
        private System.Windows.Forms.PictureBox m_QBDCompanyNotLogoPictureBox;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label m_NoQBDLogoLabel;
        private System.Windows.Forms.Button m_RemoveQBDLogoButton;
        private System.Windows.Forms.Button m_SetQBDLogoButton;
        private System.Windows.Forms.Label label20;
        private System.Windows.Forms.PictureBox m_QBDCompanyLogoPictureBox;
        private System.Windows.Forms.Label m_NoShopifyNotLogoLabel;
        private System.Windows.Forms.Button m_RemoveShopifyNotLogoButton;
        private System.Windows.Forms.Button m_SetShopifyNotLogoButton;
        private System.Windows.Forms.PictureBox m_ShopifyCompanyNotLogoPictureBox;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.Label m_NoShopifyLogoLabel;
        private System.Windows.Forms.Button m_RemoveShopifyLogoButton;
        private System.Windows.Forms.Button m_SetShopifyLogoButton;
        private System.Windows.Forms.Label label19;
        private System.Windows.Forms.PictureBox m_ShopifyCompanyLogoPictureBox;
        private System.Windows.Forms.Label m_NoNotLogoLabel;
        private System.Windows.Forms.Button m_RemoveNotLogoButton;
        private System.Windows.Forms.Button m_SetNotLogoButton;
        private System.Windows.Forms.PictureBox m_CompanyNotLogoPictureBox;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TabPage m_FreshBooksTabPage;
        private System.Windows.Forms.Label m_NoFBNotLogoLabel;
        private System.Windows.Forms.Button m_RemoveFBNotLogoButton;
        private System.Windows.Forms.Button m_SetFBNotLogoButton;
        private System.Windows.Forms.PictureBox m_FBCompanyNotLogoPictureBox;
        private System.Windows.Forms.Label label21;
        private System.Windows.Forms.Label m_NoFBLogoLabel;
        private System.Windows.Forms.Button m_RemoveFBLogoButton;
        private System.Windows.Forms.Button m_SetFBLogoButton;
        private System.Windows.Forms.Label label23;
        private System.Windows.Forms.PictureBox m_FBCompanyLogoPictureBox;
        private System.Windows.Forms.Button m_FBConnectButton;
        private System.Windows.Forms.Label m_FBCompanyName;
        private System.Windows.Forms.Label label25;
        private System.Windows.Forms.CheckBox m_AutoPrintUpdatedQBOPOs;
        private System.Windows.Forms.CheckBox m_AutoPrintNewQBOPOs;
        private System.Windows.Forms.Label label22;
        private System.Windows.Forms.CheckBox m_AutoPrintUpdatedQBOInvoices;
        private System.Windows.Forms.CheckBox m_AutoPrintNewQBOInvoices;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.CheckBox m_AutoPrintUpdatedQBDPOs;
        private System.Windows.Forms.CheckBox m_AutoPrintNewQBDPOs;
        private System.Windows.Forms.Label label24;
        private System.Windows.Forms.CheckBox m_AutoPrintUpdatedQBDInvoices;
        private System.Windows.Forms.CheckBox m_AutoPrintNewQBDInvoices;
        private System.Windows.Forms.Label label26;
        private System.Windows.Forms.CheckBox m_AutoPrintUpdatedShopifyInvoices;
        private System.Windows.Forms.CheckBox m_AutoPrintNewShopifyInvoices;
        private System.Windows.Forms.Label label27;
        private System.Windows.Forms.CheckBox m_AutoPrintUpdatedFBInvoices;
        private System.Windows.Forms.CheckBox m_AutoPrintNewFBInvoices;
        private System.Windows.Forms.Label label28;
        private System.Windows.Forms.CheckBox m_PrintItemCodesQBOPOs;
        private System.Windows.Forms.CheckBox m_PrintItemCodesQBOInvoices;
        private System.Windows.Forms.Label label29;
        private System.Windows.Forms.CheckBox m_PrintItemCodesQBDPOs;
        private System.Windows.Forms.CheckBox m_PrintItemCodesQBDInvoices;
        private System.Windows.Forms.Label label30;
        private System.Windows.Forms.CheckBox m_PrintItemCodesShopifyInvoices;
        private System.Windows.Forms.Label label31;
        private System.Windows.Forms.CheckBox m_PrintItemCodesFBInvoices;
        private System.Windows.Forms.Label label32;
        private System.Windows.Forms.Button mQBRenewTokenButton;
        private System.Windows.Forms.CheckBox mSaveDocumentsDataCheckBox;
        private System.Windows.Forms.CheckBox m_PrintLineNumbersQBOPOs;
        private System.Windows.Forms.CheckBox m_PrintLineNumbersQBOInvoices;
        private System.Windows.Forms.Label label33;
        private System.Windows.Forms.CheckBox m_PrintLineNumbersQBDPOs;
        private System.Windows.Forms.CheckBox m_PrintLineNumbersQBDInvoices;
        private System.Windows.Forms.Label label34;
        private System.Windows.Forms.CheckBox m_PrintLineNumbersShopifyInvoices;
        private System.Windows.Forms.Label label35;
        private System.Windows.Forms.CheckBox m_PrintLineNumbersFBInvoices;
        private System.Windows.Forms.Label label36;
        private System.Windows.Forms.TabPage m_ShipStationTabPage;
        private System.Windows.Forms.Button m_RemoveSSTNotLogoButton;
        private System.Windows.Forms.CheckBox m_PrintLineNumbersSSTInvoices;
        private System.Windows.Forms.Label label37;
        private System.Windows.Forms.CheckBox m_PrintItemCodesSSTInvoices;
        private System.Windows.Forms.Label label38;
        private System.Windows.Forms.CheckBox m_AutoPrintUpdatedSSTInvoices;
        private System.Windows.Forms.CheckBox m_AutoPrintNewSSTInvoices;
        private System.Windows.Forms.Label label39;
        private System.Windows.Forms.Label m_NoSSTNotLogoLabel;
        private System.Windows.Forms.Button m_SetSSTNotLogoButton;
        private System.Windows.Forms.PictureBox m_SSTCompanyNotLogoPictureBox;
        private System.Windows.Forms.Label label41;
        private System.Windows.Forms.Label m_NoSSTLogoLabel;
        private System.Windows.Forms.Button m_RemoveSSTLogoButton;
        private System.Windows.Forms.Button m_SetSSTLogoButton;
        private System.Windows.Forms.Label label43;
        private System.Windows.Forms.PictureBox m_SSTCompanyLogoPictureBox;
        private System.Windows.Forms.Button m_SSTConnectButton;
        private System.Windows.Forms.Label m_SSTCompanyName;
        private System.Windows.Forms.Label label45;
    }
}
