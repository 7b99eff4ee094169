using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using log4net;

namespace FenraNex
{
    /// <summary> Base class for all controls that may appear in notification form. </summary>
    public class NotificationControlBase : UserControl
    {
        #region Constructors

        /// <summary> Constructor. </summary>
        public NotificationControlBase()
        {
            Context = null;
            Notification = null;
            InitializeComponent();
        }
        #endregion      // Constructors

        #region Public methods

        public void Initialize(Commons.TAppContext context, EventNotifier.EventNotification notification, bool isFormContent)
        {
            try
            {
                Context = context;
                Notification = notification;

                InitializeComponent();

                m_IsFormContent = isFormContent;

                BorderStyle = BorderStyle.None;
                if (isFormContent)
                {
                    BackColor = Color.Transparent;
                    BorderStyle = BorderStyle.None;
                }

                ParentForm.FormClosed += onParentFormClosed;
                initialize();
            }
            catch (Exception exception)
            {
                if (m_Logger != null)
                {
                    m_Logger.Error("Initialize() failed", exception);
                }
            }
        }

        public void Terminate()
        {
            terminate();
            ParentForm.FormClosed -= onParentFormClosed;
        }

        public Commons.TAppContext Context { get; private set; }
        public EventNotifier.EventNotification Notification { get; private set; }
        #endregion      // Public methods

        #region Extenral methods

        /// <summary>
        /// Turn cross visibility on.
        /// </summary>
        public virtual void ShowCross()
        {
        }

        /// <summary>
        /// Turn cross visibility off.
        /// </summary>
        public virtual void HideCross()
        {
        }
        #endregion      // Extenral methods

        #region Protected methods
        /// <summary> Populate UI with event notification. </summary>
        protected virtual void initialize()
        {
        }

        /// <summary> Terminate notification instance. </summary>
        protected virtual void terminate()
        {
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            if (m_IsFormContent)
            {
                (Context as ServiceContext).EmitMouseIn(this);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            if (m_IsFormContent)
            {
                if (!ClientRectangle.Contains(PointToClient(Cursor.Position)))
                {
                    (Context as ServiceContext).EmitMouseOut(this);
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Call base OnPaint to allow painting of controls
            base.OnPaint(e);

            // Make this control transparent
            e.Graphics.FillRectangle(Brushes.Transparent, ClientRectangle);

            // Draw a simple border
            ControlPaint.DrawBorder(e.Graphics, ClientRectangle, Color.FromArgb(170, 170, 170),
                ButtonBorderStyle.Solid);
        }

        protected void invokeClose(NotificationFormBase.FormResult result)
        {
            Close(this, new CloseEventArgs { Result = result });
        }
        #endregion      // Protected methods

        #region Private members

        private void onParentFormClosed(Object sender, FormClosedEventArgs e)
        {
            terminate();
        }
        #endregion      // Private members

        #region Public event

        public event EventHandler<CloseEventArgs> Close = (b ,e) => { };

        public class CloseEventArgs : EventArgs
        {
            public NotificationFormBase.FormResult Result;
        }
        #endregion      // Public event

        #region Private UI

        private void InitializeComponent()
        {
            if (!(String.IsNullOrEmpty(Thread.CurrentThread.Name) || String.Compare(Thread.CurrentThread.Name, "MainGUI") == 0))
            {
                throw new Exception("Not a GUI thread !");
            }

            SuspendLayout();
            // 
            // NotificationControlBase
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            Name = "NotificationControlBase";
            ResumeLayout(false);
        }
        #endregion      // Private UI

        // It is the way to distinguish whether this control is inside of notification form (from the right)
        // or within animation form (in popup part) or in menu form to highlight it as a hover control.
        protected bool m_IsFormContent;

        protected ILog m_Logger;
    }      // class NotificationControlBase
}
