namespace FenraNex.QuickBooksOnline
{
    partial class QBOAuthForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.WebBrowser mWebBrowser;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(QBOAuthForm));
            this.mWebBrowser = new System.Windows.Forms.WebBrowser();
            this.SuspendLayout();
            // 
            // mWebBrowser
            // 
            this.mWebBrowser.Dock = System.Windows.Forms.DockStyle.Fill;
            this.mWebBrowser.Location = new System.Drawing.Point(0, 0);
            this.mWebBrowser.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.mWebBrowser.MinimumSize = new System.Drawing.Size(17, 16);
            this.mWebBrowser.Name = "mWebBrowser";
            this.mWebBrowser.ScriptErrorsSuppressed = true;
            this.mWebBrowser.Size = new System.Drawing.Size(843, 879);
            this.mWebBrowser.TabIndex = 0;
            this.mWebBrowser.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(this.onWebBrowserDocumentCompleted);
            this.mWebBrowser.Navigated += new System.Windows.Forms.WebBrowserNavigatedEventHandler(this.onWebBrowserNavigated);
            // 
            // QBAuthForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(843, 879);
            this.Controls.Add(this.mWebBrowser);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.Name = "QBAuthForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ZenvoRio: QuickBooks Authentication";
            this.ResumeLayout(false);

        }

        #endregion
    }
}
