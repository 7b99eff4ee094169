/*
 * Fills a customer's billing address, phone and contact name from a customer XML element, and
 * writes the non-null values back out as flat child elements. Deserialize reads the nested
 * BillAddr and phone elements and joins the name parts. Serialize uses its own element names
 * (StreetAddr1, State, Country, Phone), so its output does not have the shape Deserialize reads.
 * Properties stay null until Deserialize finds a value, and Serialize skips the null ones.
 */
using System;
using System.Xml;

using Commons;

namespace FenraNex
{
	public class Customer
	{
		public Customer()
		{
			StreetAddress1 = null;
			StreetAddress2 = null;
			City = null;
			State = null;
			PostalCode = null;
			CountryCode = null;
			Phone = null;
			ContactPerson = null;
		}

		public string StreetAddress1 { get; protected set; }
		public string StreetAddress2 { get; protected set; }
		public string City { get; protected set; }
		public string State { get; protected set; }
		public string PostalCode { get; protected set; }
		public string CountryCode { get; protected set; }
		public string Phone { get; protected set; }
		public string ContactPerson { get; protected set; }

		/// <summary>
		/// Only fields whose source element is present get overwritten. When BillAddr is missing,
		/// all address properties keep their earlier values.
		/// </summary>
		public void Deserialize(XmlElement elem)
		{
			XmlElement addrElem = XmlUtils.GetFirstElement(elem, "BillAddr");
			if (addrElem != null)
			{
				StreetAddress1 = XmlUtils.GetElementValue(addrElem, "Line1", null);
				StreetAddress2 = XmlUtils.GetElementValue(addrElem, "Line2", null);
				City = XmlUtils.GetElementValue(addrElem, "City", null);
				PostalCode = XmlUtils.GetElementValue(addrElem, "PostalCode", null);
				string country = XmlUtils.GetElementValue(addrElem, "Country", null);
				// A two-letter value is kept, upper-cased, only if Countries knows it as a code.
				// For example, " us " is trimmed to "us" and becomes "US". Any other length is
				// looked up as a country name instead.
				if (!string.IsNullOrWhiteSpace(country))
				{
					country = country.Trim();
					if (country.Length == 2)
					{
						if (Countries.GetNameByCode(country) != null)
							CountryCode = country.ToUpper();
					}
					else
						CountryCode = Countries.GetCodeByName(country);
				}
				State = XmlUtils.GetElementValue(addrElem, "CountrySubDivisionCode", null);
			}

			// The first element found among PrimaryPhone, AlternatePhone, Mobile and Fax wins. Its
			// FreeFormNumber is used even if it is missing, with no fall-through to the next
			// element.
			addrElem = XmlUtils.GetFirstElement(elem, "PrimaryPhone");
			if (addrElem == null)
				addrElem = XmlUtils.GetFirstElement(elem, "AlternatePhone");
			if (addrElem == null)
				addrElem = XmlUtils.GetFirstElement(elem, "Mobile");
			if (addrElem == null)
				addrElem = XmlUtils.GetFirstElement(elem, "Fax");

			if (addrElem != null)
				Phone = XmlUtils.GetElementValue(addrElem, "FreeFormNumber", null);

			// Title, GivenName, MiddleName, FamilyName and Suffix are joined by single spaces, and
			// blank parts are skipped. For example, Title "Dr" and FamilyName "Grey" give "Dr
			// Grey". If every part is blank, ContactPerson stays null.
			string val = "";

			string str = XmlUtils.GetElementValue(elem, "Title", null);
			if (!string.IsNullOrWhiteSpace(str))
				val = str;

			str = XmlUtils.GetElementValue(elem, "GivenName", null);
			if (!string.IsNullOrWhiteSpace(str))
			{
				if (!string.IsNullOrEmpty(val))
					val += " ";
				val += str;
			}
			str = XmlUtils.GetElementValue(elem, "MiddleName", null);
			if (!string.IsNullOrWhiteSpace(str))
			{
				if (!string.IsNullOrEmpty(val))
					val += " ";
				val += str;
			}
			str = XmlUtils.GetElementValue(elem, "FamilyName", null);
			if (!string.IsNullOrWhiteSpace(str))
			{
				if (!string.IsNullOrEmpty(val))
					val += " ";
				val += str;
			}
			str = XmlUtils.GetElementValue(elem, "Suffix", null);
			if (!string.IsNullOrWhiteSpace(str))
			{
				if (!string.IsNullOrEmpty(val))
					val += " ";
				val += str;
			}
			if (!string.IsNullOrWhiteSpace(val))
				ContactPerson = val;
		}

		public void Serialize(XmlElement elem)
		{
			if (StreetAddress1 != null)
				XmlUtils.SetElementValue(elem, "StreetAddr1", StreetAddress1);
			if (StreetAddress2 != null)
				XmlUtils.SetElementValue(elem, "StreetAddr2", StreetAddress2);
			if (City != null)
				XmlUtils.SetElementValue(elem, "City", City);
			if (State != null)
				XmlUtils.SetElementValue(elem, "State", State);
			if (PostalCode != null)
				XmlUtils.SetElementValue(elem, "PostalCode", PostalCode);
			if (CountryCode != null)
				XmlUtils.SetElementValue(elem, "Country", CountryCode);
			if (Phone != null)
				XmlUtils.SetElementValue(elem, "Phone", Phone);
			if (ContactPerson != null)
				XmlUtils.SetElementValue(elem, "ContactPerson", ContactPerson);
		}
	}
}
