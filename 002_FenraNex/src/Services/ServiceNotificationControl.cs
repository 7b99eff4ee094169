/*
 * Builds the body of a pop-up for one ServiceNotification. The constructor wires every non-button
 * area so that a click marks the notification processed and closes it. initialize() then fills in
 * the text, time and logo, moves the date, buttons and optional countdown label to fit the wrapped
 * message, and resizes the control. When the notification has a positive AutoPrintCounter and new
 * invoices, a one-second timer counts down in a label and then passes NewInvoices to the invoices
 * processor. The user can cancel the countdown, and terminate() prints anyway if it is still
 * running. The print button's caption ("Print", "Yes" or "Cancel") is the state its click handler
 * dispatches on.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Timers;
using Commons;

namespace FenraNex.Services
{
  /// <summary>
  /// Expects Context to be a ServiceContext and Notification to be a ServiceNotification; every
  /// handler casts to these types.
  /// </summary>
  public class ServiceNotificationControl : NotificationControlBase
  {
    private System.ComponentModel.IContainer components;
    private PictureBox m_IconPictureBox;
    private PictureBox m_CrossPictureBox;
    private NotificationLabel m_DescriptionLabel;
    private Label m_DateTimeLabel;
    private Button m_PrintButton;
    private Button m_ViewButton;
    /// <summary>
    /// Designer height of the description label (30). It is read before any text is set, and
    /// initialize() measures the label's growth against it.
    /// </summary>
    private int m_InitialTextHeight;
    private Label m_AutoPrintLabel;
    /// <summary>
    /// Created only in the auto-print case and null otherwise, which is why terminate() checks it
    /// before use.
    /// </summary>
    private System.Timers.Timer m_AutoPrintTimer;
    /// <summary>
    /// Set to 1 by whichever of the timer thread or terminate() starts the auto-print first.
    /// </summary>
    private int m_AutoPrintStarted;
    private Button m_NoButton;

    public ServiceNotificationControl() : base()
    {
      m_Logger = log4net.LogManager.GetLogger(typeof(ServiceNotificationControl));

      InitializeComponent();

      // Hovering any part reports the mouse to the context; the cross instead hides all
      // notifications when clicked.
      m_IconPictureBox.MouseEnter += onControlMouseEnter;
      m_DescriptionLabel.MouseEnter += onControlMouseEnter;
      m_DateTimeLabel.MouseEnter += onControlMouseEnter;
      m_AutoPrintLabel.MouseEnter += onControlMouseEnter;
      m_CrossPictureBox.MouseClick += onCrossMouseClick;
      m_CrossPictureBox.MouseEnter += onControlMouseEnter;

      m_ViewButton.Click += onViewButtonClick;
      m_PrintButton.Click += onPrintButtonClick;
      m_NoButton.Click += onNoButtonClick;

      // Must run after InitializeComponent and before initialize() sets Data, so it holds the
      // unwrapped height.
      m_InitialTextHeight = m_DescriptionLabel.Height;

      // Clicking the background, icon or labels has the same effect as No: the notification is
      // marked processed and closed.
      Click += (o, ev) => {
        processMouseClick();
      };

      m_IconPictureBox.Click += (o, ev) => {
        processMouseClick();
      };

      m_DescriptionLabel.Click += (o, ev) => {
        processMouseClick();
      };

      m_DateTimeLabel.Click += (o, ev) => {
        processMouseClick();
      };

      m_AutoPrintLabel.Click += (o, ev) => {
        processMouseClick();
      };

    }

    public override void ShowCross()
    {
      // Toggles only when hosted as form content; checking Visible first makes repeated calls do
      // nothing.
      if(m_IsFormContent && !m_CrossPictureBox.Visible)
      {
        m_CrossPictureBox.Visible = true;
      }
    }

    public override void HideCross()
    {
      if(m_IsFormContent && m_CrossPictureBox.Visible)
      {
        m_CrossPictureBox.Visible = false;
      }
    }

    protected override void initialize()
    {
      try
      {
        m_DescriptionLabel.Context = Context as ServiceContext;

        ServiceNotification notification = (ServiceNotification)Notification;
        // Auto-print needs both a positive counter and a non-empty NewInvoices list, so a counter
        // with no invoices shows no countdown.
        bool autoPrin = notification.AutoPrintCounter > 0 && notification.NewInvoices != null && notification.NewInvoices.Count > 0;
        m_DateTimeLabel.Text = notification.Timestamp.ToString();
        m_PrintButton.Visible = notification.Invoice != null || autoPrin;
        m_DescriptionLabel.Data = notification.Text;

        // Growth of the wrapped message plus 5 px padding, e.g. a label that grows from 30 to 45
        // gives 20, and an unchanged label gives 5.
        int heightDelta = m_DescriptionLabel.Height - m_InitialTextHeight + 5;
        if(!autoPrin)
        {
          // Vertical offset between the countdown row and the buttons (61 - 57 = 4 in the
          // designer), used to put the buttons beside the date line instead.
          int dy = m_AutoPrintLabel.Top - m_PrintButton.Top;

          m_DateTimeLabel.Top += heightDelta;
          m_PrintButton.Top = m_DateTimeLabel.Top - dy;
          m_NoButton.Top = m_DateTimeLabel.Top - dy;
          m_ViewButton.Top = m_DateTimeLabel.Top - dy;
        }
        else
        {
          // The padding is dropped here and the delta clamped at zero, so a label that shrank
          // never moves rows upward.
          heightDelta -= 5;
          if(heightDelta < 0)
          {
            heightDelta = 0;
          }
          m_DateTimeLabel.Top += heightDelta;
          m_AutoPrintLabel.Top += heightDelta;
          m_PrintButton.Top += heightDelta+1;
          m_NoButton.Top += heightDelta+1;
          m_ViewButton.Top += heightDelta+1;
        }
        // The control ends 2 px below the View button, e.g. 57 + 22 + 2 = 81 with the designer
        // layout.
        Height = m_ViewButton.Bottom + 2;

        m_AutoPrintLabel.Visible = autoPrin;

        // Lets the hosting form adapt to the new Height.
        if(ParentForm is ServiceNotificationForm)
        {
          (ParentForm as ServiceNotificationForm).OnContentResized();
        }

        ServiceContext ctx = Context as ServiceContext;
        InvoicesProcessorBase invoicesProcessor = ctx.GetInvoicesProcessor();
        Image icon = null;
        // Logo lookup falls back in order: notification logo for this source, default notification
        // logo, company logo for this source, default company logo.
        string logoFile = ctx.GetCompanyNotificationLogoFileName(notification.Source);
        if(string.IsNullOrWhiteSpace(logoFile))
        {
          logoFile = ctx.GetCompanyNotificationLogoFileName(null);
        }
        if(string.IsNullOrWhiteSpace(logoFile))
        {
          logoFile = ctx.GetCompanyLogoFileName(notification.Source);
        }
        if(string.IsNullOrWhiteSpace(logoFile))
        {
          logoFile = ctx.GetCompanyLogoFileName(null);
        }
        if(!string.IsNullOrWhiteSpace(logoFile))
        {
          try
          {
            // The file is loaded from InvoicesBaseFolder, and a rounded copy sized to the icon box
            // is kept. A missing or unreadable file leaves icon null, which triggers the built-in
            // logos below.
            using(Image img = Image.FromFile(ctx.InvoicesBaseFolder + logoFile))
            {
              icon = ImageUtils.CreateRoundedImage(img, m_IconPictureBox.Width, m_IconPictureBox.Height);
            }
          }
          catch
          {
            icon = null;
          }
        }
        if(icon != null)
        {
          m_IconPictureBox.Image = icon;
        }
        else
        {
          // Built-in logos are chosen by source type; any other source shows no icon.
          if(notification.Source == ServiceType.QuickBooksOnline || notification.Source == ServiceType.QuickBooksDesktop)
          {
            m_IconPictureBox.Image = ImageUtils.DownsampleImage(Properties.Resources.QuickBooksLogo, Math.Max(m_IconPictureBox.Width, m_IconPictureBox.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
          }
          else if(notification.Source == ServiceType.Shopify)
          {
            m_IconPictureBox.Image = ImageUtils.DownsampleImage(Properties.Resources.ShopifyLogo, Math.Max(m_IconPictureBox.Width, m_IconPictureBox.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
          }
          else if(notification.Source == ServiceType.FreshBooks)
          {
            m_IconPictureBox.Image = ImageUtils.DownsampleImage(Properties.Resources.FreshBooksLogo, Math.Max(m_IconPictureBox.Width, m_IconPictureBox.Height), System.Drawing.Imaging.PixelFormat.Format32bppArgb);
          }
          else
          {
            m_IconPictureBox.Image = null;
          }
        }

        if (autoPrin)
        {
          // The print button turns into Cancel and takes the hidden No button's slot.
          m_AutoPrintLabel.Text = "Auto Printing in " + notification.AutoPrintCounter + " secs";
          m_PrintButton.Text = "Cancel";
          m_NoButton.Visible = false;
          // Right-aligns the button with where No ended: 276 - 50 = 226.
          m_PrintButton.Left = m_NoButton.Right - m_PrintButton.Width;
          // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler passes UI
          // work to ctx.submitAction.
          m_AutoPrintTimer = new System.Timers.Timer(1000);
          m_AutoPrintTimer.Elapsed += onAutoPrintTimerElapsed;
          m_AutoPrintTimer.Enabled = true;
        }
        else
        {
          m_AutoPrintLabel.Visible = false;
          // Only a missed notification keeps the No button and asks Yes/No about printing the new
          // invoices.
          if(!notification.Missed)
          {
            m_NoButton.Visible = false;
            m_PrintButton.Left = m_NoButton.Right - m_PrintButton.Width;
          }
          else
          {
            m_PrintButton.Text = "Yes";
          }
        }
      }
      catch(Exception e)
      {
        // Failures are only logged, and the control keeps whatever was set before the exception.
        m_Logger.Error("initialize() failed.", e);
      }
    }

    void onAutoPrintTimerElapsed(object sender, ElapsedEventArgs e)
    {
      try
      {
        ServiceNotification notification = Notification as ServiceNotification;
        // With a counter of 3, the label shows 3, 2 and 1 on successive ticks, and printing starts
        // on the fourth tick, once the counter reaches 0.
        if(notification.AutoPrintCounter <= 0)
        {
          m_AutoPrintTimer.Enabled = false;
          if(System.Threading.Interlocked.Exchange(ref m_AutoPrintStarted, 1) != 0)
          {
            return;
          }

          // Marks the notification processed and closes it before printing, so it is not shown
          // again.
          Notification.IsProcessed = true;
          ServiceContext ctx = Context as ServiceContext;
          ctx.submitAction(() =>
          {
            invokeClose(NotificationFormBase.FormResult.Closed);
            hideAutoPrintLabel();
          });

          // Printing runs on the timer's thread; only the close and the label reset go through
          // submitAction.
          m_Logger.Info("Begin autoprinting");
          ctx.GetInvoicesProcessor().AutoPrintInvoices(notification.NewInvoices);
        }
        else
        {
          ServiceContext ctx = Context as ServiceContext;
          ctx.submitAction(() =>
          {
            m_AutoPrintLabel.Text = "Auto Printing in " + notification.AutoPrintCounter + " secs";
            // The decrement happens inside the submitted action, so the zero check on a later tick
            // sees the count only after that action has run.
            notification.AutoPrintCounter--;
          });
        }
      }
      catch(Exception ex)
      {
        m_Logger.Error("onAutoPrintTimerElapsed() failed.", ex);
      }
    }

    /// <summary>
    /// Restores the Print caption and collapses the countdown row. The buttons move up beside the
    /// date line, and Height is recomputed the same way as in initialize().
    /// </summary>
    void hideAutoPrintLabel()
    {
      m_PrintButton.Text = "Print";
      m_AutoPrintLabel.Visible = false;
      int dy = m_AutoPrintLabel.Top - m_PrintButton.Top;
      m_PrintButton.Top = m_DateTimeLabel.Top - dy;
      m_ViewButton.Top = m_DateTimeLabel.Top - dy;
      Height = m_ViewButton.Bottom + 2;
      if (ParentForm is ServiceNotificationForm)
      {
        (ParentForm as ServiceNotificationForm).OnContentResized();
      }
    }

    protected override void terminate()
    {
      base.terminate();

      if (m_AutoPrintTimer != null)
      {
        // A timer that is still enabled means the countdown was neither finished nor cancelled, so
        // closing the pop-up early prints the new invoices right away.
        if (m_AutoPrintTimer.Enabled && System.Threading.Interlocked.Exchange(ref m_AutoPrintStarted, 1) == 0)
        {
          (Context as ServiceContext).GetInvoicesProcessor().AutoPrintInvoices((Notification as ServiceNotification).NewInvoices);
        }
        m_AutoPrintTimer.Enabled = false;
        m_AutoPrintTimer.Dispose();
      }
    }

    void onViewButtonClick(object sender, System.EventArgs e)
    {
      m_Logger.Info("onViewButtonClick()");
      // The pop-up is marked processed and closed before the view request is emitted.
      processMouseClick();
      (Context as ServiceContext).GetInvoicesProcessor().EmitWantViewInvoices(this);
    }

    void onPrintButtonClick(object sender, System.EventArgs e)
    {
      m_Logger.Info("onPrintButtonClick()");
      processMouseClick();
      // The caption decides the action. "Print" sends the single Invoice, "Yes" auto-prints
      // NewInvoices, and "Cancel" stops the countdown without printing.
      if (m_PrintButton.Text == "Print")
      {
        (Context as ServiceContext).GetInvoicesProcessor().EmitWantPrintInvoice(this, (Notification as ServiceNotification).Invoice);
      }
      else if(m_PrintButton.Text == "Yes")
      {
        m_Logger.Info("Emit autoprint");
        (Context as ServiceContext).GetInvoicesProcessor().AutoPrintInvoices((Notification as ServiceNotification).NewInvoices);
      }
      else
      {
        // Disabling the timer here also keeps terminate() from printing.
        hideAutoPrintLabel();
        m_AutoPrintTimer.Enabled = false;
      }
    }

    void onNoButtonClick(object sender, System.EventArgs e)
    {
      // No does nothing beyond dismissing the notification.
      processMouseClick();
    }

    void onControlMouseEnter(object sender, System.EventArgs e)
    {
      // Hover events are forwarded only while the control is hosted as form content.
      if(m_IsFormContent)
      {
        (Context as ServiceContext).EmitMouseIn(this);
      }
    }

    void onCrossMouseClick(object sender, MouseEventArgs e)
    {
      m_Logger.Info("onCrossMouseClick()");
      (Context as ServiceContext).EmitHideNotifications();
    }

    void processMouseClick()
    {
      m_Logger.Info("processMouseClick()");
      // Every closing action in this control passes through here, so IsProcessed is always set
      // before the close.
      Notification.IsProcessed = true;
      invokeClose(NotificationFormBase.FormResult.Closed);
    }

    protected override void Dispose(bool disposing)
    {
      if(disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Throws if the current thread has a name other than "MainGUI"; an unnamed thread passes.
    /// </summary>
    private void InitializeComponent()
    {
      // Helps with visual designer integration
      if(!string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name) && System.Threading.Thread.CurrentThread.Name != "MainGUI") // SYNC-THREAD 
      {
        throw new Exception("Not a GUI thread !");
      }

      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ServiceNotificationControl));
      this.m_IconPictureBox = new System.Windows.Forms.PictureBox();
      this.m_CrossPictureBox = new System.Windows.Forms.PictureBox();
      this.m_DescriptionLabel = new NotificationLabel();
      this.m_DateTimeLabel = new System.Windows.Forms.Label();
      this.m_PrintButton = new System.Windows.Forms.Button();
      this.m_ViewButton = new System.Windows.Forms.Button();
      this.m_AutoPrintLabel = new System.Windows.Forms.Label();
      this.m_NoButton = new System.Windows.Forms.Button();
      ((System.ComponentModel.ISupportInitialize)(this.m_IconPictureBox)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_CrossPictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // m_IconPictureBox
      // 
      this.m_IconPictureBox.Location = new System.Drawing.Point(8, 8);
      this.m_IconPictureBox.Name = "m_IconPictureBox";
      this.m_IconPictureBox.Size = new System.Drawing.Size(30, 30);
      this.m_IconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.m_IconPictureBox.TabIndex = 0;
      this.m_IconPictureBox.TabStop = false;
      // 
      // m_CrossPictureBox
      // 
      this.m_CrossPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("m_CrossPictureBox.Image")));
      this.m_CrossPictureBox.Location = new System.Drawing.Point(308, 2);
      this.m_CrossPictureBox.Name = "m_CrossPictureBox";
      this.m_CrossPictureBox.Size = new System.Drawing.Size(20, 20);
      this.m_CrossPictureBox.TabIndex = 1;
      this.m_CrossPictureBox.TabStop = false;
      this.m_CrossPictureBox.Visible = false;
      // 
      // m_DescriptionLabel
      // 
      this.m_DescriptionLabel.BackColor = System.Drawing.Color.White;
      this.m_DescriptionLabel.Context = null;
      this.m_DescriptionLabel.Cursor = System.Windows.Forms.Cursors.Hand;
      this.m_DescriptionLabel.Data = null;
      this.m_DescriptionLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.m_DescriptionLabel.Location = new System.Drawing.Point(47, 6);
      this.m_DescriptionLabel.Name = "m_DescriptionLabel";
      this.m_DescriptionLabel.Size = new System.Drawing.Size(257, 30);
      this.m_DescriptionLabel.TabIndex = 2;
      // 
      // m_DateTimeLabel
      // 
      this.m_DateTimeLabel.AutoSize = true;
      this.m_DateTimeLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.m_DateTimeLabel.ForeColor = System.Drawing.Color.Gray;
      this.m_DateTimeLabel.Location = new System.Drawing.Point(45, 42);
      this.m_DateTimeLabel.Name = "m_DateTimeLabel";
      this.m_DateTimeLabel.Size = new System.Drawing.Size(35, 14);
      this.m_DateTimeLabel.TabIndex = 3;
      this.m_DateTimeLabel.Text = "label1";
      // 
      // m_PrintButton
      // 
      this.m_PrintButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_PrintButton.Location = new System.Drawing.Point(186, 57);
      this.m_PrintButton.Name = "m_PrintButton";
      this.m_PrintButton.Size = new System.Drawing.Size(50, 22);
      this.m_PrintButton.TabIndex = 1;
      this.m_PrintButton.TabStop = false;
      this.m_PrintButton.Tag = "Print";
      this.m_PrintButton.Text = "Print";
      this.m_PrintButton.UseVisualStyleBackColor = true;
      // 
      // m_ViewButton
      // 
      this.m_ViewButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_ViewButton.Location = new System.Drawing.Point(280, 57);
      this.m_ViewButton.Name = "m_ViewButton";
      this.m_ViewButton.Size = new System.Drawing.Size(47, 22);
      this.m_ViewButton.TabIndex = 0;
      this.m_ViewButton.TabStop = false;
      this.m_ViewButton.Tag = "View";
      this.m_ViewButton.Text = "View";
      this.m_ViewButton.UseVisualStyleBackColor = true;
      // 
      // m_AutoPrintLabel
      // 
      this.m_AutoPrintLabel.AutoSize = true;
      this.m_AutoPrintLabel.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.m_AutoPrintLabel.Location = new System.Drawing.Point(45, 61);
      this.m_AutoPrintLabel.Name = "m_AutoPrintLabel";
      this.m_AutoPrintLabel.Size = new System.Drawing.Size(35, 14);
      this.m_AutoPrintLabel.TabIndex = 4;
      this.m_AutoPrintLabel.Text = "label1";
      // 
      // m_NoButton
      // 
      this.m_NoButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.m_NoButton.Location = new System.Drawing.Point(240, 57);
      this.m_NoButton.Name = "m_NoButton";
      this.m_NoButton.Size = new System.Drawing.Size(36, 22);
      this.m_NoButton.TabIndex = 5;
      this.m_NoButton.TabStop = false;
      this.m_NoButton.Tag = "No";
      this.m_NoButton.Text = "No";
      this.m_NoButton.UseVisualStyleBackColor = true;
      // 
      // ServiceNotificationControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.BorderStyle = BorderStyle.FixedSingle;
      this.Controls.Add(this.m_NoButton);
      this.Controls.Add(this.m_AutoPrintLabel);
      this.Controls.Add(this.m_ViewButton);
      this.Controls.Add(this.m_PrintButton);
      this.Controls.Add(this.m_DateTimeLabel);
      this.Controls.Add(this.m_DescriptionLabel);
      this.Controls.Add(this.m_CrossPictureBox);
      this.Controls.Add(this.m_IconPictureBox);
      this.Cursor = System.Windows.Forms.Cursors.Hand;
      this.Margin = new System.Windows.Forms.Padding(2, 3, 0, 0);
      this.Name = "ServiceNotificationControl";
      this.Size = new System.Drawing.Size(330, 82);
      ((System.ComponentModel.ISupportInitialize)(this.m_IconPictureBox)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_CrossPictureBox)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }
  }
}
