/*
 * Shows a "Please log in" prompt with a link-styled button. The button logs out, runs a modal
 * login dialog and asks for a notification refresh if the login worked, then closes the form that
 * hosts it.
 */
using System;
using System.Windows.Forms;

namespace FenraNex
{
  public class NonLoggedControl : UserControl
  {
    private Commons.TAppContext m_Context;

    private log4net.ILog m_Logger = log4net.LogManager.GetLogger(
      typeof(NonLoggedControl));

    public NonLoggedControl(Commons.TAppContext context)
    {
      m_Context = context;

      InitializeComponent();

      BorderStyle = BorderStyle.None;
      // Clicks on the panel itself are only logged; the login flow runs only from the button.
      Click += (o, e) =>
      {
        m_Logger.Info("Mouse clicked");
      };
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      base.OnPaint(e);

      ControlPaint.DrawBorder(
        e.Graphics,
        ClientRectangle,
        System.Drawing.Color.FromArgb(170, 170, 170),
        ButtonBorderStyle.Solid);
    }

    private void onLoginButtonClick(object sender, EventArgs e)
    {
      try
      {
        m_Logger.Info("Call logout");
        // Logout runs before the dialog opens, so it has already happened even if the dialog is
        // cancelled.
        m_Context.LogOut();

        m_Logger.Info("Call login");
        var form = new Commons.LoginForm(m_Context);
        form.ShowDialog();
        m_Logger.Info("Login done.");

        // A refresh is requested only after a successful login; a cancelled dialog just closes.
        if (form.LoggedIn)
        {
          (m_Context as ServiceContext).EmitRefreshNotifications();
        }
        // A form shown with ShowDialog is not disposed on close, so it is disposed here after
        // LoggedIn has been read.
        form.Dispose();

        // Close the form.
        ParentForm.Close();
      }
      catch (Exception e2)
      {
        // Any failure, including one from closing the parent form, is logged and swallowed.
        m_Logger.Error("Login failed. " + e2);
      }
    }

    private void InitializeComponent()
    {
      if (!string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name) &&
          System.Threading.Thread.CurrentThread.Name != "MainGUI")
      {
        throw new Exception("Not a GUI thread !");
      }

      this.label1 = new System.Windows.Forms.Label();
      this.button1 = new System.Windows.Forms.Button();
      this.SuspendLayout();
      //
      // label1
      //
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.label1.ForeColor = System.Drawing.Color.FromArgb(80, 80, 80);
      this.label1.Location = new System.Drawing.Point(7, 12);
      this.label1.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(99, 16);
      this.label1.TabIndex = 0;
      this.label1.Text = "Please log in";
      //
      // button1
      //
      this.button1.AutoSize = true;
      this.button1.FlatAppearance.BorderSize = 0;
      this.button1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Underline, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.button1.ForeColor = System.Drawing.Color.FromArgb(80, 80, 80);
      this.button1.Location = new System.Drawing.Point(139, 8);
      this.button1.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
      this.button1.Name = "button1";
      this.button1.Size = new System.Drawing.Size(77, 26);
      this.button1.TabIndex = 1;
      this.button1.Text = "Click here";
      this.button1.UseVisualStyleBackColor = true;
      this.button1.Click += new System.EventHandler(this.onLoginButtonClick);
      //
      // NonLoggedControl
      //
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.SystemColors.Window;
      this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      this.Controls.Add(this.button1);
      this.Controls.Add(this.label1);
      this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
      this.Padding = new System.Windows.Forms.Padding(2, 2, 2, 2);
      this.Name = "NonLoggedControl";
      this.Size = new System.Drawing.Size(330, 41);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
    private System.Windows.Forms.Button button1;
    private System.Windows.Forms.Label label1;
  }
}
