/*
 * The About window: product name, version, company and help links from the context, and an OK
 * button that closes it.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace FenraNex
{
    public class AboutForm : Form
    {
        private ServiceContext m_Context;
        private ILog m_Logger = LogManager.GetLogger(typeof(AboutForm));

        public AboutForm(ServiceContext context)
        {
            m_Context = context;

            var productLabel = new Label() { AutoSize = true, Location = new Point(12, 12), Font = new Font(Font, FontStyle.Bold), Text = context.GetCompany() + " " + context.GetProduct() };
            var versionLabel = new Label() { AutoSize = true, Location = new Point(12, 36), Text = "Version " + context.GetProductVersion() };
            var companyLink = new LinkLabel() { AutoSize = true, Location = new Point(12, 60), Text = context.GetCompanyUrl() ?? "" };
            var helpLink = new LinkLabel() { AutoSize = true, Location = new Point(12, 84), Text = context.GetHelpUrl() };
            var okButton = new Button() { Location = new Point(212, 112), Size = new Size(75, 23), Text = "OK", DialogResult = DialogResult.OK };
            companyLink.LinkClicked += onLinkClicked;
            helpLink.LinkClicked += onLinkClicked;
            okButton.Click += (s, e) => Close();

            Controls.AddRange(new Control[] { productLabel, versionLabel, companyLink, helpLink, okButton });
            AcceptButton = okButton;
            ClientSize = new Size(300, 147);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "About " + context.GetCompany() + " " + context.GetProduct();
        }

        private void onLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Process.Start((sender as LinkLabel).Text);
            }
            catch (Exception ex)
            {
                m_Logger.Error("onLinkClicked() failed", ex);
            }
        }
    }
}
