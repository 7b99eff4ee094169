/*
 * A bordered panel that shows the state of one connected service: a logo, a connection line, the
 * company name, a summary of unseen invoices and purchase orders, an action link and an auto print
 * toggle. Initialize must run before anything else, because it stores the shared ServiceContext
 * and the service type that every other method reads. It also subscribes to the context's logo
 * events so that UpdateInfo redraws the panel when they fire. UpdateInfo rebuilds all the text,
 * sets the action link's Tag to View or Connect, resizes the panel and picks a logo. The click
 * handler uses that Tag to choose what to do. Clicking the auto print label builds a menu whose
 * items flip the per-document-type settings in the context and then refresh the label.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FenraNex.Forms;
using log4net;

namespace FenraNex.Services
{
    public class ServiceControl : UserControl
    {
        ILog m_Logger = LogManager.GetLogger(typeof(ServiceControl));

        int m_InitialTextHeight;
        /// <summary>
        /// True while the picture box holds the built-in logo for the service type, or null when
        /// that type has none, so it is not downsampled again on every update; it is cleared once a
        /// company logo file loads.
        /// </summary>
        bool m_StandardLogoSet;
        /// <summary>
        /// Relative path of the last company logo that was tried, compared case-insensitively so
        /// the same file is not decoded again on every update.
        /// </summary>
        string m_LastLogoPath;
        Image m_Logo;
        Commons.ServiceType m_ServiceType;
        ServiceContext m_Context;
        /// <summary>
        /// Designer colour of the state label, restored after the DarkRed error state.
        /// </summary>
        Color mDefaultStateForeColor;

        private System.ComponentModel.IContainer components = null;
        private PictureBox m_IconPictureBox;
        private Label m_ConnectionStatusLabel;
        private Label m_CompanyNameLabel;
        private NotificationLabel m_StateLabel;
        private LinkLabel m_ActionButton;
        private Label mAutoPrintLabel;

        public ServiceControl()
        {
            InitializeComponent();
            m_ActionButton.Click += onActionButtonClick;
            m_InitialTextHeight = m_StateLabel.Height;

            // Read here, before UpdateInfo can have changed the colour, so the captured value is
            // the designer one.
            mDefaultStateForeColor = m_StateLabel.ForeColor;

            // A fresh menu is built on every press, so its check marks are always reread from the
            // context.
            mAutoPrintLabel.MouseDown += (s, e) => createAutoPrintMenu();

        }

        public void Initialize(ServiceContext context, Commons.ServiceType serviceType)
        {
            m_Context = context;
            m_ServiceType = serviceType;
            BorderStyle = BorderStyle.None;

            m_Context.LogoChanged += onLogoChanged;
            m_Context.NotificationLogoChanged += onLogoChanged;
        }

        private void onLogoChanged(object sender, ServiceContext.LogoChangedEventArgs e)
        {
            // Events for other service types are ignored, while Unknown acts as a broadcast to
            // every panel.
            if (e.Source == m_ServiceType || e.Source == Commons.ServiceType.Unknown)
                UpdateInfo();
        }
        
        
        /// <summary>
        /// Moves the right-side link and label by the change in width so they keep their distance
        /// from the right edge. For example, going from 330 to 400 gives an offset of 70, so the
        /// link moves from 294 to 364.
        /// </summary>
        public void SetWidth(int value)
        {
            int offset = value - this.Width;
            this.Width = value;
            m_ActionButton.Left += offset;
            mAutoPrintLabel.Left += offset;
        }

        public void UpdateInfo()
        {
            try
            {
                // The link auto-sizes when its text changes between View and Connect, so its old
                // right edge is kept here to right-align it again further down.
                int actionLink = m_ActionButton.Right;
                this.ResumeLayout();

                bool valid = false;
                if (m_Context.GetServiceIntegrationValid(m_ServiceType))
                {
                    valid = true;
                    m_ConnectionStatusLabel.Text = "Connected to";
                    m_CompanyNameLabel.Text = m_Context.GetCompanyName(m_ServiceType);

                    var processor = m_Context.GetInvoicesProcessor();

                    string message = null;
                    // When the processor for this service is not available, no counts are shown;
                    // the View link is hidden and a red retry message appears instead.
                    if (processor.IsServiceProcessorAvailable(m_ServiceType))
                    {
                        int iNewInvoices, iUpdatedInvoices, iNewPurchaseOrders, iUpdatedPurchaseOrders;

                        processor.GetAllUnseenDocumentsCounts(m_ServiceType, out iNewInvoices, out iUpdatedInvoices, out iNewPurchaseOrders, out iUpdatedPurchaseOrders);


                        string invoiceMessage = "";
                        string purchaseMessage = "";

                        // Zero counts add nothing. For example, 2 new and 1 updated gives "2 new,
                        // 1 updated Invoice(s).", and 0 new with 3 updated gives "3 updated
                        // Invoice(s).".
                        if (iNewInvoices > 0)
                            invoiceMessage += iNewInvoices + " new";
                        if (iUpdatedInvoices > 0)
                        {
                            if (invoiceMessage.Length > 0) invoiceMessage += ", ";
                            invoiceMessage += iUpdatedInvoices + " updated";
                        }
                        if (invoiceMessage.Length > 0)
                            invoiceMessage += " Invoice(s).";

                        if (iNewPurchaseOrders > 0)
                            purchaseMessage += iNewPurchaseOrders + " new";
                        if (iUpdatedPurchaseOrders > 0)
                        {
                            if (purchaseMessage.Length > 0) purchaseMessage += ", ";
                            purchaseMessage += iUpdatedPurchaseOrders + " updated";
                        }
                        if (purchaseMessage.Length > 0)
                            purchaseMessage += " Purchase Order(s).";


                        message = invoiceMessage;
                        // Both parts are joined only when both are non-empty; the verbatim string
                        // inserts a backslash and an r, not a carriage return.
                        if (message.Length > 0 && purchaseMessage.Length > 0) message += @"\r";
                        message += purchaseMessage;
                        // If every count is zero, both parts are empty and this fallback text is
                        // shown.
                        if (message == "") message = "Nothing changed";



                        m_StateLabel.ForeColor = mDefaultStateForeColor;
                        m_ActionButton.Visible = true;
                    }
                    else
                    {
                        m_ActionButton.Visible = false;
                        m_StateLabel.ForeColor = Color.DarkRed;
                        message = "Connection interrupted. Retrying...";

                    }


                    m_StateLabel.Visible = true;
                    // The message goes into Data, not Text.
                    m_StateLabel.Data = message;

                    // The Tag, not the Text, is what onActionButtonClick switches on, so it must
                    // match its case labels exactly.
                    m_ActionButton.Text = "View";
                    m_ActionButton.Tag = "View";

                    mAutoPrintLabel.Visible = true;
                    updateAutoPrintLabel();
                }
                else
                {
                    // Not connected: the state label is emptied and hidden and the auto print
                    // label is hidden, but the Connect link stays visible.
                    m_StateLabel.ForeColor = mDefaultStateForeColor;
                    m_ConnectionStatusLabel.Text = "";
                    m_StateLabel.Data = "";
                    m_StateLabel.Visible = false;

                    m_CompanyNameLabel.Text = "Not Connected";

                    m_ActionButton.Visible = true;
                    m_ActionButton.Text = "Connect";
                    m_ActionButton.Tag = "Connect";

                    mAutoPrintLabel.Visible = false;
                }

                m_ActionButton.Left = actionLink - m_ActionButton.Width;
                // Bottom-aligns the link with the state label, which may have grown to two lines.
                m_ActionButton.Top = m_StateLabel.Bottom - m_ActionButton.Height;

                // Elastically stretch
                {
                    // The state label's Bottom counts even when it is hidden. With the designer
                    // layout that is 39 + 16 + 5 = 60, the panel's designer height.
                    this.Height = m_StateLabel.Bottom + 5;
                }

                // True when a company logo is showing, either loaded just now or unchanged since
                // the last update; false falls through to the built-in logo.
                bool newLogoCreated = false;
                if (valid)
                {
                    // Fallback order: the notification logo for this service, then the one for all
                    // services (null), then the company logo for this service, then the one for
                    // all services.
                    string logoPath = null;
                    logoPath = m_Context.GetCompanyNotificationLogoFileName(m_ServiceType);
                    if (string.IsNullOrWhiteSpace(logoPath))
                        logoPath = m_Context.GetCompanyNotificationLogoFileName(null);

                    if (string.IsNullOrWhiteSpace(logoPath))
                        logoPath = m_Context.GetCompanyLogoFileName(m_ServiceType);
                    if (string.IsNullOrWhiteSpace(logoPath))
                        logoPath = m_Context.GetCompanyLogoFileName(null);

                    if (!string.IsNullOrWhiteSpace(logoPath))
                    {
                        // The image is reloaded when none is held yet, the built-in logo is held or
                        // the path changed; otherwise the else branch keeps the current image.
                        if (m_Logo == null || m_StandardLogoSet || !logoPath.Equals(m_LastLogoPath, StringComparison.CurrentCultureIgnoreCase))
                        {
                            m_LastLogoPath = logoPath;
                            // The stored path is relative and is joined by plain concatenation, so
                            // no separator is added between the folder and the file name.
                            logoPath = m_Context.InvoicesBaseFolder + logoPath;
                            if (System.IO.File.Exists(logoPath))
                            {
                                try
                                {
                                    // The stream is closed as soon as CreateRoundedImage returns,
                                    // and only its result is kept.
                                    Image previousLogo = m_Logo;
                                    using (FileStream stream = new FileStream(logoPath, FileMode.Open, FileAccess.Read))
                                    using (Image source = Image.FromStream(stream))
                                    {
                                        m_Logo = Commons.ImageUtils.CreateRoundedImage(source, m_IconPictureBox.Width, m_IconPictureBox.Height);
                                    }
                                    m_IconPictureBox.Image = m_Logo;
                                    if (previousLogo != null)
                                        previousLogo.Dispose();
                                    m_StandardLogoSet = false;
                                    newLogoCreated = true;
                                }
                                catch
                                {
                                    // Any failure to open or decode the file is swallowed without
                                    // logging, and the built-in logo is used instead.
                                    newLogoCreated = false;
                                }
                            }
                        }
                        else
                            newLogoCreated = true;
                    }
                }
                if (!newLogoCreated)
                {

                    // The built-in logo is downsampled to the larger side of the picture box,
                    // which is 56 for the designer size of 56x45.
                    if (!m_StandardLogoSet)
                    {
                        if (m_ServiceType == Commons.ServiceType.QuickBooksOnline ||
                            m_ServiceType == Commons.ServiceType.QuickBooksDesktop)
                        {
                            m_Logo = Commons.ImageUtils.DownsampleImage(Properties.Resources.QuickBooksLogo, Math.Max(m_IconPictureBox.Width, m_IconPictureBox.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        }
                        else if (m_ServiceType == Commons.ServiceType.Shopify)
                        {
                            m_Logo = Commons.ImageUtils.DownsampleImage(Properties.Resources.ShopifyLogo, Math.Max(m_IconPictureBox.Width, m_IconPictureBox.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        }
                        else if (m_ServiceType == Commons.ServiceType.FreshBooks)
                        {
                            m_Logo = Commons.ImageUtils.DownsampleImage(Properties.Resources.FreshBooksLogo, Math.Max(m_IconPictureBox.Width, m_IconPictureBox.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        }
                        else if (m_ServiceType == Commons.ServiceType.ShipStation)
                        {
                            m_Logo = Commons.ImageUtils.DownsampleImage(Properties.Resources.ShipstationLogo, Math.Max(m_IconPictureBox.Width, m_IconPictureBox.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                        }
                        else
                            m_Logo = null;

                        m_StandardLogoSet = true;
                    }
                    m_IconPictureBox.Image = m_Logo;
                }

                this.ResumeLayout(true);
            }
            catch (Exception ex)
            {
                // Any exception in the update is logged and swallowed, so the panel may be left
                // partly updated.
                m_Logger.Error("UpdateInfo() failerd", ex);
            }
        }

        /// <summary>
        /// Initialize sets BorderStyle to None, so this grey one-pixel border replaces the
        /// designer's FixedSingle border.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            ControlPaint.DrawBorder(e.Graphics, this.ClientRectangle, Color.FromArgb(170, 170, 170), ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// The parent form is closed first, then the request is passed on: Connect asks the main
        /// form to reset this service's integration, and View asks the invoices processor to show
        /// invoices.
        /// </summary>
        void onActionButtonClick(object sender, EventArgs e)
        {
            switch ((string)m_ActionButton.Tag)
            {
                case "Connect":
                    {
                        this.ParentForm.Close();
                        var form = m_Context.GetMainForm() as ServiceForm;
                        form.ResetServiceIntegration(m_ServiceType, null);
                        break;
                    }
                case "View":
                    this.ParentForm.Close();
                    m_Context.GetInvoicesProcessor().EmitWantViewInvoices(this);
                    break;
            }
        }
        /// <summary>
        /// Set by a click inside the menu so that the Closing that follows is cancelled once, which
        /// keeps the menu open for several toggles; every Closing clears it, so a later outside
        /// click closes the menu.
        /// </summary>
        bool m_DontCloseAutoPrintMenu;
        void createAutoPrintMenu()
        {
            var menu = new ToolStripDropDownMenu();
            menu.Closed += (s, ev) => menu.BeginInvoke(new Action(menu.Dispose));

            menu.Closing += (s, ev) =>
            {
                if (m_DontCloseAutoPrintMenu)
                    ev.Cancel = true;
                m_DontCloseAutoPrintMenu = false;
            };
            menu.MouseClick += (s, ev) =>
            {
                m_DontCloseAutoPrintMenu = true;
            };

            ToolStripMenuItem item;
            item = new ToolStripMenuItem("New Invoices", null, onMenuItemClick);
            // Each Tag is a prefix of "new_" or "updated_" followed by a document type;
            // onMenuItemClick splits it back into those two parts.
            item.Tag = "new_invoice";
            item.Checked = m_Context.GetAutoPrintNewDocuments(m_ServiceType.RegId, "invoice");
            menu.Items.Add(item);
            item = new ToolStripMenuItem("Updated Invoices", null, onMenuItemClick);
            item.Tag = "updated_invoice";
            item.Checked = m_Context.GetAutoPrintUpdatedDocuments(m_ServiceType.RegId, "invoice");
            menu.Items.Add(item);
            // Purchase order items exist only for the two QuickBooks types, the same rule
            // updateAutoPrintLabel uses.
            if (m_ServiceType == Commons.ServiceType.QuickBooksDesktop || m_ServiceType == Commons.ServiceType.QuickBooksOnline)
            {
                item = new ToolStripMenuItem("New Purchase Orders", null, onMenuItemClick);
                item.Tag = "new_purchase_order";
                item.Checked = m_Context.GetAutoPrintNewDocuments(m_ServiceType.RegId, "purchase_order");
                menu.Items.Add(item);
                item = new ToolStripMenuItem("Updated Purchase Orders", null, onMenuItemClick);
                item.Tag = "updated_purchase_order";
                item.Checked = m_Context.GetAutoPrintUpdatedDocuments(m_ServiceType.RegId, "purchase_order");
                menu.Items.Add(item);
            }

            m_DontCloseAutoPrintMenu = false;
            menu.Show(mAutoPrintLabel, new Point(10, 10));
        }
        /// <summary>
        /// Flips the check mark and separately flips the stored setting by writing the negation of
        /// its current value, so the two stay in step only if they agreed when the menu was built.
        /// </summary>
        void onMenuItemClick(object sender, EventArgs e)
        {
            var item = sender as ToolStripMenuItem;

            string tag = (string)item.Tag;
            // Anything not ending in "invoice" is a purchase order; for example,
            // "updated_purchase_order" gives the type "purchase_order".
            string doctype = tag.EndsWith("invoice") ? "invoice" : "purchase_order";
            item.Checked = !item.Checked;

            if (tag.StartsWith("new_"))
            {
                m_Context.SetAutoPrintNewDocuments(m_ServiceType.RegId, doctype, !m_Context.GetAutoPrintNewDocuments(m_ServiceType.RegId, doctype));
            }
            else
            {
                m_Context.SetAutoPrintUpdatedDocuments(m_ServiceType.RegId, doctype, !m_Context.GetAutoPrintUpdatedDocuments(m_ServiceType.RegId, doctype));
            }

            updateAutoPrintLabel();
        }

        /// <summary>
        /// ON if any auto print setting the menu can show is on; purchase order settings are
        /// checked only for QuickBooks and only when both invoice settings are off.
        /// </summary>
        void updateAutoPrintLabel()
        {
            bool on = m_Context.GetAutoPrintNewDocuments(m_ServiceType.RegId, "invoice") ||
                m_Context.GetAutoPrintUpdatedDocuments(m_ServiceType.RegId, "invoice");
            if (!on)
            {
                if (m_ServiceType == Commons.ServiceType.QuickBooksDesktop || m_ServiceType == Commons.ServiceType.QuickBooksOnline)
                {
                    on = m_Context.GetAutoPrintNewDocuments(m_ServiceType.RegId, "purchase_order") ||
                        m_Context.GetAutoPrintUpdatedDocuments(m_ServiceType.RegId, "purchase_order");
                }
            }
            mAutoPrintLabel.Text = "Auto Print: " + (on ? "ON" : "OFF");
            // Forces an immediate repaint while the menu is still open.
            mAutoPrintLabel.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The context outlives the panel: its logo events no longer reach it.
            if (disposing && m_Context != null)
            {
                m_Context.LogoChanged -= onLogoChanged;
                m_Context.NotificationLogoChanged -= onLogoChanged;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The positions set here are the ones SetWidth shifts and UpdateInfo realigns: the state
        /// label's top of 39 and height of 16 give the panel height of 60.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_IconPictureBox = new System.Windows.Forms.PictureBox();
            this.m_ConnectionStatusLabel = new System.Windows.Forms.Label();
            this.m_CompanyNameLabel = new System.Windows.Forms.Label();
            this.m_ActionButton = new System.Windows.Forms.LinkLabel();
            this.mAutoPrintLabel = new System.Windows.Forms.Label();
            this.m_StateLabel = new NotificationLabel();
            ((System.ComponentModel.ISupportInitialize)(this.m_IconPictureBox)).BeginInit();
            this.SuspendLayout();
            // 
            // m_IconPictureBox
            // 
            this.m_IconPictureBox.Location = new System.Drawing.Point(7, 7);
            this.m_IconPictureBox.Name = "m_IconPictureBox";
            this.m_IconPictureBox.Size = new System.Drawing.Size(56, 45);
            this.m_IconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_IconPictureBox.TabIndex = 1;
            this.m_IconPictureBox.TabStop = false;
            // 
            // m_ConnectionStatusLabel
            // 
            this.m_ConnectionStatusLabel.AutoSize = true;
            this.m_ConnectionStatusLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_ConnectionStatusLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_ConnectionStatusLabel.Location = new System.Drawing.Point(67, 6);
            this.m_ConnectionStatusLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_ConnectionStatusLabel.Name = "m_ConnectionStatusLabel";
            this.m_ConnectionStatusLabel.Size = new System.Drawing.Size(35, 14);
            this.m_ConnectionStatusLabel.TabIndex = 2;
            this.m_ConnectionStatusLabel.Text = "label1";
            // 
            // m_CompanyNameLabel
            // 
            this.m_CompanyNameLabel.AutoSize = true;
            this.m_CompanyNameLabel.Font = new System.Drawing.Font("Arial", 10.8F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_CompanyNameLabel.Location = new System.Drawing.Point(66, 20);
            this.m_CompanyNameLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_CompanyNameLabel.Name = "m_CompanyNameLabel";
            this.m_CompanyNameLabel.Size = new System.Drawing.Size(46, 17);
            this.m_CompanyNameLabel.TabIndex = 3;
            this.m_CompanyNameLabel.Text = "label1";
            // 
            // m_ActionButton
            // 
            this.m_ActionButton.AutoSize = true;
            this.m_ActionButton.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_ActionButton.Location = new System.Drawing.Point(294, 38);
            this.m_ActionButton.Name = "m_ActionButton";
            this.m_ActionButton.Size = new System.Drawing.Size(33, 15);
            this.m_ActionButton.TabIndex = 5;
            this.m_ActionButton.TabStop = true;
            this.m_ActionButton.Text = "View";
            // 
            // mAutoPrintLabel
            // 
            this.mAutoPrintLabel.AutoSize = true;
            this.mAutoPrintLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            this.mAutoPrintLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.mAutoPrintLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.mAutoPrintLabel.Location = new System.Drawing.Point(247, 3);
            this.mAutoPrintLabel.Name = "mAutoPrintLabel";
            this.mAutoPrintLabel.Size = new System.Drawing.Size(80, 14);
            this.mAutoPrintLabel.TabIndex = 8;
            this.mAutoPrintLabel.Text = "Auto Print: OFF";
            // 
            // m_StateLabel
            // 
            this.m_StateLabel.Context = null;
            this.m_StateLabel.Data = null;
            this.m_StateLabel.Font = new System.Drawing.Font("Arial", 8F);
            this.m_StateLabel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.m_StateLabel.Location = new System.Drawing.Point(65, 39);
            this.m_StateLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.m_StateLabel.Name = "m_StateLabel";
            this.m_StateLabel.Size = new System.Drawing.Size(230, 16);
            this.m_StateLabel.TabIndex = 4;
            this.m_StateLabel.Text = "label2\r\nlabel2\r\n";
            // 
            // ServiceControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.m_ActionButton);
            this.Controls.Add(this.mAutoPrintLabel);
            this.Controls.Add(this.m_StateLabel);
            this.Controls.Add(this.m_CompanyNameLabel);
            this.Controls.Add(this.m_ConnectionStatusLabel);
            this.Controls.Add(this.m_IconPictureBox);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "ServiceControl";
            this.Size = new System.Drawing.Size(330, 60);
            ((System.ComponentModel.ISupportInitialize)(this.m_IconPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

    }
}
