namespace FenraNex
{
	partial class PrintInvoiceForm
	{
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.Button m_CancelButton;
		private System.Windows.Forms.Label m_StateLabel;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintInvoiceForm));
			this.m_CancelButton = new System.Windows.Forms.Button();
			this.m_StateLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// m_CancelButton
			// 
			this.m_CancelButton.Location = new System.Drawing.Point(383, 11);
			this.m_CancelButton.Name = "m_CancelButton";
			this.m_CancelButton.Size = new System.Drawing.Size(75, 23);
			this.m_CancelButton.TabIndex = 0;
			this.m_CancelButton.Text = "Cancel";
			this.m_CancelButton.UseVisualStyleBackColor = true;
			// 
			// m_StateLabel
			// 
			this.m_StateLabel.AutoSize = true;
			this.m_StateLabel.Location = new System.Drawing.Point(9, 16);
			this.m_StateLabel.Name = "m_StateLabel";
			this.m_StateLabel.Size = new System.Drawing.Size(0, 13);
			this.m_StateLabel.TabIndex = 1;
			// 
			// PrintInvoiceForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(467, 43);
			this.Controls.Add(this.m_StateLabel);
			this.Controls.Add(this.m_CancelButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "PrintInvoiceForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "ZenvoRio: Print Invoice";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
