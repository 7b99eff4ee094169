namespace FenraNex
{
	partial class PdfProgressUploadForm
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
		private System.Windows.Forms.Button m_CloseButton;
		private System.Windows.Forms.DataGridView m_UploadItemsDataGridView;
		private DataGridViewProgressColumn dataGridViewProgressColumn1;
		private System.Windows.Forms.DataGridViewTextBoxColumn m_DateColumn;
		private System.Windows.Forms.DataGridViewTextBoxColumn m_FileNameColumn;
		private DataGridViewProgressColumn m_ProgressColumn;
		private System.Windows.Forms.DataGridViewButtonColumn m_CancelButtonColumn;
		private System.Windows.Forms.Button m_ClearButton;
		private System.Windows.Forms.Button m_LoginButton;

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			if(!string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name) && System.Threading.Thread.CurrentThread.Name != "MainGUI")
				throw new System.Exception("Not a GUI thread !");
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PdfProgressUploadForm));
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
			this.m_CloseButton = new System.Windows.Forms.Button();
			this.m_ClearButton = new System.Windows.Forms.Button();
			this.m_LoginButton = new System.Windows.Forms.Button();
			this.m_UploadItemsDataGridView = new System.Windows.Forms.DataGridView();
			this.m_DateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.m_FileNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.m_ProgressColumn = new DataGridViewProgressColumn();
			this.m_CancelButtonColumn = new System.Windows.Forms.DataGridViewButtonColumn();
			this.dataGridViewProgressColumn1 = new DataGridViewProgressColumn();
			this.tableLayoutPanel1.SuspendLayout();
			this.tableLayoutPanel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.m_UploadItemsDataGridView)).BeginInit();
			this.SuspendLayout();
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
			this.tableLayoutPanel1.Controls.Add(this.m_UploadItemsDataGridView, 0, 0);
			this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 2;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(783, 300);
			this.tableLayoutPanel1.TabIndex = 0;
			// 
			// tableLayoutPanel2
			// 
			this.tableLayoutPanel2.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
			this.tableLayoutPanel2.ColumnCount = 4;
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
			this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 70F));
			this.tableLayoutPanel2.Controls.Add(this.m_CloseButton, 3, 0);
			this.tableLayoutPanel2.Controls.Add(this.m_ClearButton, 2, 0);
			this.tableLayoutPanel2.Controls.Add(this.m_LoginButton, 1, 0);
			this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 270);
			this.tableLayoutPanel2.Margin = new System.Windows.Forms.Padding(0);
			this.tableLayoutPanel2.Name = "tableLayoutPanel2";
			this.tableLayoutPanel2.RowCount = 1;
			this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
			this.tableLayoutPanel2.Size = new System.Drawing.Size(783, 30);
			this.tableLayoutPanel2.TabIndex = 0;
			// 
			// m_CloseButton
			// 
			this.m_CloseButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_CloseButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_CloseButton.Location = new System.Drawing.Point(714, 1);
			this.m_CloseButton.Margin = new System.Windows.Forms.Padding(1);
			this.m_CloseButton.Name = "m_CloseButton";
			this.m_CloseButton.Size = new System.Drawing.Size(68, 28);
			this.m_CloseButton.TabIndex = 0;
			this.m_CloseButton.Tag = "Close";
			this.m_CloseButton.Text = "Close";
			this.m_CloseButton.UseVisualStyleBackColor = true;
			this.m_CloseButton.Click += new System.EventHandler(this.onButtonClick);
			// 
			// m_ClearButton
			// 
			this.m_ClearButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_ClearButton.Location = new System.Drawing.Point(644, 1);
			this.m_ClearButton.Margin = new System.Windows.Forms.Padding(1);
			this.m_ClearButton.Name = "m_ClearButton";
			this.m_ClearButton.Size = new System.Drawing.Size(68, 28);
			this.m_ClearButton.TabIndex = 1;
			this.m_ClearButton.Tag = "Clear";
			this.m_ClearButton.Text = "Clear";
			this.m_ClearButton.UseVisualStyleBackColor = true;
			this.m_ClearButton.Click += new System.EventHandler(this.onButtonClick);
			// 
			// m_LoginButton
			// 
			this.m_LoginButton.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_LoginButton.Location = new System.Drawing.Point(574, 1);
			this.m_LoginButton.Margin = new System.Windows.Forms.Padding(1);
			this.m_LoginButton.Name = "m_LoginButton";
			this.m_LoginButton.Size = new System.Drawing.Size(68, 28);
			this.m_LoginButton.TabIndex = 2;
			this.m_LoginButton.Tag = "Login";
			this.m_LoginButton.Text = "Login";
			this.m_LoginButton.UseVisualStyleBackColor = true;
			this.m_LoginButton.Click += new System.EventHandler(this.onButtonClick);
			// 
			// m_UploadItemsDataGridView
			// 
			this.m_UploadItemsDataGridView.AllowUserToAddRows = false;
			this.m_UploadItemsDataGridView.AllowUserToDeleteRows = false;
			this.m_UploadItemsDataGridView.AllowUserToResizeRows = false;
			this.m_UploadItemsDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.m_UploadItemsDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
				this.m_DateColumn,
				this.m_FileNameColumn,
				this.m_ProgressColumn,
				this.m_CancelButtonColumn});
			this.m_UploadItemsDataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_UploadItemsDataGridView.Location = new System.Drawing.Point(3, 3);
			this.m_UploadItemsDataGridView.Name = "m_UploadItemsDataGridView";
			this.m_UploadItemsDataGridView.ReadOnly = true;
			this.m_UploadItemsDataGridView.RowHeadersVisible = false;
			this.m_UploadItemsDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.m_UploadItemsDataGridView.Size = new System.Drawing.Size(777, 264);
			this.m_UploadItemsDataGridView.TabIndex = 1;
			this.m_UploadItemsDataGridView.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.onGridViewCellContentClick);
			// 
			// m_DateColumn
			// 
			this.m_DateColumn.DataPropertyName = "Date";
			dataGridViewCellStyle1.Format = "MM/dd/yyyy HH:mm";
			this.m_DateColumn.DefaultCellStyle = dataGridViewCellStyle1;
			this.m_DateColumn.HeaderText = "Date";
			this.m_DateColumn.MinimumWidth = 100;
			this.m_DateColumn.Name = "m_DateColumn";
			this.m_DateColumn.ReadOnly = true;
			this.m_DateColumn.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			// 
			// m_FileNameColumn
			// 
			this.m_FileNameColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.m_FileNameColumn.DataPropertyName = "FileName";
			this.m_FileNameColumn.HeaderText = "File";
			this.m_FileNameColumn.Name = "m_FileNameColumn";
			this.m_FileNameColumn.ReadOnly = true;
			// 
			// m_ProgressColumn
			// 
			this.m_ProgressColumn.DataPropertyName = "Progress";
			this.m_ProgressColumn.HeaderText = "State";
			this.m_ProgressColumn.MinimumWidth = 100;
			this.m_ProgressColumn.Name = "m_ProgressColumn";
			this.m_ProgressColumn.ReadOnly = true;
			this.m_ProgressColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.m_ProgressColumn.Width = 200;
			// 
			// m_CancelButtonColumn
			// 
			this.m_CancelButtonColumn.DataPropertyName = "ButtonText";
			this.m_CancelButtonColumn.HeaderText = " ";
			this.m_CancelButtonColumn.MinimumWidth = 100;
			this.m_CancelButtonColumn.Name = "m_CancelButtonColumn";
			this.m_CancelButtonColumn.ReadOnly = true;
			this.m_CancelButtonColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			this.m_CancelButtonColumn.Text = "Cancel";
			// 
			// dataGridViewProgressColumn1
			// 
			this.dataGridViewProgressColumn1.DataPropertyName = "Progress";
			this.dataGridViewProgressColumn1.HeaderText = "Progress";
			this.dataGridViewProgressColumn1.MinimumWidth = 100;
			this.dataGridViewProgressColumn1.Name = "dataGridViewProgressColumn1";
			this.dataGridViewProgressColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			this.dataGridViewProgressColumn1.Width = 200;
			// 
			// PdfProgressUploadForm
			// 
			this.AcceptButton = this.m_CloseButton;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_CloseButton;
			this.ClientSize = new System.Drawing.Size(783, 300);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "PdfProgressUploadForm";
			this.Text = "ZenvoRio: PDF processing";
			this.TopMost = true;
			this.tableLayoutPanel1.ResumeLayout(false);
			this.tableLayoutPanel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.m_UploadItemsDataGridView)).EndInit();
			this.ResumeLayout(false);
		}
	}
}
