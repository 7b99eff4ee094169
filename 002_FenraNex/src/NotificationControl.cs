/*
 * Shows one event notification as a Windows Forms card: an icon or user avatar, a rich-text
 * description with bold key parts and inline comment pictures, a timestamp, and an optional close
 * cross. The base class's Initialize calls initialize(), which builds the RTF text and picks the
 * icon; terminate() detaches from the shared user images provider. Embedded pictures are turned
 * into WMF bytes through GDI+ and hex-encoded into RTF, while avatars get soft rounded corners by
 * copying a drawn mask into their alpha channel. When the text box resizes to fit its content, the
 * date label and the control height follow. A click marks the notification processed, closes it
 * and opens a shipments page in the browser.
 */
using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;

namespace FenraNex
{
    /// <summary> Represents single notification UI. </summary>
    public class NotificationControl : NotificationControlBase
    {
        #region Private constants

        /// <summary>
        /// Mapping modes for GdipEmfToWmfBits; the conversion in getRtfImage passes MM_ANISOTROPIC.
        /// </summary>
        private const int MM_ISOTROPIC = 7;
        private const int MM_ANISOTROPIC = 8;
        #endregion      // Private constants

        #region Private enums

        /// <summary>
        /// Byte offsets of each channel inside one Format32bppArgb pixel, which GDI+ stores in
        /// memory in the order blue, green, red, alpha; the value is added to the scan pointer to
        /// reach that channel.
        /// </summary>
        private enum ChannelARGB
        {
            Blue = 0,
            Green = 1,
            Red = 2,
            Alpha = 3
        }

        /// <summary>
        /// Flags for GdipEmfToWmfBits; getRtfImage passes the default value.
        /// </summary>
        private enum EmfToWmfBitsFlags
        {
            EmfToWmfBitsFlagsDefault = 0x00000000,
            EmfToWmfBitsFlagsEmbedEmf = 0x00000001,
            EmfToWmfBitsFlagsIncludePlaceable = 0x00000002,
            EmfToWmfBitsFlagsNoXORClip = 0x00000004
        };
        #endregion      // Private enums

        #region Private fields

        /// <summary>
        /// User whose avatar is shown in the icon; set only on the avatar branches of initialize,
        /// and compared in onAvatarReady to pick out that user's image updates.
        /// </summary>
        private string m_UserId;
        /// <summary>
        /// Designer height of the description box, taken after InitializeComponent;
        /// onTextContentResized measures growth against it.
        /// </summary>
        private int m_InitialTextHeight;
        /// <summary>
        /// Designer top of the date label, the base to which the text growth offset is added.
        /// </summary>
        private int m_InitialDateTimeTop;
        #endregion      // Private fields

        #region Private controls

        private System.Windows.Forms.PictureBox m_IconPictureBox;
        private System.Windows.Forms.RichTextBox m_DescriptionLabel;
        private System.Windows.Forms.PictureBox m_CrossPictureBox;
        private System.Windows.Forms.Label m_DateTimeLabel;
        #endregion      // Private controls

        #region Imports

        /// <summary>
        /// Called twice in getRtfImage: with a null buffer it returns the size the WMF data needs,
        /// then with a buffer of that size it fills it.
        /// </summary>
        [DllImport("gdiplus.dll")]
        private static extern uint GdipEmfToWmfBits(IntPtr _hEmf, uint _bufferSize, byte[] _buffer,
            int _mappingMode, EmfToWmfBitsFlags _flags);

        /// <summary>
        /// Frees the enhanced metafile handle taken from Metafile.GetHenhmetafile once its bits are
        /// converted.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteEnhMetaFile(IntPtr _hEmf);
        #endregion      // Imports

        #region Constructors

        /// <summary> Constructor. </summary>
        public NotificationControl()
        {
            // The logger is set before InitializeComponent so later failures in initialize and the
            // image helpers can be logged.
            m_Logger = LogManager.GetLogger(typeof(NotificationControl));

            InitializeComponent();

            // Child controls take their own mouse events, so each one forwards clicks and entries
            // to the same handlers to make the whole card react as one.
            m_IconPictureBox.MouseClick += onControlMouseClick;
            m_IconPictureBox.MouseEnter += onControlMouseEnter;

            m_DescriptionLabel.MouseClick += onControlMouseClick;
            m_DescriptionLabel.MouseEnter += onControlMouseEnter;

            m_DateTimeLabel.MouseClick += onControlMouseClick;
            m_DateTimeLabel.MouseEnter += onControlMouseEnter;

            // The cross hides notifications instead of opening the notification.
            m_CrossPictureBox.MouseClick += onCrossMouseClick;
            m_CrossPictureBox.MouseEnter += onControlMouseEnter;

            // Captured after the designer layout so they hold the initial sizes before any content
            // resize.
            m_InitialTextHeight = m_DescriptionLabel.Height;
            m_InitialDateTimeTop = m_DateTimeLabel.Top;
        }
        #endregion      // Constructors

        #region Extenral methods

        /// <summary>
        /// Turn cross visibility on.
        /// </summary>
        public override void ShowCross()
        {
            // The cross is only shown for controls placed inside the notification form.
            if (m_IsFormContent && !m_CrossPictureBox.Visible)
            {
                m_CrossPictureBox.Visible = true;
            }           
        }

        /// <summary>
        /// Turn cross visibility off.
        /// </summary>
        public override void HideCross()
        {
            if (m_IsFormContent && m_CrossPictureBox.Visible)
            {
                m_CrossPictureBox.Visible = false;
            }            
        }
        #endregion      // Extenral methods

        #region Protected methods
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
                // Moving onto a child control raises MouseLeave on this control, so the mouse-out
                // is emitted only when the cursor has really left the client area.
                if (!ClientRectangle.Contains(PointToClient(Cursor.Position)))
                {
                    (Context as ServiceContext).EmitMouseOut(this);
                }
            }           
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Clicking the bare card behaves like clicking any child.
            processMouseClick();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // Call base OnPaint to allow painting of controls
            base.OnPaint(e);
            // Make this control transparent
            e.Graphics.FillRectangle(Brushes.Transparent, ClientRectangle);
        }

        /// <summary> Populate UI with event notification. </summary>
        protected override void initialize()
        {
            try
            {
                // Any failure below, such as a non-Notification instance or a null description, is
                // caught and logged, and the label keeps its previous content.
                var notification = Notification as Notification;

                // Uses the default DateTime format of the current culture.
                m_DateTimeLabel.Text = notification.Timestamp.ToString();

                // Make key parts bold for descriptions like 'is now checked-in', 'is not paid',etc.
                var resources = new System.ComponentModel.ComponentResourceManager(typeof(NotificationControl));

                // The lower-case copy is used only to choose a rule; the escaped copy is what goes
                // into the RTF.
                var descriptionLower = notification.Description.ToLower();
                var descriptionString = escapeRtf(notification.Description);

                // Apply rule
                if (descriptionLower.StartsWith("shipment of") ||
                    descriptionLower.StartsWith("a shipment"))
                {
                    // Bolds everything from after "is now" to the end, e.g. "Shipment of 5 boxes
                    // is now checked-in" wraps "checked-in" in \b and \b0.
                    descriptionString = Regex.Replace(descriptionString, @"\b(is now\s+)(.*$)",
                        "$1\\b $2\\b0 ");
                }
                else if (descriptionLower.StartsWith("you received"))
                {
                    // Bolds a currency amount after "totalling" or "for": in "You received order
                    // for $ 12.50" the match "$ 12.50" becomes "\b $ 12.50\b0 ", and "for" is kept
                    // with a single space.
                    descriptionString = Regex.Replace(descriptionString, @"\b(totalling|for)\s+(\p{Sc}\s*\d*[.,]*\d*\s*\p{Sc}*)",
                        "$1 \\b $2\\b0 ");
                }
                else if (descriptionLower.StartsWith("today's sales"))
                {
                    descriptionString = Regex.Replace(descriptionString, @"\b(totalling|for)\s+(\p{Sc}\s*\d*[.,]*\d*\s*\p{Sc}*)",
                        "$1 \\b $2\\b0 ");
                }

                (Context as ServiceContext).GetUserImagesProvider().UserImageReady += onAvatarReady;

                // Without parsed verb info there is no icon and no comment, only the description.
                var info = notification.ParseVerb();
                if (info != null)
                {
                    switch (info.Code)
                    {
                        case FenraNex.Notification.NotificationCode.ShipmentStatusChange:
                            m_IconPictureBox.Image = ((global::System.Drawing.Image)(resources.GetObject("StatusIcon")));
                            break;
                        case FenraNex.Notification.NotificationCode.ShipmentOrder:
                            m_IconPictureBox.Image = ((global::System.Drawing.Image)(resources.GetObject("OrderIcon")));
                            break;
                        case FenraNex.Notification.NotificationCode.EndOfDaySystemCheck:
                            m_IconPictureBox.Image = ((global::System.Drawing.Image)(resources.GetObject("EndOfDayIcon")));
                            break;
                        case FenraNex.Notification.NotificationCode.ShipmentComment:
                            // Customer comments get a fixed icon; other comments show the author's
                            // avatar, so m_UserId is set only there.
                            if (descriptionLower.StartsWith("customer commented on"))
                            {
                                m_IconPictureBox.Image = ((global::System.Drawing.Image)(resources.GetObject("CustomerIcon")));
                            }
                            else
                            {
                                m_UserId = info.UserId;
                                m_IconPictureBox.Image = createAvatarImage();
                            }
                            break;
                        default:
                            // Every other code shows the avatar of the user in the verb info; if
                            // the avatar is not ready yet the icon stays empty until onAvatarReady
                            // rebuilds it.
                            m_UserId = info.UserId;
                            m_IconPictureBox.Image = createAvatarImage();
                            break;
                    }

                    if (!String.IsNullOrWhiteSpace(info.Comment))
                    {
                        // Replace images
                        var builder = new StringBuilder();
                        int start = 0;
                        Regex idPattern = new Regex(@"##(?<id>\d+)");
                        // Walks each "##<digits>" marker in the comment, copying the escaped text
                        // between markers and replacing each marker with an inline picture.
                        for (Match match = idPattern.Match(info.Comment); match != null && match.Success; match = match.NextMatch())
                        {
                            builder.Append(escapeRtf(info.Comment.Substring(start, match.Index - start)));
                            string id = match.Groups["id"].ToString();
                            // Skips the two '#' signs plus the digits; for "Look ##12 here" the
                            // match is at 5, id is "12", so start becomes 9 and the tail is "
                            // here".
                            start = match.Index + id.Length + 2;

                            // Pictures are shrunk to at most 35 pixels on the longer side and
                            // flattened to 24 bpp on a white background.
                            Image image = downsampleImage((Context as ServiceContext).GetUserImagesProvider().GetPicture(id),
                                35, PixelFormat.Format24bppRgb);
                            if (image != null)
                            {
                                float xDpi = 0, yDpi = 0;
                                // The screen DPI converts pixel sizes to the physical units RTF
                                // needs.
                                using (var graphics = CreateGraphics())
                                {
                                    xDpi = graphics.DpiX;
                                    yDpi = graphics.DpiY;
                                }

                                // http://www.biblioscape.com/rtf15_spec.htm#Heading110
                                /* \pict\wmetafile8 - Image needs to be specified in a metafile format (as opposed to bitmap formats)
                                 \picw - The width of the picture in hundredths of a millimeter. This number is the width that the thing is being converted to.
                                 \pich - The height of the picture in hundredths of a millimeter. This number is the height that the thing is being converted to.
                                 \picwgoal - Width of the picture in twips (twentieth of a point). This means the width of the picture as it will appear - the converter should have changed the width according to the size the picture is to be displayed in.
                                 \pichgoal - Height of the picture in twips (twentieth of a point). The height of the picture as it will appear.
                                 */

                                builder.Append(@"{\pict\wmetafile8\picw");
                                // Hundredths of a millimetre are inches times 2540: a 35 pixel
                                // wide picture at 96 DPI gives 35 / 96 * 2540 = 926.
                                builder.Append((int)(image.Width / xDpi * 2540f));
                                builder.Append(@"\pich");
                                builder.Append((int)(image.Height / yDpi * 2540f));
                                builder.Append(@"\picwgoal");
                                // Twips are inches times 1440: the same 35 pixels at 96 DPI give
                                // 525.
                                builder.Append((int)(image.Width / xDpi * 1440f));
                                builder.Append(@"\pichgoal");
                                builder.Append((int)(image.Height / yDpi * 1440f));
                                builder.Append(' ');
                                // The space above ends the control words before the hex picture
                                // data.
                                builder.Append(getRtfImage(image));
                                builder.Append("}");
                            }
                            else
                            {
                                // Simply ignore an image, but save an id part
                                builder.Append("##");
                                builder.Append(id);
                            }
                        }
                        // Adds the escaped text after the last marker, or the whole comment when
                        // there is none.
                        builder.Append(escapeRtf(info.Comment.Substring(start)));

                        // The comment follows the description after a colon, in its own bold RTF
                        // group.
                        descriptionString += ": {\\b " + builder.ToString() + "}";
                    }
                }
                // Wraps the built text in an RTF document header; setting Rtf replaces any
                // previous content and may raise ContentsResized.
                m_DescriptionLabel.Rtf = "{\\rtf1\\ansi \\trowd \\clvertalc " + descriptionString + "}";
            }
            catch (Exception exception)
            {
                m_Logger.Error("initialize() failed.", exception);
            }
        }

        /// <summary> Terminate notification instance. </summary>
        protected override void terminate()
        {
            // Removes the handler added in initialize so the provider stops calling into this
            // control.
            base.terminate();
            (Context as ServiceContext).GetUserImagesProvider().UserImageReady -= onAvatarReady;
        }
        #endregion      // Protected methods

        #region Private methods
        /// <summary>
        /// Backslashes are doubled first so that the backslashes added for braces are not doubled
        /// again; "a{b}\c" becomes "a\{b\}\\c". A null input throws.
        /// </summary>
        private static string escapeRtf(string _text)
        {
            return _text.Replace("\\", "\\\\").Replace("{", "\\{").Replace("}", "\\}");
        }

        // see KB311221 - Convert a Metafile Object to an Array of Bytes by Using Visual Basic .NET
        private string getRtfImage(Image _image)
        {
            // Declared outside the try so the finally block can release whatever was created
            // before a failure.
            StringBuilder builder = null;
            MemoryStream stream = null;
            Graphics gr = null;
            Metafile mf = null;

            try
            {
                builder = new StringBuilder();
                stream = new MemoryStream();
                // The screen device context gives the new metafile its reference resolution; it is
                // released as soon as the metafile exists.
                using (gr = CreateGraphics())
                {
                    IntPtr hdc = gr.GetHdc();
                    mf = new Metafile(stream, hdc);
                    gr.ReleaseHdc(hdc);
                }

                // Drawing the image into a Graphics on the metafile records it as an EMF.
                using (gr = Graphics.FromImage(mf))
                {
                    gr.DrawImage(_image, new Rectangle(0, 0, _image.Width, _image.Height));
                }

                // The EMF is converted to WMF because the picture is written into RTF as
                // \wmetafile8.
                IntPtr hEmf = mf.GetHenhmetafile();
                // calculate the size of buffer required
                uint bufferSize = GdipEmfToWmfBits(hEmf, 0, null, MM_ANISOTROPIC, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
                // create wmf bits buffer
                byte[] buffer = new byte[bufferSize];
                // convert emf to wmf and store in the buffer
                GdipEmfToWmfBits(hEmf, bufferSize, buffer, MM_ANISOTROPIC, EmfToWmfBitsFlags.EmfToWmfBitsFlagsDefault);
                DeleteEnhMetaFile(hEmf);
                // Each byte becomes two upper-case hex digits with no separator, e.g. 10 becomes
                // "0A".
                for (int i = 0; i < buffer.Length; ++i)
                {
                    // The RTF specification calls for following the hex value of each byte with a space. 
                    // It is not required, but is the cleanest way to generate.
                    builder.Append(string.Format("{0:X2}", buffer[i]));
                }

                return builder.ToString();
            }
            finally
            {
                // The Graphics was already disposed by its using block; disposing it again is
                // harmless.
                if (gr != null)
                {
                    gr.Dispose();
                }
                if (mf != null)
                {
                    mf.Dispose();
                }
                if (stream != null)
                {
                    stream.Close();
                }
            }
        }

        /// <summary>
        /// Builds a closed path of four edges joined by 90 degree corner arcs, each arc drawn in a
        /// radius-by-radius box; a zero radius gives a plain rectangle.
        /// </summary>
        private GraphicsPath createRoundRect(int x, int y, int width, int height, int radius)
        {
            GraphicsPath gp = new GraphicsPath();
            if (radius == 0)
            {
                gp.AddRectangle(new Rectangle(x, y, width, height));
            }
            else
            {
                gp.AddLine(x + radius, y, x + width - radius, y);
                gp.AddArc(x + width - radius, y, radius, radius, 270, 90);
                gp.AddLine(x + width, y + radius, x + width, y + height - radius);
                gp.AddArc(x + width - radius, y + height - radius, radius, radius, 0, 90);
                gp.AddLine(x + width - radius, y + height, x + radius, y + height);
                gp.AddArc(x, y + height - radius, radius, radius, 90, 90);
                gp.AddLine(x, y + height - radius, x, y + radius);
                gp.AddArc(x, y, radius, radius, 180, 90);
                gp.CloseFigure();
            }

            return gp;
        }

        // see https://forums.asp.net/t/2061295.aspx?C+draw+High+Quality+Rounded+Rectangles+with+Anti+aliasing	
        private Brush createFluffyBrush(GraphicsPath gp, float[] blendPositions, float[] blendFactors)
        {
            // Use PathGradientBrush to draw rectangle with rounded edges
            PathGradientBrush pthGrBrush = new PathGradientBrush(gp);

            // Set blending to give more weights to points near the centre to center color
            Blend blend = new Blend();
            // For a path gradient, blend position 0 is the path boundary and 1 the centre; with
            // positions {0, .05, 1} and factors {0, .99, 1} the colour rises from black to almost
            // white within the outer 5 percent, giving a soft edge.
            blend.Positions = blendPositions;
            blend.Factors = blendFactors;
            pthGrBrush.Blend = blend;

            // Set Centre Color
            pthGrBrush.CenterColor = Color.White;

            // Set outer color
            pthGrBrush.SurroundColors = new Color[] { Color.Black };

            return pthGrBrush;
        }
        
        // https://social.msdn.microsoft.com/Forums/vstudio/en-US/fe6bc243-04f5-4666-b6a8-23f995f1c678/how-to-play-with-bitmap-channels-faster-different-of-calculation-between-approachs?forum=vbgeneral
        private unsafe void transferOneARGBChannelFromOneBitmapToAnother(Bitmap source, Bitmap dest,
            ChannelARGB sourceChannel, ChannelARGB destChannel)
        {
            // The walk below assumes both bitmaps have the same pixel count.
            if (source.Size != dest.Size)
            {
                throw new ArgumentException();
            }

            Rectangle area = new Rectangle(Point.Empty, source.Size);
            // Both bitmaps are locked as 32 bpp ARGB, so each pixel is 4 bytes and rows have no
            // padding, which lets the loop step 4 bytes for width times height pixels.
            BitmapData sourceData = source.LockBits(area, ImageLockMode.ReadOnly,
                PixelFormat.Format32bppArgb);
            BitmapData destData = dest.LockBits(area, ImageLockMode.ReadWrite,
                PixelFormat.Format32bppArgb);
            byte* sourcePtr = (byte*)sourceData.Scan0.ToPointer();
            byte* destPtr = (byte*)destData.Scan0.ToPointer();
            // Moving each pointer by the channel offset makes every 4-byte step land on the same
            // channel of the next pixel.
            sourcePtr += (int)sourceChannel;
            destPtr += (int)destChannel;
            int count = area.Height * area.Width;
            while (count > 0)
            {
                *destPtr = *sourcePtr;
                sourcePtr += 4;
                destPtr += 4;
                --count;
            }

            // The bitmaps must be unlocked before they are drawn or disposed.
            source.UnlockBits(sourceData);
            dest.UnlockBits(destData);
        }

        private Image downsampleImage(Image image, int maxDim, PixelFormat format)
        {
            try
            {
                // Only images larger than maxDim on either side are shrunk; a maxDim of zero or
                // less returns the image unchanged.
                if (maxDim > 0 && System.Math.Max(image.Width, image.Height) > maxDim)
                {
                    // The smaller ratio keeps the aspect: a 70x35 image with maxDim 35 gives ratio
                    // 0.5 and a 35x18 bitmap, since 17.5 + 0.5 rounds to 18.
                    float ratio = System.Math.Min((float)maxDim / image.Width, (float)maxDim / image.Height);
                    Bitmap newImage = new Bitmap((int)(image.Width * ratio + 0.5f),
                        (int)(image.Height * ratio + 0.5f), format);

                    using (var graphics = Graphics.FromImage(newImage))
                    {
                        // Transparent formats keep a transparent background; others get white so
                        // transparent areas do not turn black.
                        if (format == PixelFormat.Format32bppArgb)
                        {
                            graphics.Clear(Color.Transparent);
                        }
                        else
                        {
                            graphics.Clear(Color.White);
                        }

                        graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;

                        graphics.DrawImage(image, new Rectangle(0, 0, newImage.Width, newImage.Height),
                            0, 0, image.Width, image.Height, GraphicsUnit.Pixel);
                    }
                    // A new bitmap is returned here, while the input is returned as it is when no
                    // shrink is needed; callers compare the result with the input to know which to
                    // dispose.
                    return newImage;
                }
                return image;
            }
            catch (Exception ex)
            {
                m_Logger.Error("downsampleImage() failed.", ex);
            }
            // Reached only after a failure, including a null image, so callers must handle null.
            return null;
        }

        /// <summary>
        /// Gets the avatar of m_UserId and gives it soft rounded corners; returns null when no
        /// avatar is available yet or on failure.
        /// </summary>
        private Image createAvatarImage()
        {
            // Create user avatar {

            try
            {
                // The provider's avatar is copied into a new bitmap so its alpha channel can be
                // changed without touching the original.
                var avatar = (Context as ServiceContext).GetUserImagesProvider().GetAvatar(m_UserId);
                if (avatar != null)
                {
                    // http://www.codeproject.com/Tips/462084/How-to-draw-rectangle-with-smooth-round-edges-High

                    //                                      (part 1)  (part 2)    (part 3)
                    // https://forums.asp.net/t/2061295.aspx?C+draw+High+Quality+Rounded+Rectangles+with+Anti+aliasing

                    Bitmap bmp = new Bitmap(avatar);

                    Rectangle newRect = new Rectangle(Point.Empty, bmp.Size);

                    using (Bitmap canvasImage = new Bitmap(newRect.Width, newRect.Height))
                    {
                        using (Graphics canvasGr = Graphics.FromImage(canvasImage))
                        {
                            // The corner radius is a quarter of the shorter side, e.g. 10 for a
                            // 40x40 avatar.
                            using (GraphicsPath roundRect = createRoundRect(newRect.X, newRect.Y, newRect.Width,
                                newRect.Height, System.Math.Min(newRect.Width, newRect.Height) / 4))
                            {
                                // Create fluffy brush to fill rectangle
                                using (Brush fluffyBrush = createFluffyBrush(roundRect, new float[] { 0f, .05f, 1f },
                                    new float[] { 0f, .99f, 1f }))
                                {
                                    // Fill image with black
                                    canvasGr.FillRectangle(Brushes.Black, newRect);
                                    // Anti-aliasing softens the rounded edge of the mask.
                                    canvasGr.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
                                    // The canvas becomes a grey-scale mask: white inside the
                                    // rounded shape, black in the corners.
                                    canvasGr.FillPath(fluffyBrush, roundRect);

                                    // Transfer Blue channed data from black/white avatar to alpha channel of original
                                    // avatar image
                                    transferOneARGBChannelFromOneBitmapToAnother(canvasImage, bmp,
                                        ChannelARGB.Blue, ChannelARGB.Alpha);
                                }
                            }
                        }
                    }

                    // Downsample it here if required
                    Image result = downsampleImage(bmp, Math.Max(m_IconPictureBox.Width, m_IconPictureBox.Height),
                        PixelFormat.Format32bppArgb);
                    // Disposes the intermediate bitmap only when downsampling produced a new
                    // image.
                    if (result != bmp)
                    {
                        bmp.Dispose();
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("createAvatarImage() failed.", ex);
            }
            return null;
        }
        #endregion      // Private methods

        #region Private UI

        /// <summary>
        /// Throws unless the current thread is unnamed or named "MainGUI", then builds the children
        /// and the 330x60 layout.
        /// </summary>
        private void InitializeComponent()
        {
            if (!(String.IsNullOrEmpty(Thread.CurrentThread.Name) || String.Compare(Thread.CurrentThread.Name, "MainGUI") == 0))
            {
                throw new Exception("Not a GUI thread !");
            }

            var resources = new System.ComponentModel.ComponentResourceManager(typeof(NotificationControl));

            m_IconPictureBox = new System.Windows.Forms.PictureBox();
            m_DateTimeLabel = new System.Windows.Forms.Label();
            m_DescriptionLabel = new System.Windows.Forms.RichTextBox();
            m_CrossPictureBox = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(m_IconPictureBox)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(m_CrossPictureBox)).BeginInit();
            SuspendLayout();
            // 
            // m_IconPictureBox
            // 
            m_IconPictureBox.Location = new System.Drawing.Point(8, 8);
            m_IconPictureBox.Name = "m_IconPictureBox";
            m_IconPictureBox.Size = new System.Drawing.Size(30, 30);
            m_IconPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            m_IconPictureBox.TabIndex = 0;
            m_IconPictureBox.TabStop = false;
            // 
            // m_DateTimeLabel
            // 
            m_DateTimeLabel.AutoSize = true;
            m_DateTimeLabel.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            m_DateTimeLabel.ForeColor = System.Drawing.Color.Gray;
            m_DateTimeLabel.Location = new System.Drawing.Point(46, 40);
            m_DateTimeLabel.Name = "m_DateTimeLabel";
            m_DateTimeLabel.Size = new System.Drawing.Size(46, 17);
            m_DateTimeLabel.TabIndex = 1;
            m_DateTimeLabel.Text = "label1";
            // 
            // m_DescriptionLabel
            // 
            m_DescriptionLabel.BackColor = System.Drawing.Color.White;
            m_DescriptionLabel.BorderStyle = System.Windows.Forms.BorderStyle.None;
            m_DescriptionLabel.Cursor = System.Windows.Forms.Cursors.Hand;
            m_DescriptionLabel.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
            m_DescriptionLabel.Location = new System.Drawing.Point(47, 6);
            m_DescriptionLabel.Name = "m_DescriptionLabel";
            m_DescriptionLabel.ReadOnly = true;
            m_DescriptionLabel.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            m_DescriptionLabel.Size = new System.Drawing.Size(257, 35);
            m_DescriptionLabel.TabIndex = 0;
            m_DescriptionLabel.TabStop = false;
            m_DescriptionLabel.Text = "ee\nee";
            m_DescriptionLabel.ContentsResized += onTextContentResized;
            // 
            // m_CrossPictureBox
            // 
            m_CrossPictureBox.Image = ((global::System.Drawing.Image)(resources.GetObject("m_CrossPictureBox.Image")));
            m_CrossPictureBox.Location = new System.Drawing.Point(308, 2);
            m_CrossPictureBox.Name = "m_CrossPictureBox";
            m_CrossPictureBox.Size = new System.Drawing.Size(20, 20);
            m_CrossPictureBox.TabIndex = 2;
            m_CrossPictureBox.TabStop = false;
            m_CrossPictureBox.Visible = false;
            // 
            // NotificationControl
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BorderStyle = BorderStyle.FixedSingle;
            Controls.Add(m_CrossPictureBox);
            Controls.Add(m_DescriptionLabel);
            Controls.Add(m_DateTimeLabel);
            Controls.Add(m_IconPictureBox);
            Cursor = Cursors.Hand;
            Margin = new Padding(2, 3, 1, 0);
            Name = "NotificationControl";
            Size = new System.Drawing.Size(330, 60);
            ((System.ComponentModel.ISupportInitialize)(m_IconPictureBox)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(m_CrossPictureBox)).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion      // Private UI

        #region Private event handlers

        /// <summary>
        /// Grows the description box to fit its text, moves the date label down by the same amount
        /// and resizes the whole card to match.
        /// </summary>
        private void onTextContentResized(object sender, ContentsResizedEventArgs e)
        {
            var textBox = sender as RichTextBox;

            // size textbox to match text content
            var textBoxSender = sender as RichTextBox;
            // The five extra pixels leave room below the last line of text.
            textBoxSender.ClientSize = new System.Drawing.Size(
                textBoxSender.ClientSize.Width, e.NewRectangle.Height + 5);

            //set the label with appropriate offset
            var offset = textBox.Height - m_InitialTextHeight;
            // The offset never goes below zero, so the date label never moves above its designer
            // position even when the text shrinks; e.g. a box grown from 35 to 55 pixels gives
            // offset 20 and a date top of 60.
            if (offset < 0)
            {
                offset = 0;
            }
            m_DateTimeLabel.Top = m_InitialDateTimeTop + offset;
            m_DateTimeLabel.Refresh();

            // resize the control as per the resized textbox
            Height = m_DateTimeLabel.Bottom + 7;
            Refresh();

            // A containing NotificationForm is told so it can lay out again.
            if (ParentForm is NotificationForm)
            {
                (ParentForm as NotificationForm).OnContentResized();
            }
            Invalidate();
        }

        private void onControlMouseClick(object sender, MouseEventArgs e)
        {
            processMouseClick();
        }

        private void onControlMouseEnter(object sender, EventArgs e)
        {
            if (m_IsFormContent)
            {
                (Context as ServiceContext).EmitMouseIn(this);
            }
        }

        private void onCrossMouseClick(object sender, MouseEventArgs e)
        {
            (Context as ServiceContext).EmitHideNotifications();
        }

        /// <summary>
        /// Fires for any user's image, so only the user shown in this card is handled; the avatar
        /// is rebuilt through submitAction.
        /// </summary>
        private void onAvatarReady(object sender, UserImagesProvider.UserImageReadyEventArgs e)
        {
            if (e.UserId == m_UserId)
            {
                (Context as ServiceContext).submitAction(() =>
                {
                    var oldImage = m_IconPictureBox.Image;
                    m_IconPictureBox.Image = createAvatarImage();
                    // The previous image is disposed only after the new one is assigned, so the
                    // picture box never holds a disposed image.
                    if (oldImage != null) oldImage.Dispose();
                });
            }
        }
        #endregion      // Private event handlers

        /// <summary>
        /// Marks the notification processed and closes it before opening the browser, then reports
        /// the click to the service context.
        /// </summary>
        private void processMouseClick()
        {
            Notification.IsProcessed = true;
            invokeClose(NotificationFormBase.FormResult.Closed);

            // Open all required pages in a default browser
            var info = (Notification as Notification).ParseVerb();
            if (info != null)
            {
                // Builds "<api>shipments?" followed by optional d, s and u parameters, each ending
                // in '&', and always a t parameter last; e.g. department "A B" and shipment "7"
                // give "shipments?d=A%20B&s=7&t=ShipmentOrder".
                StringBuilder builder = new StringBuilder();
                builder.Append(Context.GetApiUrl());
                builder.Append("shipments?");
                if (!String.IsNullOrWhiteSpace(info.DepartmentId))
                {
                    builder.Append("d=");
                    builder.Append(Uri.EscapeDataString(info.DepartmentId));
                    builder.Append('&');
                }

                if (!String.IsNullOrWhiteSpace(info.ShipmentId))
                {
                    builder.Append("s=");
                    builder.Append(Uri.EscapeDataString(info.ShipmentId));
                    builder.Append('&');
                }

                if (!String.IsNullOrWhiteSpace(info.UserId))
                {
                    builder.Append("u=");
                    builder.Append(Uri.EscapeDataString(info.UserId));
                    builder.Append('&');
                }

                builder.Append("t=");
                // Appending the enum value writes its name, not its number.
                builder.Append(info.Code);

                string url = builder.ToString();

                m_Logger.Info("Open URL: " + url);

                // Process.Start runs on a long-running task so the UI thread does not wait for the
                // browser; a failure is only logged by the continuation.
                Task.Factory.StartNew(() =>
                {
                    return Process.Start(url);
                }, TaskCreationOptions.LongRunning).ContinueWith(
                t => m_Logger.Error("Open URL failed.", t.Exception),
                TaskContinuationOptions.OnlyOnFaulted);
            }

            (Context as ServiceContext).EmitNotificationClick(Notification as Notification);
        }

    }      // class NotificationControl
}
