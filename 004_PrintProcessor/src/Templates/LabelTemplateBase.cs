/*
 * Holds a label template read from XML: its size, corner radius, optional numbered font styles and
 * one text block whose inner markup is kept as a string. Deserialize must run first, because
 * getFont reads m_Styles and derived renderers read m_Text. processText turns <br> tags into line
 * breaks, fills in the data, upper-cases the result and splits each line into spans using
 * <hN>…</hN> tags tracked on a style stack. measureLine then gives each span a pixel rectangle on
 * a shared baseline, and derived templates draw those spans, scaling them when needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Commons;
using log4net;

namespace PrintProcessor.Templates
{
    public class LabelTemplateBase
    {
        public LabelTemplateBase()
        {
            Width = 0;
            Height = 0;
            Name = null;
            Id = null;
        }

        /// <summary>
        /// Reads the style elements, exactly one text element, and the name, id, width, height and
        /// barcode-corner-radius values; negative sizes throw. GetElementsByTagName searches all
        /// descendants, so nested elements with these names also count. When there is no style
        /// element, m_Styles stays null and every span uses the default font.
        /// </summary>
        public virtual void Deserialize(XmlElement elem)
        {
            // custom styles
            XmlNodeList nodes = elem.GetElementsByTagName("style");
            if (nodes.Count > 0) {
                m_Styles = new List<StyleInfo>();
                foreach (XmlElement styleElem in nodes) {
                    StyleInfo style = new StyleInfo();
                    style.Deserialize(styleElem);
                    m_Styles.Add(style);
                }
            }

            // text
            nodes = elem.GetElementsByTagName("text");
            // Zero or several text elements stop loading, since rendering relies on a single
            // m_Text.
            if (nodes.Count != 1) throw new Exception("Invalid text elements count");

            m_Text = new TextInfo();
            m_Text.Deserialize((XmlElement)nodes[0]);

            // general info
            Name = XmlUtils.GetElementValue(elem, "name", null);
            Id = XmlUtils.GetElementValue(elem, "id", null);

            Width = XmlUtils.GetElementValue(elem, "width", 0.0f);
            if (Width < 0) throw new Exception("Invalid width attribute value");

            Height = XmlUtils.GetElementValue(elem, "height", 0.0f);
            if (Height < 0) throw new Exception("Invalid height attribute value");

            CornerRadius = XmlUtils.GetElementValue(elem, "barcode-corner-radius", 0);
            
            if(CornerRadius < 0) throw new Exception("Invalid barcode-corner-radius attribute value");
        }

        /// <summary>
        /// Scores how far a requested size is from this template, taking the smaller of two
        /// Manhattan distances: one as is and one with the template turned 90 degrees. Example: a
        /// 100x50 template against a 50x100 request gives min(50+50, 0+0) = 0.
        /// </summary>
        public float GetSizeDiff(int width, int height)
        {
            return Math.Min(Math.Abs(width - Width) + Math.Abs(height - Height), Math.Abs(height - Width) + Math.Abs(width - Height));
        }

        #region Public properties

        public float Width { get; private set; }

        public float Height { get; private set; }

        public int CornerRadius { get; private set; }
        

        public string Name { get; private set; }

        public string Id { get; private set; }

        #endregion

        #region Implementation

        /// <summary>
        /// Looks the style up by id. An unknown id falls back to the shared default font, and so
        /// does id 0 (untagged text) unless a style with id 0 is defined.
        /// </summary>
        protected Font getFont(int styleId)
        {
            StyleInfo style = m_Styles != null ? m_Styles.Find(s => s.Id == styleId) : null;

            return style != null ? style.Font : getDefaultFont();
        }

        /// <summary>
        /// Cuts one line into spans, each with the style id on top of a stack that starts at 0;
        /// &lt;hN&gt; pushes N and &lt;/hN&gt; pops it. Text before each tag becomes a span in the
        /// current style, and malformed tags stay in the text. Example:
        /// "AB&lt;h2&gt;CD&lt;/h2&gt;E" gives (0,"AB"), (2,"CD"), (0,"E").
        /// </summary>
        protected List<TextSpan> splitLineForSpans(string lineText)
        {
            List<TextSpan> r_Spans = null;

            int s_Count = lineText.Length;
            // A line of four characters or fewer is kept whole in style 0, so even a bare "<h1>"
            // is shown as text.
            if (s_Count > 4) {
                r_Spans = new List<TextSpan>();

                Stack<int> s_StyleStack = new Stack<int>();
                // Style 0 stays at the bottom of the stack; the pop on a closing tag never removes
                // it.
                s_StyleStack.Push(0);

                int s_Index = 0;
                while (s_Index < s_Count) {
                    int s_TagStart = lineText.IndexOf('<', s_Index);
                    // A '<' among the last three characters has no room for a tag with an id and a
                    // '>', so the rest of the line becomes plain text.
                    if ((s_TagStart >= 0) && (s_TagStart < (s_Count - 3))) {
                        char s_Char = Char.ToLower(lineText[s_TagStart + 1]);
                        if (s_Char == 'h') {
                            int s_TagEnd = lineText.IndexOf('>', s_TagStart + 2);
                            // Without a '>', everything from s_Index, partial tag included,
                            // becomes the last span.
                            if (s_TagEnd < 0) {
                                // tag is not closed
                                r_Spans.Add(new TextSpan(s_StyleStack.Peek(), lineText.Substring(s_Index)));
                                break;
                            }

                            int s_StyleId = 0;
                            string s_StyleIdStr = lineText.Substring((s_TagStart + 2), (s_TagEnd - s_TagStart - 2));
                            // An opening tag must hold a whole number after "h"; anything
                            // containing '/' is kept as text up to and including its '>'.
                            if (s_StyleIdStr.IndexOf('/') < 0) {
                                // opening style tag
                                if (int.TryParse(s_StyleIdStr, out s_StyleId)) {
                                    r_Spans.Add(new TextSpan(s_StyleStack.Peek(), lineText.Substring(s_Index, (s_TagStart - s_Index))));

                                    s_StyleStack.Push(s_StyleId);

                                    s_Index = (s_TagEnd + 1);
                                } else {
                                    // invalid tag format
                                    r_Spans.Add(new TextSpan(s_StyleStack.Peek(), lineText.Substring(s_Index, (s_TagStart + 2 - s_Index))));
                                    // Only "<h" is consumed as text, so a valid tag later in the
                                    // same stretch can still be found.
                                    s_Index = (s_TagStart + 2);
                                }
                            } else {
                                // invalid tag format
                                r_Spans.Add(new TextSpan(s_StyleStack.Peek(), lineText.Substring(s_Index, (s_TagEnd + 1 - s_Index))));
                                s_Index = (s_TagEnd + 1);
                            }
                        } else if (s_Char == '/') {
                            s_Char = Char.ToLower(lineText[s_TagStart + 2]);
                            if (s_Char == 'h') {
                                int s_TagEnd = lineText.IndexOf('>', s_TagStart + 3);
                                if (s_TagEnd < 0) {
                                    // tag is not closed
                                    r_Spans.Add(new TextSpan(s_StyleStack.Peek(), lineText.Substring(s_Index)));
                                    break;
                                }

                                int s_StyleId = 0;
                                if (int.TryParse(lineText.Substring((s_TagStart + 3), (s_TagEnd - s_TagStart - 3)), out s_StyleId)) {
                                    // closing style tag
                                    r_Spans.Add(new TextSpan(s_StyleStack.Peek(), lineText.Substring(s_Index, (s_TagStart - s_Index))));

                                    // With only style 0 left, nothing is popped, so an extra
                                    // closing tag cannot empty the stack. A mismatched id is
                                    // logged, but the top style is still closed.
                                    int s_StackItem = (s_StyleStack.Count > 1) ? s_StyleStack.Pop() : s_StyleStack.Peek();
                                    if (s_StyleId != s_StackItem) {
                                        m_Logger.Warn("Invalid closing style id " + s_StackItem);
                                    }

                                    s_Index = (s_TagEnd + 1);
                                } else {
                                    // invalid tag format
                                    r_Spans.Add(new TextSpan(s_StyleStack.Peek(), lineText.Substring(s_Index, (s_TagStart + 2 - s_Index))));
                                    s_Index = (s_TagStart + 2);
                                }
                            } else {
                                // invalid tag format
                                r_Spans.Add(new TextSpan(s_StyleStack.Peek(), lineText.Substring(s_Index, (s_TagStart + 2 - s_Index))));
                                s_Index = (s_TagStart + 2);
                            }
                        } else {
                            // invalid tag format
                            r_Spans.Add(new TextSpan(s_StyleStack.Peek(), lineText.Substring(s_Index, (s_TagStart + 1 - s_Index))));
                            s_Index = (s_TagStart + 1);
                        }
                    } else {
                        // no tags left
                        r_Spans.Add(new TextSpan(s_StyleStack.Peek(), lineText.Substring(s_Index)));
                        break;
                    }
                }
            } else {
                r_Spans = new List<TextSpan> {
                    new TextSpan(0, lineText)
                };
            }

            // Empty pieces, such as the zero-length text before a tag at the start of the line,
            // are dropped; an empty line returns an empty list.
            r_Spans.RemoveAll(s => String.IsNullOrEmpty(s.Text) );

            return r_Spans;
        }

        // split text into lines and each line into spans; measure spans
        protected List<List<TextSpan>> processText(Graphics grp, string text, Dictionary<string, string> data)
        {
            string srcText = text.Replace("<br>", "\n").Replace("<br/>", "\n").Replace("<br />", "\n");

            // Upper-casing also turns the tags into <H2>, which splitLineForSpans still accepts
            // because it lower-cases the tag letter.
            string uppercaseText = StringUtils.ProcessTemplate(srcText, data).ToUpper();

            string[] lines = uppercaseText.Split('\n');

            List<List<TextSpan>> r_Lines = new List<List<TextSpan>>();

            foreach (string line in lines) {

                // Each line is parsed on its own, so a style left open at a line's end does not
                // carry into the next line.
                List<TextSpan> newLineSpans = splitLineForSpans(line);

                measureLine(grp, newLineSpans);

                r_Lines.Add(newLineSpans);
            }

            return r_Lines;
        }

        /// <summary>
        /// Lays the spans out left to right: Rect.X is the running width and Rect.Y is minus the
        /// font ascent, so each span's top sits above a shared baseline at y=0. Fonts are rebuilt
        /// in pixels from the style's point size and the Graphics' DpiY; for example, 10 pt at 300
        /// dpi gives 41.67 px.
        /// </summary>
        private void measureLine(Graphics grp, List<TextSpan> spans)
        {
            float s_ResultLineWidth = 0.0f;
            foreach (TextSpan span in spans) {
                Font origFont = getFont(span.StyleId);

                using (Font tempFont = new Font(origFont.FontFamily, origFont.SizeInPoints * grp.DpiY / 72.0f, origFont.Style, System.Drawing.GraphicsUnit.Pixel)) {

                    Size spanSize = TextRenderer.MeasureText(grp, span.Text, tempFont, System.Drawing.Size.Empty, TextFormatFlags.NoPadding);

                    // Ascent = em size × cell ascent / em height. A taller font gives a more
                    // negative top, which the renderers use to find the line's baseline.
                    float spanTop = -(tempFont.Size * tempFont.FontFamily.GetCellAscent(tempFont.Style) / tempFont.FontFamily.GetEmHeight(tempFont.Style));

                    span.Rect = new RectangleF(s_ResultLineWidth, spanTop, spanSize.Width, spanSize.Height);

                    s_ResultLineWidth += spanSize.Width;
                }
            }
        }

        /// <summary>
        /// Created on first use and held in a static field, so every template shares one bold
        /// default font.
        /// </summary>
        private Font getDefaultFont()
        {
            if (_defaultFont == null) {
                _defaultFont = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
            }
            return _defaultFont;
        }

        #endregion

        #region Private types

        /// <summary>
        /// A font style read from a style element and found by Id; its Font is built on first use
        /// and then reused.
        /// </summary>
        protected class StyleInfo
        {
            public int Id;
            public string FontFamily;
            public float FontSize;
            public FontStyle FontStyle;

            public Font Font {
                get {
                    if (m_Font == null) {
                        m_Font = new Font(FontFamily, FontSize, FontStyle);
                    }
                    return m_Font;
                }
            }

            private Font m_Font;

            /// <summary>
            /// Id and font-size become 0 when missing. font-style accepts regular, italic, bold or
            /// bolditalic in any case, and a missing or blank value means regular; any other value
            /// throws.
            /// </summary>
            public void Deserialize(XmlElement elem)
            {
                Id = XmlUtils.GetAttributeValue(elem, "id", 0);
                if (Id < 0) throw new Exception("Invalid id attribute value");

                FontSize = XmlUtils.GetAttributeValue(elem, "font-size", 0.0f);
                if (FontSize < 0) throw new Exception("Invalid font-size attribute value");

                FontFamily = elem.GetAttribute("font-family");

                // font-style
                string fontStyle = elem.HasAttribute("font-style") ? elem.GetAttribute("font-style") : null;
                if (String.IsNullOrWhiteSpace(fontStyle) || fontStyle.Equals("regular", StringComparison.InvariantCultureIgnoreCase)) {
                    FontStyle = FontStyle.Regular;
                } else if (fontStyle.Equals("italic", StringComparison.InvariantCultureIgnoreCase)) {
                    FontStyle = FontStyle.Italic;
                } else if (fontStyle.Equals("bold", StringComparison.InvariantCultureIgnoreCase)) {
                    FontStyle = FontStyle.Bold;
                } else if (fontStyle.Equals("bolditalic", StringComparison.InvariantCultureIgnoreCase)) {
                    FontStyle = FontStyle.Bold | FontStyle.Italic;
                } else {
                    throw new Exception("Invalid font-style attribute value");
                }
            }
        }

        /// <summary>
        /// A run of text in one style; measureLine fills Rect in pixels, relative to the line start
        /// and its baseline.
        /// </summary>
        protected class TextSpan
        {
            public int StyleId;
            public string Text;
            public RectangleF Rect;

            public TextSpan(int styleId, string text)
            {
                StyleId = styleId;
                Text = text;
            }
        }

        /// <summary>
        /// Text block settings: left inset in points, the smallest point size allowed after
        /// scaling, and the raw markup.
        /// </summary>
        protected class TextInfo
        {
            public string Content;
            public float LeftOffset;
            public float MinFontSize = 2;

            public void Deserialize(XmlElement elem)
            {
                LeftOffset = XmlUtils.GetAttributeValue(elem, "left-offset", 0.0f);
                if (LeftOffset < 0) throw new Exception("Invalid left-offset attribute value");

                // Replaces the initializer value of 2. A missing attribute gives 0, which turns
                // off the minimum-size check in PrinterLabelTemplate.BuildBitmap.
                MinFontSize = XmlUtils.GetAttributeValue(elem, "min-font-size", 0.0f);
                if (MinFontSize < 0) throw new Exception("Invalid min-font-size attribute value");

                StringBuilder str = new StringBuilder();
                collectContent(elem, str);
                Content = str.ToString();
            }

            /// <summary>
            /// Writes the inner markup back out as text: child elements become
            /// &lt;name&gt;…&lt;/name&gt;, or &lt;name/&gt; when empty, and text nodes add their
            /// value. Attributes, CDATA, comments and other node kinds are skipped. Example:
            /// &lt;text&gt;A&lt;h1&gt;B&lt;/h1&gt;&lt;br/&gt;C&lt;/text&gt; gives
            /// "A&lt;h1&gt;B&lt;/h1&gt;&lt;br/&gt;C".
            /// </summary>
            private void collectContent(XmlNode parent, StringBuilder accum)
            {
                foreach (XmlNode child in parent.ChildNodes) {
                    switch (child.NodeType) {
                        case XmlNodeType.Element:
                            if (child.HasChildNodes) {
                                accum.Append('<');
                                accum.Append(child.Name);
                                accum.Append('>');

                                collectContent(child, accum);

                                accum.Append("</");
                                accum.Append(child.Name);
                                accum.Append('>');
                            } else {
                                accum.Append('<');
                                accum.Append(child.Name);
                                accum.Append("/>");
                            }
                            break;
                        case XmlNodeType.Text:
                            accum.Append(child.Value);
                            break;
                    }
                }
            }
        }

        #endregion

        #region Private fields

        protected List<StyleInfo> m_Styles = null;
        protected TextInfo m_Text = null;

        /// <summary>
        /// Assigned by derived constructors; splitLineForSpans logs to it when a closing tag does
        /// not match.
        /// </summary>
        protected ILog m_Logger;

        private static Font _defaultFont;

        #endregion
    }
}
