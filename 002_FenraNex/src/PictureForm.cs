/*
 * Borderless top-most window that previews a user's picture near the hovered label: the thumbnail
 * first, then the original beside it. (x, y) is the window's bottom-left corner. A click on the
 * picture raises PictureClicked; ClearPicture drops the picture and closes the window.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace FenraNex
{
    public class PictureForm : Form
    {
        public event EventHandler PictureClicked = delegate { };

        private PictureBox m_PictureBox;

        public PictureForm()
        {
            m_PictureBox = new PictureBox();
            m_PictureBox.Dock = DockStyle.Fill;
            m_PictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            m_PictureBox.Click += (s, e) => PictureClicked(this, e);
            Controls.Add(m_PictureBox);
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            TopMost = true;
            BackColor = Color.White;
        }

        protected override bool ShowWithoutActivation
        {
            get { return true; }
        }

        public void SetPicture(Image picture, int x, int y, bool isOriginal)
        {
            if (picture == null)
                return;
            m_PictureBox.Image = picture;
            ClientSize = picture.Size;
            Location = new Point(x, y - Height);
            if (!Visible)
                Show();
        }

        public void ClearPicture()
        {
            m_PictureBox.Image = null;
            Hide();
            Close();
        }
    }
}
