/*
 * Shows a borderless, topmost notification popup that hosts a control supplied by a derived form.
 * An owner drives it through a shared LinearTransition: ShowUp fades it in with its bottom edge on
 * a given Y, Slide animates Top to make room, and CloseDown fades it out. Close requests from the
 * hosted control or from the auto-close timer go through doClose, which raises WantsToClose with a
 * FormResult instead of closing the form itself. m_IsClosing is set only by CloseDown, and once it
 * is set both further close requests and repeated fade-outs are blocked. The public show, slide
 * and close methods catch and log their own exceptions.
 */
using System;
using System.ComponentModel.Design;
using System.Drawing;
using System.Windows.Forms;
using Commons;
using static FenraNex.NotificationFormBase;

namespace FenraNex
{
   public  class NotificationFormBase : Form
   {
      /// <summary>
      /// Starting with an empty delegate lets doClose raise the event without a null check when
      /// nobody has subscribed.
      /// </summary>
      public event EventHandler<CloseEventArgs> WantsToClose = delegate { };

      public class CloseEventArgs : EventArgs 
      {
          public FormResult Result { get; set; }
      }

      /// <summary>
      /// This is the reason passed with WantsToClose. AutoClosed comes from the timer in
      /// enableAutoClose, and results from the hosted control arrive through onControlClose.
      /// </summary>
      public enum FormResult
      {
         AutoClosed,
         Closed,
         Processed
      }
      /// <summary>
      /// CloseDown sets this once and nothing clears it; while it is true, doClose and CloseDown
      /// both do nothing.
      /// </summary>
      protected bool              m_IsClosing              = false;
      protected log4net.ILog      m_Logger                 = null;

      /// <summary>
      /// OnLoad uses these pixel margins: the form sits m_XOffset left of the working area's right
      /// edge, and its initial top is m_StartY - m_YOffset.
      /// </summary>
      protected int               m_XOffset                = 15;
      protected int               m_YOffset                = 7;
      protected Color             m_BorderColor            = Color.FromArgb(121,121,121);
      /// <summary>
      /// Derived forms can clear this to stop OnShown from starting the auto-close timer.
      /// </summary>
      protected bool              m_EnableAutoCloseOnStart = true;
      /// <summary>
      /// This is non-null only while an auto-close countdown runs; disableAutoClose stops it,
      /// disposes it and clears it.
      /// </summary>
      private   Timer             m_AutoCloseTimer         = null;
      /// <summary>
      /// ShowUp stores its Y coordinate here, and that value is used as the form's bottom edge.
      /// </summary>
      private   int               m_StartY                 = 0;

      //--------       
      public NotificationFormBase()
      {
         m_Logger = log4net.LogManager.GetLogger(typeof(NotificationFormBase));
         IsClosed = false;
      }
      //--------       
      public NotificationFormBase(TAppContext context, EventNotifier.EventNotification notification)
      {
         // Context and Notification are handed to the hosted control in OnLoad. Context is also
         // cast to ServiceContext in enableAutoClose.
         Context = context;
         Notification = notification;
         IsClosed = false;
         InitializeComponent();
      }

      //--------       
      public EventNotifier.EventNotification Notification
      {
         get;
         private set;
      }

      //--------       
      public TAppContext Context
      {
         get;
         private set;
      }
      //--------       
      public bool IsClosed
      {
         get;
         private set;
      }

      //--------       
      protected override bool ShowWithoutActivation
      {
         // Inhibit activation of the form when it's shown
         get { return true; }
      }

      //--------       
      public void ShowCross()
      {
         try
         {
            getControl().ShowCross();
         }
         catch (Exception e)
         {
            m_Logger.Error("ShowCross() failed", e);
         }
      }

      //--------       
      public void HideCross()
      {
         try
         {
            getControl().HideCross();
         }
         catch (Exception e)
         {
            m_Logger.Error("HideCross() failed", e);
         }
      }

      //--------       
      public void OnContentResized()
      {
         try
         {
            // The form's height follows the hosted control's height, and Invalidate redraws the
            // border at the new size.
            Height = getControl().Height;
            Invalidate();
         }
         catch (Exception e)
         {
            m_Logger.Error("OnContentResized() failed", e);
         }
      }
      //--------       
      public void ShowUp(LinearTransition transition, int startY)
      {
         try
         {
            // Starting at zero opacity and letting the transition animate Opacity to 1.0 gives a
            // fade-in. Show() raises Load the first time, so OnLoad places the form before
            // m_StartY is recorded. Top is then set so the bottom edge lands on startY; for
            // example, startY 800 with Height 120 gives Top 680.
            Opacity = 0;
            Show();
            m_StartY = startY;
            Top = startY - Height;
            transition.add(this, "Opacity", 1.0);
         }
         catch (Exception e)
         {
            m_Logger.Error("ShowUp() failed", e);
         }
      }

      //--------       
      public void PrepareToClose()
      {
         try
         {
            // This only stops the auto-close countdown. It neither sets m_IsClosing nor fades the
            // form, so the form can still request closing later.
            disableAutoClose();
         }
         catch (Exception e)
         {
            m_Logger.Error("PrepareToClose() failed", e);
         }
      }

      //--------       
      public void CloseDown(LinearTransition transition)
      {
         try
         {
            // The guard turns a second CloseDown into a no-op, so only one fade-out is queued. The
            // transition animates Opacity to 0, but the form is not closed here.
            if (!m_IsClosing)
            {
               disableAutoClose();
               m_IsClosing = true;
               transition.add(this, "Opacity", 0.0);
            }
         }
         catch (Exception e)
         {
            m_Logger.Error("CloseDown() failed", e);
         }
      }

      //--------       
      public void Slide(LinearTransition transition, int offset)
      {
         try
         {
            // The target is relative to the current Top: Top 680 with offset -130 animates to 550.
            // Negative offsets move the form up.
            int newTop = Top + offset;

            transition.add(this, "Top", newTop);
         }
         catch (Exception e)
         {
            m_Logger.Error("Slide() failed", e);
         }
      }

      //--------       
      #region Overrides
      protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;

                // The designer check keeps these styles off design-time instances. At run time the
                // popup stays above other windows and, as a tool window, stays out of the Alt+Tab
                // list.
                if (GetService(typeof(IDesignerHost)) == null)
                {
                    createParams.ExStyle |= 0x00000008    // WS_EX_TOPMOST
                                         |  0x00000080   // WS_EX_TOOLWINDOW
                                         ;
                }

                return createParams;            
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            // IsClosed becomes true only after the base Closed handlers have run.
            IsClosed = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            using (Pen p = new Pen(m_BorderColor, 1.0F ))
            {
              // Width - 1 and Height - 1 keep the 1-pixel outline inside the client area, because
              // DrawRectangle covers one pixel more than the given size.
              e.Graphics.DrawRectangle(p, new Rectangle(0, 0, Width - 1, Height - 1));
            }
        }
      //--------       
      protected override void OnLoad(EventArgs e)
      {
         base.OnLoad(e);
         
         if (GetService(typeof(IDesignerHost)) == null)
         {
            // The right edge is placed m_XOffset pixels left of the working area of the screen
            // that contains the current location. The hosted control is then initialized and its
            // Close event is subscribed, so the control can request closing.
            Location  = new Point(Screen.FromPoint(Location).WorkingArea.Right - Width - m_XOffset, m_StartY - m_YOffset);
            getControl().Initialize(Context, Notification, true);
            getControl().Close += new EventHandler<NotificationControlBase.CloseEventArgs>(onControlClose);
         }
      }

      //--------       
      protected override void OnShown(EventArgs e)
      {
         base.OnShown(e);

         if (GetService(typeof(IDesignerHost)) == null)
         {
            if (m_EnableAutoCloseOnStart)
            {
               // The countdown starts only when the form allows it and the notification, if there
               // is one, asks for auto-close.
               if (Notification == null || Notification.AutoClose) // Prevent others screens to auto close if one demands.
               {
                  enableAutoClose();
               }
            }
         }
      }
      #endregion

      #region Virtuals
      //--------       
      protected virtual NotificationControlBase getControl()
      {
         // Derived forms override this to return the hosted control. With this null, every call
         // through it throws inside the caller's try block and is only logged.
         return null;
      }

      //--------       
      protected virtual void onControlClose(object sender, NotificationControlBase.CloseEventArgs e)
      {
         // A close coming from the control marks the notification processed, whatever the result,
         // before the owner is asked to close.
         Notification.IsProcessed = true;
         doClose(e.Result);
      }
      #endregion

      #region Private
      //--------       
      protected void enableAutoClose()
      {
         try
         {
            ServiceContext serviceContext = (ServiceContext)Context;
            // With show-until-clicked set, or a period of 0 or less, no countdown starts and any
            // running timer is disposed instead.
            int t = serviceContext.GetShowNotificationsUntilClicked() 
               ? 0 
               : (int)serviceContext.GetShowNotificationPeriod();

            if (t > 0)
            {
               m_AutoCloseTimer          = new Timer();
               // Seconds become milliseconds, so a period of 8 gives 8000. The tick calls doClose,
               // which disposes the timer, so it fires once.
               m_AutoCloseTimer.Interval = t*1000;
               m_AutoCloseTimer.Tick    += ( (sender, e) => { doClose(FormResult.AutoClosed); } );
               m_AutoCloseTimer.Start();               
            }
            else
            {
               disableAutoClose();
            }
         }
         catch (Exception e)
         {
            m_Logger.Error("enableAutoClose() failed", e);
         }
      }

      //--------       
      protected void disableAutoClose()
      {
         try
         {
            // Calling this again when there is no timer does nothing.
            if (m_AutoCloseTimer != null)
            {
               m_AutoCloseTimer.Stop();
               m_AutoCloseTimer.Dispose();
               m_AutoCloseTimer = null;
            }
         }
         catch (Exception e)
         {
            m_Logger.Error("disableAutoClose() failed", e);
         }
      }

      //--------       
      protected void doClose( FormResult result )
      {
         try
         {
            // Only CloseDown sets m_IsClosing, so until the owner starts the fade-out, each
            // request raises WantsToClose again. The timer is stopped first so an auto-close
            // cannot follow a user close.
            if (!m_IsClosing)
            {
               disableAutoClose();
               WantsToClose(this, new CloseEventArgs { Result = result });
            }
         }
         catch (Exception e)
         {
            m_Logger.Error("doClose failed", e);
         }
      }
      #endregion

      //--------       
      private void InitializeComponent()
      {
         if ((string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name)==false) &&
          (System.Threading.Thread.CurrentThread.Name != "MainGUI"))
            throw new Exception("Not a GUI thread !");
         this.SuspendLayout();
         // 
         // NotificationFormBase
         // 
         this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
         this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
         this.BackColor = System.Drawing.SystemColors.ControlLightLight;
         this.ClientSize = new System.Drawing.Size(284, 262);
         this.ControlBox = false;
         this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
         this.MaximizeBox = false;
         this.MinimizeBox = false;
         this.Name = "NotificationFormBase";
         this.ShowIcon = false;
         this.ShowInTaskbar = false;
         this.TransparencyKey = System.Drawing.Color.Transparent;
         this.ResumeLayout(false);
      }
   }
}
