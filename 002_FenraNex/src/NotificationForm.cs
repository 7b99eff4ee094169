/*
 * Borderless, taskbar-free window that hosts the control of one vendor Notification
 * (NotificationHtmlControl). EventNotifier creates it through Activator with the context and the
 * notification; the base class reaches the control through getControl().
 */
using System;
using System.Windows.Forms;

namespace FenraNex
{
  public class NotificationForm : NotificationFormBase
  {
    private System.ComponentModel.IContainer components;
    private NotificationControlBase m_Control;

    public NotificationForm(Commons.TAppContext context, EventNotifier.EventNotification notification) : base(context, notification)
    {
      try
      {
        m_Logger = log4net.LogManager.GetLogger(typeof(NotificationForm));
        m_Control = new NotificationHtmlControl();
        InitializeComponent();
      }
      catch(Exception e)
      {
        m_Logger.Error("Ctor failed", e);
      }
    }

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

    private void InitializeComponent()
    {
      this.SuspendLayout();
      //
      // m_Control
      //
      this.m_Control.BackColor = System.Drawing.Color.White;
      this.m_Control.BorderStyle = BorderStyle.FixedSingle;
      this.m_Control.Cursor = System.Windows.Forms.Cursors.Hand;
      this.m_Control.Location = new System.Drawing.Point(0, 0);
      this.m_Control.Name = "m_Control";
      this.m_Control.Size = new System.Drawing.Size(330, 66);
      this.m_Control.TabIndex = 0;
      //
      // NotificationForm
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
