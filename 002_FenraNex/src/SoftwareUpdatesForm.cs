/*
 * Offers an update the vendor service announced: OK installs it, Cancel declines it (the caller
 * then records the offered version as LastAppVersion).
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenraNex
{
    public class SoftwareUpdatesForm : Form
    {
        public SoftwareUpdatesForm(ServiceContext context, UpdatesInfo info)
        {
            var messageLabel = new Label();
            messageLabel.Name = "m_MessageLabel";
            messageLabel.Text = "A new version of Cloud Printer is available: " + info.Version + ".\n"
                + "You are using version " + context.GetProductVersion() + ".\n\nDo you want to install it now?";
            messageLabel.Location = new Point(12, 12);
            messageLabel.Size = new Size(316, 70);

            var installButton = new Button();
            installButton.Name = "m_InstallButton";
            installButton.Text = "Install";
            installButton.DialogResult = DialogResult.OK;
            installButton.Location = new Point(172, 90);

            var laterButton = new Button();
            laterButton.Name = "m_LaterButton";
            laterButton.Text = "Not now";
            laterButton.DialogResult = DialogResult.Cancel;
            laterButton.Location = new Point(253, 90);

            ClientSize = new Size(340, 125);
            Controls.AddRange(new Control[] { messageLabel, installButton, laterButton });
            AcceptButton = installButton;
            CancelButton = laterButton;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            TopMost = true;
            Text = "ZenvoRio: Update Cloud Printer";
        }
    }
}
