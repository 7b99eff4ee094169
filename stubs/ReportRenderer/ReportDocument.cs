// Stands in for a report engine: none is named in the tree and none can be had. It reads a plain report
// definition file and lays the properties of a data object out on page images. Units are points (1/72 inch).
//
// <Report type="Invoice" width="612" height="792">
//   <Text x="40" y="40" width="200" size="10" bold="1" align="left|center|right" if="Prop|!Prop">{Prop} or {Prop:format}</Text>
//   <Rule x="40" y="100" width="532"/>                      a horizontal line
//   <Lines source="Lines" y="250" bottom="700" continueY="60" rowHeight="13">
//     <Column x="40" width="30" align="right" row="1|2" if="Prop|!Prop">{LineProp}</Column>
//   </Lines>                                                 one row per item of the list, a new page below bottom;
//                                                            row 2 is the item's second line, left out when empty
//   <Footer height="120">Text and Rule with y counted from the end of the lines</Footer>
// </Report>
//
// A property is looked up on the current line first, then on the data object; a DateTime.MinValue or null
// value prints as nothing; numbers and dates are formatted with the invariant culture.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml;

namespace ReportRenderer
{
    public class ReportDocument
    {
        private static readonly Regex s_Field = new Regex(@"\{(?<name>\w+)(:(?<format>[^}]*))?\}");

        private XmlElement m_Root;
        private float m_Width;
        private float m_Height;
        private float m_Dpi;
        private List<Bitmap> m_Pages;
        private Graphics m_Graphics;

        public ReportDocument(string fileName)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(fileName);
            m_Root = doc.DocumentElement;
            Type = m_Root.GetAttribute("type");
            m_Width = number(m_Root, "width", 612);
            m_Height = number(m_Root, "height", 792);
        }

        public string Type { get; private set; }

        /// <summary>The pages at dpi dots per inch; the caller disposes them.</summary>
        public List<Bitmap> Render(object data, float dpi)
        {
            m_Dpi = dpi;
            m_Pages = new List<Bitmap>();
            newPage();
            try
            {
                float bottom = m_Height;
                float continueY = 0;
                float cursor = 0;
                foreach (XmlElement elem in m_Root.ChildNodes.OfType<XmlElement>())
                {
                    if (elem.Name == "Lines")
                    {
                        bottom = number(elem, "bottom", m_Height);
                        continueY = number(elem, "continueY", 0);
                        cursor = renderLines(elem, data, number(elem, "y", 0), bottom, continueY);
                    }
                    else if (elem.Name == "Footer")
                    {
                        if (cursor + number(elem, "height", 0) > bottom)
                        {
                            newPage();
                            cursor = continueY;
                        }
                        foreach (XmlElement child in elem.ChildNodes.OfType<XmlElement>())
                            draw(child, data, null, cursor);
                    }
                    else
                    {
                        draw(elem, data, null, 0);
                    }
                }
            }
            finally
            {
                m_Graphics.Dispose();
            }
            return m_Pages;
        }

        private float renderLines(XmlElement elem, object data, float cursor, float bottom, float continueY)
        {
            float rowHeight = number(elem, "rowHeight", 12);
            List<XmlElement> columns = elem.ChildNodes.OfType<XmlElement>().Where(c => isShown(c, data, null)).ToList();
            foreach (object row in (IEnumerable)value(data, null, elem.GetAttribute("source")))
            {
                float first = rowHeight * lineCount(columns, "1", data, row);
                float height = first + rowHeight * lineCount(columns, "2", data, row);
                if (cursor + height > bottom && cursor > continueY)
                {
                    newPage();
                    cursor = continueY;
                }
                foreach (XmlElement column in columns)
                    draw(column, data, row, column.GetAttribute("row") == "2" ? cursor + first : cursor);
                cursor += height;
            }
            return cursor;
        }

        // the text lines the row's tallest column of that row number takes (0: nothing to print)
        private int lineCount(List<XmlElement> columns, string rowNo, object data, object row)
        {
            return columns.Where(c => (c.HasAttribute("row") ? c.GetAttribute("row") : "1") == rowNo && isShown(c, data, row))
                .Select(c => fill(c.InnerText, data, row)).Select(t => t.Length == 0 ? 0 : t.Split('\n').Length).DefaultIfEmpty(0).Max();
        }

        private void newPage()
        {
            if (m_Graphics != null)
                m_Graphics.Dispose();
            Bitmap page = new Bitmap((int)(m_Width / 72 * m_Dpi + 0.5f), (int)(m_Height / 72 * m_Dpi + 0.5f));
            page.SetResolution(m_Dpi, m_Dpi);
            m_Pages.Add(page);
            m_Graphics = Graphics.FromImage(page);
            m_Graphics.Clear(Color.White);
            // drawing in points: a font's size in world units is then its size in points
            m_Graphics.ScaleTransform(m_Dpi / 72, m_Dpi / 72);
            m_Graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
        }

        private void draw(XmlElement elem, object data, object row, float top)
        {
            if (!isShown(elem, data, row))
                return;
            float x = number(elem, "x", 0);
            float y = top + number(elem, "y", 0);
            if (elem.Name == "Rule")
            {
                using (Pen pen = new Pen(Color.Black, number(elem, "thickness", 0.75f)))
                    m_Graphics.DrawLine(pen, x, y, x + number(elem, "width", m_Width - x), y);
                return;
            }

            string text = fill(elem.InnerText, data, row);
            if (text.Length == 0)
                return;
            StringFormat format = new StringFormat();
            string align = elem.GetAttribute("align");
            format.Alignment = align == "right" ? StringAlignment.Far : align == "center" ? StringAlignment.Center : StringAlignment.Near;
            using (Font font = new Font(FontFamily.GenericSansSerif, number(elem, "size", 10), elem.GetAttribute("bold") == "1" ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.World))
                m_Graphics.DrawString(text, font, Brushes.Black, new RectangleF(x, y, number(elem, "width", m_Width - x), m_Height - y), format);
        }

        private bool isShown(XmlElement elem, object data, object row)
        {
            string cond = elem.GetAttribute("if");
            if (cond.Length == 0)
                return true;
            bool negate = cond.StartsWith("!");
            string name = cond.TrimStart('!');
            // a column's condition on a line property is decided per row
            if (row == null && data.GetType().GetProperty(name) == null)
                return true;
            return (value(data, row, name) as bool? ?? false) != negate;
        }

        private static string fill(string template, object data, object row)
        {
            string text = s_Field.Replace(template.Trim(), m =>
            {
                object v = value(data, row, m.Groups["name"].Value);
                if (v == null || (v is DateTime && (DateTime)v == DateTime.MinValue))
                    return "";
                IFormattable f = v as IFormattable;
                return f != null ? f.ToString(m.Groups["format"].Success ? m.Groups["format"].Value : null, CultureInfo.InvariantCulture) : v.ToString();
            });
            return string.Join("\n", text.Replace("\r\n", "\n").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0));
        }

        private static object value(object data, object row, string name)
        {
            PropertyInfo prop = row == null ? null : row.GetType().GetProperty(name);
            if (prop != null)
                return prop.GetValue(row, null);
            prop = data.GetType().GetProperty(name);
            return prop == null ? null : prop.GetValue(data, null);
        }

        private static float number(XmlElement elem, string name, float defaultValue)
        {
            return elem.HasAttribute(name) ? float.Parse(elem.GetAttribute(name), CultureInfo.InvariantCulture) : defaultValue;
        }
    }
}
