/*
 * Shows a small fixed, topmost window that hands files to a DroppedFilesProcessor by
 * drag-and-drop, by Ctrl+V or Shift+Insert, or through a right-click menu. The processor passed to
 * the constructor is the only state the handlers share. On load the window moves to a corner
 * chosen from the mouse position. The menu is rebuilt on each popup, so Paste appears only while
 * the processor reports copied files.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace FenraNex
{
    public class DropTargetForm : Form
    {
        readonly log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(DropTargetForm));
        /// <summary>
        /// Receives every file action; the menu and the paste keys also ask it whether copied files
        /// are waiting.
        /// </summary>
        DroppedFilesProcessor m_Processor;

        // Required designer variable.
        private IContainer components = null;
        private Label label1;

        public DropTargetForm(DroppedFilesProcessor processor)
        {
            m_Processor = processor;
            this.InitializeComponent();

            // The menu starts empty; onContextMenuPopup fills it just before each display.
            ContextMenu menu = new System.Windows.Forms.ContextMenu();
            menu.Popup += new EventHandler(this.onContextMenuPopup);
            this.ContextMenu = menu;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // GetService returns null outside the forms designer, so the window is placed only at
            // run time.
            if (GetService(typeof(System.ComponentModel.Design.IDesignerHost)) == null)
            {
                Rectangle area = Screen.FromControl(this).WorkingArea;
                // With a working area of 1920x1040 and the pointer at (1500, 700), 700 is not
                // below 520, so the window goes to the bottom; 1500 is not below 960, so it goes
                // to the bottom-right.
                if (System.Windows.Forms.Cursor.Position.Y < area.Height / 2)
                {
                    this.Left = Math.Max(0, area.Right - this.Width);
                    this.Top = area.Top;
                }
                else
                {
                    if (System.Windows.Forms.Cursor.Position.X < area.Width / 2)
                        this.Left = area.Left;
                    else
                        this.Left = area.Right - this.Width;
                    this.Top = area.Bottom - this.Height;
                }
            }
        }

        void onContextMenuPopup(object sender, EventArgs e)
        {
            // Clearing first stops items from piling up across repeated popups.
            this.ContextMenu.MenuItems.Clear();
            /////////////////////////////////////////////////////
            MenuItem item = null;
            item = new MenuItem("Select Files", new EventHandler(onMenuItemClick));
            item.Tag = "SelectFiles";
            this.ContextMenu.MenuItems.Add(item);
            /////////////////////////////////////////////////////
            if (m_Processor.ThereAreCopiedFilesForProcessing())
            {
                item = new MenuItem("Paste", new EventHandler(onMenuItemClick));
                item.Tag = "Paste";
                this.ContextMenu.MenuItems.Add(item);
                // The separator is added only together with Paste.
                this.ContextMenu.MenuItems.Add("-");
            }
            /////////////////////////////////////////////////////
            item = new MenuItem("Exit", new EventHandler(onMenuItemClick));
            item.Tag = "Exit";
            this.ContextMenu.MenuItems.Add(item);
        }

        void onMenuItemClick(object sender, EventArgs e)
        {
            // The Tag strings set in onContextMenuPopup must match these cases; any other tag does
            // nothing.
            string tag = (string)((MenuItem)sender).Tag;
            switch (tag)
            {
                case "SelectFiles":
                    m_Processor.SelectAndProcessFiles();
                    break;
                case "Paste":
                    m_Processor.ProcessClipboard();
                    break;
                case "Exit":
                    Close();
                    break;
            }
        }

        void onDragEnter(object sender, DragEventArgs e)
        {
            // Only drags that carry a file list get the Copy effect, which allows the drop; other
            // data is refused.
            e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : e.Effect = 0;
        }

        void onDragDrop(object sender, DragEventArgs e)
        {
            m_Processor.Process((string[])e.Data.GetData(DataFormats.FileDrop), false);
        }

        void onKeyDown(object sender, KeyEventArgs e)
        {
            // The paste keys act only while the processor reports copied files, the same check
            // that shows the Paste menu item.
            if (m_Processor.ThereAreCopiedFilesForProcessing() && 
                ((e.Control && e.KeyCode == Keys.V) || (e.Shift && e.KeyCode == Keys.Insert)))
            {
                m_Processor.ProcessClipboard();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes designer components when called from Dispose(), not from the finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            if (!string.IsNullOrEmpty(Thread.CurrentThread.Name) &&
                Thread.CurrentThread.Name != "MainGUI")
            {
                throw new Exception("Not a GUI thread !");
            }

            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DropTargetForm));
            label1 = new Label();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, FontStyle.Regular, GraphicsUnit.Point, 204);
            label1.Location = new Point(67, 80);
            label1.Name = "label1";
            label1.Size = new Size(129, 48);
            label1.TabIndex = 0;
            label1.Text = "Drop or Paste \r\nyour files here\r\n";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // DropTargetForm
            // 
            AllowDrop = true;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(257, 230);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedSingle;
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DropTargetForm";
            SizeGripStyle = SizeGripStyle.Hide;
            Text = "Zenvorio";
            TopMost = true;
            DragDrop += new DragEventHandler(onDragDrop);
            DragEnter += new DragEventHandler(onDragEnter);
            KeyDown += new KeyEventHandler(onKeyDown);
            ResumeLayout(false);
            PerformLayout();

        }
    }
}
