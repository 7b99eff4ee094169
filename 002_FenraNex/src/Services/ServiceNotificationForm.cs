/*
 * Borderless, taskbar-free window that hosts one notification control. The constructor picks
 * ServiceNotificationControl for a ServiceNotification and UnauthorizedNotificationControl for
 * anything else, then lays it out. The base class reaches the control through getControl().
 */
using System;
using System.Windows.Forms;

namespace FenraNex.Services
{
  public class ServiceNotificationForm : NotificationFormBase
  {
    private System.ComponentModel.IContainer components;
    private NotificationControlBase m_Control;

    /// <summary>
    /// Construction errors are logged and swallowed, which can leave m_Control unset or without
    /// layout.
    /// </summary>
    public ServiceNotificationForm(Commons.TAppContext context, EventNotifier.EventNotification notification) : base(context, notification)
    {
      try
      {
        m_Logger = log4net.LogManager.GetLogger(typeof(ServiceNotificationForm));
        m_Logger.Info("Ctor");

        if(notification is ServiceNotification)
        {
          m_Control = new ServiceNotificationControl();
          m_Logger.Info("Ctreate ServiceNotificationControl");
        }
        else
        {
          m_Control = new UnauthorizedNotificationControl();
          m_Logger.Info("Ctreate UnauthorizedNotificationControl");
        }

        InitializeComponent();
      }
      catch(Exception e)
      {
        m_Logger.Error("Ctor failed", e);
      }
    }

    /// <summary>
    /// Returns the control chosen in the constructor.
    /// </summary>
    protected override NotificationControlBase getControl()
    {
      return m_Control;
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
    /// The control's size set here is only a starting value; the control recomputes its own Height
    /// when it is initialized.
    /// </summary>
    private void InitializeComponent()
    {
      // Helps with visual designer integration
      if(!string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name) && System.Threading.Thread.CurrentThread.Name != "MainGUI") // SYNC-THREAD 
      {
        throw new Exception("Not a GUI thread !");
      }

      this.SuspendLayout();
      //
      // m_Control
      //
      this.m_Control.BackColor = System.Drawing.Color.White;
      this.m_Control.BorderStyle = BorderStyle.FixedSingle;
      this.m_Control.Cursor = System.Windows.Forms.Cursors.Hand;
      this.m_Control.Location = new System.Drawing.Point(0, 0);
      this.m_Control.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
      this.m_Control.Name = "m_Control";
      this.m_Control.Size = new System.Drawing.Size(330, 66);
      this.m_Control.TabIndex = 0;
      // 
      // ServiceNotificationForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.White;
      this.ClientSize = new System.Drawing.Size(330, 89);
      this.ControlBox = false;
      this.Controls.Add(this.m_Control);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.MaximizeBox = false;
      this.MinimizeBox = false;
      this.Name = "NotificationForm";
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = "NotificationForm";
      this.TransparencyKey = System.Drawing.Color.LightPink;
      this.ResumeLayout(false);
    }
  }
}
