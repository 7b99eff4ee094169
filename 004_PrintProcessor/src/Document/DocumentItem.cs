/*
 * Finds the value of one document field, such as an invoice number, among the text pieces printed
 * on a page. Deserialize loads the configuration: three pattern lists, optional zones, a maximum
 * length and a few flags. For each document, callers feed text pieces in. ProcessName either
 * resolves the item at once through an exact pattern or records name (label) candidates.
 * ProcessValue then attaches nearby texts to those candidates as values, weighted by distance, and
 * CheckAsValue resolves a text by value patterns alone. GetValue takes the first source that has
 * data: a predefined value, then per-document-type custom data (a marked position or an OCR
 * string), then the lowest-weight matched value, and always passes the result through
 * ValidateValue.
 */
using Commons;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Xml;

#pragma warning disable 1591

namespace PrintProcessor.Document
{
    /// <summary>
    /// Each instance holds both configuration, which Deserialize fills and Reset keeps, and
    /// per-document match results (state, exact item, name items), which Reset clears.
    /// </summary>
    public class DocumentItem
        : IDocumentItem
    {
        /// <summary>
        /// Moves to NameFound when a name pattern matches, and to Resolved when an exact pattern,
        /// CheckAsValue or ProcessValue produces a value.
        /// </summary>
        public enum State
        {
            Unresolved,
            NameFound,
            Resolved
        }
        /// <summary>
        /// A direction filter around an anchor label: each flag requires one edge of a candidate
        /// text to lie at or beyond the matching edge of the anchor.
        /// </summary>
        private class DocumentZone
        {
            private Rectangle m_Anchor;
            private bool m_ToLeft;
            private bool m_ToRight;
            private bool m_ToTop;
            private bool m_ToBottom;
            /// <summary>
            /// Letters are read case-insensitively and anything other than l, r, t and b is
            /// ignored, so "LT" sets left and top. A null or blank definition leaves every flag
            /// off.
            /// </summary>
            public DocumentZone(string def)
            {
                if (!string.IsNullOrWhiteSpace(def))
                {
                    string s = def.ToLower();
                    for (int i = 0; i < s.Length; i++)
                    {
                        switch (s[i])
                        {
                            case 'l':
                                this.m_ToLeft = true;
                                break;
                            case 'r':
                                this.m_ToRight = true;
                                break;
                            case 't':
                                this.m_ToTop = true;
                                break;
                            case 'b':
                                this.m_ToBottom = true;
                                break;
                        }
                    }
                }
            }
            /// <summary>
            /// Letters are always rebuilt in the fixed order l, r, t, b, so "tl" comes back as "lt"
            /// and unknown letters are dropped.
            /// </summary>
            public string GetDefinition()
            {
                string text = "";
                if (this.m_ToLeft)
                {
                    text += "l";
                }
                if (this.m_ToRight)
                {
                    text += "r";
                }
                if (this.m_ToTop)
                {
                    text += "t";
                }
                if (this.m_ToBottom)
                {
                    text += "b";
                }
                return text;
            }
            /// <summary>
            /// Must be called before Contains, because the anchor is the only state that Contains
            /// compares against; the edges are turned into a width and height here.
            /// </summary>
            public void Set(PrintedText text)
            {
                this.m_Anchor = new Rectangle(text.left, text.top, text.right - text.left, text.bottom - text.top);
            }
            /// <summary>
            /// All set flags must hold together, and a zone with no flags never contains anything.
            /// Example: with flags "lt" and an anchor at left 100, top 50, a text at left 80, top
            /// 40 is inside, but the same text at left 120 is rejected by the left check.
            /// </summary>
            public bool Contains(PrintedText text)
            {
                bool result = false;
                if (this.m_ToLeft)
                {
                    if (text.left <= this.m_Anchor.Left)
                    {
                        result = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (this.m_ToRight)
                {
                    if (text.right >= this.m_Anchor.Right)
                    {
                        result = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (this.m_ToTop)
                {
                    if (text.top <= this.m_Anchor.Top)
                    {
                        result = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                if (this.m_ToBottom)
                {
                    if (text.bottom >= this.m_Anchor.Bottom)
                    {
                        result = true;
                    }
                    else
                    {
                        return false;
                    }
                }
                return result;
            }
        }
        /// <summary>
        /// Custom data for one document type holds either a user-marked text with its rectangle in
        /// points (1/72 inch) or an OCR rectangle with its recognized string. Each setter clears
        /// the other kind.
        /// </summary>
        private class CustomData
        {
            public PrintedText CustomValue;
            public string CustomValueOcr;
            public RectangleF CustomValueRect;
            public RectangleF CustomValueOcrRect;
        }
        private TAppContext m_Context;
        /// <summary>
        /// When null, the item applies to every document type (see AvailableFor).
        /// </summary>
        private ISet<DocumentType> m_DocTypes;
        /// <summary>
        /// Null or empty means ProcessValue applies no zone filter; when there are several zones, a
        /// text only needs to lie in one of them.
        /// </summary>
        private List<DocumentItem.DocumentZone> m_Zones;
        /// <summary>
        /// Zero or less means no length limit; otherwise texts are cut before value matching and
        /// values are cut in ValidateValue.
        /// </summary>
        private int m_MaxLength;
        private DocumentItem.State m_State;
        private List<TextRegEx> m_ExactMatchList;
        private List<TextRegEx> m_NameMatchList;
        private List<TextRegEx> m_ValueMatchList;
        private Dictionary<DocumentType, DocumentItem.CustomData> m_CustomData;
        private string m_PredefinedValue;
        /// <summary>
        /// Set by an exact pattern in ProcessName or by CheckAsValue; when present, getValueItem
        /// returns it ahead of any name-based value.
        /// </summary>
        private TextItem m_ExactItem;
        /// <summary>
        /// Label candidates found by name patterns; ProcessValue hangs value items on them and
        /// SortNames orders them.
        /// </summary>
        private List<TextItem> m_NameItems;
        /// <summary>
        /// Sets the final tie-break in SortNames: true puts smaller centerY first, and the
        /// y-sort="desc" attribute turns it off.
        /// </summary>
        private bool m_YSortAscending = true;
        private ILog m_Logger = LogManager.GetLogger(typeof(DocumentItem));
        public string Id
        {
            get;
            private set;
        }
        public string Name
        {
            get;
            private set;
        }
        /// <summary>
        /// Read from the checkNextAsValue attribute, which defaults to on; Serialize writes the
        /// attribute only when it is off.
        /// </summary>
        public bool CheckNextTextAsValue
        {
            get;
            private set;
        }
        public bool SearchInAllPages
        {
            get;
            private set;
        }
        public bool OcrIgnorePatterns
        {
            get;
            private set;
        }
        public bool OcrRemoveSpaces
        {
            get;
            private set;
        }
        public DocumentItem(TAppContext context)
        {
            this.m_Context = context;
            this.OcrIgnorePatterns = false;
            this.OcrRemoveSpaces = false;
        }
        /// <summary>
        /// A null type set makes the item available for every type; otherwise only types listed in
        /// the DocTypes element qualify.
        /// </summary>
        public bool AvailableFor(DocumentType docType)
        {
            return this.m_DocTypes == null || this.m_DocTypes.Contains(docType);
        }
        public DocumentItem.State GetState()
        {
            return this.m_State;
        }
        /// <summary>
        /// Returns an empty rectangle when no custom data exists for the type.
        /// </summary>
        public RectangleF GetCustomValueOcrRect(DocumentType docType)
        {
            DocumentItem.CustomData customData = this.getCustomData(docType, false, false);
            if (customData == null)
            {
                return default(RectangleF);
            }
            return customData.CustomValueOcrRect;
        }
        /// <summary>
        /// Drops the custom data of every document type; lookups then return null until a setter or
        /// DeserializeCustomValue creates an entry again.
        /// </summary>
        public void ClearCustomValues()
        {
            this.m_CustomData = null;
        }
        /// <summary>
        /// Reads one stored custom rectangle: a DocType element plus a CustomTextRect element whose
        /// def attribute holds "left;top;width;height". Both this parsing and the concatenation in
        /// serializeCusomValue use the current culture's number format. The entry for the type is
        /// created before parsing, so a malformed def still leaves an empty entry.
        /// </summary>
        public void DeserializeCustomValue(XmlElement element)
        {
            XmlElement firstElement = XmlUtils.GetFirstElement(element, "CustomTextRect");
            if (firstElement != null)
            {
                DocumentType docType = DocumentType.FromId(XmlUtils.GetElementValue(element, "DocType", ""));
                string attribute = firstElement.GetAttribute("def");
                if (!string.IsNullOrWhiteSpace(attribute))
                {
                    DocumentItem.CustomData customData = this.getCustomData(docType, true, false);
                    string[] array = attribute.Split(new char[]
                    {
                        ';'
                    });
                    // Any count other than four parts is skipped without a warning.
                    if (array.Length == 4)
                    {
                        float left;
                        float top;
                        float width;
                        float height;
                        // A single part that cannot be parsed abandons the whole rectangle after a
                        // logged warning.
                        try
                        {
                            left = float.Parse(array[0]);
                            top = float.Parse(array[1]);
                            width = float.Parse(array[2]);
                            height = float.Parse(array[3]);
                        }
                        catch
                        {
                            this.m_Logger.Warn("Invalid custom rect definition: [" + attribute + "]. Skipped.");
                            return;
                        }
                        // An ocr="true" rectangle goes only to the OCR slot; any other value fills
                        // the positional slot.
                        if (firstElement.HasAttribute("ocr") && firstElement.GetAttribute("ocr") == "true")
                        {
                            customData.CustomValueOcrRect = new RectangleF(left, top, width, height);
                            return;
                        }
                        customData.CustomValueRect = new RectangleF(left, top, width, height);
                    }
                }
            }
        }
        /// <summary>
        /// Lists are only appended to, never cleared, so calling this twice on one instance doubles
        /// the patterns.
        /// </summary>
        public void Deserialize(XmlElement element)
        {
            this.Id = XmlUtils.GetElementValue(element, "Id", "");
            this.Name = XmlUtils.GetElementValue(element, "Name", "");
            string elementValue = XmlUtils.GetElementValue(element, "DocTypes", "");
            if (!string.IsNullOrEmpty(elementValue))
            {
                // Splits the comma-separated type ids, trims them and drops blanks, so " a, ,b"
                // gives types a and b; if none remain, m_DocTypes stays unchanged.
                List<DocumentType> list = (from s in (from s in elementValue.Split(new char[]
                {
                    ','
                }, StringSplitOptions.RemoveEmptyEntries).ToList<string>()
                select s.Trim() into s
                    where s != ""
                    select s).ToList<string>()
                    select DocumentType.FromId(s)).ToList<DocumentType>();
                if (list.Count > 0)
                {
                    this.m_DocTypes = new HashSet<DocumentType>(list);
                }
            }
            // Nonzero means on: checkNextAsValue defaults to 1 and searchInAllPages to 0.
            this.CheckNextTextAsValue = ((XmlUtils.GetAttributeValue<int>(element, "checkNextAsValue", 1)) != 0);
            this.SearchInAllPages = ((XmlUtils.GetAttributeValue<int>(element, "searchInAllPages", 0)) != 0);
            // Each comma-separated entry becomes its own zone, so "r,b" accepts values to the
            // right of the label or below it. If every entry is blank, the list ends up empty and
            // no zone filter applies.
            if (element.HasAttribute("zone"))
            {
                string[] array = element.GetAttribute("zone").Split(new char[]
                {
                    ','
                });
                if (array.Length != 0)
                {
                    this.m_Zones = new List<DocumentItem.DocumentZone>();
                    string[] array2 = array;
                    for (int i = 0; i < array2.Length; i++)
                    {
                        string text = array2[i];
                        string text2 = text.Trim();
                        if (text2.Length > 0)
                        {
                            this.m_Zones.Add(new DocumentItem.DocumentZone(text2));
                        }
                    }
                }
            }
            // Only the value "desc" (any case) changes the order; any other value keeps ascending
            // order.
            if (element.HasAttribute("y-sort") && element.GetAttribute("y-sort").ToLower() == "desc")
            {
                this.m_YSortAscending = false;
            }
            if (element.HasAttribute("max-length"))
            {
                this.m_MaxLength = XmlUtils.GetAttributeValue<int>(element, "max-length", 0);
            }
            if (element.HasAttribute("ocr-ignore-patterns"))
            {
                this.OcrIgnorePatterns = ((XmlUtils.GetAttributeValue<int>(element, "ocr-ignore-patterns", 0)) != 0);
            }
            if (element.HasAttribute("ocr-remove-spaces"))
            {
                this.OcrRemoveSpaces = ((XmlUtils.GetAttributeValue<int>(element, "ocr-remove-spaces", 0)) != 0);
            }
            // GetElementsByTagName finds Pattern elements at any depth. Order matters, because
            // each pattern's index is stored in TextItem and used as a priority in SortNames and
            // in value items.
            XmlElement firstElement = XmlUtils.GetFirstElement(element, "ExactPatterns");
            if (firstElement != null)
            {
                XmlNodeList elementsByTagName = firstElement.GetElementsByTagName("Pattern");
                for (int j = 0; j < elementsByTagName.Count; j++)
                {
                    if (this.m_ExactMatchList == null)
                    {
                        this.m_ExactMatchList = new List<TextRegEx>();
                    }
                    TextRegEx textRegEx = new TextRegEx();
                    textRegEx.Deserialize((XmlElement)elementsByTagName[j]);
                    this.m_ExactMatchList.Add(textRegEx);
                }
            }
            firstElement = XmlUtils.GetFirstElement(element, "NamePatterns");
            if (firstElement != null)
            {
                XmlNodeList elementsByTagName2 = firstElement.GetElementsByTagName("Pattern");
                for (int k = 0; k < elementsByTagName2.Count; k++)
                {
                    if (this.m_NameMatchList == null)
                    {
                        this.m_NameMatchList = new List<TextRegEx>();
                    }
                    TextRegEx textRegEx2 = new TextRegEx();
                    textRegEx2.Deserialize((XmlElement)elementsByTagName2[k]);
                    this.m_NameMatchList.Add(textRegEx2);
                }
            }
            firstElement = XmlUtils.GetFirstElement(element, "ValuePatterns");
            if (firstElement != null)
            {
                XmlNodeList elementsByTagName3 = firstElement.GetElementsByTagName("Pattern");
                for (int l = 0; l < elementsByTagName3.Count; l++)
                {
                    if (this.m_ValueMatchList == null)
                    {
                        this.m_ValueMatchList = new List<TextRegEx>();
                    }
                    TextRegEx textRegEx3 = new TextRegEx();
                    textRegEx3.Deserialize((XmlElement)elementsByTagName3[l]);
                    this.m_ValueMatchList.Add(textRegEx3);
                }
            }
        }
        /// <summary>
        /// Writes one DocumentItem element per document type that has custom data, in the format
        /// that DeserializeCustomValue reads back.
        /// </summary>
        public void SerializeCusomValues(XmlElement parent)
        {
            if (this.m_CustomData != null)
            {
                foreach (DocumentType current in this.m_CustomData.Keys)
                {
                    XmlElement element = (XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement("DocumentItem"));
                    this.serializeCusomValue(element, current);
                }
            }
        }
        /// <summary>
        /// The positional rectangle takes precedence over the OCR rectangle, and only the OCR case
        /// gets ocr="true". When both are empty, only Id and DocType are written.
        /// </summary>
        private void serializeCusomValue(XmlElement element, DocumentType docType)
        {
            XmlUtils.SetElementValue(element, "Id", this.Id);
            bool flag = false;
            DocumentItem.CustomData customData = this.getCustomData(docType, false, false);
            if (customData != null)
            {
                XmlUtils.SetElementValue(element, "DocType", docType.Id);
                RectangleF rectangleF;
                if (!customData.CustomValueRect.IsEmpty)
                {
                    rectangleF = customData.CustomValueRect;
                }
                else
                {
                    if (!customData.CustomValueOcrRect.IsEmpty)
                    {
                        rectangleF = customData.CustomValueOcrRect;
                        flag = true;
                    }
                    else
                    {
                        rectangleF = default(RectangleF);
                    }
                }
                if (!rectangleF.IsEmpty)
                {
                    XmlElement xmlElement = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement("CustomTextRect"));
                    string value = string.Concat(new object[]
                    {
                        rectangleF.Left,
                        ";",
                        rectangleF.Top,
                        ";",
                        rectangleF.Width,
                        ";",
                        rectangleF.Height
                    });
                    xmlElement.SetAttribute("def", value);
                    if (flag)
                    {
                        xmlElement.SetAttribute("ocr", "true");
                    }
                }
            }
        }
        /// <summary>
        /// Only Id, Name, the checkNextAsValue flag (when off) and the three pattern lists are
        /// written here.
        /// </summary>
        public void Serialize(XmlElement element)
        {
            XmlUtils.SetElementValue(element, "Id", this.Id);
            XmlUtils.SetElementValue(element, "Name", this.Name);
            if (!this.CheckNextTextAsValue)
            {
                element.SetAttribute("checkNextAsValue", "0");
            }
            XmlDocument ownerDocument = element.OwnerDocument;
            if (this.m_ExactMatchList != null && this.m_ExactMatchList.Count > 0)
            {
                XmlElement xmlElement = (XmlElement)element.AppendChild(ownerDocument.CreateElement("ExactPatterns"));
                foreach (TextRegEx current in this.m_ExactMatchList)
                {
                    current.Serialize((XmlElement)xmlElement.AppendChild(ownerDocument.CreateElement("Pattern")));
                }
            }
            if (this.m_NameMatchList != null && this.m_NameMatchList.Count > 0)
            {
                XmlElement xmlElement = (XmlElement)element.AppendChild(ownerDocument.CreateElement("NamePatterns"));
                foreach (TextRegEx current2 in this.m_NameMatchList)
                {
                    current2.Serialize((XmlElement)xmlElement.AppendChild(ownerDocument.CreateElement("Pattern")));
                }
            }
            if (this.m_ValueMatchList != null && this.m_ValueMatchList.Count > 0)
            {
                XmlElement xmlElement = (XmlElement)element.AppendChild(ownerDocument.CreateElement("ValuePatterns"));
                foreach (TextRegEx current3 in this.m_ValueMatchList)
                {
                    current3.Serialize((XmlElement)xmlElement.AppendChild(ownerDocument.CreateElement("Pattern")));
                }
            }
        }
        /// <summary>
        /// First checks whether the text sits on this type's custom rectangle, then tries exact
        /// patterns and then name patterns. Returns true only for a pattern match; failures are
        /// logged and return false.
        /// </summary>
        public bool ProcessName(PrintedText text, int pagesCount, float dpi, DocumentType docType)
        {
            try
            {
                DocumentItem.CustomData customData = this.getCustomData(docType, false, false);
                if (customData != null && !customData.CustomValueRect.IsEmpty)
                {
                    // Points become pixels through dpi/72, and the rectangle grows by dpi/16 on
                    // each side. At 300 dpi, a rectangle of 72,72,144,36 points becomes
                    // 300,300,600,150 pixels and is inflated to 281.25,281.25,637.5,187.5.
                    float left = customData.CustomValueRect.Left * dpi / 72f;
                    float top = customData.CustomValueRect.Top * dpi / 72f;
                    float width = customData.CustomValueRect.Width * dpi / 72f;
                    float height = customData.CustomValueRect.Height * dpi / 72f;
                    RectangleF customRect = new RectangleF(left, top, width, height);
                    customRect.Inflate(dpi / 16f, dpi / 16f);
                    left = (float)text.left;
                    top = (float)text.top;
                    width = (float)(text.right - text.left);
                    height = (float)(text.bottom - text.top);
                    RectangleF textRect = new RectangleF(left, top, width, height);
                    textRect.Intersect(customRect);
                    // A text counts when its overlap covers at least 70% of the smaller of the two
                    // areas. In the example, a text of 300,300,600,150 has area 90000, lies fully
                    // inside, and 90000 ≥ 63000, so it is taken. A later qualifying text replaces
                    // it, and this step never returns early.
                    if (!textRect.IsEmpty)
                    {
                        float smallerArea = Math.Min(width * height, customRect.Width * customRect.Height);
                        if (textRect.Width * textRect.Height >= 0.7 * smallerArea)
                        {
                            customData.CustomValue = text;
                        }
                    }
                }
                // The first exact pattern that matches wins and returns at once, so name patterns
                // are not tried for that text.
                if (this.m_ExactMatchList != null)
                {
                    foreach (TextRegEx current in this.m_ExactMatchList)
                    {
                        if (current.Match(text.text))
                        {
                            this.m_ExactItem = new TextItem(text, current.GetMatch(), this.m_ExactMatchList.IndexOf(current));
                            this.m_State = DocumentItem.State.Resolved;
                            return true;
                        }
                    }
                }
                // Only the first matching name pattern is recorded per text, but each text that
                // matches adds another name item.
                if (this.m_NameMatchList != null)
                {
                    foreach (TextRegEx current2 in this.m_NameMatchList)
                    {
                        if (current2.Match(text.text))
                        {
                            if (this.m_NameItems == null)
                            {
                                this.m_NameItems = new List<TextItem>();
                            }
                            TextItem item = new TextItem(text, current2.GetMatch(), this.m_NameMatchList.IndexOf(current2));
                            this.m_NameItems.Add(item);
                            this.m_State = DocumentItem.State.NameFound;
                            return true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this.m_Logger.Error("ProcessName() failed.", exception);
            }
            return false;
        }
        /// <summary>
        /// Stores a user-picked text and clears any OCR data. The pixel box is converted to points
        /// through 72/textDpi, so left 600 at 300 dpi becomes 144. A null text clears the
        /// positional rectangle as well.
        /// </summary>
        public void SetCustomValue(PrintedText text, float textDpi, DocumentType docType)
        {
            DocumentItem.CustomData customData = this.getCustomData(docType, true, false);
            customData.CustomValueOcrRect = default(RectangleF);
            customData.CustomValueOcr = null;
            customData.CustomValue = text;
            if (customData.CustomValue != null)
            {
                float left = (float)text.left * 72f / textDpi;
                float top = (float)text.top * 72f / textDpi;
                float width = (float)(text.right - text.left) * 72f / textDpi;
                float height = (float)(text.bottom - text.top) * 72f / textDpi;
                customData.CustomValueRect = new RectangleF(left, top, width, height);
                return;
            }
            customData.CustomValueRect = default(RectangleF);
        }
        /// <summary>
        /// Clears the positional data and stores the OCR rectangle and string. An empty rectangle
        /// or a blank string clears both OCR fields, which leaves an entry with nothing set.
        /// </summary>
        public void SetCustomValueOcr(RectangleF rect, string value, DocumentType docType)
        {
            DocumentItem.CustomData customData = this.getCustomData(docType, true, false);
            customData.CustomValueRect = default(RectangleF);
            customData.CustomValue = null;
            customData.CustomValueOcr = value;
            if (rect.IsEmpty || string.IsNullOrWhiteSpace(customData.CustomValueOcr))
            {
                customData.CustomValueOcr = null;
                customData.CustomValueOcrRect = default(RectangleF);
                return;
            }
            customData.CustomValueOcrRect = rect;
        }
        /// <summary>
        /// True only when a positional rectangle is stored, whether or not a text has matched it
        /// yet.
        /// </summary>
        public bool HasCustomValueDefined(DocumentType docType)
        {
            DocumentItem.CustomData customData = this.getCustomData(docType, false, false);
            return customData != null && !customData.CustomValueRect.IsEmpty;
        }
        public bool HasCustomValueOcrDefined(DocumentType docType)
        {
            DocumentItem.CustomData customData = this.getCustomData(docType, false, false);
            return customData != null && !customData.CustomValueOcrRect.IsEmpty;
        }
        public bool HasOcrValueRecognized(DocumentType docType)
        {
            DocumentItem.CustomData customData = this.getCustomData(docType, false, false);
            return customData != null && !string.IsNullOrWhiteSpace(customData.CustomValueOcr);
        }
        /// <summary>
        /// True for any non-null predefined value, including an empty string.
        /// </summary>
        public bool HasPredefinedValue()
        {
            return this.m_PredefinedValue != null;
        }
        /// <summary>
        /// Extracts a value from text with the first value pattern that matches and passes it
        /// through ValidateValue. Unlike CheckAsValue, the text is not cut to max-length before
        /// matching. Null or blank text, or having no value patterns, gives false and a null value.
        /// </summary>
        public bool CheckTextAndGetValue(string text, out string value)
        {
            if (!string.IsNullOrWhiteSpace(text) && this.m_ValueMatchList != null)
            {
                foreach (TextRegEx current in this.m_ValueMatchList)
                {
                    if (current.Match(text))
                    {
                        value = this.ValidateValue(current.GetMatch());
                        this.m_Logger.Info(string.Concat(new object[]
                        {
                            "checked value ",
                            value,
                            " <- ",
                            current.m_RegEx
                        }));
                        return true;
                    }
                }
            }
            value = null;
            return false;
        }
        /// <summary>
        /// Resolves the item from this text alone, without a name label. The text is cut to
        /// max-length first, so with a maximum of 10, "1234567890AB" is matched as "1234567890". A
        /// match replaces any earlier exact item.
        /// </summary>
        public bool CheckAsValue(PrintedText text)
        {
            try
            {
                if (this.m_ValueMatchList != null)
                {
                    string text2 = (this.m_MaxLength <= 0 || text.text.Length <= this.m_MaxLength) ? text.text : text.text.Substring(0, this.m_MaxLength);
                    foreach (TextRegEx current in this.m_ValueMatchList)
                    {
                        if (current.Match(text2))
                        {
                            this.m_ExactItem = new TextItem(text, current.GetMatch(), this.m_ValueMatchList.IndexOf(current));
                            this.m_State = DocumentItem.State.Resolved;
                            return true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this.m_Logger.Error("CheckAsValue() failed.", exception);
            }
            return false;
        }
        /// <summary>
        /// Expects ProcessName to have recorded at least one name item, otherwise the loop throws
        /// and the exception is logged. Only names on the same page as the text are considered. The
        /// result is always false, so callers must read the state or the value items instead.
        /// </summary>
        public bool ProcessValue(PrintedText text, float maxD, float dpi)
        {
            try
            {
                if (this.m_ValueMatchList != null)
                {
                    foreach (TextItem nameItem in this.m_NameItems)
                    {
                        if (text.pageNo == nameItem.Text.pageNo)
                        {
                            bool inZone = false;
                            if (this.m_Zones != null && this.m_Zones.Count > 0)
                            {
                                foreach (DocumentItem.DocumentZone zone in this.m_Zones)
                                {
                                    // A zone is re-anchored to each name in turn, so Set must run
                                    // before Contains on every pass.
                                    zone.Set(nameItem.Text);
                                    if (zone.Contains(text))
                                    {
                                        inZone = true;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                inZone = true;
                            }
                            if (inZone)
                            {
                                float distance = Math.Max(0f, this.dist(text, nameItem.Text));
                                // The text must be nearer than maxD. After that, each value
                                // pattern can add a limit of its own, in points.
                                if (distance < maxD)
                                {
                                    int patternIndex = 0;
                                    string limitedText = (this.m_MaxLength <= 0 || text.text.Length <= this.m_MaxLength) ? text.text : text.text.Substring(0, this.m_MaxLength);
                                    foreach (TextRegEx pattern in this.m_ValueMatchList)
                                    {
                                        // A pattern's m_MaxDist of zero or less means no limit of
                                        // its own; otherwise it is converted to pixels. At 300
                                        // dpi, 36 points gives 150 pixels, so a distance of 120
                                        // passes and 160 fails. Every matching pattern adds a
                                        // value item here, not just the first.
                                        if ((pattern.m_MaxDist <= 0f || pattern.m_MaxDist * dpi / 72f > distance) && pattern.Match(limitedText))
                                        {
                                            TextItem textItem = new TextItem(text, pattern.GetMatch(), patternIndex);
                                            // The weight is the distance with the fraction
                                            // dropped, and getValueItem picks the lowest weight.
                                            textItem.Weight = (int)distance;
                                            nameItem.AddValueItem(textItem);
                                            this.m_State = DocumentItem.State.Resolved;
                                        }
                                        patternIndex++;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                this.m_Logger.Error("ProcessValue() failed.", exception);
            }
            return false;
        }
        /// <summary>
        /// Sources are tried in order: predefined value, then the custom positional text
        /// (re-extracted through value patterns, or raw if none match), then the OCR string, then
        /// the best matched item. Custom data that holds neither a text nor an OCR string falls
        /// through to matching. A missing value comes back as an empty string after ValidateValue.
        /// </summary>
        public string GetValue(DocumentType docType)
        {
            string value = null;
            if (this.m_PredefinedValue != null)
            {
                value = this.m_PredefinedValue;
            }
            else
            {
                DocumentItem.CustomData customData = this.getCustomData(docType, false, false);
                if (customData != null)
                {
                    if (customData.CustomValue != null)
                    {
                        if (!this.CheckTextAndGetValue(customData.CustomValue.text, out value))
                        {
                            value = customData.CustomValue.text;
                        }
                    }
                    else
                    {
                        if (customData.CustomValueOcr != null)
                        {
                            value = customData.CustomValueOcr;
                        }
                        else
                        {
                            customData = null;
                        }
                    }
                }
                if (customData == null)
                {
                    TextItem valueItem = this.getValueItem();
                    value = ((valueItem != null) ? valueItem.Value : null);
                }
            }
            return this.ValidateValue(value);
        }
        /// <summary>
        /// Returns the custom positional text if there is one, otherwise the text of the best
        /// matched item. An OCR value has no printed text, so in that case the matched item is
        /// used.
        /// </summary>
        public PrintedText GetValuePrintedText(DocumentType docType)
        {
            DocumentItem.CustomData customData = this.getCustomData(docType, false, false);
            if (customData == null || customData.CustomValue == null)
            {
                TextItem valueItem = this.getValueItem();
                if (valueItem == null)
                {
                    return null;
                }
                return valueItem.Text;
            }
            else
            {
                return customData.CustomValue;
            }
        }
        /// <summary>
        /// Orders names by page, then by pattern index, then by match ratio (value length divided
        /// by text length), ascending, when the two ratios differ by more than 0.1, and last by
        /// centerY in the configured direction. For example, ratios of 0.5 and 0.9 put the 0.5 name
        /// first. This order decides ties in getValueItem.
        /// </summary>
        public void SortNames()
        {
            if (this.m_NameItems != null)
            {
                this.m_NameItems.Sort(delegate (TextItem item1, TextItem item2)
                {
                    if (item1.Text.pageNo != item2.Text.pageNo)
                    {
                        return item1.Text.pageNo.CompareTo(item2.Text.pageNo);
                    }
                    if (item1.RegExIdx != item2.RegExIdx)
                    {
                        return item1.RegExIdx.CompareTo(item2.RegExIdx);
                    }
                    // Empty texts skip the ratio step, which avoids dividing by zero.
                    if (item1.Text.text.Length > 0 && item2.Text.text.Length > 0)
                    {
                        TextRegEx textRegEx = this.m_NameMatchList[item1.RegExIdx];
                        TextRegEx textRegEx2 = this.m_NameMatchList[item2.RegExIdx];
                        float matchRatio1 = (float)(item1.Value ?? "").Length / (float)item1.Text.text.Length;
                        float matchRatio2 = (float)(item2.Value ?? "").Length / (float)item2.Text.text.Length;
                        if (Math.Abs(matchRatio1 - matchRatio2) > 0.1f)
                        {
                            return matchRatio1.CompareTo(matchRatio2);
                        }
                    }
                    int yOrder = item1.Text.centerY.CompareTo(item2.Text.centerY);
                    if (this.m_YSortAscending)
                    {
                        return yOrder;
                    }
                    return -yOrder;
                });
            }
        }
        /// <summary>
        /// Logs the state and then either the exact item alone or every name item.
        /// </summary>
        public void View(ILog logger)
        {
            logger.Info("Item " + this.Name + " state:" + this.m_State);
            if (this.m_ExactItem != null)
            {
                logger.Info("Exact item:");
                this.m_ExactItem.View(logger);
                return;
            }
            if (this.m_NameItems != null)
            {
                logger.Info("Name items:");
                foreach (TextItem current in this.m_NameItems)
                {
                    current.View(logger);
                }
            }
        }
        /// <summary>
        /// Requires custom data for the type to exist already, because getCustomData throws
        /// otherwise. With OcrRemoveSpaces, "12 34\n5" becomes "12345". OcrIgnorePatterns stores
        /// the raw result, and so does a result that no value pattern matches; GetValue runs
        /// ValidateValue later.
        /// </summary>
        public void SetOcrResult(string result, DocumentType docType)
        {
            string value = null;
            if (this.OcrRemoveSpaces)
            {
                result = System.Text.RegularExpressions.Regex.Replace(result, "\\s+", "");
            }
            if (this.OcrIgnorePatterns || !this.CheckTextAndGetValue(result, out value))
            {
                value = result;
            }
            DocumentItem.CustomData customData = this.getCustomData(docType, false, true);
            customData.CustomValueOcr = value;
        }
        /// <summary>
        /// A value that no pattern matches is kept raw. A null value leaves the predefined value
        /// null, which disables it in GetValue.
        /// </summary>
        public void SetPredefinedValue(string value)
        {
            string text = null;
            if (!this.CheckTextAndGetValue(value, out text))
            {
                text = value;
            }
            this.m_PredefinedValue = text;
        }
        /// <summary>
        /// Null becomes an empty string, then the value is trimmed and cut to max-length. After
        /// that come id-specific rules: "invoice" is upper-cased, so "  ab-12  " with a maximum of
        /// 4 gives "AB-1", while "value" and "freight" go through StringUtils.ValidateSum.
        /// </summary>
        public string ValidateValue(string value)
        {
            if (value == null)
            {
                return "";
            }
            value = value.Trim();
            if (this.m_MaxLength > 0 && value.Length > this.m_MaxLength)
            {
                value = value.Substring(0, this.m_MaxLength);
            }
            if (this.Id == "invoice")
            {
                value = value.ToUpper();
            }
            else
            {
                if (this.Id == "value" || this.Id == "freight")
                {
                    value = StringUtils.ValidateSum(value);
                }
            }
            return value;
        }
        /// <summary>
        /// Clears only the per-document match results; configuration, custom data and the
        /// predefined value are kept.
        /// </summary>
        public void Reset()
        {
            this.m_State = DocumentItem.State.Unresolved;
            this.m_ExactItem = null;
            this.m_NameItems = null;
        }
        /// <summary>
        /// An exact item always wins. Otherwise the lowest-weight value across all names is chosen.
        /// Within one name, OrderBy is stable, so equal weights keep insertion order; across names,
        /// the strict comparison keeps the earlier name in the list. With weights 40 and 25 under
        /// name A and 25 under name B, A's 25 is chosen.
        /// </summary>
        private TextItem getValueItem()
        {
            if (this.m_ExactItem != null)
            {
                return this.m_ExactItem;
            }
            if (this.m_NameItems != null && this.m_NameItems.Count > 0)
            {
                TextItem textItem = null;
                using (IEnumerator<TextItem> enumerator = this.m_NameItems.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        TextItem current = enumerator.Current;
                        if (current.ValueItems != null && current.ValueItems.Count > 0)
                        {
                            TextItem textItem2 = current.ValueItems.OrderBy((TextItem item) => item.Weight).ElementAt(0);
                            if (textItem == null || textItem2.Weight < textItem.Weight)
                            {
                                textItem = textItem2;
                            }
                        }
                    }
                }
                if (textItem != null)
                {
                    return textItem;
                }
            }
            return null;
        }
        /// <summary>
        /// Takes the smallest of five distances: the four matching corners and the two centres.
        /// Example: for boxes 0,0-100,20 and 0,40-300,60, the top-left corners are 40 apart, so the
        /// result is 40 even though the boxes differ in width.
        /// </summary>
        private float dist(PrintedText text1, PrintedText text2)
        {
            return new float[]
            {
                (float) System.Math.Sqrt((text1.left - text2.left) * (text1.left - text2.left) + (text1.top - text2.top) * (text1.top - text2.top)),
                (float) System.Math.Sqrt((text1.right - text2.right) * (text1.right - text2.right) + (text1.top - text2.top) * (text1.top - text2.top)),
                (float) System.Math.Sqrt((text1.left - text2.left) * (text1.left - text2.left) + (text1.bottom - text2.bottom) * (text1.bottom - text2.bottom)),
                (float) System.Math.Sqrt((text1.right - text2.right) * (text1.right - text2.right) + (text1.bottom - text2.bottom) * (text1.bottom - text2.bottom)),
                (float) System.Math.Sqrt((text1.centerX - text2.centerX) * (text1.centerX - text2.centerX) + (text1.centerY - text2.centerY) * (text1.centerY - text2.centerY))
            }.Min<float>();
        }
        /// <summary>
        /// Works in three modes: create creates the dictionary and entry when missing and takes
        /// precedence, throw raises an exception, and with neither flag a missing entry returns
        /// null.
        /// </summary>
        private DocumentItem.CustomData getCustomData(DocumentType docType, bool createIfNotFound, bool throwIfNotFound)
        {
            if (this.m_CustomData == null)
            {
                if (createIfNotFound)
                {
                    this.m_CustomData = new Dictionary<DocumentType, DocumentItem.CustomData>();
                }
                else
                {
                    if (throwIfNotFound)
                    {
                        throw new Exception("No custom data defined in " + this.Id + " for " + docType.Name);
                    }
                    return null;
                }
            }
            if (!this.m_CustomData.ContainsKey(docType))
            {
                if (createIfNotFound)
                {
                    this.m_CustomData.Add(docType, new DocumentItem.CustomData());
                }
                else
                {
                    if (throwIfNotFound)
                    {
                        throw new Exception("No custom data defined in " + this.Id + " for " + docType.Name);
                    }
                    return null;
                }
            }
            return this.m_CustomData[docType];
        }
    }
}
