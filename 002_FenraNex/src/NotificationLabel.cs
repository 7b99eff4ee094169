/*
 * Renders a small inline markup inside a Label. Data is split into space-separated words; within
 * each word, \b and \b0 turn bold on and off, \r starts a new line, and \i followed by digits and
 * an optional '+' inserts a picture fetched through Context. Parsing builds a list of text and
 * image spans, which are measured, wrapped to the control's Width and aligned on a shared baseline
 * per line, and the total sets the control's Height. Hovering over a picture for one timer
 * interval asks Context to show it at the cursor, and leaving the picture hides it again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace FenraNex
{
   public class NotificationLabel : Label
   {
      //--------       
      public NotificationLabel()
      {
         // Construction on a thread named anything other than MainGUI throws; unnamed threads pass
         // the check.
         if ((string.IsNullOrEmpty(System.Threading.Thread.CurrentThread.Name) == false) &&
          (System.Threading.Thread.CurrentThread.Name != "MainGUI")) 
            throw new Exception("Not a GUI thread !");
         // A clone of the typographic format, with trailing spaces measured, is handed to every
         // span's Measure and Draw.
         m_StringFormat  = (StringFormat)StringFormat.GenericTypographic.Clone();
         m_StringFormat.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;
         Context = null;                                           
         // The hover timer stays disabled until OnMouseMove finds a new picture under the cursor.
         // Its 200 ms interval is the delay before the picture is shown.
         m_Timer = new Timer();
         m_Timer.Tick += new EventHandler(onTimerHover);
         m_Timer.Interval = 200;
         m_Timer.Enabled = false;
      }
      //--------       
      public string Data
      {
         get { return m_Data; }
         set 
         {
            m_Data = value;
            // Non-empty data is laid out at once with a Graphics created for the control, which
            // also updates Height. Empty or null data drops the spans, so only the white
            // background is painted.
            if (!string.IsNullOrEmpty(m_Data))
            {
               using (Graphics grp = CreateGraphics())
               {
                  parseData(grp);
               }
            }
            else
            {
               m_Spans = null;
               m_DataParsed = false;
            }
         }
      }

      //--------       
      public ServiceContext Context
      {
         // Picture lookup during parsing and picture display on hover both go through this, so it
         // must be set before Data contains \i codes or the pointer rests on a picture.
         get;
         set;
      }
      //--------       
      #region Overrides
      protected override void OnPaint(PaintEventArgs e)
      {
         try
         {
            // This handles data that was never parsed, using the paint Graphics for layout.
            // base.OnPaint is not called, so the Label's own Text is not drawn, only the spans on
            // a white background.
            if (!m_DataParsed && !string.IsNullOrEmpty(m_Data))
            {
               parseData(e.Graphics);
            }
            e.Graphics.Clear(Color.White);
            if (m_Spans != null)
            {
               m_Spans.ForEach(span =>
               {
                  span.Draw(e.Graphics, m_StringFormat);
               });
            }
         }
         catch (Exception x)
         {
            m_Logger.Error("OnPaint() failed", x);
         }
      }

      //--------       
      protected override void OnMouseMove(MouseEventArgs e)
      {
         try
         {
            base.OnMouseMove(e);
            int x = e.X;
            int y = e.Y;

            // Find first Image span containing cursor position (no overlap is expected)
            ImageSpan imageSpan = m_Spans == null ? null : 
               (ImageSpan)(m_Spans.FirstOrDefault(span => (span is ImageSpan) && span.ContainsPoint(x, y)));

            // Spans are laid out left to right without overlap, so the first match is the only
            // one. A new picture id restarts the countdown. Staying over the same picture leaves
            // the timer alone, and any point outside a picture hides whatever is shown.
            if (imageSpan != null)
            {
               if (imageSpan.Id != m_HoveredImageId)
               {
                  m_HoveredImageId = imageSpan.Id;
                  m_Timer.Start();
               }
            }
            else
            {
               hidePicture();
            }
         }
         catch (Exception x)
         {
            m_Logger.Error("OnMouseMove() failed", x);
         }
      }

      //--------       
      protected override void OnMouseLeave(EventArgs e)
      {
         try
         {
            base.OnMouseLeave(e);
            hidePicture();
         }
         catch (Exception x)
         {
            m_Logger.Error("OnMouseLeave() failed", x);
         }

      }
      #endregion

      #region Private
      //--------       
      private void hidePicture()
      {
         try
         {
            // This only acts while a picture id is tracked, so moving over plain text does not
            // call Context.HidePicture again and again.
            if (m_HoveredImageId != null)
            {
               m_HoveredImageId = null;
               m_Timer.Stop();
               Context.HidePicture();
            }
         }
         catch (Exception x)
         {
            m_Logger.Error("hidePicture() failed", x);
         }
      }

      //--------       
      private void onTimerHover( object sender, EventArgs e)
      {
         try
         {
            // Image displaying always occurs after timer stop.
            if (m_HoveredImageId != null)
            {
               // The timer is stopped before showing, so one hover shows the picture once.
               // m_HoveredImageId stays set so hidePicture can hide it later. Cursor.Position
               // gives screen coordinates.
               m_Timer.Stop();
               Context.ShowPicture(Cursor.Position.X, Cursor.Position.Y, m_HoveredImageId, this);
            }
         }
         catch (Exception x)
         {
            m_Logger.Error("onTimerHover() failed", x);
         }
      }

      //--------       
      private void parseData(Graphics grp)
      {
         try
         {
            m_Spans = new List<Span>();
            // Splitting on spaces drops the spaces themselves, and each span's Width already
            // includes the gap after it. The font is passed by ref, so bold set in one word
            // carries into later words until \b0.
            string[] parts = Data.Split(' ');

            System.Drawing.Font font = Font;

            foreach (string part in parts)
            {
               if (part.Length > 0)
               {
                  parseString(part, ref font);
               }
            }

            m_Spans.ForEach(span =>
            {
               span.Measure(grp, m_StringFormat);
            });

            // Splitting in lines.
            List<List<Span>> lines = new List<List<Span>>();
            List<Span> span_list = new List<Span>();
            lines.Add(span_list);
            // Every line starts 2 pixels in from the left edge.
            int x = 2;

            foreach (Span span in m_Spans)
            {


               if (span.NewLine)
               {
                  span_list = new List<Span>();
                  lines.Add(span_list);
                  x = 2;
               }
               else if (x + span.ContentSize.Width + 3 > Width)
               {
                  // A span wraps when its content plus 3 pixels would pass Width; for example,
                  // Width 284, x 250 and a 40-pixel word give 293 > 284. A span that starts a line
                  // and is still too wide gets a fresh line anyway, leaving an empty list behind,
                  // and those lists are skipped below.
                  span_list = new List<Span>();
                  lines.Add(span_list);
                  x = 2;
               }
               span_list.Add(span);
               span.Position.X = x;
               // x advances by Width rather than ContentSize.Width, so the trailing space or
               // picture margin separates spans.
               x += span.Width;
            }

            int y = 0;

            foreach (List<Span> span_list2 in lines)
            {
               if (span_list2.Count == 0)
               {
                  continue;
               }

               // Each line aligns on the largest ascent among its spans. A picture's
               // BaselineOffset equals its full height, so pictures sit on the baseline.
               int maxBaselineOffset = span_list2.Max(span => span.BaselineOffset);

               if (span_list2.Exists(span => span is ImageSpan))
               {
                  int maxTextSpanHeight = span_list2.Max(span => (span is TextSpan) ? span.ContentSize.Height : 0);

                  if (maxTextSpanHeight > 0)
                  { // If picture + text, align text spans on picture and picture on base line.
                     foreach (Span span in span_list2)
                     {
                        if (span is TextSpan)
                        {
                           // With a picture and text on the same line, each text span's bottom
                           // lands at the midpoint of the deepest baseline and the tallest text
                           // height. For example, a 30-pixel picture with 15-pixel text gives (30
                           // + 15) / 2 + 0.5 = 23 after truncation, so the text top is at y + 8.
                           span.Position.Y = y + (int)((((float)maxBaselineOffset) + maxTextSpanHeight) / 2 + 0.5F) - span.ContentSize.Height;
                        }
                        else
                        {
                           // A picture moves down by half its distance from the largest ascent: a
                           // 20-pixel picture beside a 30-pixel one gets (30 - 20) / 2 + 0.5,
                           // which truncates to 5.
                           span.Position.Y = y + (int)((((float)maxBaselineOffset) - span.BaselineOffset) / 2 + 0.5F);
                        }
                     }
                  }
                  else // If just a picture, align it on base line.
                  {
                     span_list2.ForEach(span => { span.Position.Y = y + maxBaselineOffset - span.BaselineOffset; });
                  }
               }
               else // Align all spans on base line.
               {
                  span_list2.ForEach(span => { span.Position.Y = y + maxBaselineOffset - span.BaselineOffset; });
               }
               // Line height comes from the tallest span's Height, so a font's line spacing
               // counts, not just its drawn extent.
               y += span_list2.Max(span => span.Height) + 1; // add 1 pixel padding at bottom
            }
            // The control resizes to fit the layout, and the flag stops OnPaint from parsing again
            // until Data changes.
            this.Height = y;
            m_DataParsed = true;
         }
         catch (Exception x)
         {
            m_Logger.Error("parseData() failed", x);
         }
      }

      //--------       
      private void parseString( string data, ref System.Drawing.Font currentFont)
      {
         try
         {
            System.Text.StringBuilder sb = new StringBuilder();
            bool newLine = false;
            int index = 0;
            System.Drawing.Font boldFont = null;
            while (index < data.Length)
            {
               int start = data.IndexOf('\\', index);

               // A backslash with fewer than two characters after it ends code handling. For
               // example, the word "x\b" (length 3, backslash at 1) is kept whole as text by the
               // remainder step below.
               if (start == -1 || data.Length <= start + 2)
               {
                  break;
               }

               if (start > index)
               {
                  m_Spans.Add(new TextSpan() { Text = data.Substring(index, start - index), Font = currentFont, TextColor = ForeColor, NewLine = newLine });
                  newLine = false;
               }

               // index now points at the code letter. A letter that matches no code is left in
               // place, so the backslash is dropped and the letter begins the next text.
               index = start + 1;

               if (data[index] == 'b')
               {
                  if ((data.Length > index + 1) && (data[index + 1] == '0'))
                  { // Is it \b0 ?
                     currentFont = Font;
                     index += 2;
                     continue;
                  }
                  else
                  { // Else this is \b
                     if (boldFont == null)
                     {
                        // The bold font is created at most once per word and reused by later \b
                        // codes in that word.
                        boldFont = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold);
                     }
                     currentFont = boldFont;
                     index++;
                     continue;
                  }
               }
               else if (data[index] == 'i')
               { // Is it \i<pict id>  ?
                  sb.Clear();
                  index++;
                  // Get digits
                  while ((index < data.Length) && char.IsDigit(data, index))
                  {
                     sb.Append(data, index, 1);
                     index++;
                  }
                  // Check whether id is followed by '+'.

                  if ((index < data.Length) && (data[index] == '+'))
                  {
                     // The '+' stays part of the id passed to the image provider, so 12 and 12+
                     // are looked up as different pictures.
                     sb.Append('+');
                     index++;
                  }

                  string pictId = sb.ToString();

                  // \i without digits, or an id the provider does not resolve, adds nothing, and
                  // any pending line break waits for the next span.
                  if (pictId.Length > 0)
                  {
                     Image image = Context.GetUserImagesProvider().GetPicture(pictId);

                     if (image != null)
                     {
                        m_Spans.Add(new ImageSpan() { Id = pictId, Image = image, NewLine = newLine });
                        newLine = false;
                     }
                  }
                  continue;
               }
               else if (data[index] == 'r')
               { // Is it \r ? (new line)
                  index++;
                  // The break is stored and applied to the next span created in this word. newLine
                  // is local to the word, so it is lost if no span follows.
                  newLine = true;
                  continue;
               }
            }

            // After the last code, the rest of the word minus trailing whitespace becomes one text
            // span in the current font.
            string r = data.Substring(index).TrimEnd();
            // Adding remaining characters after last \<code>.
            if (r.Length > 0)
            {
               m_Spans.Add(new TextSpan() { Text = r, Font = currentFont, TextColor = ForeColor, NewLine = newLine });
            }
         }
         catch (Exception x)
         {
            m_Logger.Error("parseString() failed.", x);
         }
      }
      #endregion

      #region Implementation
      //--------       
      private abstract class Span
      {
         //--------       
         public abstract void Measure(System.Drawing.Graphics grp, StringFormat format);
         public abstract void Draw(Graphics grp, StringFormat format);

         //--------       
         public bool ContainsPoint( int x, int y)
         {
            // Bounds are inclusive and use Width, so the gap after a span also counts as inside
            // it.
            return (x >= Position.X)
              && (x <= (Position.X + Width))
              && (y >= Position.Y)
              && (y <= (Position.Y + Height));
         }

         /// <summary>
         /// Measure sets these. Width is the content width plus the trailing gap, Height is used
         /// when stacking lines, and BaselineOffset is the distance from the span's top to its
         /// baseline.
         /// </summary>
         public int Width;
         public int Height;
         public int BaselineOffset;
         /// <summary>
         /// This flag means a \r came before the span, and parseData starts a new line before
         /// placing it.
         /// </summary>
         public bool NewLine;
         public Point Position = Point.Empty;
         public Size ContentSize = Size.Empty;
      }

      //--------       
      private class TextSpan : Span
      {
         private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(TextSpan));

         public override void Measure( System.Drawing.Graphics grp, StringFormat format)
         {
            try
            {
               if (Text.Length > 0)
               {
                  // Empty text leaves ContentSize empty but still gets a baseline, a height and a
                  // trailing space.
                  ContentSize = measureText(grp, Text, format);
               }

               int requiredSpaceWidth = measureText(grp, " ", format).Width;
               // The font's design-unit ascent is converted to pixels as points × ascent × DpiY /
               // (em height × 72), then rounded. For example, a 9 pt font with ascent 1825 of 2048
               // units at 96 dpi gives 10.69 + 0.5, which truncates to 11.
               BaselineOffset = (int)((Font.SizeInPoints * Font.FontFamily.GetCellAscent(Font.Style) * grp.DpiY) / (Font.FontFamily.GetEmHeight(Font.Style) * 72.0F) + 0.5F);
               // The same conversion using line spacing gives the height used when lines are
               // stacked.
               Height = (int)((Font.SizeInPoints * Font.FontFamily.GetLineSpacing(Font.Style) * grp.DpiY) / (Font.FontFamily.GetEmHeight(Font.Style) * 72.0F) + 0.5F);
               Width = ContentSize.Width + requiredSpaceWidth;
            }
            catch (Exception x)
            {
               m_Logger.Error("Measure() failed", x);
            }
         }

         //--------       
         public override void Draw(System.Drawing.Graphics grp, StringFormat format)
         {
            try
            {
               using (SolidBrush b = new SolidBrush(TextColor))
               {
                  grp.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                  // Text is drawn with GDI TextRenderer at Position, matching the TextRenderer
                  // measurement in measureText.
                  TextRenderer.DrawText(grp, Text, Font, Position, TextColor);
               }
            }
            catch (Exception x)
            {
               m_Logger.Error("Draw() failed", x);
            }
         }

         //--------       
         private Size measureText(System.Drawing.Graphics grp, string text, StringFormat format)
         {
            try
            {
               // An unbounded proposed size with NoPadding yields the text's own extent on a
               // single line.
               Size size = new Size(Int32.MaxValue, Int32.MaxValue);
               Size s;

               {
                  TextFormatFlags flags = TextFormatFlags.NoPadding;
                  grp.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                  s = TextRenderer.MeasureText(grp, text, Font, size, flags);
               }

               return s;
            }
            catch (Exception x)
            {
               m_Logger.Error("measureText() failed", x);
            }
            // A failed measurement returns an empty size, and the caller stores it.
            return Size.Empty;
         }


         public Color TextColor = Color.Black;

         public System.Drawing.Font Font;
         public string Text;
      }

      //--------       
      private class ImageSpan : Span
      {
         private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(TextSpan));
         public Image Image;
         public string Id;

         public override void Measure( System.Drawing.Graphics grp, StringFormat format)
         {
            try
            {
               if (Image != null)
               {
                  int maxDim = Math.Max(Image.Width, Image.Height);

                  // Pictures whose larger side exceeds 30 pixels are scaled so that side is 30
                  // pixels at 96 dpi, then scaled by the display DPI. A 60×40 picture becomes
                  // 30×20 at 96 dpi; at 120 dpi the scale is 0.625 and it becomes 38×25. Smaller
                  // pictures keep their pixel size at any DPI.
                  if (maxDim > cMaxInlinePictureDim)
                  {
                     float scale = ((((float)cMaxInlinePictureDim) * grp.DpiY) / (((float)maxDim) * 96.0F));
                     ContentSize = new Size((int)((Image.Width * scale) + 0.5F), (int)((Image.Height * scale) + 0.5F));
                  }
                  else
                  {
                     ContentSize = Image.Size;
                  }
                  // The picture's bottom edge is its baseline, and 4 pixels separate it from the
                  // next span. A null Image leaves every size at zero.
                  Height = BaselineOffset = ContentSize.Height;
                  Width = ContentSize.Width + 4;
               }
            }
            catch (Exception x)
            {
               m_Logger.Error("Measure() failed", x);
            }
         }

         //--------       
         public override void Draw(System.Drawing.Graphics grp, StringFormat format)
         {
            try
            {
               if (Image != null)
               {
                  grp.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                  // The whole source image is stretched into ContentSize at Position.
                  grp.DrawImage(Image, new Rectangle(Position, ContentSize), 0, 0, Image.Width, Image.Height, GraphicsUnit.Pixel);
               }
            }
            catch (Exception x)
            {
               m_Logger.Error("Draw() failed", x);
            }
         }
      }
      #endregion

      private bool                  m_DataParsed = false;
      private List<Span>            m_Spans = null;
      private StringFormat          m_StringFormat;
      private string                m_Data;
      private const int             cMaxInlinePictureDim = 30;
      private System.Windows.Forms.Timer m_Timer = null;

      /// <summary>
      /// This holds the id of the picture under the cursor, or null when there is none. It is set
      /// on entering a picture, before the picture is shown.
      /// </summary>
      private string m_HoveredImageId = null;

      private log4net.ILog          m_Logger = log4net.LogManager.GetLogger(typeof(NotificationLabel));
      public void OnClose()
      {
         // The floating picture is hidden only if Context reports this label as its owner, the
         // same instance passed to ShowPicture, so closing one label leaves another label's
         // picture alone.
         if (Context.GetPictureOwner() == this)
         {
            hidePicture();
         }
      }
   }
}
