/*
 * Pulls SKU and UPC codes out of free-text product descriptions, keeps the leftover text as the
 * product name, and writes a product's fields into an XML element. ParseDescription cuts each code
 * it recognises out of the text before trying the next pattern, so later patterns and the final
 * Name only see what remains.
 */
using Commons;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace FenraNex
{
    public class Product
    {
        /// <summary>
        /// Sets every property to the value it would already have by default.
        /// </summary>
        public Product()
        {
            Pos = 0;
            Name = null;
            Sku = null;
            Upc = null;
            LogoUrl = null;
            Qty = 0;
        }

        public int Pos { get; set; }
        public string Name { get; set; }
        public string Sku { get; set; }
        public string Upc { get; set; }
        public string LogoUrl { get; set; }
        public decimal Qty { get; set; }

        /// <summary>
        /// Does nothing on a null or empty description, so all properties keep their previous
        /// values; otherwise Sku, Upc and Name are filled from the text.
        /// </summary>
        public void ParseDescription(string description)
        {
            if (!string.IsNullOrEmpty(description))
            {
                // The first pass needs a ':' or '#' after SKU or P/N. For example, "Widget SKU:
                // AB-12 blue" gives Sku "AB-12" and leaves "Widget  blue".
                Regex skuRegex = new Regex(@"\b(SKU\s*:\s*|SKU\s*#\s*|P/N\s*:\s*|P/N\s*#\s*)(?<sku>\S+)");
                Match m = skuRegex.Match(description);
                if (m != null && m.Success)
                {
                    Sku = m.Groups["sku"].ToString();
                    description = description.Substring(0, m.Index) + description.Substring(m.Index + m.Length);
                }

                // The looser fallback runs only while Sku is null, so a value set before the call
                // also skips it; "SKU AB12" yields "AB12".
                if (Sku == null)
                {
                    skuRegex = new Regex(@"\b(SKU\s*|P/N\s*)(?<sku>\S+)");
                    m = skuRegex.Match(description);
                    if (m != null && m.Success)
                    {
                        Sku = m.Groups["sku"].ToString();
                        description = description.Substring(0, m.Index) + description.Substring(m.Index + m.Length);
                    }
                }

                string upc = null;
                // UPC passes run from most to least specific: labelled 13 digits, labelled 12
                // digits, bare 13 digits, bare 12 digits. The \b anchors stop them from matching
                // inside longer digit runs.
                Regex upcRegex = new Regex(@"\b(UPC\s*|UPC\s*:\s*|UPC\s*#\s*)(?<upc>\d{13})\b");
                m = upcRegex.Match(description);
                if (m != null && m.Success)
                {
                    upc = m.Groups["upc"].ToString();
                    // A digit run is taken, and cut from the text, only if StringUtils.IsUpcString
                    // accepts it. Otherwise the text stays and the next pass tries again. Each
                    // pass tests only the first match of its pattern.
                    if (StringUtils.IsUpcString(upc))
                    {
                        Upc = upc;
                        description = description.Substring(0, m.Index) + description.Substring(m.Index + m.Length);
                    }
                }

                if (Upc == null)
                {
                    upcRegex = new Regex(@"\b(UPC\s*|UPC\s*:\s*|UPC\s*#\s*)(?<upc>\d{12})\b");
                    m = upcRegex.Match(description);
                    if (m != null && m.Success)
                    {
                        upc = m.Groups["upc"].ToString();
                        if (StringUtils.IsUpcString(upc))
                        {
                            Upc = upc;
                            description = description.Substring(0, m.Index) + description.Substring(m.Index + m.Length);
                        }
                    }
                }

                if (Upc == null)
                {
                    upcRegex = new Regex(@"\b(?<upc>\d{13})\b");
                    m = upcRegex.Match(description);
                    if (m != null && m.Success)
                    {
                        upc = m.Groups["upc"].ToString();
                        if (StringUtils.IsUpcString(upc))
                        {
                            Upc = upc;
                            description = description.Substring(0, m.Index) + description.Substring(m.Index + m.Length);
                        }
                    }
                }

                if (Upc == null)
                {
                    upcRegex = new Regex(@"\b(?<upc>\d{12})\b");
                    m = upcRegex.Match(description);
                    if (m != null && m.Success)
                    {
                        upc = m.Groups["upc"].ToString();
                        if (StringUtils.IsUpcString(upc))
                        {
                            Upc = upc;
                            description = description.Substring(0, m.Index) + description.Substring(m.Index + m.Length);
                        }
                    }
                }

                // Collapses runs of two or more space characters, such as those left where a code
                // was cut, into one. Tabs and other whitespace are left as they are.
                Name = new Regex(@" {2,}").Replace(description.Trim(), " ");
            }
        }

        /// <summary>
        /// Pos and Qty are always written, and Qty uses the current culture's decimal format. The
        /// string fields are written only when non-empty, and LogoUrl goes under the element name
        /// "Logo".
        /// </summary>
        public void Serialize(XmlElement elem)
        {
            XmlUtils.SetElementValue(elem, "Pos", Pos.ToString());
            XmlUtils.SetElementValue(elem, "Qty", Qty.ToString());
            if (!string.IsNullOrEmpty(Name))
                XmlUtils.SetElementValue(elem, "Name", Name);
            if (!string.IsNullOrEmpty(Sku))
                XmlUtils.SetElementValue(elem, "Sku", Sku);
            if (!string.IsNullOrEmpty(Upc))
                XmlUtils.SetElementValue(elem, "Upc", Upc);
            if (!string.IsNullOrEmpty(LogoUrl))
                XmlUtils.SetElementValue(elem, "Logo", LogoUrl);
        }
    }
}
