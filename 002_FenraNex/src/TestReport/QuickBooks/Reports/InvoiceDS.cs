/*
 * Builds a flat, print-ready object from one exported invoice or purchase-order XML element. Every
 * property starts as an empty string, zero or DateTime.MinValue and is filled only by Deserialize.
 * Deserialize reads the element from top to bottom: header numbers and dates, amounts and display
 * flags, the customer, the company, the billing and shipping addresses, the terms and the tax. It
 * then reads each Line element, which becomes an InvoiceDS.Line or sets SubTotal or the discount
 * fields. The customer first and last names are shared between steps: the address filters
 * lineContains and lineContainsName read them, so they are cleared only after both address blocks
 * are done.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Commons;

namespace TestReport.QuickBooks.Reports
{
    public class InvoiceDS
    {
        /// <summary>
        /// Per-class log4net logger, used only to record a failed Deserialize before the exception
        /// is rethrown.
        /// </summary>
        log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(InvoiceDS));
                

        /// <summary>
        /// Sets every string to "" so bound report fields never see null. DateTime.MinValue stands
        /// for a date the XML did not supply. Lines stays null until Deserialize runs.
        /// </summary>
        public InvoiceDS()
        {
            this.Id = "";
            this.Number = "";
            this.PONumber = "";
            this.SONumber = "";
            this.Date = DateTime.MinValue;
            this.DueDate = DateTime.MinValue;
            this.Total = 0;
            this.BalanceDue = 0;
            this.SubTotal = 0;
            this.Terms = "";
            this.DiscountSum = 0;
            this.DiscountPercent = 0;
            this.TaxSum = 0;
            this.TaxPercent = 0;
            this.ShippingCost = 0;
            this.CustomerName = "";
            this.CustomerFirstName = "";
            this.CustomerLastName = "";
            this.CustomerMemo = "";
            this.CustomerAddr = "";
            this.CustomerCity = "";
            this.CustomerState = "";
            this.CustomerCountry = "";
            this.CustomerZip = "";
            this.CustomerEMail = "";
            this.CustomerPhone = "";
            this.ShippingName = "";
            this.ShippingAddr = "";
            this.ShippingCity = "";
            this.ShippingState = "";
            this.ShippingCountry = "";
            this.ShippingZip = "";
            this.ShippingEMail = "";
            this.ShippingPhone = "";
            this.CompanyName = "";
            this.CompanyEMail = "";
            this.CompanyAddr = "";
            this.CompanyCity = "";
            this.CompanyState = "";
            this.CompanyZip = "";
            this.CompanyCountry = "";
            this.CompanyPhone = "";

            // These defaults hold unless the XML carries a non-empty ShowSecondItemLine or
            // ShowLineNumbers element.
            this.ShowSecondItemLine = true;
            this.ShowLineNumbers = false;

            // A one-element list holding this same instance, so the invoice can be passed wherever
            // a list of InvoiceDS is expected.
            this.This = new List<InvoiceDS>();
            this.This.Add(this);
        }

        public List<InvoiceDS> This { get; private set; }

        public string Id { get; private set; }
        public string Number { get; private set; }
        public string PONumber { get; private set; }
        public string SONumber { get; private set; }

        public string Terms { get; private set; }

        /// <summary>
        /// Both stay DateTime.MinValue when TxnDate or DueDate is absent or empty.
        /// </summary>
        public DateTime Date { get; private set; }
        public DateTime DueDate { get; private set; }

        public decimal Total { get; private set; }
        public decimal BalanceDue { get; private set; }
        public decimal SubTotal { get; private set; }

        public decimal DiscountSum { get; private set; }
        public decimal DiscountPercent { get; private set; }

        public decimal TaxSum { get; private set; }
        public decimal TaxPercent { get; private set; }

        public decimal ShippingCost { get; private set; }

        /// <summary>
        /// Derived rather than stored; for example, Total 120 and BalanceDue 20 give Payment 100.
        /// Before Deserialize both are 0, so it is 0.
        /// </summary>
        public decimal Payment { get { return Total - BalanceDue; } }

        public string CustomerName { get; private set; }
        public string CustomerFirstName { get; private set; }
        public string CustomerLastName { get; private set; }
        public string CustomerMemo { get; private set; }
        public string CustomerAddr { get; private set; }
        public string CustomerCity { get; private set; }
        public string CustomerState { get; private set; }
        public string CustomerCountry { get; private set; }
        public string CustomerZip { get; private set; }
        public string CustomerPhone { get; private set; }
        public string CustomerEMail { get; private set; }

        public string ShippingName { get; private set; }
        public string ShippingAddr { get; private set; }
        public string ShippingCity { get; private set; }
        public string ShippingState { get; private set; }
        public string ShippingCountry { get; private set; }
        public string ShippingZip { get; private set; }
        public string ShippingPhone { get; private set; }
        public string ShippingEMail { get; private set; }


        public string CompanyName { get; private set; }
        public string CompanyEMail { get; private set; }
        public string CompanyAddr { get; private set; }
        public string CompanyCity { get; private set; }
        public string CompanyState { get; private set; }
        public string CompanyZip { get; private set; }
        public string CompanyPhone { get; private set; }
        public string CompanyCountry { get; private set; }

        public bool ShowSecondItemLine { get; private set; }
        public bool ShowLineNumbers { get; private set; }

        /// <summary>
        /// Filled in document order, including unnumbered lines, with No 0.
        /// </summary>
        public List<Line> Lines { get; private set; }

        /// <summary>
        /// Must be called once on a fresh instance; a second call overwrites the scalar fields and
        /// rebuilds Lines. Each optional value is assigned only when its element is present and
        /// non-empty, so constructor defaults survive gaps. Any exception is logged and rethrown;
        /// properties set before the failure keep their new values.
        /// </summary>
        public void Deserialize(XmlElement elem)
        {
            try
            {
                this.Id = XmlUtils.GetElementValue(elem, "Id", "");
                this.Number = XmlUtils.GetElementValue(elem, "DocNumber", "").Trim();
                this.PONumber = XmlUtils.GetElementValue(elem, "PONumber", "").Trim();
                this.SONumber = XmlUtils.GetElementValue(elem, "SONumber", "").Trim();

                // ParseExact with the invariant culture accepts only the form 2024-03-05, so any
                // time part or other layout throws a FormatException.
                String v = XmlUtils.GetElementValue(elem, "TxnDate", "");
                if (!String.IsNullOrEmpty(v))
                    Date = DateTime.ParseExact(v, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                v = XmlUtils.GetElementValue(elem, "DueDate", "");
                if (!String.IsNullOrEmpty(v))
                    DueDate = DateTime.ParseExact(v, "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

                // Amounts are parsed with the invariant culture, so the XML uses a dot as the
                // decimal separator whatever the machine's culture.
                v = XmlUtils.GetElementValue(elem, "TotalAmt", "");
                if (!String.IsNullOrEmpty(v))
                    this.Total = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);

                v = XmlUtils.GetElementValue(elem, "Balance", "");
                if (!String.IsNullOrEmpty(v))
                    this.BalanceDue = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);

                v = XmlUtils.GetElementValue(elem, "ShippingCost", "");
                if (!String.IsNullOrEmpty(v))
                    this.ShippingCost = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);

                // Any non-empty value other than "true" (in any letter case) turns the flag off;
                // "True" gives true, "yes" gives false.
                v = XmlUtils.GetElementValue(elem, "ShowSecondItemLine", "");
                if (!String.IsNullOrEmpty(v))
                    this.ShowSecondItemLine = v.Equals("true", StringComparison.InvariantCultureIgnoreCase);

                v = XmlUtils.GetElementValue(elem, "ShowLineNumbers", "");
                if (!String.IsNullOrEmpty(v))
                    this.ShowLineNumbers = v.Equals("true", StringComparison.InvariantCultureIgnoreCase);


                // oMiddleName and oFullName carry customer facts forward to the billing-address
                // and end-of-name steps below.
                String oMiddleName = null;
                bool oFullName = false;
                XmlElement oCustomer = XmlUtils.GetFirstElement(elem, "Customer");
                if (oCustomer != null)
                {
                    this.CustomerFirstName = XmlUtils.GetElementValue(oCustomer, "GivenName", "").Trim();
                    this.CustomerLastName = XmlUtils.GetElementValue(oCustomer, "FamilyName", "").Trim();
                    this.CustomerName = XmlUtils.GetElementValue(oCustomer, "CompanyName", "").Trim();
                    // Without a company name, the display name is built from the person's names;
                    // "John" and "" give "John", because Trim removes the trailing space.
                    if (string.IsNullOrEmpty(CustomerName))
                    {
                        this.CustomerName = (CustomerFirstName + " " + CustomerLastName).Trim();
                    }

                    // True when both names appear as whole words in CustomerName, which is always
                    // so when CustomerName was just built from them. The flag later clears the
                    // separate first and last names.
                    if (!String.IsNullOrEmpty(CustomerFirstName) && lineContains(CustomerName, CustomerFirstName) && !String.IsNullOrEmpty(CustomerLastName) && lineContains(CustomerName, CustomerLastName))
                    {
                        oFullName = true;
                    }

                    oMiddleName = XmlUtils.GetElementValue(oCustomer, "MiddleName", "").Trim();

                    // This Customer-level phone is overwritten if BillAddr has its own
                    // PrimaryPhone.
                    oCustomer = XmlUtils.GetFirstElement(oCustomer, "PrimaryPhone");
                    if (oCustomer != null)
                    {
                        this.CustomerPhone = XmlUtils.GetElementValue(oCustomer, "FreeFormNumber", "").Trim();
                    }
                }


                // Last fallback for the name: the name attribute of CustomerRef, used only when
                // neither Customer yielded a name.
                if (string.IsNullOrEmpty(CustomerName))
                {
                    oCustomer = XmlUtils.GetFirstElement(elem, "CustomerRef");
                    if (oCustomer != null)
                    {
                        if (oCustomer.HasAttribute("name"))
                        {
                            this.CustomerName = oCustomer.GetAttribute("name").Trim();
                        }
                    }
                }

                this.CustomerMemo = XmlUtils.GetElementValue(elem, "CustomerMemo", "").Trim();



                // The company block runs before the address blocks because ShippingName for
                // purchase orders copies CompanyName.
                XmlElement oCompanyInfo = XmlUtils.GetFirstElement(elem, "CompanyInfo");
                if (oCompanyInfo != null)
                {
                    this.CompanyName = XmlUtils.GetElementValue(oCompanyInfo, "CompanyName", "").Trim();

                    XmlElement oCompanyAddr = XmlUtils.GetFirstElement(oCompanyInfo, "CompanyAddr");
                    if (oCompanyAddr != null)
                    {
                        this.CompanyAddr = "";
                        int i = 1;
                        while (true)
                        {
                            // Reads Line1, Line2 and so on until a lookup gives null, the default
                            // passed here. Numbering must therefore be contiguous; a missing Line2
                            // hides Line3.
                            String line = XmlUtils.GetElementValue(oCompanyAddr, "Line" + i, null);
                            if (line == null)
                                break;

                            line = line.Trim();
                            // Drops lines that name the company. With CompanyName "North Supply",
                            // the lines "North Supply" and "12 Main St" give CompanyAddr "12 Main
                            // St". The kept lines are joined with CRLF.
                            if (!lineContains(line, CompanyName))
                            {
                                if (this.CompanyAddr.Length > 0)
                                    this.CompanyAddr += "\r\n";

                                this.CompanyAddr += line;
                            }
                            i++;
                        }

                        this.CompanyCity = XmlUtils.GetElementValue(oCompanyAddr, "City", "").Trim();
                        this.CompanyState = XmlUtils.GetElementValue(oCompanyAddr, "CountrySubDivisionCode", "").Trim();
                        this.CompanyZip = XmlUtils.GetElementValue(oCompanyAddr, "PostalCode", "").Trim();

                    }

                    // Country is read from CompanyInfo itself, not from CompanyAddr, so it is set
                    // even when there is no address element.
                    this.CompanyCountry = XmlUtils.GetElementValue(oCompanyInfo, "Country", "").Trim();

                    oCompanyAddr = XmlUtils.GetFirstElement(oCompanyInfo, "Email");
                    if (oCompanyAddr != null)
                    {
                        this.CompanyEMail = XmlUtils.GetElementValue(oCompanyAddr, "Address", "").Trim();
                    }

                    oCompanyAddr = XmlUtils.GetFirstElement(oCompanyInfo, "PrimaryPhone");
                    if (oCompanyAddr != null)
                    {
                        this.CompanyPhone = XmlUtils.GetElementValue(oCompanyAddr, "FreeFormNumber", "").Trim();
                    }
                }


                // The billing address feeds the Customer* fields. The name filter here uses the
                // last name before any middle name is added to it.
                XmlElement oCustomerAddr = XmlUtils.GetFirstElement(elem, "BillAddr");
                if (oCustomerAddr != null)
                {
                    this.CustomerAddr = "";
                    int i = 1;
                    while (true)
                    {
                        String line = XmlUtils.GetElementValue(oCustomerAddr, "Line" + i, null);
                        if (line == null)
                            break;

                        line = line.Trim();
                        // A line is dropped when it contains the whole display name or the
                        // person's name in one of the forms that lineContainsName accepts.
                        if (!lineContains(line, CustomerName) && !lineContainsName(line, CustomerFirstName, CustomerLastName))
                        {
                            if (this.CustomerAddr.Length > 0)
                                this.CustomerAddr += "\r\n";

                            this.CustomerAddr += line;
                        }
                        i++;
                    }

                    // City, state, country and postal code are read only when a City element
                    // exists; without City all four stay empty even if the others are present.
                    if(XmlUtils.GetFirstElement(oCustomerAddr, "City") != null) {
                        this.CustomerCity = XmlUtils.GetElementValue(oCustomerAddr, "City", "").Trim();
                        this.CustomerState = XmlUtils.GetElementValue(oCustomerAddr, "CountrySubDivisionCode", "").Trim();
                        this.CustomerCountry = XmlUtils.GetElementValue(oCustomerAddr, "Country", "").Trim();
                        this.CustomerZip = XmlUtils.GetElementValue(oCustomerAddr, "PostalCode", "").Trim();
                    }
                    
                    // Runs only when BillAddr exists and after its filter loop. For example, "Q"
                    // and "Smith" give CustomerLastName "Q Smith", and the shipping filter then
                    // uses that combined value.
                    if (!string.IsNullOrEmpty(oMiddleName))
                    {
                        if (!string.IsNullOrEmpty(CustomerLastName))
                        {
                            CustomerLastName = oMiddleName + " " + CustomerLastName;
                        }
                        else
                        {
                            CustomerLastName = oMiddleName;
                        }
                    }


                    // A BillAddr phone element replaces any Customer phone, even when its
                    // FreeFormNumber is empty.
                    oCustomerAddr = XmlUtils.GetFirstElement(oCustomerAddr, "PrimaryPhone");
                    if (oCustomerAddr != null)
                    {
                        this.CustomerPhone = XmlUtils.GetElementValue(oCustomerAddr, "FreeFormNumber", "").Trim();
                    }
                }

                oCustomerAddr = XmlUtils.GetFirstElement(elem, "BillEmail");
                if (oCustomerAddr != null)
                {
                    CustomerEMail = XmlUtils.GetElementValue(oCustomerAddr, "Address", "").Trim();
                }

                // For a purchase order the shipping block names the company. Otherwise it names
                // the customer.
                XmlElement oShippingAddr = XmlUtils.GetFirstElement(elem, "ShipAddr");
                if (oShippingAddr != null)
                {
                    // Only the exact value "purchase_order", in any letter case, selects the
                    // company; anything else, including no DocType, selects the customer.
                    String oDocType = XmlUtils.GetElementValue(elem, "DocType", "").Trim();
                    bool oPurchaseOrder = oDocType.Equals("purchase_order", StringComparison.InvariantCultureIgnoreCase);
                    if (oPurchaseOrder)
                    {
                        ShippingName = CompanyName;
                    }
                    else
                    {
                        ShippingName = CustomerName;
                    }

                    this.ShippingAddr = "";
                    int i = 1;
                    while (true)
                    {
                        String line = XmlUtils.GetElementValue(oShippingAddr, "Line" + i, null);
                        if (line == null)
                            break;

                        line = line.Trim();
                        // && binds tighter than ||, so purchase orders keep every line unfiltered.
                        // Other documents drop lines naming ShippingName or the customer's person
                        // name.
                        if (oPurchaseOrder || !lineContains(line, ShippingName) && !lineContainsName(line, CustomerFirstName, CustomerLastName))
                        {
                            if (this.ShippingAddr.Length > 0)
                                this.ShippingAddr += "\r\n";

                            this.ShippingAddr += line;
                        }
                        i++;
                    }

                    // As with billing, the locality fields depend on a City element being present.
                    if (XmlUtils.GetFirstElement(oShippingAddr, "City") != null)
                    {
                        this.ShippingCity = XmlUtils.GetElementValue(oShippingAddr, "City", "").Trim();
                        this.ShippingState = XmlUtils.GetElementValue(oShippingAddr, "CountrySubDivisionCode", "").Trim();
                        this.ShippingCountry = XmlUtils.GetElementValue(oShippingAddr, "Country", "").Trim();
                        this.ShippingZip = XmlUtils.GetElementValue(oShippingAddr, "PostalCode", "").Trim();
                    }

                    oShippingAddr = XmlUtils.GetFirstElement(oShippingAddr, "PrimaryPhone");
                    if (oShippingAddr != null)
                    {
                        this.ShippingPhone = XmlUtils.GetElementValue(oShippingAddr, "FreeFormNumber", "").Trim();
                    }
                }

                // Cleared only now, because the billing and shipping filters above need the
                // separate names to recognise name lines.
                if (oFullName)
                {
                    CustomerFirstName = "";
                    CustomerLastName = "";
                }

                oShippingAddr = XmlUtils.GetFirstElement(elem, "ShipEmail");
                if (oShippingAddr != null)
                {
                    ShippingEMail = XmlUtils.GetElementValue(oShippingAddr, "Address", "").Trim();
                }

                // Terms comes from the Name child of Term and stays "" if there is no Term.
                XmlElement oTerms = XmlUtils.GetFirstElement(elem, "Term");
                if (oTerms != null)
                {
                    this.Terms = XmlUtils.GetElementValue(oTerms, "Name", "").Trim();
                }

                // TaxPercent is filled only if TotalTax is non-empty and the first TaxLine's
                // TaxLineDetail has PercentBased exactly "true". Here the comparison is
                // case-sensitive, unlike the Show flags.
                XmlElement oTax = XmlUtils.GetFirstElement(elem, "TxnTaxDetail");
                if (oTax != null)
                {
                    v = XmlUtils.GetElementValue(oTax, "TotalTax", "");
                    if (!String.IsNullOrEmpty(v))
                    {
                        this.TaxSum = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);

                        oTax = XmlUtils.GetFirstElement(oTax, "TaxLine");
                        if (oTax != null)
                        {
                            oTax = XmlUtils.GetFirstElement(oTax, "TaxLineDetail");
                            if (oTax != null)
                            {
                                v = XmlUtils.GetElementValue(oTax, "PercentBased", "");
                                if (v != null && v == "true")
                                {
                                    v = XmlUtils.GetElementValue(oTax, "TaxPercent", "");
                                    if (!String.IsNullOrEmpty(v))
                                        this.TaxPercent = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
                                }
                            }
                        }
                    }
                }

                // lix counts only numbered item lines, so description-only lines do not take up a
                // number.
                int lix = 1;
                this.Lines = new List<Line>();
                // GetElementsByTagName returns every descendant element named Line in document
                // order, at any depth, so the cast to XmlElement always holds.
                foreach (XmlNode line in elem.GetElementsByTagName("Line"))
                {
                    // A non-blank Id marks an item line. Lines without an Id are summary lines,
                    // handled by DetailType in the else branch.
                    if (!string.IsNullOrWhiteSpace(XmlUtils.GetElementValue((XmlElement)line, "Id", "")))
                    {
                        Line lin = new Line();
                        lin.Deserialize((XmlElement)line);

                        // A line is numbered if any of amount, price or quantity was given. For
                        // example, an amount line, a line with only a description, and another
                        // amount line get 1, 0 and 2, provided the middle one has
                        // SalesItemLineDetail.
                        if (!lin.EmptyAmount || !lin.EmptyPrice || !lin.EmptyQty)
                        {
                            lin.No = lix++;
                        }

                        Lines.Add(lin);
                    }
                    else
                    {
                        String oDetailType = XmlUtils.GetElementValue((XmlElement)line, "DetailType", "");
                        if (!String.IsNullOrEmpty(oDetailType))
                        {
                            // If several subtotal lines occur, the last one parsed wins.
                            if (oDetailType.Equals("SubTotalLineDetail", StringComparison.InvariantCultureIgnoreCase))
                            {
                                v = XmlUtils.GetElementValue((XmlElement)line, "Amount", "");
                                if (!String.IsNullOrEmpty(v))
                                    this.SubTotal = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else if (oDetailType.Equals("DiscountLineDetail", StringComparison.InvariantCultureIgnoreCase))
                            {
                                // DiscountSum needs an Amount. The percentage is taken only when
                                // DiscountLineDetail has PercentBased exactly "true" and a
                                // non-empty DiscountPercent.
                                v = XmlUtils.GetElementValue((XmlElement)line, "Amount", "");
                                if (!String.IsNullOrEmpty(v))
                                {
                                    this.DiscountSum = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);

                                    XmlElement lineDet = XmlUtils.GetFirstElement((XmlElement)line, "DiscountLineDetail");
                                    if (lineDet != null)
                                    {
                                        v = XmlUtils.GetElementValue(lineDet, "PercentBased", "");
                                        if (v != null && v == "true")
                                        {
                                            v = XmlUtils.GetElementValue(lineDet, "DiscountPercent", "");
                                            if (!String.IsNullOrEmpty(v))
                                                this.DiscountPercent = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logged here and rethrown with throw; so the caller still gets the original
                // exception and stack.
                m_Logger.Error("Deserialize() failed.", ex);
                throw;
            }
        }


        /// <summary>
        /// Tells whether a line names the person. If the last name appears as a word, the first
        /// name must appear too. For example, "Smith Hardware" with John/Smith is kept. Otherwise
        /// run-together forms are tried: "JohnSmith", "JSmith" and "SmithJohn". "John Street"
        /// matches none and is kept.
        /// </summary>
        bool lineContainsName(string line, string firstName, string lastName)
        {
            if (string.IsNullOrWhiteSpace(line) || (string.IsNullOrWhiteSpace(firstName) && string.IsNullOrWhiteSpace(lastName)))
            {
                return false;
            }


            // Once the last name is found, the result depends only on the first name; the
            // concatenated forms below are not tried.
            if (!string.IsNullOrWhiteSpace(lastName) && lineContains(line, lastName))
            {
                if (!string.IsNullOrWhiteSpace(firstName))
                {
                    return lineContains(line, firstName);
                }
                else
                {
                    return true;
                }

            }
            else if (!string.IsNullOrWhiteSpace(firstName))
            {
                // With an empty last name these reduce to the first name alone and to its first
                // letter alone, so a standalone "J" word matches for "John".
                if (lineContains(line, firstName + lastName))
                {
                    return true;
                }

                if (lineContains(line, firstName[0] + lastName))
                {
                    return true;
                }

                if (lineContains(line, lastName + firstName))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Case-insensitive whole-word search using the current culture. Only the first occurrence
        /// is checked. "Smithson Ltd" does not contain "Smith" because a letter follows, while "Dr.
        /// Smith" does.
        /// </summary>
        bool lineContains(string line, string str)
        {
            // Blank input, or a search string longer than the line, never matches.
            if (!string.IsNullOrWhiteSpace(str) && !string.IsNullOrWhiteSpace(line) && str.Length <= line.Length)
            {
                int i = line.IndexOf(str, StringComparison.CurrentCultureIgnoreCase);
                if (i >= 0)
                {
                    // The character before the match must be whitespace or punctuation, unless the
                    // match starts the line.
                    if (i > 0)
                    {
                        char ch = line[i - 1];
                        if (!char.IsWhiteSpace(ch) && !char.IsPunctuation(ch))
                            return false;
                    }
                    // The same rule applies after the match; a match ending at the line's end
                    // passes.
                    if (i + str.Length < line.Length)
                    {
                        char ch = line[i + str.Length];
                        if (!char.IsWhiteSpace(ch) && !char.IsPunctuation(ch))
                            return false;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// One printable item row. The Empty* flags record whether a value was present, because 0
        /// alone cannot tell a missing value from a real zero.
        /// </summary>
        public class Line
        {

            /// <summary>
            /// Per-class logger, used only when a line fails to parse.
            /// </summary>
            log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(Line));

            public Line()
            {
                this.Amount = 0;
                this.Qty = 0;
                this.Price = 0;

                this.Description = "";
                this.Name = "";
                this.Upc = "";
                this.Sku = "";

                // All flags start false; Deserialize sets each one to true when its value is
                // missing.
                this.EmptyPrice = false;
                this.EmptyQty = false;
                this.EmptyAmount = false;

                this.No = 0;
            }

            public string Name { get; private set; }
            public string Description { get; private set; }
            public decimal Price { get; private set; }
            public decimal Amount { get; private set; }
            public decimal Qty { get; private set; }
            public string Upc { get; private set; }
            public string Sku { get; private set; }
            public bool EmptyPrice { get; private set; }
            public bool EmptyQty { get; private set; }
            public bool EmptyAmount { get; private set; }
            /// <summary>
            /// Public setter, because the owning InvoiceDS assigns the sequence number after
            /// parsing.
            /// </summary>
            public int No { get; set; }


            /// <summary>
            /// Called by InvoiceDS with an element that has a non-blank Id. Quantity, price, name,
            /// UPC and SKU are read only when a SalesItemLineDetail child exists.
            /// </summary>
            public void Deserialize(XmlElement elem)
            {
                try
                {
                    // Description is kept untrimmed, unlike the other text fields.
                    this.Description = XmlUtils.GetElementValue(elem, "Description", "");

                    // An empty or absent Amount leaves Amount 0 and sets EmptyAmount true.
                    String v = XmlUtils.GetElementValue(elem, "Amount", "");
                    if (!String.IsNullOrEmpty(v))
                    {
                        this.Amount = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
                        this.EmptyAmount = false;
                    }
                    else
                    {
                        this.EmptyAmount = true;
                    }

                    XmlElement oItem = XmlUtils.GetFirstElement(elem, "SalesItemLineDetail");
                    if (oItem != null)
                    {
                        // An empty Qty sets EmptyQty true; Qty stays 0.
                        v = XmlUtils.GetElementValue(elem, "Qty", "");
                        if (!String.IsNullOrEmpty(v))
                        {
                            this.Qty = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
                            this.EmptyQty = false;
                        }
                        else
                        {
                            this.EmptyQty = true;
                        }

                        // A whitespace-only UnitPrice also counts as empty here.
                        v = XmlUtils.GetElementValue(elem, "UnitPrice", "");
                        if (!String.IsNullOrWhiteSpace(v))
                        {
                            this.Price = decimal.Parse(v, System.Globalization.CultureInfo.InvariantCulture);
                            this.EmptyPrice = false;
                        }
                        else
                        {
                            this.EmptyPrice = true;
                        }

                        // The item's printable name comes from the name attribute of ItemRef;
                        // without it, Name stays "".
                        oItem = XmlUtils.GetFirstElement(oItem, "ItemRef");
                        if (oItem != null)
                        {
                            if (oItem.HasAttribute("name"))
                            {
                                this.Name = oItem.GetAttribute("name").Trim();
                            }
                        }

                        // UPC and SKU are stored only when non-empty, so their constructor default
                        // "" remains otherwise.
                        v = XmlUtils.GetElementValue(elem, "Upc", "");
                        if (!String.IsNullOrEmpty(v))
                            this.Upc = v.Trim();

                        v = XmlUtils.GetElementValue(elem, "Sku", "");
                        if (!String.IsNullOrEmpty(v))
                            this.Sku = v.Trim();
                    }
                    else
                    {
                        // Only EmptyPrice is set here. EmptyQty keeps its constructor value false,
                        // so the owner still gives this line a number.
                        EmptyPrice = true;
                    }
                }
                catch (Exception ex)
                {
                    // Logged and rethrown, so the InvoiceDS Deserialize catch logs the same
                    // failure again before passing it on.
                    m_Logger.Error("Deserialize() failed.", ex);
                    throw;
                }
            }


        }
    }
}
