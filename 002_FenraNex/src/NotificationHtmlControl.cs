/*
 * Renders one notification as an icon, a marked-up description and a timestamp, and opens a
 * shipment web page when clicked. initialize builds the description markup by wrapping parts of
 * known message patterns in \b…\b0 and appending the parsed comment. It picks the icon from the
 * parsed verb code, then resizes the control and tells a NotificationForm parent. Avatars that
 * arrive later through the images provider's UserImageReady event replace the icon; terminate
 * unsubscribes from it. Clicks mark the notification processed, close it and start the URL on a
 * background task.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using FenraNex.Properties;

namespace FenraNex
{
  public class NotificationHtmlControl : NotificationControlBase
  {
    /// <summary>
    /// The user whose avatar is shown. It is set only in the avatar branches of initialize, and
    /// onAvatarReady matches against it.
    /// </summary>
    private string m_UserId;

    /// <summary>
    /// The designer height of the description label, used as the baseline when the text grows.
    /// </summary>
    private int m_InitialTextHeight;

    public NotificationHtmlControl()
    {
      m_Logger = log4net.LogManager.GetLogger(typeof(NotificationControl));

      InitializeComponent();

      m_IconPictureBox.MouseClick += onControlMouseClick;
      m_IconPictureBox.MouseEnter += onControlMouseEnter;

      m_DescriptionLabel.MouseClick += onControlMouseClick;
      m_DescriptionLabel.MouseEnter += onControlMouseEnter;

      m_DateTimeLabel.MouseClick += onControlMouseClick;
      m_DateTimeLabel.MouseEnter += onControlMouseEnter;

      m_CrossPictureBox.MouseClick += onCrossMouseClick;
      m_CrossPictureBox.MouseEnter += onControlMouseEnter;

      m_InitialTextHeight = m_DescriptionLabel.Height;
    }

    public override void ShowCross()
    {
      // The cross appears only when the control is hosted as form content; the Visible check skips
      // a redundant assignment.
      if (m_IsFormContent && !m_CrossPictureBox.Visible)
      {
        m_CrossPictureBox.Visible = true;
      }
    }

    public override void HideCross()
    {
      if (m_IsFormContent && m_CrossPictureBox.Visible)
      {
        m_CrossPictureBox.Visible = false;
      }
    }

    protected override void OnMouseClick(MouseEventArgs e)
    {
      base.OnMouseClick(e);

      processMouseClick();
    }

    /**
     * Fill in controls
     */
    protected override void initialize()
    {
      try
      {
        m_DescriptionLabel.Context = Context as FenraNex.ServiceContext;

        Notification notification = (Notification)Notification;

        m_DateTimeLabel.Text = notification.Timestamp.ToString();

        // The lower-cased copy is used only for prefix tests; the regexes run on the original text
        // so its case is kept.
        string description = notification.Description.ToLower();

        string html = notification.Description;

        if (description.StartsWith("shipment of") ||
            description.StartsWith("a shipment"))
        {
          // Example: "Shipment of 7 is now delivered" becomes "...is now  \bdelivered\b0" (the
          // captured space plus the literal one).
          html = Regex.Replace(notification.Description, @"\b(is now\s+)(.*$)", @"$1 \b$2\b0");
        }
        else
        if (description.StartsWith("you received"))
        {
          // Example: "You received an order totalling $12.50" becomes "...totalling \b$12.50\b0".
          html = Regex.Replace(notification.Description, @"\b(totalling|for)\s+(\p{Sc}\s*\d*[.,]*\d*\s*\p{Sc}*)", @"$1 \b$2\b0");
        }
        else
        if (description.StartsWith("today's sales"))
        {
          // Same amount-bolding pattern as the "you received" branch.
          html = Regex.Replace(notification.Description, @"\b(totalling|for)\s+(\p{Sc}\s*\d*[.,]*\d*\s*\p{Sc}*)", @"$1 \b$2\b0");
        }

        (Context as ServiceContext).GetUserImagesProvider().UserImageReady += onAvatarReady;

        // A null parse result falls through to the default rounded icon in the else branch.
        var info = notification.ParseVerb();
        if (info != null)
        {
          switch (info.Code)
          {
            case FenraNex.Notification.NotificationCode.ShipmentStatusChange:
              m_IconPictureBox.Image = Resources.StatusIcon;
              break;

            case FenraNex.Notification.NotificationCode.ShipmentOrder:
              m_IconPictureBox.Image = Resources.OrderIcon;
              break;

            case FenraNex.Notification.NotificationCode.EndOfDaySystemCheck:
              m_IconPictureBox.Image = Resources.EndOfDayIcon;
              break;

            case FenraNex.Notification.NotificationCode.ShipmentComment:
              // Comments from customers get a fixed icon; other comments show the author's avatar.
              if (description.StartsWith("customer commented on"))
              {
                m_IconPictureBox.Image = Resources.CustomerIcon;
              }
              else
              {
                m_UserId = info.UserId;
                m_IconPictureBox.Image = createAvatarImage();
              }
              break;

            case FenraNex.Notification.NotificationCode.CounterManualDecrement:
            case FenraNex.Notification.NotificationCode.CounterManualIncrement:
            case FenraNex.Notification.NotificationCode.CounterAutomaticDecrement:
              m_IconPictureBox.Image = Commons.ImageUtils.CreateRoundedImage(
                Resources.ZenvoRioIcon,
                m_IconPictureBox.Width,
                m_IconPictureBox.Height);
              break;

            case FenraNex.Notification.NotificationCode.LowInventoryAlert:
              m_IconPictureBox.Image = Resources.AlertIcon;
              break;

            // Unlisted codes show the avatar of the parsed user.
            default:
              m_UserId = info.UserId;
              m_IconPictureBox.Image = createAvatarImage();
              break;
          }

          if (!string.IsNullOrWhiteSpace(info.Comment))
          {
            // Find in comment picture markers, then put picture from cache if available.

            var builder = new StringBuilder();
            int lastMatchEnd = 0;
            var re = new System.Text.RegularExpressions.Regex(@"##(?<id>\d+[+]*)");
            // Example: the comment "see ##42 now" yields "see ", then "\i42" if picture 42 is
            // cached or "##42" if not, then " now". The whole result is appended as ": \b…\b0".
            for (var m = re.Match(info.Comment); m != null && m.Success; m = m.NextMatch())
            {
              builder.Append(info.Comment.Substring(lastMatchEnd, m.Index - lastMatchEnd));
              var userId = m.Groups["id"].ToString();
              // The +2 skips the two '#' characters, so the next slice starts right after the id.
              lastMatchEnd = m.Index + userId.Length + 2;
              if ((Context as ServiceContext).GetUserImagesProvider().GetPicture(userId) != null)
              {
                // Mark-up for formatter.
                builder.Append(@"\i");
              }
              else
              {
                builder.Append("##");
              }
              builder.Append(userId);
            }
            builder.Append(info.Comment.Substring(lastMatchEnd));
            html += @": \b" + builder.ToString() + @"\b0";
          }
        }
        else
        {
          m_IconPictureBox.Image = Commons.ImageUtils.CreateRoundedImage(
            Resources.ZenvoRioIcon,
            m_IconPictureBox.Width,
            m_IconPictureBox.Height);
        }

        // Growth is read from the label right after Data is assigned.
        m_DescriptionLabel.Data = html;

        // The 5 is an extra gap, so an unchanged label still moves the timestamp down 5. Example:
        // label 35 → 50 gives d = 20. Negative values are clamped, so the timestamp never moves
        // up.
        int d = m_DescriptionLabel.Height - m_InitialTextHeight + 5;
        if (d < 0) d = 0;
        m_DateTimeLabel.Top += d;

        Height = m_DateTimeLabel.Bottom + 7;

        // Inform parent about resizing.
        if (ParentForm is NotificationForm)
        {
          (ParentForm as NotificationForm).OnContentResized();
        }
      }
      catch (Exception e)
      {
        // On failure the control stays partly filled; the error is only logged.
        m_Logger.Error("initialize() failed.", e);
      }
    }

    protected override void terminate()
    {
      base.terminate();

      // Cleanup here.
      m_DescriptionLabel.OnClose();

      (Context as ServiceContext).GetUserImagesProvider().UserImageReady -= onAvatarReady;
    }

    /// <summary>
    /// Falls back to the default icon when the provider has no avatar. Returns null on an
    /// exception, which leaves the picture box empty.
    /// </summary>
    private Image createAvatarImage()
    {
      try
      {
        Image img = (Context as ServiceContext).GetUserImagesProvider().GetAvatar(m_UserId);
        if (img == null)
        {
          img = Resources.ZenvoRioIcon;
        }
        return Commons.ImageUtils.CreateRoundedImage(
          img,
          m_IconPictureBox.Width,
          m_IconPictureBox.Height);
      }
      catch (Exception e)
      {
        m_Logger.Error("createAvatarImage() failed.", e);
      }
      return null;
    }

    private void onAvatarReady(object sender, UserImagesProvider.UserImageReadyEventArgs e)
    {
      // The provider raises this event for every user, so only this control's user is handled; the
      // swap is handed to the context's submitAction.
      if (e.UserId == m_UserId)
      {
        (Context as ServiceContext).submitAction(
          () =>
          {
            var oldImage = m_IconPictureBox.Image;
            m_IconPictureBox.Image = createAvatarImage();
            // The old image is disposed only after the replacement is set, so the picture box
            // never holds a disposed image.
            if (oldImage != null) oldImage.Dispose();
          });
      }
    }

    private void processMouseClick()
    {
      try
      {
        m_Logger.Info("processMouseClick()");

        // The notification is marked and closed before the URL is built, so closing still happens
        // if building or opening the URL fails.
        Notification.IsProcessed = true;
        invokeClose(NotificationFormBase.FormResult.Closed);

        var info = ((Notification)Notification).ParseVerb();
        if (info != null)
        {
          // Example: department "5", no shipment, user "9" gives the API URL plus
          // "shipments?d=5&u=9&t=ShipmentOrder". Each present id adds "key=value&", and t always
          // comes last.
          var url = new StringBuilder();
          url.Append(Context.GetApiUrl());
          url.Append("shipments?");
          if (!string.IsNullOrWhiteSpace(info.DepartmentId))
          {
            url.Append("d=");
            url.Append(info.DepartmentId);
            url.Append('&');
          }
          if (!string.IsNullOrWhiteSpace(info.ShipmentId))
          {
            url.Append("s=");
            url.Append(info.ShipmentId);
            url.Append('&');
          }
          if (!string.IsNullOrWhiteSpace(info.UserId))
          {
            url.Append("u=");
            url.Append(info.UserId);
            url.Append('&');
          }
          url.Append("t=");
          url.Append(info.Code);

          var str = url.ToString();
          m_Logger.Info("Open URL: " + str);

          // Open specified URL with default browser
          Task.Factory.StartNew(
            () =>
            {
              var p = System.Diagnostics.Process.Start(str);
              return p;
            },
            TaskCreationOptions.LongRunning).ContinueWith(
            t => m_Logger.Error("Open URL failed.", t.Exception),
            TaskContinuationOptions.OnlyOnFaulted);
        }
        (Context as ServiceContext).EmitNotificationClick(Notification as Notification);
      }
      catch (Exception e)
      {
        m_Logger.Error("processMouseClick() failed.", e);
      }
    }

    private void InitializeComponent()
    {
      if (!string.IsNullOrEmpty(Thread.CurrentThread.Name) &&
          Thread.CurrentThread.Name != "MainGUI")
      {
        throw new Exception("Not a GUI thread !");
      }

      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotificationHtmlControl));
      this.m_IconPictureBox = new System.Windows.Forms.PictureBox();
      this.m_DateTimeLabel = new System.Windows.Forms.Label();
      this.m_DescriptionLabel = new NotificationLabel();
      this.m_CrossPictureBox = new System.Windows.Forms.PictureBox();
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
      // m_DateTimeLabel
      //
      this.m_DateTimeLabel.AutoSize = true;
      this.m_DateTimeLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.m_DateTimeLabel.ForeColor = System.Drawing.Color.Gray;
      this.m_DateTimeLabel.Location = new System.Drawing.Point(46, 40);
      this.m_DateTimeLabel.Name = "m_DateTimeLabel";
      this.m_DateTimeLabel.Size = new System.Drawing.Size(41, 15);
      this.m_DateTimeLabel.TabIndex = 1;
      this.m_DateTimeLabel.Text = "label1";
      //
      // m_DescriptionLabel
      //
      this.m_DescriptionLabel.BackColor = System.Drawing.Color.White;
      this.m_DescriptionLabel.Context = null;
      this.m_DescriptionLabel.Cursor = System.Windows.Forms.Cursors.Hand;
      this.m_DescriptionLabel.Data = null;
      this.m_DescriptionLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.m_DescriptionLabel.Location = new System.Drawing.Point(43, 6);
      this.m_DescriptionLabel.Name = "m_DescriptionLabel";
      this.m_DescriptionLabel.Size = new System.Drawing.Size(268, 35);
      this.m_DescriptionLabel.TabIndex = 0;
      //
      // m_CrossPictureBox
      //
      this.m_CrossPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("m_CrossPictureBox.Image")));
      this.m_CrossPictureBox.Location = new System.Drawing.Point(308, 4);
      this.m_CrossPictureBox.Name = "m_CrossPictureBox";
      this.m_CrossPictureBox.Size = new System.Drawing.Size(20, 20);
      this.m_CrossPictureBox.TabIndex = 2;
      this.m_CrossPictureBox.TabStop = false;
      this.m_CrossPictureBox.Visible = false;
      //
      // NotificationHtmlControl
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.Controls.Add(this.m_CrossPictureBox);
      this.Controls.Add(this.m_DescriptionLabel);
      this.Controls.Add(this.m_DateTimeLabel);
      this.Controls.Add(this.m_IconPictureBox);
      this.Cursor = System.Windows.Forms.Cursors.Hand;
      this.Margin = new System.Windows.Forms.Padding(2, 3, 1, 0);
      this.Name = "NotificationHtmlControl";
      this.Size = new System.Drawing.Size(330, 60);
      ((System.ComponentModel.ISupportInitialize)(this.m_IconPictureBox)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.m_CrossPictureBox)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    /// <summary>
    /// Sets the rich text box height to its content height plus 5, then moves the timestamp by the
    /// growth over the initial height and resizes the control.
    /// </summary>
    private void onTextContentResized(object sender, ContentsResizedEventArgs e)
    {
      try
      {
        RichTextBox rtb = sender as RichTextBox;
        rtb.ClientSize = new Size(rtb.ClientSize.Width, e.NewRectangle.Height + 5);

        int d = rtb.Height - m_InitialTextHeight;
        if (d < 0) d = 0;
        m_DateTimeLabel.Top += d;
        m_DateTimeLabel.Refresh();
        Height = m_DateTimeLabel.Bottom + 7;
        Refresh();

        // Inform parent about resizing.
        if (ParentForm is NotificationForm)
        {
          (ParentForm as NotificationForm).OnContentResized();
        }
        Invalidate();
      }
      catch (Exception err)
      {
        m_Logger.Error("onTextContentResized() failed.", err);
      }
    }

    /// <summary>
    /// Clicks on child controls go through the same path as the control's own OnMouseClick.
    /// </summary>
    private void onControlMouseClick(object sender, MouseEventArgs e)
    {
      m_Logger.Info("onControlMouseClick()");
      processMouseClick();
    }

    private void onControlMouseEnter(object sender, EventArgs e)
    {
      // Mouse-enter is reported only when the control is hosted as form content.
      if (m_IsFormContent)
      {
        (Context as ServiceContext).EmitMouseIn(this);
      }
    }

    /// <summary>
    /// The cross does not mark the notification processed; it only emits the hide request.
    /// </summary>
    private void onCrossMouseClick(object sender, MouseEventArgs e)
    {
      m_Logger.Info("onCrossMouseClick()");
      (Context as ServiceContext).EmitHideNotifications();
    }

    private System.Windows.Forms.PictureBox m_IconPictureBox;
    private NotificationLabel m_DescriptionLabel;
    private System.Windows.Forms.PictureBox m_CrossPictureBox;
    private System.Windows.Forms.Label m_DateTimeLabel;
  }
}
