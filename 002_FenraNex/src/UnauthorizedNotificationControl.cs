/*
 * Shows one notification about a service connection: an UnauthorizedNotification gets a "Please
 * connect" message and a Connect button, an UnavailableNotification gets a "Connection lost"
 * message with no button. initialize reads the notification's Source to pick the logo and service
 * name, then sets the control's height and tells a ServiceNotificationForm parent to re-layout.
 * Clicks on the control, icon or label mark the notification processed and close it. The Connect
 * button first resets the service integration through the ServiceContext and then closes the same
 * way. The cross button and mouse-enter events are passed to the ServiceContext instead.
 */
using Commons;
using FenraNex.Services;
using log4net;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace FenraNex
{
   public class UnauthorizedNotificationControl : NotificationControlBase
   {
      private Button m_ConnectButton;
      private PictureBox m_IconPictureBox;
      private Label m_DescriptionLabel;
      private PictureBox m_CrossPictureBox;

      public UnauthorizedNotificationControl()
      {
         m_Logger = LogManager.GetLogger(typeof(UnauthorizedNotificationControl));
         InitializeComponent();

         // Mouse-enter is wired on the icon, label and cross; the Connect button is not wired.
         m_IconPictureBox.MouseEnter += onControlMouseEnter;
         m_DescriptionLabel.MouseEnter += onControlMouseEnter;
         m_CrossPictureBox.MouseClick += onCrossMouseClick;
         m_CrossPictureBox.MouseEnter += onControlMouseEnter;
         // The control itself, the icon and the label all lead to processMouseClick; the cross and
         // Connect button have their own handlers.
         Click += (object o, EventArgs ev) => { processMouseClick(); };
         m_IconPictureBox.Click += (object o, EventArgs ev) => { processMouseClick(); };
         m_DescriptionLabel.Click += (object o, EventArgs ev) => { processMouseClick(); };
      }

      #region INotificationControl implementation

      public override void ShowCross()
      {
         // The cross only toggles while m_IsFormContent is true; the visibility test skips setting
         // a value that is already in place.
         if((m_IsFormContent == true) && (m_CrossPictureBox.Visible == false))
         {
            m_CrossPictureBox.Visible = true;
         }
      }

      public override void HideCross()
      {
         if((m_IsFormContent == true) && (m_CrossPictureBox.Visible == true))
         {
            m_CrossPictureBox.Visible = false;
         }
      }

      #endregion

      //*************************************************************************************
      #region ZenvoRioControlBase overriden members

      protected override void initialize()
      {
         try
         {
            m_Logger.Info("Initialize with " + Notification);
            // Both stay null for any other notification type, so the source branch below is
            // skipped and the label keeps its designer text.
            string descriptionLabelText = null;
            ServiceType source = null;
            if(Notification is UnauthorizedNotification)
            {
               source = (Notification as UnauthorizedNotification).Source;
               // {0} receives the service name below; the QuickBooks names start with "\n", giving
               // "Please connect to \nQuickBooks Online".
               descriptionLabelText = "Please connect to {0}!";
               // The button is shown only here because onConnectButtonClick casts Notification to
               // UnauthorizedNotification.
               m_ConnectButton.Visible = true;
            }
            else if(Notification is Services.UnavailableNotification)
            {
               source = (Notification as Services.UnavailableNotification).Source;
               descriptionLabelText = "Connection to {0} lost!";
               m_ConnectButton.Visible = false;
            }
            else
            {
               m_Logger.Warn("Invalid notification type");
            }

            if(source != null)
            {
               if(source == ServiceType.QuickBooksOnline)
               {
                  m_IconPictureBox.Image = ImageUtils.CreateRoundedImage(FenraNex.Properties.Resources.QuickBooksLogo,
                                                                         m_IconPictureBox.Width,
                                                                         m_IconPictureBox.Height);
                  m_DescriptionLabel.Text = string.Format(descriptionLabelText, "\nQuickBooks Online");
               }
               else if(source == ServiceType.QuickBooksDesktop)
               {
                  m_IconPictureBox.Image = ImageUtils.CreateRoundedImage(FenraNex.Properties.Resources.QuickBooksLogo,
                                                                         m_IconPictureBox.Width,
                                                                         m_IconPictureBox.Height);
                  m_DescriptionLabel.Text = string.Format(descriptionLabelText, "\nQuickBooks Desktop");
                  // The restart hint is added only for QuickBooks Desktop, and only when an
                  // UnavailableNotification has AskToRestartServide set.
                  if((Notification is Services.UnavailableNotification) &&
                     ((Notification as Services.UnavailableNotification).AskToRestartServide == true))
                  {
                     m_DescriptionLabel.Text += " Please restart QuickBooks Desktop.";
                  }
               }
               else if(source == ServiceType.Shopify)
               {
                  m_IconPictureBox.Image = ImageUtils.CreateRoundedImage(FenraNex.Properties.Resources.ShopifyLogo,
                                                                         m_IconPictureBox.Width,
                                                                         m_IconPictureBox.Height);
                  m_DescriptionLabel.Text = string.Format(descriptionLabelText, "Shopify");
               }
               else if(source == ServiceType.FreshBooks)
               {
                  m_IconPictureBox.Image = ImageUtils.CreateRoundedImage(FenraNex.Properties.Resources.FreshBooksLogo,
                                                                         m_IconPictureBox.Width,
                                                                         m_IconPictureBox.Height);
                  m_DescriptionLabel.Text = string.Format(descriptionLabelText, "FreshBooks");
               }
               else if(source == ServiceType.ShipStation)
               {
                  m_IconPictureBox.Image = ImageUtils.CreateRoundedImage(FenraNex.Properties.Resources.ShipstationLogo,
                                                                         m_IconPictureBox.Width,
                                                                         m_IconPictureBox.Height);
                  m_DescriptionLabel.Text = string.Format(descriptionLabelText, "ShipStation");
               }

               // The height follows the button's bottom edge even when the button is hidden; with
               // the designer layout (top 34, height 27) this gives 61 + 3 = 64.
               Height = m_ConnectButton.Bottom + 3;
               // Only a ServiceNotificationForm parent is told about the new height, so it can fit
               // its layout.
               if(ParentForm is Services.ServiceNotificationForm)
               {
                  (ParentForm as Services.ServiceNotificationForm).OnContentResized();
               }
            }
         }
         catch(Exception exc)
         {
            // Errors are logged and swallowed, so the control keeps whatever image and text were
            // set before the failure.
            m_Logger.Error("initialize() failed", exc);
         }
      }

      #endregion
      //************************************************************************************
      //events

      private void onConnectButtonClick(object sender, EventArgs e)
      {
         // If GetInvoicesProcessor returns null, the click does nothing and the notification stays
         // open.
         if((Context as ServiceContext).GetInvoicesProcessor() != null)
         {
            ((Context as ServiceContext).GetMainForm() as ServiceForm).ResetServiceIntegration(
               (Notification as UnauthorizedNotification).Source,
               null);
            // After the reset, the notification is marked processed and closed as for a plain
            // click.
            processMouseClick();
         }
      }

      private void onControlMouseEnter(object sender, EventArgs e)
      {
         // Mouse-in is reported to the context only while m_IsFormContent is true.
         if(m_IsFormContent == true)
         {
            (Context as ServiceContext).EmitMouseIn(this);
         }
      }

      /// <summary>
      /// Unlike processMouseClick, this does not mark the notification processed.
      /// </summary>
      private void onCrossMouseClick(object sender, MouseEventArgs e)
      {
         (Context as ServiceContext).EmitHideNotifications();
      }

      private void processMouseClick()
      {
         // IsProcessed is set before invokeClose, and the control closes with FormResult.Closed.
         Notification.IsProcessed = true;
         invokeClose(NotificationFormBase.FormResult.Closed);
      }

      //************************************************************************************
      #region Private members initialization

      private void InitializeComponent()
      {
         if(string.IsNullOrEmpty(Thread.CurrentThread.Name) == false && Thread.CurrentThread.Name != "MainGUI")
         {
            throw new Exception("Not a GUI thread !");
         }
         ComponentResourceManager resources = new ComponentResourceManager(typeof(UnauthorizedNotificationControl));
         this.m_ConnectButton = new Button();
         this.m_CrossPictureBox = new PictureBox();
         this.m_IconPictureBox = new PictureBox();
         this.m_DescriptionLabel = new Label();
         ((ISupportInitialize)(this.m_CrossPictureBox)).BeginInit();
         ((ISupportInitialize)(this.m_IconPictureBox)).BeginInit();
         this.SuspendLayout();
         // 
         // m_ConnectButton
         // 
         this.m_ConnectButton.FlatStyle = FlatStyle.Flat;
         this.m_ConnectButton.Location = new Point(355, 34);
         this.m_ConnectButton.Margin = new Padding(4, 4, 4, 4);
         this.m_ConnectButton.Name = "m_ConnectButton";
         this.m_ConnectButton.Size = new Size(81, 27);
         this.m_ConnectButton.TabIndex = 3;
         this.m_ConnectButton.TabStop = false;
         this.m_ConnectButton.Tag = "Connect";
         this.m_ConnectButton.Text = "Connect";
         this.m_ConnectButton.UseVisualStyleBackColor = true;
         this.m_ConnectButton.Click += new EventHandler(this.onConnectButtonClick);
         // 
         // m_CrossPictureBox
         // 
         this.m_CrossPictureBox.Image = ((Image)(resources.GetObject("m_CrossPictureBox.Image")));
         this.m_CrossPictureBox.Location = new Point(411, 2);
         this.m_CrossPictureBox.Margin = new Padding(4, 4, 4, 4);
         this.m_CrossPictureBox.Name = "m_CrossPictureBox";
         this.m_CrossPictureBox.Size = new Size(27, 25);
         this.m_CrossPictureBox.TabIndex = 2;
         this.m_CrossPictureBox.TabStop = false;
         this.m_CrossPictureBox.Visible = false;
         // 
         // m_IconPictureBox
         // 
         this.m_IconPictureBox.Location = new Point(9, 7);
         this.m_IconPictureBox.Margin = new Padding(4, 4, 4, 4);
         this.m_IconPictureBox.Name = "m_IconPictureBox";
         this.m_IconPictureBox.Size = new Size(40, 37);
         this.m_IconPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
         this.m_IconPictureBox.TabIndex = 4;
         this.m_IconPictureBox.TabStop = false;
         // 
         // m_DescriptionLabel
         // 
         this.m_DescriptionLabel.Font = new Font("Arial", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
         this.m_DescriptionLabel.ForeColor = Color.Maroon;
         this.m_DescriptionLabel.Location = new Point(60, 6);
         this.m_DescriptionLabel.Margin = new Padding(4, 0, 4, 0);
         this.m_DescriptionLabel.Name = "m_DescriptionLabel";
         this.m_DescriptionLabel.Size = new Size(280, 49);
         this.m_DescriptionLabel.TabIndex = 5;
         this.m_DescriptionLabel.Text = "Please connect to \r\nQuickBooks Online !";
         this.m_DescriptionLabel.TextAlign = ContentAlignment.MiddleLeft;
         // 
         // UnauthorizedNotificationControl
         // 
         this.AutoScaleDimensions = new SizeF(8F, 16F);
         this.BorderStyle = BorderStyle.FixedSingle;
         this.Controls.Add(this.m_DescriptionLabel);
         this.Controls.Add(this.m_IconPictureBox);
         this.Controls.Add(this.m_ConnectButton);
         this.Controls.Add(this.m_CrossPictureBox);
         this.Cursor = Cursors.Hand;
         this.Margin = new Padding(5, 5, 5, 5);
         this.Name = "UnauthorizedNotificationControl";
         this.Size = new Size(437, 62);
         ((ISupportInitialize)(this.m_CrossPictureBox)).EndInit();
         ((ISupportInitialize)(this.m_IconPictureBox)).EndInit();
         this.ResumeLayout(false);

      }

      #endregion
      //************************************************************************************
   }
}
