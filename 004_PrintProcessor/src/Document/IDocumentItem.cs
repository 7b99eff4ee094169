/*
 * Contract for one configurable document item. It has an identity, OCR flags and a value that can
 * be overridden separately for each DocumentType, either by a printed text or by an OCR rectangle
 * and result. Callers can ask which kind of override exists, read the effective value and load the
 * override from XML.
 */
using System;
using System.Drawing;
using System.Xml;

namespace PrintProcessor.Document
{
    public interface IDocumentItem
    {
        string Id { get; }

        string Name { get; }

        bool OcrIgnorePatterns { get; }

        bool OcrRemoveSpaces { get; }

        PrintedText GetValuePrintedText(DocumentType docType);

        bool HasCustomValueDefined(DocumentType docType);

        bool HasCustomValueOcrDefined(DocumentType docType);

        bool HasOcrValueRecognized(DocumentType docType);

        RectangleF GetCustomValueOcrRect(DocumentType docType);

        string GetValue(DocumentType docType);

        /// <summary>
        /// Returns whether the text is accepted and gives the value to use through the out
        /// parameter.
        /// </summary>
        bool CheckTextAndGetValue(string text, out string value);

        void SetCustomValue(PrintedText text, float textDpi, DocumentType docType);

        void SetCustomValueOcr(RectangleF rect, string value, DocumentType docType);

        void SetOcrResult(String result, DocumentType docType);

        string ValidateValue(string value);

        void DeserializeCustomValue(XmlElement element);
    }
}
