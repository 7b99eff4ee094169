namespace FenraNex.Shopify {
    partial class ShopifyAuthForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.WebBrowser m_WebBrowser;
        private System.Windows.Forms.Label m_Label;
        private System.Windows.Forms.TextBox m_ShopAddressTextBox;
        private System.Windows.Forms.Button m_LoginButton;
        private System.Windows.Forms.Label m_AddrLabel;
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ShopifyAuthForm));
            this.m_WebBrowser = new System.Windows.Forms.WebBrowser();
            this.m_Label = new System.Windows.Forms.Label();
            this.m_ShopAddressTextBox = new System.Windows.Forms.TextBox();
            this.m_LoginButton = new System.Windows.Forms.Button();
            this.m_AddrLabel = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_WebBrowser
            // 
            this.m_WebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_WebBrowser.Location = new System.Drawing.Point(0, 0);
            this.m_WebBrowser.Margin = new System.Windows.Forms.Padding(2);
            this.m_WebBrowser.MinimumSize = new System.Drawing.Size(15, 16);
            this.m_WebBrowser.Name = "m_WebBrowser";
            this.m_WebBrowser.Size = new System.Drawing.Size(668, 644);
            this.m_WebBrowser.TabIndex = 0;
            this.m_WebBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.onWebBrowserDocumentCompleted);
            // 
            // m_Label
            // 
            this.m_Label.AutoSize = true;
            this.m_Label.BackColor = System.Drawing.SystemColors.Window;
            this.m_Label.Font = new System.Drawing.Font("Microsoft Sans Serif", 18F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_Label.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_Label.Location = new System.Drawing.Point(254, 131);
            this.m_Label.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_Label.Name = "m_Label";
            this.m_Label.Size = new System.Drawing.Size(171, 29);
            this.m_Label.TabIndex = 1;
            this.m_Label.Text = "Shop Address:";
            // 
            // m_ShopAddressTextBox
            // 
            this.m_ShopAddressTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_ShopAddressTextBox.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_ShopAddressTextBox.ForeColor = System.Drawing.SystemColors.InactiveCaptionText;
            this.m_ShopAddressTextBox.Location = new System.Drawing.Point(184, 177);
            this.m_ShopAddressTextBox.Margin = new System.Windows.Forms.Padding(2);
            this.m_ShopAddressTextBox.Name = "m_ShopAddressTextBox";
            this.m_ShopAddressTextBox.Size = new System.Drawing.Size(161, 26);
            this.m_ShopAddressTextBox.TabIndex = 2;
            // 
            // m_LoginButton
            // 
            this.m_LoginButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.m_LoginButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 16.2F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_LoginButton.Location = new System.Drawing.Point(290, 223);
            this.m_LoginButton.Margin = new System.Windows.Forms.Padding(2);
            this.m_LoginButton.Name = "m_LoginButton";
            this.m_LoginButton.Size = new System.Drawing.Size(88, 39);
            this.m_LoginButton.TabIndex = 3;
            this.m_LoginButton.Text = "Log in";
            this.m_LoginButton.UseVisualStyleBackColor = true;
            // 
            // m_AddrLabel
            // 
            this.m_AddrLabel.AutoSize = true;
            this.m_AddrLabel.BackColor = System.Drawing.SystemColors.Window;
            this.m_AddrLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_AddrLabel.ForeColor = System.Drawing.SystemColors.Highlight;
            this.m_AddrLabel.Location = new System.Drawing.Point(344, 177);
            this.m_AddrLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_AddrLabel.Name = "m_AddrLabel";
            this.m_AddrLabel.Size = new System.Drawing.Size(141, 24);
            this.m_AddrLabel.TabIndex = 4;
            this.m_AddrLabel.Text = ".myshopify.com";
            // 
            // ShopifyAuthForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(668, 644);
            this.Controls.Add(this.m_ShopAddressTextBox);
            this.Controls.Add(this.m_AddrLabel);
            this.Controls.Add(this.m_LoginButton);
            this.Controls.Add(this.m_Label);
            this.Controls.Add(this.m_WebBrowser);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "ShopifyAuthForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZenvoRio: Shopify Authentication";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
