/*
 * Works out which document type a set of printed texts belongs to, and keeps a user-defined value
 * for each document type. Deserialize loads TypeSelector entries, each tying one DocumentType to
 * regex patterns. ResolveType first tests the texts against the stored custom rectangles and
 * patterns, then falls back to the first selector matching a page-0 text. Per-type CustomData
 * lives in a lazily created dictionary, reached only through getCustomData, filled from XML by
 * DeserializeCustomValue or at run time by the Set methods, and written back by
 * SerializeCusomValues. Stored rectangles are in units of 1/72 inch and are converted to and from
 * the texts' dpi.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Commons;
using log4net;
using Newtonsoft.Json;

namespace PrintProcessor.Document
{
    public class DocumentTypeItem : IDocumentItem
    {
        /// <summary>
        /// Matches when any one of its patterns matches the text.
        /// </summary>
        private class TypeSelector
        {
            /// <summary>
            /// Stays null until a Pattern element is read, so a selector with no patterns never
            /// matches.
            /// </summary>
            private List<TextRegEx> m_MatchList;

            public DocumentType DocType { get; private set; }

            /// <summary>
            /// Stops at the first matching pattern. Because TextRegEx.Match keeps its last match,
            /// this call also changes the state of that pattern object.
            /// </summary>
            public bool MatchText(string text)
            {
                if (m_MatchList != null)
                {
                    foreach (var regEx in m_MatchList)
                    {
                        if (regEx.Match(text))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }

            public void Deserialize(XmlElement element)
            {
                DocType = DocumentType.FromId(XmlUtils.GetElementValue(element, "DocType", ""));

                // GetElementsByTagName searches all descendants, not only direct children, so
                // nested Pattern elements are collected too.
                var patternElements = element.GetElementsByTagName("Pattern");
                for (int i = 0; i < patternElements.Count; i++)
                {
                    if (m_MatchList == null)
                    {
                        m_MatchList = new List<TextRegEx>();
                    }
                    var regEx = new TextRegEx();
                    regEx.Deserialize((XmlElement)patternElements[i]);
                    m_MatchList.Add(regEx);
                }
            }
        }

        /// <summary>
        /// Holds one type's custom value, either as printed text with CustomValueRect or as OCR
        /// text with CustomValueOcrRect. Each setter clears the other kind, and Pattern is the text
        /// that later input must equal exactly.
        /// </summary>
        private class CustomData
        {
            public string Pattern;
            public PrintedText CustomValue;
            public string CustomValueOcr;
            public RectangleF CustomValueRect;
            public RectangleF CustomValueOcrRect;
        }

        private List<TypeSelector> m_Selectors = new List<TypeSelector>();
        private PrintedText m_Value;
        /// <summary>
        /// Stays null until getCustomData is called with createIfNotFound set.
        /// </summary>
        private Dictionary<DocumentType, CustomData> m_CustomData;

        private ILog m_Logger = LogManager.GetLogger(typeof(DocumentTypeItem));

        public DocumentTypeItem()
        {
            OcrIgnorePatterns = false;
            OcrRemoveSpaces = false;
        }

        public PrintedText GetValuePrintedText(DocumentType docType)
        {
            // Falls back to m_Value when there is no entry for the type or no printed-text value
            // in it.
            var data = getCustomData(docType, false, false);
            if (data != null && data.CustomValue != null) {
                return data.CustomValue;
            }

            return m_Value;
        }

        public bool HasCustomValueDefined(DocumentType docType)
        {
            var data = getCustomData(docType, false, false);
            // RectangleF.IsEmpty is true when width or height is zero or less, so a degenerate
            // rectangle counts as undefined.
            return data != null && !data.CustomValueRect.IsEmpty;
        }

        public bool HasCustomValueOcrDefined(DocumentType docType)
        {
            var data = getCustomData(docType, false, false);
            return data != null && !data.CustomValueOcrRect.IsEmpty;
        }

        public bool HasOcrValueRecognized(DocumentType docType)
        {
            var data = getCustomData(docType, false, false);
            return data != null && !String.IsNullOrWhiteSpace(data.CustomValueOcr);
        }

        public RectangleF GetCustomValueOcrRect(DocumentType docType)
        {
            var data = getCustomData(docType, false, false);
            if (data == null)
            {
                return default(RectangleF);
            }
            return data.CustomValueOcrRect;
        }

        /// <summary>
        /// Priority is custom printed text, then OCR text, then m_Value; the result is null when
        /// none of these is set.
        /// </summary>
        public string GetValue(DocumentType docType)
        {
            var data = getCustomData(docType, false, false);
            if (data != null)
            {
                if (data.CustomValue != null)
                {
                    return data.CustomValue.text;
                }
                if (data.CustomValueOcr != null)
                {
                    return data.CustomValueOcr;
                }
            }

            return m_Value == null ? null : m_Value.text;
        }

        /// <summary>
        /// Accepts any text and returns it unchanged as the value.
        /// </summary>
        public bool CheckTextAndGetValue(string text, out string value)
        {
            value = text;
            return true;
        }

        public void SetCustomValue(PrintedText text, float textDpi, DocumentType docType)
        {
            // Creates the entry if needed, then clears the OCR fields so only the printed-text
            // kind remains.
            var data = getCustomData(docType, true, false);

            data.CustomValueOcrRect = default(RectangleF);
            data.CustomValueOcr = null;

            data.CustomValue = text;

            if (data.CustomValue != null)
            {
                // Converts pixel bounds at textDpi to 1/72 inch; at 300 dpi, a left edge of 600
                // becomes 600*72/300 = 144.
                float left = text.left * 72 / textDpi;
                float top = text.top * 72 / textDpi;
                float width = (text.right - text.left) * 72 / textDpi;
                float height = (text.bottom - text.top) * 72 / textDpi;

                data.CustomValueRect = new RectangleF(left, top, width, height);
            }
            else
            {
                data.CustomValueRect = default(RectangleF);
            }
        }

        public void SetCustomValueOcr(RectangleF rect, string value, DocumentType docType)
        {
            // Clears the printed-text fields, then keeps the rectangle only when it is non-empty
            // and the value is not blank; otherwise both OCR fields are reset.
            var data = getCustomData(docType, true, false);

            data.CustomValueRect = default(RectangleF);
            data.CustomValue = null;

            data.CustomValueOcr = value;
            if (rect.IsEmpty || String.IsNullOrWhiteSpace(data.CustomValueOcr))
            {
                data.CustomValueOcr = null;
                data.CustomValueOcrRect = default(RectangleF);
            }
            else
            {
                data.CustomValueOcrRect = rect;
            }
        }

        public void SetOcrResult(String result, DocumentType docType)
        {
            // Throws when no entry exists for docType. Only the OCR text is replaced, and the OCR
            // rectangle stays as it was.
            var data = getCustomData(docType, false, true);
            data.CustomValueOcr = result;
        }

        public string ValidateValue(string value)
        {
            return value;
        }

        /// <summary>
        /// Converts the stored rectangle back to pixels at dpi and widens it by dpi/16 (1/16 inch)
        /// on each side. If its overlap with the text box covers at least 70% of the smaller of the
        /// two areas, the text must equal Pattern exactly. Example at 300 dpi: 144;144;72;24
        /// becomes 600,600,300,100 and is inflated to 581.25,581.25,337.5,137.5. A text box of
        /// 600..900 by 600..700 (area 30000) lies fully inside it, so 30000 ≥ 0.7*30000 and the
        /// texts are compared.
        /// </summary>
        public bool CheckCustomValuePrintedText(PrintedText text, float dpi, DocumentType docType)
        {
            var data = getCustomData(docType, false, false);
            if (data != null && !data.CustomValueRect.IsEmpty)
            {
                float left = data.CustomValueRect.Left * dpi / 72;
                float top = data.CustomValueRect.Top * dpi / 72;
                float width = data.CustomValueRect.Width * dpi / 72;
                float height = data.CustomValueRect.Height * dpi / 72;

                RectangleF rect1 = new RectangleF(left, top, width, height);
                rect1.Inflate(dpi / 16, dpi / 16);

                left = text.left;
                top = text.top;
                width = text.right - text.left;
                height = text.bottom - text.top;

                RectangleF rect2 = new RectangleF(left, top, width, height);
                // Intersect changes rect2 in place. width and height still hold the text box size
                // used in minSurf below.
                rect2.Intersect(rect1);

                if (!rect2.IsEmpty)
                {
                    float minSurf = Math.Min(width * height, rect1.Width * rect1.Height);
                    if (rect2.Width * rect2.Height >= 0.7 * minSurf)
                    {
                        return data.Pattern == text.text;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Exact, case-sensitive comparison; false when the type has no entry.
        /// </summary>
        public bool CheckCustomValueOcrResult(String result, DocumentType docType)
        {
            var data = getCustomData(docType, false, false);
            if (data != null)
            {
                m_Logger.Info("Compare [" + result + "] to [" + data.Pattern + "]");
                return data.Pattern == result;
            }

            m_Logger.Info("not found custom data for " + docType.Name);
            return false;
        }

        public string Id { get; private set; }

        public string Name { get; private set; }

        public bool OcrIgnorePatterns { get; private set; }

        public bool OcrRemoveSpaces { get; private set; }

        /// <summary>
        /// Selectors are appended in document order, and that order decides which one wins in
        /// ResolveType. Calling this again adds to the existing list.
        /// </summary>
        public void Deserialize(XmlElement element)
        {
            Id = XmlUtils.GetElementValue(element, "Id", "");
            Name = XmlUtils.GetElementValue(element, "Name", "");

            var typeSelectorElements = element.GetElementsByTagName("TypeSelector");
            for (int i = 0; i < typeSelectorElements.Count; i++)
            {
                var selector = new TypeSelector();
                selector.Deserialize((XmlElement)typeSelectorElements.Item(i));

                m_Selectors.Add(selector);
            }
        }

        /// <summary>
        /// Reads the def attribute as "x;y;width;height", for example "144;144;72;24". Any count
        /// other than four parts is ignored. A parse failure is logged and nothing is stored,
        /// because the entry is created only after all four numbers have been parsed.
        /// </summary>
        public void DeserializeCustomValue(XmlElement element)
        {
            var rectElem = XmlUtils.GetFirstElement(element, "CustomTextRect");
            if (rectElem != null)
            {
                var docType = DocumentType.FromId(XmlUtils.GetElementValue(element, "DocType", ""));

                var definition = rectElem.GetAttribute("def");
                if (!String.IsNullOrWhiteSpace(definition))
                {
                    var split = definition.Split(new char[]{';'});
                    if (split.Length == 4)
                    {
                        float x, y, width, height;
                        try
                        {
                            // float.Parse uses the current culture, so the decimal separator must
                            // match the one used when the value was written.
                            x = float.Parse(split[0]);
                            y = float.Parse(split[1]);
                            width = float.Parse(split[2]);
                            height = float.Parse(split[3]);
                        }
                        catch (Exception e)
                        {
                            m_Logger.Warn("Cannot parse custom value rectangle [" + definition + "] in " + this.Id, e);
                            return;
                        }
                        var data = getCustomData(docType, true, false);
                        // ocr="true" routes the rectangle to the OCR slot; any other value, or no
                        // attribute, stores it as a printed-text rectangle.
                        if (rectElem.HasAttribute("ocr") && rectElem.GetAttribute("ocr") == "true")
                        {
                            data.CustomValueOcrRect = new RectangleF(x, y, width, height);
                        }
                        else
                        {
                            data.CustomValueRect = new RectangleF(x, y, width, height);
                        }
                        data.Pattern = XmlUtils.GetElementValue(element, "Pattern", "");
                    }
                }
            }
        }

        /// <summary>
        /// Custom values are checked first on all pages, with the text list as the outer loop, so
        /// the earliest matching text wins. On a match the text is also stored as that type's
        /// custom value. Dictionary key order is not defined, so if one text matches several types,
        /// which type is returned is not fixed. Returns null when nothing matches.
        /// </summary>
        public DocumentType ResolveType(List<PrintedText> texts, float dpi)
        {
            if (m_CustomData != null)
            {
                foreach (var text in texts)
                {
                    foreach (var docType in m_CustomData.Keys)
                    {
                        if (CheckCustomValuePrintedText(text, dpi, docType))
                        {
                            SetCustomValue(text, dpi, docType);
                            m_Logger.Info("Fount custom value");
                            return docType;
                        }
                    }
                }
            }
            
            // Selector fallback only looks at page 0, taking the first text that any selector
            // matches and then the first selector in load order.
            foreach (var text in texts.Where(t => t.pageNo == 0)) {
                var sel = m_Selectors.FirstOrDefault(s => s.MatchText(text.text));
                if (sel != null)
                {
                    return sel.DocType;
                }
            }

            return null;
        }

        /// <summary>
        /// Appends one DocumentItem element per document type that has custom data.
        /// </summary>
        public void SerializeCusomValues(XmlElement parent)
        {
            if (m_CustomData != null)
            {
                foreach (var docType in m_CustomData.Keys)
                {
                    serializeCusomValue((XmlElement)parent.AppendChild(parent.OwnerDocument.CreateElement("DocumentItem")), docType);
                }
            }
        }

        /// <summary>
        /// Writes Id and DocType. A printed-text rectangle takes precedence over an OCR rectangle,
        /// and with neither set no CustomTextRect or Pattern is written.
        /// </summary>
        private void serializeCusomValue(XmlElement element, DocumentType docType)
        {
            XmlUtils.SetElementValue(element, "Id", this.Id);

            RectangleF rect;
            bool ocr = false;
            var data = getCustomData(docType, false, false);
            if (data != null)
            {
                XmlUtils.SetElementValue(element, "DocType", docType.Id);

                if (!data.CustomValueRect.IsEmpty)
                {
                    rect = data.CustomValueRect;
                }
                else if (!data.CustomValueOcrRect.IsEmpty)
                {
                    rect = data.CustomValueOcrRect;
                    ocr = true;
                }
                else
                {
                    rect = new RectangleF();
                }

                if (!rect.IsEmpty)
                {
                    var rectElem = (XmlElement)element.AppendChild(element.OwnerDocument.CreateElement("CustomTextRect"));
                    // Same order and separator that DeserializeCustomValue parses; the numbers are
                    // formatted with the current culture.
                    var value = rect.Left + ";" + rect.Top + ";" + rect.Width + ";" + rect.Height;
                    rectElem.SetAttribute("def", value);

                    if (ocr)
                    {
                        rectElem.SetAttribute("ocr", "true");
                        // Writes the current OCR or printed value when one is set; otherwise it
                        // keeps the Pattern loaded from XML.
                        if (data.CustomValueOcr != null)
                        {
                            XmlUtils.SetElementValue(element, "Pattern", data.CustomValueOcr);
                        }
                        else
                        {
                            XmlUtils.SetElementValue(element, "Pattern", data.Pattern);
                        }
                    }
                    else
                    {
                        if (data.CustomValue != null)
                        {
                            XmlUtils.SetElementValue(element, "Pattern", data.CustomValue.text);
                        }
                        else
                        {
                            XmlUtils.SetElementValue(element, "Pattern", data.Pattern);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Three modes: with createIfNotFound the result is never null, and that flag takes
        /// precedence; otherwise it throws when throwIfNotFound is set, or returns null.
        /// </summary>
        private CustomData getCustomData(DocumentType docType, Boolean createIfNotFound, Boolean throwIfNotFound)
        {
            if (m_CustomData == null)
            {
                if (createIfNotFound)
                {
                    m_CustomData = new Dictionary<DocumentType, CustomData>();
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
            if (!m_CustomData.ContainsKey(docType))
            {
                if (createIfNotFound)
                {
                    m_CustomData.Add(docType, new CustomData());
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

            return m_CustomData[docType];
        }
    }
}
