/*
 * Holds one document, an invoice or a purchase order, together with its local print and send
 * status. DeserializeFromOrigin parses the service's own document XML. Deserialize and Serialize
 * round-trip a local storage format, and Serialize leaves out values that equal Deserialize's
 * defaults. DeserializeFromOrigin never assigns Source, so the caller must set it before Id,
 * SourceStr or Serialize are used, since all three dereference it. DateTime.MinValue marks a date
 * that is not set.
 */
using System;
using System.Xml;
using System.Globalization;

using log4net;

using Commons;

namespace FenraNex
{
	public class Invoice
	{
		private ILog m_Logger = LogManager.GetLogger(typeof(Invoice));

		/// <summary>
		/// IsSeen starts true, matching Deserialize, which treats a missing Seen element as seen.
		/// </summary>
		public Invoice()
		{
			OwnId = "";
			PrintDate = DateTime.MinValue;
			SendDate = DateTime.MinValue;
			Date = DateTime.MinValue;
			LastUpdateDate = DateTime.MinValue;
			CreateDate = DateTime.MinValue;

			IsDeleted = false;
			IsVoided = false;
			IsUpdated = false;
			IsSeen = true;
			PrintingFailed = false;
			SendingFailed = false;

			Source = null;
			ItemName = null;
			CompanyName = null;
			No = null;
			Value = null;

			DocType = null;

			TrackingNumber = null;
			Carrier = CarrierCode.None;
		}

		/// <summary>
		/// Concatenates the service id with the document's own id. For example, Source.Id "X" and
		/// OwnId "42" give "X42".
		/// </summary>
		public string Id
		{
			get { return Source.Id + OwnId; }
		}

		/// <summary>
		/// "purchase_order" matches only that DocType, ignoring case. "invoice" also matches a null
		/// or empty DocType. Any other docType argument returns false.
		/// </summary>
		public bool OfType(string docType)
		{
			if ("purchase_order".Equals(docType, StringComparison.InvariantCultureIgnoreCase))
				return "purchase_order".Equals(DocType, StringComparison.InvariantCultureIgnoreCase);

			return "invoice".Equals(docType, StringComparison.InvariantCultureIgnoreCase) && (string.IsNullOrEmpty(DocType) || "invoice".Equals(DocType, StringComparison.InvariantCultureIgnoreCase));
		}

		public ServiceType Source { get; set; }
		public string DocType { get; protected set; }
		/// <summary>
		/// This comparison is case-sensitive, unlike OfType, so "PURCHASE_ORDER" yields "Inv".
		/// </summary>
		public string DocTypeStr
		{
			get
			{
				if (DocType == "purchase_order")
					return "PO";
				return "Inv";
			}
		}
		public string OwnId { get; protected set; }
		public string No { get; protected set; }
		public string ItemName { get; protected set; }
		public string CompanyName { get; protected set; }
		public string Value { get; protected set; }
		/// <summary>
		/// Parses Value with invariant culture, so "." is the decimal point. Any parse failure,
		/// including a null Value, yields zero rather than throwing.
		/// </summary>
		public decimal ValueSum
		{
			get
			{
				try
				{
					return decimal.Parse(Value, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
					return decimal.Zero;
				}
			}
		}

		public DateTime Date { get; protected set; }
		public DateTime LastUpdateDate { get; protected set; }
		public DateTime CreateDate { get; protected set; }

		public bool IsDeleted { get; protected set; }
		public bool IsVoided { get; protected set; }
		public bool IsUpdated { get; set; }
		public bool IsSeen { get; set; }

		public DateTime PrintDate { get; set; }
		public DateTime SendDate { get; set; }

		public string TrackingNumber { get; protected set; }
		public CarrierCode Carrier { get; protected set; }

		public bool PrintingFailed { get; set; }
		public bool SendingFailed { get; set; }


		public string SourceStr
		{
			get { return Source.Id; }
		}

		public string DateStr
		{
			get { return Date.ToString("yyyy-MM-dd"); }
		}

		public string CreatedDateStr
		{
			get { return CreateDate.ToString("yyyy-MM-dd"); }
		}

		public string UpdatedDateStr
		{
			get { return LastUpdateDate.ToString("yyyy-MM-dd"); }
		}

		/// <summary>
		/// A failure flag takes precedence over any recorded date. A MinValue date means the
		/// document was never printed.
		/// </summary>
		public string PrintDateStr
		{
			get
			{
				if (PrintingFailed)
					return "Failed";

				if (PrintDate == DateTime.MinValue)
					return "Never";

				return PrintDate.ToString("yyyy-MM-dd HH:mm");
			}
		}

		public string SendDateStr
		{
			get
			{
				if (SendingFailed)
					return "Failed";

				if (SendDate == DateTime.MinValue)
					return "Never";

				return SendDate.ToString("yyyy-MM-dd HH:mm");
			}
		}

		/// <summary>
		/// OwnId and No are always overwritten, with "" when absent. Other text fields change only
		/// when a non-blank value is found. IsDeleted and IsVoided are only ever set to true here,
		/// never reset. Dates use exact formats, so any other layout throws FormatException.
		/// </summary>
		public void DeserializeFromOrigin(XmlElement elem)
		{
			OwnId = XmlUtils.GetElementValue(elem, "Id", "");

			No = XmlUtils.GetElementValue(elem, "DocNumber", "");

			string str = XmlUtils.GetElementValue(elem, "TxnDate", "");
			if (!string.IsNullOrWhiteSpace(str))
				Date = DateTime.ParseExact(str, "yyyy-MM-dd", CultureInfo.InvariantCulture);

			// GetElementsByTagName searches every descendant. The first Line with a non-blank Id
			// supplies ItemName, reduced to the first line of its Description.
			foreach (XmlElement lineElem in elem.GetElementsByTagName("Line"))
			{
				if (!string.IsNullOrWhiteSpace(XmlUtils.GetElementValue(lineElem, "Id", "")))
				{
					ItemName = StringUtils.GetFirstLine(XmlUtils.GetElementValue(lineElem, "Description", ""));
					break;
				}
			}

			str = XmlUtils.GetElementValue(elem, "DocType", "");
			if (!string.IsNullOrWhiteSpace(str))
				DocType = str;

			str = XmlUtils.GetElementValue(elem, "TrackingNum", "");
			if (!string.IsNullOrWhiteSpace(str))
				TrackingNumber = str;

			// The value is cast straight to CarrierCode, and a missing element gives -1.
			Carrier = (CarrierCode)XmlUtils.GetElementValue(elem, "CarrierCode", -1);

			XmlElement mdElem = XmlUtils.GetFirstElement(elem, "MetaData");
			if (mdElem != null)
			{
				str = XmlUtils.GetElementValue(mdElem, "LastUpdatedTime", "");
				if (!string.IsNullOrWhiteSpace(str))
					LastUpdateDate = DateTime.ParseExact(str, "yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);

				str = XmlUtils.GetElementValue(mdElem, "CreateTime", "");
				if (!string.IsNullOrWhiteSpace(str))
					CreateDate = DateTime.ParseExact(str, "yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture);
			}

			XmlElement compElem = XmlUtils.GetFirstElement(elem, "CustomerRef");
			if (compElem != null && compElem.HasAttribute("name"))
				CompanyName = compElem.GetAttribute("name");

			if (elem.HasAttribute("status") && elem.GetAttribute("status").Equals("Deleted", StringComparison.InvariantCultureIgnoreCase))
				IsDeleted = true;

			str = XmlUtils.GetElementValue(elem, "PrivateNote", "");
			if (!string.IsNullOrWhiteSpace(str) && str.Equals("Voided", StringComparison.InvariantCultureIgnoreCase))
				IsVoided = true;

			str = XmlUtils.GetElementValue(elem, "TotalAmt", "");
			if (!string.IsNullOrWhiteSpace(str))
				Value = str;
		}

		/// <summary>
		/// Reads the format written by Serialize. Flags count as set only for the exact text
		/// "true", except Seen, which is true when absent. Dates other than TxnDate use
		/// DateTime.Parse and the current culture, matching Serialize's ToString().
		/// </summary>
		public void Deserialize(XmlElement elem)
		{
			OwnId = XmlUtils.GetElementValue(elem, "Id", "");
			// An absent DocType becomes "", which OfType still treats as an invoice.
			DocType = XmlUtils.GetElementValue(elem, "DocType", "");

			No = XmlUtils.GetElementValue(elem, "DocNumber", "");

			string str;

			str = XmlUtils.GetElementValue(elem, "TxnDate", "");
			if (!string.IsNullOrWhiteSpace(str))
				Date = DateTime.ParseExact(str, "yyyy-MM-dd", CultureInfo.InvariantCulture);

			str = XmlUtils.GetElementValue(elem, "Seen", "");
			IsSeen = string.IsNullOrEmpty(str) || str == "true";

			str = XmlUtils.GetElementValue(elem, "PrintingFailed", "");
			PrintingFailed = !string.IsNullOrEmpty(str) && str == "true";

			str = XmlUtils.GetElementValue(elem, "SendingFailed", "");
			SendingFailed = !string.IsNullOrEmpty(str) && str == "true";

			str = XmlUtils.GetElementValue(elem, "Updated", "");
			IsUpdated = !string.IsNullOrEmpty(str) && str == "true";

			str = XmlUtils.GetElementValue(elem, "ItemName", "");
			if (!string.IsNullOrWhiteSpace(str))
				ItemName = StringUtils.GetFirstLine(str);

			str = XmlUtils.GetElementValue(elem, "PrintDate", "");
			if (!string.IsNullOrWhiteSpace(str))
				PrintDate = DateTime.Parse(str);

			str = XmlUtils.GetElementValue(elem, "SendDate", "");
			if (!string.IsNullOrWhiteSpace(str))
				SendDate = DateTime.Parse(str);

			str = XmlUtils.GetElementValue(elem, "LastUpdateDate", "");
			if (!string.IsNullOrWhiteSpace(str))
				LastUpdateDate = DateTime.Parse(str);

			str = XmlUtils.GetElementValue(elem, "CreateDate", "");
			// Older records without CreateDate fall back to LastUpdateDate, which may itself be
			// MinValue.
			if (!string.IsNullOrWhiteSpace(str))
				CreateDate = DateTime.Parse(str);
			else
				CreateDate = LastUpdateDate;

			str = XmlUtils.GetElementValue(elem, "CompanyName", "");
			if (!string.IsNullOrWhiteSpace(str))
				CompanyName = str;

			str = XmlUtils.GetElementValue(elem, "TotalAmt", "");
			if (!string.IsNullOrWhiteSpace(str))
				Value = str;

			// Records without a Source element are taken to come from QuickBooksOnline.
			str = XmlUtils.GetElementValue(elem, "Source", "");
			if (!string.IsNullOrWhiteSpace(str))
				Source = ServiceType.FromId(str);
			else
				Source = ServiceType.QuickBooksOnline;
		}

		/// <summary>
		/// Default values are omitted: Seen appears only when false, and the failure and updated
		/// flags appear only when true. Deserialize restores these defaults when the elements are
		/// missing. Source is always written, so a null Source throws here.
		/// </summary>
		public void Serialize(XmlElement elem)
		{
			if (!string.IsNullOrWhiteSpace(OwnId))
				XmlUtils.SetElementValue(elem, "Id", OwnId);

			if (!string.IsNullOrWhiteSpace(DocType))
				XmlUtils.SetElementValue(elem, "DocType", DocType);

			if (!string.IsNullOrWhiteSpace(No))
				XmlUtils.SetElementValue(elem, "DocNumber", No);

			if (!string.IsNullOrWhiteSpace(ItemName))
				XmlUtils.SetElementValue(elem, "ItemName", ItemName);

			if (!string.IsNullOrWhiteSpace(CompanyName))
				XmlUtils.SetElementValue(elem, "CompanyName", CompanyName);

			if (!string.IsNullOrWhiteSpace(Value))
				XmlUtils.SetElementValue(elem, "TotalAmt", Value);

			if (Date != DateTime.MinValue)
				XmlUtils.SetElementValue(elem, "TxnDate", Date.ToString("yyyy-MM-dd"));

			if (PrintDate != DateTime.MinValue)
				XmlUtils.SetElementValue(elem, "PrintDate", PrintDate.ToString());

			if (SendDate != DateTime.MinValue)
				XmlUtils.SetElementValue(elem, "SendDate", SendDate.ToString());

			if (LastUpdateDate != DateTime.MinValue)
				XmlUtils.SetElementValue(elem, "LastUpdateDate", LastUpdateDate.ToString());

			if (CreateDate != DateTime.MinValue)
				XmlUtils.SetElementValue(elem, "CreateDate", CreateDate.ToString());

			if (!IsSeen)
				XmlUtils.SetElementValue(elem, "Seen", "false");

			if (PrintingFailed)
				XmlUtils.SetElementValue(elem, "PrintingFailed", "true");

			if (SendingFailed)
				XmlUtils.SetElementValue(elem, "SendingFailed", "true");

			if (IsUpdated)
				XmlUtils.SetElementValue(elem, "Updated", "true");

			XmlUtils.SetElementValue(elem, "Source", Source.Id);
		}
	}
}
