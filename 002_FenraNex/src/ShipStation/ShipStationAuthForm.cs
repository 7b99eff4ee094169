/*
 * Asks for the ShipStation API key and secret. Connect stores them in the processor's context, builds the access
 * token from them and checks it with TestConnection: on success the form closes with OK, otherwise the token is
 * cleared again and "ShipStation connection failed." is shown, so the user can correct the values or close.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenraNex.ShipStation
{
    public class ShipStationAuthForm : Form
    {
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(ShipStationAuthForm));

        private ShipstationOrdersProcessor m_Processor;
        private TextBox m_ApiKeyTextBox;
        private TextBox m_ApiSecretTextBox;
        private Button m_ConnectButton;

        public ShipStationAuthForm(ShipstationOrdersProcessor processor)
        {
            m_Processor = processor;
            InitializeComponent();
            m_ApiKeyTextBox.Text = m_Processor.ServiceContext.ApiKey;
            m_ConnectButton.Click += (o, ev) => connect();
        }

        private void InitializeComponent()
        {
            var keyLabel = new Label() { Text = "API Key:", Location = new Point(12, 18), AutoSize = true };
            var secretLabel = new Label() { Text = "API Secret:", Location = new Point(12, 52), AutoSize = true };
            m_ApiKeyTextBox = new TextBox() { Name = "m_ApiKeyTextBox", Location = new Point(96, 15), Width = 260 };
            m_ApiSecretTextBox = new TextBox() { Name = "m_ApiSecretTextBox", Location = new Point(96, 49), Width = 260, UseSystemPasswordChar = true };
            m_ConnectButton = new Button() { Name = "m_ConnectButton", Text = "Connect", Location = new Point(281, 86) };
            Controls.AddRange(new Control[] { keyLabel, m_ApiKeyTextBox, secretLabel, m_ApiSecretTextBox, m_ConnectButton });
            AcceptButton = m_ConnectButton;
            ClientSize = new Size(370, 122);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Text = "ZenvoRio: ShipStation Connect";
        }

        private void connect()
        {
            m_Processor.ServiceContext.ApiKey = m_ApiKeyTextBox.Text.Trim();
            m_Processor.ServiceContext.ApiSecret = m_ApiSecretTextBox.Text.Trim();
            m_Processor.ServiceContext.CreateAccessToken();
            m_Processor.Connect();
            if (m_Processor.TestConnection())
            {
                m_Logger.Info("ShipStation connected");
                DialogResult = DialogResult.OK;
                Close();
                return;
            }
            m_Logger.Warn("ShipStation connection failed");
            m_Processor.ClearAccessKey();
            m_Processor.Disconnect();
            MessageBox.Show("ShipStation connection failed.",
                    "ZenvoRio: ShipStation Authentication Error",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
        }
    }
}
