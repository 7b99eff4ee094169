/*
 * Covers the primary screen's working area with a borderless black overlay at 40% opacity and lets
 * the user drag out a rectangle. The rectangle is painted in the transparency-key colour, so that
 * region shows the screen undimmed. The mouse handlers share the rectangle, its anchor, a drag
 * offset, two mode flags and the hover class from updateCursorPosition. A press outside the
 * rectangle starts a new one, and a press on or near it starts a move or an edge resize. Release,
 * Enter or Submit closes the form and keeps the rectangle; Escape or Cancel clears it first, so
 * callers read Selection after the form closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using log4net;

namespace FenraNex.Forms
{
	public class ScreenShotForm : Form
	{
		private ILog m_Logger = LogManager.GetLogger(typeof(ScreenShotForm));

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Button mSubmitButton;
		private System.Windows.Forms.Button mCancelButton;

		public ScreenShotForm()
		{
			try
			{
				InitializeComponent();

				// Sizing to the working area makes client coordinates, and so Selection, relative
				// to the working area's top-left corner.
				Location = new Point(Screen.PrimaryScreen.WorkingArea.X, Screen.PrimaryScreen.WorkingArea.Y);
				Width = Screen.PrimaryScreen.WorkingArea.Width;
				Height = Screen.PrimaryScreen.WorkingArea.Height;
				DoubleBuffered = true;
				AllowTransparency = true;

				// Submit closes and keeps the rectangle; Cancel empties it first, so a cancelled
				// pick shows as Selection.IsEmpty.
				mSubmitButton.Click += (object o, EventArgs ev) =>  { Close(); };
      	mCancelButton.Click += (object o, EventArgs ev) =>
                               {
                                   mSelection = Rectangle.Empty;
                                   Close();
                               };
        // Both buttons stay hidden and sit Gap pixels in from the bottom-right corner, with Submit
        // to the left of Cancel. For a 1920 by 1040 area and 75-pixel widths, Cancel lands at Left
        // 1835 and Submit at 1750, both at Top 1007 given Cancel's 23-pixel height.
        mCancelButton.Visible = false;
        mCancelButton.Left = Width - mCancelButton.Width - Gap;
        mCancelButton.Top = Height - mCancelButton.Height - Gap;

        mSubmitButton.Visible = false;
        mSubmitButton.Left = mCancelButton.Left - mSubmitButton.Width - Gap;
        mSubmitButton.Top = mCancelButton.Top;
      }
      catch(Exception ee)
      {
        // Failures are only logged, so the form can still open without the sizing or button
        // placement.
        m_Logger.Error("Ctor failed", ee);
      }
    }

    /// <summary>
    /// Rectangle in overlay client coordinates; it is empty after Escape or Cancel, or when nothing
    /// was drawn.
    /// </summary>
    public Rectangle Selection
    {
      get
      {
        return mSelection;
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);

      // Escape empties the selection before closing, while Return keeps whatever was drawn.
      if (e.KeyCode == Keys.Escape) 
      {
        mSelection = Rectangle.Empty;
        Close();
        return;
      }
       
      if (e.KeyCode == Keys.Return) 
      {
        Close();
        return;
      }
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
      base.OnMouseDown(e);

      // mCursorPosition stays Outside until the pointer hovers over a non-empty selection, so the
      // first press always starts a new rectangle anchored at the press point.
      if (mCursorPosition == CursorPosition.Outside)
      {
        if (!mSelecting)
        {
          mSelecting = true;
          mSelectionOrigin.X = e.X;
          mSelectionOrigin.Y = e.Y;
          mSelection.Location = mSelectionOrigin;
          mSelection.Size = Size.Empty;
        }
      }
      else
      {
        // A press on or near the rectangle records how far the press is from its top-left corner.
        // A press at (130, 70) on a rectangle at (100, 50) stores offset (30, 20), so a move keeps
        // that grip.
        if (!mResizing)
        {
          mResizing = true;
          mSelectionOrigin.X = e.X;
          mSelectionOrigin.Y = e.Y;
          mSelectionOffset.X = e.X - mSelection.X;
          mSelectionOffset.Y = e.Y - mSelection.Y;
        }
      }
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
      base.OnMouseUp(e);
      if (mSelecting)
        mSelecting = false;
      if (mResizing)
        mResizing = false;

      // Releasing any button ends the current drag and closes the overlay, so the rectangle at
      // release is the result.
      Close();
    }

    protected override void OnMouseMove(MouseEventArgs e)
    {
      base.OnMouseMove(e);
      if (mSelecting)
      {
        // Width and height stay non-negative because the corner moves to the pointer when the
        // pointer is left of or above the anchor. Anchor (200, 100) and pointer (150, 180) give X
        // 150, Width 50, Y 100 and Height 80.
        if (e.X > mSelectionOrigin.X)
        {
          mSelection.X = mSelectionOrigin.X;
          mSelection.Width = e.X - mSelectionOrigin.X;
        }
        else
        {
          mSelection.X = e.X;
          mSelection.Width = mSelectionOrigin.X - e.X;
        }
        if (e.Y > mSelectionOrigin.Y)
        {
          mSelection.Y = mSelectionOrigin.Y;
          mSelection.Height = e.Y - mSelectionOrigin.Y;
        }
        else
        {
          mSelection.Y = e.Y;
          mSelection.Height = mSelectionOrigin.Y - e.Y;
        }
        Invalidate();
        return;
      }

      // With no drag active, moving over a non-empty selection only reclassifies the pointer and
      // sets the cursor shape for the next press.
      if (!mSelection.IsEmpty)
      {
        if (mResizing)
        {
          switch (mCursorPosition)
          {
            case CursorPosition.Inside:
              // A move keeps the grip offset and is clamped to the overlay. A 300-wide rectangle
              // pushed to X 1700 on a 1920-wide overlay has Right 2000, so X is pulled back to
              // 1620.
              mSelection.X = Math.Max(0, e.X - mSelectionOffset.X);
              if (mSelection.Right > Width)
                mSelection.X = Width - mSelection.Width;
              mSelection.Y = Math.Max(0, e.Y - mSelectionOffset.Y);
              if (mSelection.Bottom > Height)
                mSelection.Y = Height - mSelection.Height;
              break;
            case CursorPosition.Left:
              // Each edge moves only while the pointer stays on its side of the opposite edge, and
              // crossing it reclassifies instead. With X 100, Right 400 and the pointer at 80,
              // Width becomes 320 and X becomes 80, leaving Right at 400.
              if (e.X < mSelection.Right)
              {
                mSelection.Width -= e.X - mSelection.X;
                mSelection.X = e.X;
              }
              else
              {
                updateCursorPosition(e.X, e.Y);
              }
              break;
            case CursorPosition.Right:
              if (e.X > mSelection.Left)
                mSelection.Width = e.X - mSelection.X;
              else
              {
                updateCursorPosition(e.X, e.Y);
              }
              break;
            case CursorPosition.Top:
              if (e.Y < mSelection.Bottom)
              {
                mSelection.Height -= e.Y - mSelection.Y;
                mSelection.Y = e.Y;
              }
              else
              {
                updateCursorPosition(e.X, e.Y);
              }
              break;
            case CursorPosition.Bottom:
              if (e.Y > mSelection.Top)
                mSelection.Height = e.Y - mSelection.Y;
              else
              {
                updateCursorPosition(e.X, e.Y);
              }
              break;
            // Corners combine the two edge rules and need both coordinates to stay short of the
            // opposite edges.
            case CursorPosition.LeftTop:
              if (e.X < mSelection.Right && e.Y < mSelection.Bottom)
              {
                mSelection.Width += mSelection.X - e.X;
                mSelection.X = e.X;
                mSelection.Height += mSelection.Y - e.Y;
                mSelection.Y = e.Y;
              }
              else
              {
                updateCursorPosition(e.X, e.Y);
              }
              break;
            case CursorPosition.LeftBottom:
              if (e.X < mSelection.Right && e.Y > mSelection.Top)
              {
                mSelection.Width += mSelection.X - e.X;
                mSelection.X = e.X;
                mSelection.Height = e.Y - mSelection.Y;
              }
              else
              {
                updateCursorPosition(e.X, e.Y);
              }
              break;
            case CursorPosition.RightTop:
              if (e.X > mSelection.Left && e.Y < mSelection.Bottom)
              {
                mSelection.Width = e.X - mSelection.X;
                mSelection.Height += mSelection.Y - e.Y;
                mSelection.Y = e.Y;
              }
              else
              {
                updateCursorPosition(e.X, e.Y);
              }
              break;
            case CursorPosition.RightBottom:
              if (e.X > mSelection.Left && e.Y > mSelection.Top)
              {
                mSelection.Width = e.X - mSelection.X;
                mSelection.Height = e.Y - mSelection.Y;
              }
              else
              {
                updateCursorPosition(e.X, e.Y);
              }
              break;
            default:
              break;
          }
          Invalidate();
        }
        else
        {
          updateCursorPosition(e.X, e.Y);
        }
      }
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // Filling with white, the form's TransparencyKey, makes the selected area see-through so the
      // screen beneath shows undimmed; an empty rectangle draws nothing.
      e.Graphics.FillRectangle(Brushes.White, mSelection);
    }

    /// <summary>
    /// Classifies the point against the selection with a tolerance of Gap pixels on each side of
    /// every edge, stores the result in mCursorPosition and sets a matching cursor. With Left 100,
    /// Right 400 and Gap 10, x 95 hits the left band, 405 the right band, 250 is inside and 85 is
    /// outside.
    /// </summary>
    private void updateCursorPosition(int x, int y)
    {
      bool hitLeft = false;
      bool hitRight = false;
      bool hitTop = false;
      bool hitBottom = false;
      bool isInsideX = false;
      bool isOutsideX = false;
      bool isInsideY = false;
      bool isOutsideY = false;

      if (x < mSelection.Left - Gap || x > mSelection.Right + Gap)
        isOutsideX = true;
      else
      {
        // Left is tested before Right, so where both bands match on a rectangle no wider than
        // twice Gap, the left band wins; Top wins over Bottom the same way.
        if (Math.Abs(x - mSelection.Left) <= Gap)
          hitLeft = true;
        else if (Math.Abs(x - mSelection.Right) <= Gap)
          hitRight = true;
        else
          isInsideX = true;
      }

      // The y test runs only when x is within reach, because an outside x already decides the
      // result.
      if (!isOutsideX)
      {
        if (y < mSelection.Top - Gap || y > mSelection.Bottom + Gap)
          isOutsideY = true;
        else
        {
          if (Math.Abs(y - mSelection.Top) <= Gap)
            hitTop = true;
          else if (Math.Abs(y - mSelection.Bottom) <= Gap)
            hitBottom = true;
          else
            isInsideY = true;
        }
      }

      if (isOutsideX || isOutsideY)
      {
        mCursorPosition = CursorPosition.Outside;
        Cursor = Cursors.Cross;
        return;
      }

      if (isInsideX && isInsideY)
      {
        mCursorPosition = CursorPosition.Inside;
        Cursor = Cursors.SizeAll;
        return;
      }

      // On a side band, y chooses between the side itself and a corner. A y that is neither inside
      // nor on the top band must be on the bottom band, since an outside y has already returned.
      if (hitLeft || hitRight)
      {
        if (isInsideY)
        {
          mCursorPosition = (hitLeft ? CursorPosition.Left : CursorPosition.Right);
          Cursor = Cursors.SizeWE;
          return;
        }
        if (hitTop)
        {
          mCursorPosition = (hitLeft ? CursorPosition.LeftTop : CursorPosition.RightTop);
          Cursor = (hitLeft ? Cursors.SizeNWSE : Cursors.SizeNESW);
          return;
        }
        else
        {
          mCursorPosition = (hitLeft ? CursorPosition.LeftBottom : CursorPosition.RightBottom);
          Cursor = (hitLeft ? Cursors.SizeNESW : Cursors.SizeNWSE);
          return;
        }
      }

      // Reached with a top or bottom band and x between the side bands, giving a plain vertical
      // resize.
      if (hitTop || hitBottom)
      {
        if (isInsideX)
        {
          mCursorPosition = (hitTop ? CursorPosition.Top : CursorPosition.Bottom);
          Cursor = Cursors.SizeNS;
          return;
        }

        if (hitLeft)
        {
          mCursorPosition = (hitTop ? CursorPosition.LeftTop : CursorPosition.LeftBottom);
          Cursor = (hitTop ? Cursors.SizeNWSE : Cursors.SizeNESW);
          return;
        }
        else
        {
          mCursorPosition = (hitTop ? CursorPosition.RightTop : CursorPosition.RightBottom);
          Cursor = (hitLeft ? Cursors.SizeNESW : Cursors.SizeNWSE);
          return;
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      this.mSubmitButton = new System.Windows.Forms.Button();
      this.mCancelButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // mSubmitButton
      // 
      this.mSubmitButton.AutoSize = true;
      this.mSubmitButton.BackColor = System.Drawing.Color.White;
      this.mSubmitButton.FlatAppearance.BorderSize = 2;
      this.mSubmitButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.mSubmitButton.Font = new System.Drawing.Font("Arial Black", 9F,
                                                        System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point,
                                                        ((byte) (0)));
      this.mSubmitButton.ForeColor = System.Drawing.Color.Maroon;
      this.mSubmitButton.Location = new System.Drawing.Point(104, 227);
      this.mSubmitButton.Name = "mSubmitButton";
      this.mSubmitButton.Size = new System.Drawing.Size(75, 31);
      this.mSubmitButton.TabIndex = 0;
      this.mSubmitButton.Text = "Submit";
      this.mSubmitButton.UseVisualStyleBackColor = false;
      // 
      // mCancelButton
      // 
      this.mCancelButton.BackColor = System.Drawing.Color.White;
      this.mCancelButton.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.mCancelButton.Location = new System.Drawing.Point(185, 227);
      this.mCancelButton.Name = "mCancelButton";
      this.mCancelButton.Size = new System.Drawing.Size(75, 23);
      this.mCancelButton.TabIndex = 1;
      this.mCancelButton.Text = "Cancel";
      this.mCancelButton.UseVisualStyleBackColor = false;
      // 
      // ScreenShotForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.Black;
      this.ClientSize = new System.Drawing.Size(297, 262);
      this.ControlBox = false;
      this.Controls.Add(this.mCancelButton);
      this.Controls.Add(this.mSubmitButton);
      this.Cursor = System.Windows.Forms.Cursors.Cross;
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
      this.Name = "ScreenShotForm";
      this.Opacity = 0.4D;
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
      this.Text = "ScreenShotForm";
      this.TransparencyKey = System.Drawing.Color.White;
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    /// <summary>
    /// Press point stored on mouse down; it anchors the rubber band while selecting.
    /// </summary>
    private Point mSelectionOrigin;
    /// <summary>
    /// Distance from the selection's top-left corner to the press point, used only by the Inside
    /// move case.
    /// </summary>
    private Point mSelectionOffset;
    private Rectangle mSelection = Rectangle.Empty;
    private CursorPosition mCursorPosition = CursorPosition.Outside;
    /// <summary>
    /// Pixel tolerance on each side of an edge for hit-testing, also used as the buttons' margin
    /// from the screen corner.
    /// </summary>
    private const int Gap = 10;
    /// <summary>
    /// OnMouseDown sets one of these flags according to mCursorPosition, and OnMouseUp clears both.
    /// </summary>
    private bool mSelecting = false;
    private bool mResizing = false;
    
    /// <summary>
    /// Hover classes produced by updateCursorPosition; the edge and corner values decide which
    /// sides OnMouseMove changes during a resize.
    /// </summary>
    private enum CursorPosition
    {
      Inside,
      Outside,
      Left,
      Right,
      Top,
      Bottom,
      LeftTop,
      LeftBottom,
      RightTop,
      RightBottom
    };
  }
}
