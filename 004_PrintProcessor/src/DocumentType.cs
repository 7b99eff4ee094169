/*
 * The fixed set of document types as shared instances, each with the id the tray writes into a
 * task (documentType) and a display name, looked up by id like Commons.ServiceType.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrintProcessor
{
    public class DocumentType
    {
        public static DocumentType Invoice = new DocumentType("invoice", "Invoice");
        public static DocumentType PurchaseOrder = new DocumentType("purchase_order", "Purchase Order");

        public static List<DocumentType> GetList()
        {
            return new List<DocumentType> { Invoice, PurchaseOrder };
        }

        public static DocumentType FromId(string id)
        {
            return GetList().FirstOrDefault(t => t.Id.Equals(id, System.StringComparison.InvariantCultureIgnoreCase));
        }

        public string Id { get; private set; }
        public string Name { get; private set; }

        private DocumentType(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
