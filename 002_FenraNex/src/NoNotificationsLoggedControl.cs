/*
 * Shows a bordered panel with the logged-in user's name and login above a fixed "No new
 * notifications" line. The panel grows taller when the user text needs more lines.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenraNex
{
  public class NoNotificationsLoggedControl : UserControl
  {
    public NoNotificationsLoggedControl(Commons.TAppContext context)
    {
      m_Context = context;

      InitializeComponent();

      // The designer's FixedSingle border is turned off because OnPaint draws its own gray border.
      BorderStyle = BorderStyle.None;

      // The designer height is saved first, so the growth is measured against it after the real
      // text is set.
      int originalLabelHeight = m_LoginLabel.Height;

      // Text
      string userName = m_Context.GetUserFirstName();
      // Example: with an empty first name and last name "Doe", the text becomes "Doe", then
      // "Doe\n" plus the login. With both names empty, only the login is shown.
      if (!string.IsNullOrEmpty(userName))
      {
        userName += " " + m_Context.GetUserLastName();
      }
      else
      {
        userName = m_Context.GetUserLastName();
      }
      if (!string.IsNullOrEmpty(userName))
      {
        userName += "\n" + m_Context.GetUserName();
      }
      else
      {
        userName = m_Context.GetUserName();
      }

      // AutoSize is on only long enough for the label to measure the multi-line text. It is then
      // turned off so the measured height stays fixed.
      m_LoginLabel.AutoSize = true;
      m_LoginLabel.Text = "Logged in as:\n" + userName;
      int currLabelHeight = m_LoginLabel.Height;
      m_LoginLabel.AutoSize = false;

      // Only growth is applied; the panel never shrinks. Example: label 49 → 64 adds 15 to Height.
      Height += Math.Max(0, currLabelHeight - originalLabelHeight);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      ControlPaint.DrawBorder(
        e.Graphics,
        ClientRectangle,
        System.Drawing.Color.FromArgb(170,170,170),
        ButtonBorderStyle.Solid);
    }

    private void InitializeComponent()
    {
      if (!string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name) &&
          System.Threading.Thread.CurrentThread.Name != "MainGUI")
      {
        throw new Exception("Not a GUI thread !");
      }

      this.m_LoginLabel = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.SuspendLayout();
      //
      // m_LoginLabel
      //
      this.m_LoginLabel.Dock = System.Windows.Forms.DockStyle.Top;
      this.m_LoginLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.m_LoginLabel.ForeColor = System.Drawing.Color.FromArgb(80, 80, 80);
      this.m_LoginLabel.Location = new System.Drawing.Point(0, 0);
      this.m_LoginLabel.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.m_LoginLabel.Name = "m_LoginLabel";
      this.m_LoginLabel.Size = new System.Drawing.Size(328, 49);
      this.m_LoginLabel.TabIndex = 0;
      this.m_LoginLabel.Text = "Logged in as:\r\nJane Sample\r\njane.sample@mail.example";
      this.m_LoginLabel.TextAlign = System.Drawing.ContentAlignment.TopCenter;
      //
      // label1
      //
      this.label1.Dock = System.Windows.Forms.DockStyle.Bottom;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.label1.ForeColor = System.Drawing.Color.FromArgb(80, 80, 80);
      this.label1.Location = new System.Drawing.Point(0, 47);
      this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(328, 16);
      this.label1.TabIndex = 1;
      this.label1.Text = "No new notifications";
      this.label1.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
      //
      // NoNotificationsLoggedControl
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.Controls.Add(this.label1);
      this.Controls.Add(this.m_LoginLabel);
      this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
      this.Name = "NoNotificationsLoggedControl";
      this.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
      this.Size = new System.Drawing.Size(330, 65);
      this.ResumeLayout(false);
    }

    private Commons.TAppContext m_Context;

    private log4net.ILog m_Logger = log4net.LogManager.GetLogger(
      typeof(NoNotificationsLoggedControl));
    private System.Windows.Forms.Label m_LoginLabel;
    private Label label1;
  }
}
