using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using Commons;

namespace PrintProcessor.Document
{
    // TODO #10: placeholder with the signatures the callers need; issue 10 replaces this file.
    public class Resolver
    {
        public class Product
        {
            public int Pos { get; set; }
            public string Name { get; set; }
            public string Sku { get; set; }
            public string Upc { get; set; }
            public string Logo { get; set; }
            public decimal Qty { get; set; }
            public int Id { get; set; }
            public bool IsVerified { get; set; }
            public int InShipmentId { get; set; }
        }

        public class Customer
        {
            public string StreetAddress1 { get; set; }
            public string StreetAddress2 { get; set; }
            public string City { get; set; }
            public string State { get; set; }
            public string PostalCode { get; set; }
            public string CountryCode { get; set; }
            public string Phone { get; set; }
            public string ContactPerson { get; set; }
        }

        public Resolver(TAppContext context) { throw new NotImplementedException(); // TODO #10
        }

        public void Load() { throw new NotImplementedException(); // TODO #10
        }

        public void LoadCustomValues(string appName) { throw new NotImplementedException(); // TODO #10
        }

        public void SaveCustomValues() { throw new NotImplementedException(); // TODO #10
        }

        public void LoadResolvedFields(string documentId, string documentType, string trackingNumber, int carrierCode, XmlElement fields, XmlElement products, XmlElement customer) { throw new NotImplementedException(); // TODO #10
        }

        public DocumentType GetDocumentType() { throw new NotImplementedException(); // TODO #10
        }

        public void SetDocumentType(DocumentType documentType) { throw new NotImplementedException(); // TODO #10
        }

        public DocumentType GetDefaultDocumentType() { throw new NotImplementedException(); // TODO #10
        }

        public void ProcessDocumentType(List<PrintedText> texts, float dpi) { throw new NotImplementedException(); // TODO #10
        }

        public void ProcessDocumentTypeOcr(Image image) { throw new NotImplementedException(); // TODO #10
        }

        public void Process(List<PrintedText> texts, int pagesCount, float dpi) { throw new NotImplementedException(); // TODO #10
        }

        public void ProcessOcr(Image image) { throw new NotImplementedException(); // TODO #10
        }

        public bool ProcessOcrItem(Image image, RectangleF rectIn72dpi, string key, out string text) { throw new NotImplementedException(); // TODO #10
        }

        public List<DocumentItem> GetDocumentItems() { throw new NotImplementedException(); // TODO #10
        }

        public int GetDocumentItemsCount() { throw new NotImplementedException(); // TODO #10
        }

        public IDocumentItem GetDocumentItemByKey(string key) { throw new NotImplementedException(); // TODO #10
        }

        public bool CheckTextAndGetValue(string key, string text, out string value) { throw new NotImplementedException(); // TODO #10
        }

        public bool CheckTextAndGetValue(string key, PrintedText text, out string value) { throw new NotImplementedException(); // TODO #10
        }

        public string ValidateValue(string key, string value) { throw new NotImplementedException(); // TODO #10
        }

        public void SetCustomValue(string key, PrintedText text) { throw new NotImplementedException(); // TODO #10
        }

        public void SetCustomValueOcr(string key, string value, RectangleF rect) { throw new NotImplementedException(); // TODO #10
        }

        public void ClearCustomValues() { throw new NotImplementedException(); // TODO #10
        }

        public bool HasCustomValuesDefined() { throw new NotImplementedException(); // TODO #10
        }

        public bool HasCustomValuesOcrDefined() { throw new NotImplementedException(); // TODO #10
        }

        public PrintedText GetResolvedPrintedText(string key) { throw new NotImplementedException(); // TODO #10
        }

        public string GetResolvedValue(string key) { throw new NotImplementedException(); // TODO #10
        }

        public bool HasPredefinedValues() { throw new NotImplementedException(); // TODO #10
        }

        public string GetPredefinedDocumentId() { throw new NotImplementedException(); // TODO #10
        }

        public string GetTrackingNumber() { throw new NotImplementedException(); // TODO #10
        }

        public int GetCarrierCode() { throw new NotImplementedException(); // TODO #10
        }

        public Customer GetCustomer() { throw new NotImplementedException(); // TODO #10
        }

        public List<Product> GetProducts() { throw new NotImplementedException(); // TODO #10
        }

        public void View() { throw new NotImplementedException(); // TODO #10
        }
    }
}
