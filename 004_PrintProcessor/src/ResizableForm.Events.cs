/*
 * Works out which kind of document the loaded print XML holds and what field values it carries,
 * using one shared resolver, and shows the result in two grids, a document-type combo box and the
 * printer and access-mode controls. doResoveDocument builds m_Resolver once, fills mPrintedStrings
 * from the page texts and runs detection by text, then OCR, then a default. It then rebuilds the
 * products grid and the extracted-fields grid, where row 0 is always the document type and rows
 * 1..n are the resolver's items in order. The other handlers react to later input. They recheck
 * products when the department changes, restore a field value when its checkbox is cleared, and
 * draw the chosen field's rectangle on the selection overlay. They also start panning or area
 * selection on mouse down and keep the access mode per document type in m_Context.
 */
using Commons;
using log4net;
using Newtonsoft.Json;
using PrintProcessor.Document;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace PrintProcessor
{
  public partial class ResizableForm : Form
  {
    /// <summary>
    /// Runs the whole resolve for mXmlDocument and returns early when there is none. Any exception
    /// that escapes is logged, and emitError is queued with BeginInvoke so it runs later on the
    /// form's thread, after this method has unwound.
    /// </summary>
    private void doResoveDocument()
    {
      try
      {
        m_Logger.Info("Begin document resolving ...");

        if(mXmlDocument == null)
        {
          m_Logger.Warn("No printed xml document");
          return;
        }

        // The grids and access panel are hidden first and shown again only at the end of a
        // successful pass. If there are no pages, or a step throws before that point, they stay
        // hidden.
        mProducts.Visible = false;
        mExtractedDataFields.Visible = false;
        m_AccessPanel.Visible = false;

        // The app name is the trimmed, upper-cased appName attribute, e.g. " pdfConverter " gives
        // "PDFCONVERTER". In that one case a pdf_producer attribute replaces it. A missing or
        // blank name becomes the lower-case "default".
        string appName = null;
        if(mXmlDocument.DocumentElement.HasAttribute("appName"))
        {
          appName = mXmlDocument.DocumentElement.GetAttribute("appName").Trim().ToUpper();
          if(appName == "PDFCONVERTER" && mXmlDocument.DocumentElement.HasAttribute("pdf_producer"))
            appName = mXmlDocument.DocumentElement.GetAttribute("pdf_producer").Trim().ToUpper();
        }

        if(string.IsNullOrWhiteSpace(appName))
          appName = "default";

        m_Logger.Info("App name: " + appName);

        // GetElementsByTagName finds Page elements at any depth. All the work below needs at least
        // one page; with none the method ends with everything still hidden.
        XmlNodeList pages = mXmlDocument.DocumentElement.GetElementsByTagName("Page");

        if(pages.Count > 0)
        {
          XmlElement pageEl = (XmlElement)pages[0];
          // DPI is read from the first page only, and a missing attribute counts as 0. The larger
          // of x and y is used for the texts of every page, e.g. 300 and 600 give 600.
          int xdpi = XmlUtils.GetAttributeValue(pageEl, "xdpi", 0);
          int ydpi = XmlUtils.GetAttributeValue(pageEl, "ydpi", 0);
          m_TextsDpi = Math.Max(xdpi, ydpi);

          // Without fit-to-printer scaling the texts map at their own DPI with no offset into the
          // preview.
          float filePreviewDpi = m_TextsDpi;
          int previewOffsetX = 0;
          int previewOffsetY = 0;

          // With fit-to-printer and a margin, the page is shrunk by sf so that it fits inside the
          // margins and is centred. For example, margin 25 at file DPI 200 is 50 px. On a
          // 1700x2200 image sf = min(1600/1700, 2100/2200) ≈ 0.941, the scaled size is 1600x2071,
          // and the offsets are 50 and 65 file pixels.
          if(m_Context.GetFitImageToPrinter())
          {
            if(mFilePrinterMarginX > 0f || mFilePrinterMarginY > 0f)
            {
              if(mOriginalFilePreviewImage != null)
              {
                int xpixels = mOriginalFilePreviewImage.Width;
                int ypixels = mOriginalFilePreviewImage.Height;

                // The margins are scaled by m_FileDpi / 100 into pixels of the original preview
                // image, so 25 at 200 DPI is 50 px.
                float xsafemargin = mFilePrinterMarginX * m_FileDpi / 100f;
                float ysafemargin = mFilePrinterMarginY * m_FileDpi / 100f;

                // The smaller ratio is used so that both sides fit. If the margins use up a whole
                // side, sf is zero or below, and the preview keeps its unscaled DPI and zero
                // offsets.
                float sf = Math.Min((xpixels-2f*xsafemargin)/xpixels, (ypixels-2f*ysafemargin)/ypixels);

                if(sf > 0f)
                {
                  int w = (int)(xpixels*sf + 0.5f);
                  int h = (int)(ypixels*sf + 0.5f);

                  // The text DPI is divided by sf before being handed to CalcOnScreenCoords, e.g.
                  // 600 / 0.941 ≈ 637.5.
                  filePreviewDpi /= sf;

                  // The offset is half the leftover pixels of the rounded scaled size, e.g. (2200
                  // - 2071) / 2 = 64.5, which rounds to 65. It is then rescaled from file pixels
                  // to preview pixels: at preview DPI 100 and file DPI 200 that gives 25 and 33.
                  xsafemargin = (int)((xpixels - w)/2f + 0.5f);
                  ysafemargin = (int)((ypixels - h)/2f + 0.5f);

                  previewOffsetX = (int)(xsafemargin * m_PreviewDpi / m_FileDpi + 0.5f);
                  previewOffsetY = (int)(ysafemargin * m_PreviewDpi / m_FileDpi + 0.5f);
                }
              }
            }
          }

          // The resolver is built and loaded only on the first call and reused afterwards. Custom
          // values are therefore loaded for the app name seen on that first call only.
          if(m_Resolver == null)
          {
            m_Logger.Info("Load resolver file ...");
            m_Resolver = new Document.Resolver(m_Context);
            m_Resolver.Load();
            m_Resolver.LoadCustomValues(appName);
          }

          // Printed strings are rebuilt on every call but filled only when the document has no
          // Fields element; the service path leaves the list empty.
          mPrintedStrings = new List<PrintedText>();

          XmlElement fieldsEl = XmlUtils.GetFirstElement(mXmlDocument.DocumentElement, "Fields");

          if(fieldsEl == null)
          {
            m_Logger.Info("No fields");

            // Each Text element is tagged with the index of its page and needs left, top, right
            // and bottom attributes, which are passed on as strings.
            for(int p = 0; p < pages.Count; p++)
            {
              XmlNodeList texts = ((XmlElement)pages[p]).GetElementsByTagName("Text");

              foreach(XmlElement textEl in texts)
              {
                string txt = textEl.InnerText;

                // When a text starts with the character 0x202a, both its first and its last
                // character are dropped, so a 5-character string keeps its middle 3.
                if(txt.Length > 0 && txt[0] == (char)0x202a)
                  txt = txt.Substring(1, txt.Length - 2);

                PrintedText ptext = new PrintedText(p,
                    txt,
                    textEl.Attributes["left"].Value,
                    textEl.Attributes["top"].Value,
                    textEl.Attributes["right"].Value,
                    textEl.Attributes["bottom"].Value);

                // Screen coordinates are worked out once here with the DPI and offsets from above.
                // processRowSelected later draws onScreenRect directly.
                ptext.CalcOnScreenCoords(filePreviewDpi, m_PreviewDpi, previewOffsetX, previewOffsetY);

                mPrintedStrings.Add(ptext);
              }
            }
          }

          bool isDocumentResolved = false;

          // A Fields element means the values come ready-made. Ids, tracking number (default ""),
          // carrier code (default -1) and the Fields, Products and Customer elements go straight
          // to the resolver, and no text or OCR detection runs.
          if(fieldsEl != null)
          {
            m_Logger.Info("DOCUMENT IS PROVIDED BY SERVICE");

            string documentId = null;
            string documentType = null;

            if(mXmlDocument.DocumentElement.HasAttribute("documentId"))
              documentId = mXmlDocument.DocumentElement.GetAttribute("documentId");

            if(mXmlDocument.DocumentElement.HasAttribute("documentType"))
              documentType = mXmlDocument.DocumentElement.GetAttribute("documentType");

            m_Resolver.LoadResolvedFields(documentId,
                documentType,
                XmlUtils.GetElementValue(mXmlDocument.DocumentElement, "TrackingNumber", ""),
                XmlUtils.GetElementValue(mXmlDocument.DocumentElement, "CarrierCode", -1),
                fieldsEl,
                XmlUtils.GetFirstElement(mXmlDocument.DocumentElement, "Products"),
                XmlUtils.GetFirstElement(mXmlDocument.DocumentElement, "Customer"));

            isDocumentResolved = true;
          }
          else
          {
            m_Logger.Info("DOCUMENT IS SENT OR PRINTED");

            // The type is detected only when the resolver holds none. Because the resolver is
            // reused, a type from an earlier pass stays unless it was cleared; the row-0 checkbox
            // handler clears it with SetDocumentType(null) before reprocessing.
            if(m_Resolver.GetDocumentType() == null)
            {
              if(mPrintedStrings.Count > 0)
                m_Resolver.ProcessDocumentType(mPrintedStrings, m_TextsDpi);

              // The fallback order is: text-based detection when there are strings, then OCR on
              // the page-0 preview, then the resolver's default type.
              if(m_Resolver.GetDocumentType() == null)
              {
                //we have to detect by OCR
                if(mFilePreviewImage == null)
                  mFilePreviewImage = Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(string.Format(m_PagePreviewFilePattern, 0))));

                m_Resolver.ProcessDocumentTypeOcr(mFilePreviewImage);

                if(m_Resolver.GetDocumentType() == null)
                {
                  //set default value
                  m_Resolver.SetDocumentType(m_Resolver.GetDefaultDocumentType());
                }
              }
            }

            if(mPrintedStrings.Count > 0)
            {
              // Text-based field extraction needs printed strings. With none, isDocumentResolved
              // stays false and the OCR step below is forced.
              m_Resolver.Process(mPrintedStrings, pages.Count, m_TextsDpi);
              isDocumentResolved = true;
            }

            // OCR also runs after a successful text pass when the resolver has custom OCR values,
            // so both sources can feed the items.
            if(!isDocumentResolved || m_Resolver.HasCustomValuesOcrDefined())
            {
              if(mFilePreviewImage == null)
                mFilePreviewImage = Image.FromStream(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(string.Format(m_PagePreviewFilePattern, 0))));

              m_Resolver.ProcessOcr(mFilePreviewImage);

              isDocumentResolved = true;
            }
          }

          if(isDocumentResolved)
          {
            // Any type other than PurchaseOrder, including null, is logged as INVOICE.
            m_Logger.Info("Document resolved as " + (m_Resolver.GetDocumentType() == DocumentType.PurchaseOrder ? "PURCHASE ORDER" : "INVOICE"));

            List<DocumentItem> docItems = m_Resolver.GetDocumentItems();

            if(docItems != null)
            {
              foreach(DocumentItem di in docItems)
              {
                m_Logger.Info("Item ["+di.Name+"] = ["+di.GetValue(m_Resolver.GetDocumentType())+"]");
              }
            }

            m_Resolver.View();

            int rowIdx = 0;

            List<DocumentItem> documentItems = m_Resolver.GetDocumentItems();

            List<Document.Resolver.Product> products = m_Resolver.GetProducts();
            // Each product is checked one by one. FindAll then returns a new list holding only
            // products with Qty above 0, and only that list goes to the grid. The resolver keeps
            // its full list, which the department handler checks again later.
            if(products != null && products.Count > 0)
            {
              showProgressLabel("Checking products ...");

              m_Logger.Info("Check products after resolve");
              foreach(var product in products)
              {
                checkProduct(product);
              }
              products = products.FindAll(p => p.Qty > 0);
              m_Logger.Info("Products checked");
            }

            try
            {
              m_Logger.Info("Update grid");

              if(products != null && products.Count > 0)
              {
                BindingSource bindingSource1 = new BindingSource();
                bindingSource1.DataSource = new SortableBindingList<Document.Resolver.Product>(products);
                mProducts.DataSource = bindingSource1;
                mProducts.Refresh();
                mProducts.Visible = true;
                mProducts.ClearSelection();

                var resources = new ComponentResourceManager(typeof(ResizableForm));

                // Column 5 gets the accept or cross icon from IsVerified. Row i is matched to
                // products[i], which holds because the list was bound just above in the same
                // order.
                for(int i = 0; i < mProducts.RowCount; i++)
                {
                  mProducts.Rows[i].Cells[5].Value = products[i].IsVerified? Properties.Resources.accept: Properties.Resources.cross;
                }

                // The grid asks for its full height, but this is capped at 150 px. The layout row
                // gets 10 px more, and 0 when there are no products.
                int height = FormUtils.GetDataGridViewHeight(mProducts);

                m_Logger.Info("Products wanted height = " + height);

                height = Math.Min(height, 150);

                mProducts.Height = height;

                m_Logger.Info("Products result height = " + mProducts.Height);

                mRightLevel1TableLayoutPanel.RowStyles[2].Height = height + 10;
              }
              else
              {
                mProducts.Visible = false;
                mRightLevel1TableLayoutPanel.RowStyles[2].Height = 0;
              }

              // The change handler is detached while rows are filled by code. Otherwise each value
              // set here would fire it, reset custom values or move the access mode. It is
              // attached again once the grid is complete.
              mExtractedDataFields.CellValueChanged -= mExtractedDataFields_CellValueChanged;
              mExtractedDataFields.Rows.Clear();

              mExtractedDataFields.Rows.Add();
              // Row 0 is the document-type row, tagged "document_type". Its value cell is covered
              // by the combo box below, and its column-3 checkbox is locked when the resolver has
              // predefined values.
              mExtractedDataFields.Rows[0].Cells[0].Tag = "document_type";
              mExtractedDataFields.Rows[0].Cells[0].Value = "Document Type";
              (mExtractedDataFields.Rows[0].Cells[3] as DataGridViewCheckBoxCell).ReadOnly = m_Resolver.HasPredefinedValues();

              rowIdx = 1;

              // Item rows start at index 1, so grid row r shows item r - 1, with its value for the
              // current document type.
              foreach(DocumentItem di in documentItems)
              {
                mExtractedDataFields.Rows.Add();
                mExtractedDataFields.Rows[rowIdx].Cells[0].Tag = di.Id;
                mExtractedDataFields.Rows[rowIdx].Cells[0].Value = di.Name;

                mExtractedDataFields.Rows[rowIdx].Cells[1].Value = di.GetValue(m_Resolver.GetDocumentType());

                rowIdx++;
              }

              mExtractedDataFields.Visible = true;

              mExtractedDataFields.Refresh();

              //{ document data

              if(m_DocumentTypeComboBox != null)
              {
                // Any earlier combo box is removed from the grid and disposed, so only one overlay
                // exists across repeated resolves.
                mExtractedDataFields.Controls.Remove(m_DocumentTypeComboBox);
                m_DocumentTypeComboBox.Dispose();
                m_DocumentTypeComboBox = null;
              }

              m_DocumentTypeComboBox = new ComboBox();
              m_DocumentTypeComboBox.Enabled = !m_Resolver.HasPredefinedValues();
              m_DocumentTypeComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
              m_DocumentTypeComboBox.DrawMode = DrawMode.OwnerDrawFixed;
              // Items are owner-drawn: PurchaseOrder on an orange fill and any other type on a
              // blue fill, both with white text. The SolidBrush made here is disposed in finally,
              // while the shared Brushes.Black/White are not.
              m_DocumentTypeComboBox.DrawItem += (sender,e) => {
                ComboBox cmb = (ComboBox)sender;
                e.DrawBackground();
                if(e.Index >= 0)
                {
                  Brush brush = null;
                  try
                  {
                    DocumentType dt = (DocumentType)((ComboBox)sender).Items[e.Index];

                    Brush foreBrush = Brushes.Black;

                    if(dt == DocumentType.PurchaseOrder)
                    {
                      brush = new SolidBrush(Color.FromArgb(216, 87, 2));
                      foreBrush = Brushes.White;
                    }
                    else
                    {
                      brush = new SolidBrush(Color.FromArgb(0, 111, 162));
                      foreBrush = Brushes.White;
                    }

                    if(brush != null)
                    {
                      e.Graphics.FillRectangle(brush, e.Bounds);
                    }
                    e.Graphics.DrawString(dt.Name, cmb.Font, foreBrush, e.Bounds.X, e.Bounds.Y);
                  }
                  catch(Exception ex)
                  {
                    m_Logger.Error("onDrawRelationComboItem() failed", ex);
                  }
                  finally
                  {
                    if(brush != null)
                      brush.Dispose();
                  }
                }
              };
              m_DocumentTypeComboBox.ValueMember = "Name";
              m_DocumentTypeComboBox.Items.Add(DocumentType.Invoice);
              m_DocumentTypeComboBox.Items.Add(DocumentType.PurchaseOrder);
              mExtractedDataFields.Controls.Add(m_DocumentTypeComboBox);
              // The combo box is placed over the display rectangle of cell (1, 0), taken once at
              // this moment.
              m_DocumentTypeComboBox.Location = mExtractedDataFields.GetCellDisplayRectangle(1, 0, true).Location;
              m_DocumentTypeComboBox.Size = mExtractedDataFields.GetCellDisplayRectangle(1, 0, true).Size;
              // The current type is selected before SelectedValueChanged is subscribed, so this
              // first selection does not run onSelectedDocumentTypeChanged.
              m_DocumentTypeComboBox.SelectedItem = m_Resolver.GetDocumentType();
              m_DocumentTypeComboBox.SelectedValueChanged += onSelectedDocumentTypeChanged;

              m_Logger.Info(mExtractedDataFields.Rows.Count + " rows in grid");

              mExtractedDataFields.CellValueChanged += mExtractedDataFields_CellValueChanged;

              updateAccessMode();

              // In auto access mode, an empty "value" item selects index 1 and a filled one index
              // 2. If there is no "value" item, the selection is left alone.
              if(m_AutoAccessModeCheckBox.Checked)
              {
                IDocumentItem itemValue = m_Resolver.GetDocumentItemByKey("value");
                if(itemValue != null)
                {
                  if(string.IsNullOrEmpty(itemValue.GetValue(m_Resolver.GetDocumentType())))
                    m_AccessModeComboBox.SelectedIndex = 1;
                  else
                    m_AccessModeComboBox.SelectedIndex = 2;
                }
              }

              m_AccessPanel.Visible = true;

              mExtractedDataFields.ClearSelection();

              updateFilePrinter();

              // Purchase orders turn off and lock both printer checkboxes and all five
              // barcode-side buttons. Other types restore the two checkboxes from the saved
              // context settings and unlock everything.
              if(m_Resolver.GetDocumentType() == DocumentType.PurchaseOrder)
              {
                m_PrintSharedLabelToCheckBox.Checked = false;
                m_PrintBarcodeToCheckBox.Checked = false;

                m_PrintSharedLabelToCheckBox.Enabled = false;
                m_PrintBarcodeToCheckBox.Enabled = false;

                mBarcodeSideTopButton.Enabled = false;
                mBarcodeSideTopButton1.Enabled = false;
                mBarcodeSideBottomButton.Enabled = false;
                mBarcodeSideLeftButton.Enabled = false;
                mBarcodeSideRightButton.Enabled = false;
              }
              else
              {
                m_PrintBarcodeToCheckBox.Checked = m_Context.GetDoPrintToBarcodePrinter();
                m_PrintSharedLabelToCheckBox.Checked = m_Context.GetDoPrintToSharedLabelPrinter();

                m_PrintSharedLabelToCheckBox.Enabled = true;
                m_PrintBarcodeToCheckBox.Enabled = true;

                mBarcodeSideTopButton.Enabled = true;
                mBarcodeSideTopButton1.Enabled = true;
                mBarcodeSideBottomButton.Enabled = true;
                mBarcodeSideLeftButton.Enabled = true;
                mBarcodeSideRightButton.Enabled = true;
              }
            }
            catch(Exception ex)
            {
              // A failure while filling the grids is only logged here, unlike the outer catch,
              // which also reports it through emitError.
              m_Logger.Error("resolve failed", ex);
            }
          }
          else
          {
            m_Logger.Info("DOCUMENT NOT RESOLVED");

            // This branch fills the grid without the handler attached and without a combo box. The
            // type goes as a plain value into row 0, and every item row shows an empty value in
            // red.
            mExtractedDataFields.CellValueChanged -= mExtractedDataFields_CellValueChanged;

            mExtractedDataFields.Rows.Clear();

            mExtractedDataFields.Rows.Add();
            mExtractedDataFields.Rows[0].Cells[0].Tag = "document_type";
            mExtractedDataFields.Rows[0].Cells[0].Value = "Document Type";
            mExtractedDataFields.Rows[0].Cells[1].Value = m_Resolver.GetDocumentType();

            int rowIdx = 1;

            foreach(Document.DocumentItem di in m_Resolver.GetDocumentItems())
            {
              mExtractedDataFields.Rows.Add();
              mExtractedDataFields.Rows[rowIdx].Cells[0].Tag = di.Id;
              mExtractedDataFields.Rows[rowIdx].Cells[0].Value = di.Name;

              mExtractedDataFields.Rows[rowIdx].Cells[1].Value = "";
              mExtractedDataFields.Rows[rowIdx].Cells[1].Style.ForeColor = Color.Red;

              rowIdx++;
            }

            mExtractedDataFields.Visible = true;

            mExtractedDataFields.CellValueChanged += mExtractedDataFields_CellValueChanged;

            m_AccessPanel.Visible = true;

            mExtractedDataFields.ClearSelection();

            // The printer and barcode controls follow the same purchase-order rule as the resolved
            // branch.
            if(m_Resolver.GetDocumentType() == DocumentType.PurchaseOrder)
            {
              m_PrintSharedLabelToCheckBox.Checked = false;
              m_PrintBarcodeToCheckBox.Checked = false;

              m_PrintSharedLabelToCheckBox.Enabled = false;
              m_PrintBarcodeToCheckBox.Enabled = false;

              mBarcodeSideTopButton.Enabled = false;
              mBarcodeSideTopButton1.Enabled = false;
              mBarcodeSideBottomButton.Enabled = false;
              mBarcodeSideLeftButton.Enabled = false;
              mBarcodeSideRightButton.Enabled = false;
            }
            else
            {
              m_PrintBarcodeToCheckBox.Checked = m_Context.GetDoPrintToBarcodePrinter();
              m_PrintSharedLabelToCheckBox.Checked = m_Context.GetDoPrintToSharedLabelPrinter();

              m_PrintSharedLabelToCheckBox.Enabled = true;
              m_PrintBarcodeToCheckBox.Enabled = true;

              mBarcodeSideTopButton.Enabled = true;
              mBarcodeSideTopButton1.Enabled = true;
              mBarcodeSideBottomButton.Enabled = true;
              mBarcodeSideLeftButton.Enabled = true;
              mBarcodeSideRightButton.Enabled = true;
            }
          }
        }
      }
      catch(Exception ex)
      {
        m_Logger.Error("doResoveDocument() failed", ex);

        BeginInvoke(new Action(() =>
        {
          emitError(ex.ToString(), "doResoveDocument() failed");
        }));
      }
    }

    /// <summary>
    /// Saves the department user, department and group IDs from the selected item. An empty
    /// department ID before this change marks a first run, which goes to processDepartmentSelected.
    /// Later changes recheck the resolver's products on a background task.
    /// </summary>
    private void mDepartmentsSelector_SelectedIndexChanged(object sender, EventArgs e)
    {
      bool isFirstRun = string.IsNullOrEmpty(m_Context.GetDepartmentID());

      m_Context.SetDepartmentUserID(((DepartmentItem)mDepartmentsSelector.SelectedItem).department_user_id);
      m_Context.SetDepartmentID(((DepartmentItem)mDepartmentsSelector.SelectedItem).department_id);
      m_Context.SetGroupID(((DepartmentItem)mDepartmentsSelector.SelectedItem).group_id);

      if(isFirstRun)
        processDepartmentSelected();
      else
      {
        var products = m_Resolver != null ? m_Resolver.GetProducts() : null;

        if(products != null && products.Count > 0)
        {
          // The checks run on a task while this handler goes on at once, so the previews below are
          // built without waiting for them.
          Task.Factory.StartNew(() =>
          {
            showProgressLabel("Checking products ...");
            m_Logger.Info("Check products after dept selected");
            foreach(var product in products)
            {
              checkProduct(product);
            }
            m_Logger.Info("Products checked");

            // Icons are updated through BeginInvoke on the form's thread. Each row reads its own
            // bound product through DataBoundItem, which stays correct after the grid is sorted.
            BeginInvoke(new Action(() =>
            {
              showProgressLabel("");
              var resources = new ComponentResourceManager(typeof(ResizableForm));
              for(int i = 0; i < mProducts.RowCount; i++)
              {
                var rowProduct = mProducts.Rows[i].DataBoundItem as Document.Resolver.Product;
                if(rowProduct != null)
                  mProducts.Rows[i].Cells[5].Value = rowProduct.IsVerified ? Properties.Resources.accept : Properties.Resources.cross;
              }
            }));
          });
        }
      }

      // Barcode previews are rebuilt only when a resolver exists and its type is not
      // PurchaseOrder; a null type also passes this test.
      if(m_Resolver != null && m_Resolver.GetDocumentType() != DocumentType.PurchaseOrder)
      {
        buildDocumentBarcodePreview();

        if(m_PrintBarcodeToCheckBox.Checked)
          buildBarcodePrinterPreview();

        if(m_PrintSharedLabelToCheckBox.Checked)
          buildSharedLabelPrinterPreview();
      }

      updateFieldSelection(false);
    }

    /// <summary>
    /// Reacts to grid edits. Clearing a checkbox (false or null) in row 0 drops the document type
    /// and reprocesses, while in an item row it removes that item's custom value. A text edit of
    /// the "value" row drives the access mode when auto is on.
    /// </summary>
    private void mExtractedDataFields_CellValueChanged(object sender, DataGridViewCellEventArgs e)
    {
      try
      {
        var cell = mExtractedDataFields.Rows[e.RowIndex].Cells[e.ColumnIndex];

        if(cell is DataGridViewCheckBoxCell)
        {
          if(!(cell.Value != null && (bool)cell.Value))
          {
            if(e.RowIndex == 0)
            {
              // Posting with BeginInvoke makes the reset and reprocess run after this grid event
              // returns, not inside it.
              BeginInvoke(new Action(() =>
              {
                m_Resolver.SetDocumentType(null);
                reprocessDocument();
              }));
            }
            else
            {
              // The item id comes from the Tag of the name cell. With its custom value gone, the
              // shown value falls back to the predefined value, then to the resolved printed text,
              // else "".
              string itemId = (string)mExtractedDataFields.Rows[e.RowIndex].Cells[0].Tag;
              m_Resolver.SetCustomValue(itemId, null);

              string value = "";

              if(m_Resolver.HasPredefinedValues())
                value = m_Resolver.GetDocumentItemByKey(itemId).GetValue(m_Resolver.GetDocumentType());
              else if(m_Resolver.GetResolvedPrintedText(itemId) != null)
                value = m_Resolver.GetResolvedValue(itemId);
              mExtractedDataFields.Rows[e.RowIndex].Cells[1].Value = value;
              // The value's text colour is reset to match the name cell, which removes the red
              // used for unresolved values.
              mExtractedDataFields.Rows[e.RowIndex].Cells[1].Style.ForeColor = mExtractedDataFields.Rows[e.RowIndex].Cells[0].Style.ForeColor;

              processRowSelected(e.RowIndex);
            }
          }
        }
        else if(e.RowIndex > 0 && (string)mExtractedDataFields.Rows[e.RowIndex].Cells[0].Tag == "value" && m_AutoAccessModeCheckBox.Checked)
        {
          string value = (string)mExtractedDataFields.Rows[e.RowIndex].Cells[1].Value;
          if(string.IsNullOrEmpty(value))
            m_AccessModeComboBox.SelectedIndex = 1;
          else
            m_AccessModeComboBox.SelectedIndex = 2;
        }
      }
      catch(Exception ex)
      {
        m_Logger.Error("mExtractedDataFields_CellValueChanged() failed", ex);
      }
      finally
      {
        m_Logger.Info("mExtractedDataFields_CellValueChanged end");
      }
    }

    /// <summary>
    /// Commits checkbox edits at once, so CellValueChanged fires on the click itself and not only
    /// when the cell loses focus.
    /// </summary>
    private void mExtractedDataFields_CurrentCellDirtyStateChanged(object sender, EventArgs e)
    {
      try
      {
        if(mExtractedDataFields.CurrentCell is DataGridViewCheckBoxCell)
          mExtractedDataFields.CommitEdit(DataGridViewDataErrorContexts.Commit);
      }
      catch(Exception ex)
      {
        m_Logger.Error("mExtractedDataFields_CurrentCellDirtyStateChanged() failed", ex);
      }
    }

    private void mExtractedDataFields_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
      try
      {
        // Only the value column opens for editing on double-click. BeginEdit(true) selects the
        // whole existing text.
        if(e.ColumnIndex == 1)
        {
          bool beginEditres = mExtractedDataFields.BeginEdit(true);
          m_Logger.Info("mExtractedDataFields_CellContentDoubleClick " + beginEditres.ToString());
        }
      }
      catch(Exception ex)
      {
        m_Logger.Error("mExtractedDataFields_CellContentDoubleClick() failed", ex);
      }
    }

    /// <summary>
    /// Shows the selected field on the preview. If the item's text is on another page, that page is
    /// loaded. The overlay is then cleared and redrawn with the field's OCR rectangle or its
    /// printed-text rectangle, and m_SelectedStringIdx is set to the text's index or -1.
    /// </summary>
    private void processRowSelected(int rowIdx)
    {
      try
      {
        if(m_Resolver != null)
        {
          IDocumentItem ditem = null;

          // Grid rows 1..count hold items, so the upper bound is inclusive.
          if(rowIdx >= 0 && rowIdx <= m_Resolver.GetDocumentItemsCount())
          {
            ditem = m_Resolver.GetDocumentItemByKey((string)mExtractedDataFields.Rows[rowIdx].Cells[0].Tag);

            if(ditem != null && ditem.GetValuePrintedText(m_Resolver.GetDocumentType()) != null && ditem.GetValuePrintedText(m_Resolver.GetDocumentType()).pageNo != m_ViewPageIdx)
            {
              loadPreviewPage(ditem.GetValuePrintedText(m_Resolver.GetDocumentType()).pageNo, true);
              // The current row is marked selected again after the page load.
              if(mExtractedDataFields.CurrentRow != null)
                mExtractedDataFields.CurrentRow.Selected = true;
            }

          }
          if(m_FieldsSelectionPictureBox.Image != null)
          {
            // The index is reset first, so it stays -1 when nothing is drawn, e.g. when the row's
            // checkbox is ticked or the item has no text.
            m_SelectedStringIdx = -1;

            using(Graphics g = Graphics.FromImage(m_FieldsSelectionPictureBox.Image))
            {
              g.Clear(Color.Transparent);

              if(rowIdx >= 0 && rowIdx <= m_Resolver.GetDocumentItemsCount())
              {
                var cell4edit = mExtractedDataFields.Rows[rowIdx].Cells[3] as DataGridViewCheckBoxCell;

                bool isCellChecked = cell4edit != null && cell4edit.Value != null ? (bool)cell4edit.Value : false;

                if(!isCellChecked)
                {
                  if(ditem != null)
                  {
                    // An OCR rectangle is drawn only when the item defines a custom OCR area and
                    // OCR found a value there. Otherwise the printed-text rectangle is used.
                    if(ditem.HasCustomValueOcrDefined(m_Resolver.GetDocumentType()) && ditem.HasOcrValueRecognized(m_Resolver.GetDocumentType()))
                    {
                      RectangleF rectPdf = ditem.GetCustomValueOcrRect(m_Resolver.GetDocumentType());

                      int previewOffsetX = 0;
                      int previewOffsetY = 0;

                      // Here the preview DPI itself is scaled, multiplied by sf, e.g. 96 × 0.941 ≈
                      // 90.35. The offsets are worked out as in doResoveDocument.
                      var filePreviewDpi = m_PreviewDpi;

                      if(m_Context.GetFitImageToPrinter())
                      {
                        if(mFilePrinterMarginX > 0f || mFilePrinterMarginY > 0f)
                        {
                          if(mOriginalFilePreviewImage != null)
                          {
                            int xpixels = mOriginalFilePreviewImage.Width;
                            int ypixels = mOriginalFilePreviewImage.Height;

                            float xsafemargin = mFilePrinterMarginX * m_FileDpi / 100;
                            float ysafemargin = mFilePrinterMarginY * m_FileDpi / 100;

                            float sf = Math.Min((xpixels - 2f * xsafemargin) / xpixels, (ypixels - 2f * ysafemargin) / ypixels);

                            if(sf > 0f)
                            {
                              int w = (int)(xpixels * sf + 0.5f);
                              int h = (int)(ypixels * sf + 0.5f);

                              filePreviewDpi *= sf;

                              xsafemargin = (int)((xpixels - w) / 2f + 0.5f);
                              ysafemargin = (int)((ypixels - h) / 2f + 0.5f);

                              previewOffsetX = (int)(xsafemargin * m_PreviewDpi / m_FileDpi + 0.5f);
                              previewOffsetY = (int)(ysafemargin * m_PreviewDpi / m_FileDpi + 0.5f);
                            }
                          }
                        }
                      }

                      // The rectangle is in points, 72 per inch. X = 144 at 90.35 DPI gives 180
                      // px, where X and Y are truncated and width and height are rounded.
                      int rpx = (int)(rectPdf.X * filePreviewDpi / 72f);
                      int rpy = (int)(rectPdf.Y * filePreviewDpi / 72f);
                      int rpw = (int)(rectPdf.Width * filePreviewDpi / 72f + 0.5f);
                      int rph = (int)(rectPdf.Height * filePreviewDpi / 72f + 0.5f);

                      Rectangle ptRect = new Rectangle(rpx + previewOffsetX, rpy + previewOffsetY, rpw, rph);

                      // Rectangle.IsEmpty is true only when X, Y, width and height are all zero.
                      if(!ptRect.IsEmpty)
                      {
                        using(Pen selectionPen = new Pen(Color.FromArgb(0, 162, 255), 1f))
                        {
                          selectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                          g.DrawRectangle(selectionPen, ptRect);
                          m_SelectedStringIdx = -1;
                        }
                      }
                    }
                    else
                    {
                      PrintedText selectedPrintedText = ditem.GetValuePrintedText(m_Resolver.GetDocumentType());
                      if(selectedPrintedText != null)
                      {
                        using(Pen selectionPen = new Pen(Color.Blue, 1f))
                        {
                          selectionPen.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                          g.DrawRectangle(selectionPen, selectedPrintedText.onScreenRect);
                          m_SelectedStringIdx = mPrintedStrings.IndexOf(selectedPrintedText);
                        }
                      }
                    }
                  }
                }
              }

              // Invalidate makes the picture box repaint with the new overlay.
              m_FieldsSelectionPictureBox.Invalidate();
            }
          }
        }
      }
      catch(Exception ex)
      {
        m_Logger.Error("processRowSelected() failed", ex);
      }
    }

    private void onExtractedDataFieldsSelectionChanged(object sender, EventArgs e)
    {
      try
      {
        // A row counts only when the current row is also selected. Picking a row leaves pan mode
        // before the field overlay is refreshed.
        int rowSelectedIdx = mExtractedDataFields.CurrentRow != null && mExtractedDataFields.CurrentRow.Selected ? mExtractedDataFields.CurrentRow.Index : -1;

        if(rowSelectedIdx >= 0 && m_PanMode)
        {
          setPanMode(false, true);
        }

        updateFieldSelection(false);
      }
      catch(Exception ex)
      {
        m_Logger.Error("onExtractedDataFieldsSelectionChanged() failed", ex);
      }
    }

    private void onSelectionPictureBoxMouseDown(object sender, MouseEventArgs e)
    {
      try
      {
        // In pan mode the press point is kept in picture-box coordinates. Capture keeps the mouse
        // events on the picture box even when the cursor leaves it while dragging.
        if(m_PanMode)
        {
          m_Panning = true;
          m_PanAnchor = m_FieldsSelectionPictureBox.PointToClient(Cursor.Position);

          m_FieldsSelectionPictureBox.Capture = true;
          m_FieldsSelectionPictureBox.Cursor = m_GrabbingCursor;
        }
        else
        {
          // Area selection starts only on page 0 with a selected field row. The start point is not
          // moved while an OCR rectangle selection is already in progress.
          int rowSelectedIdx = m_ViewPageIdx == 0 && mExtractedDataFields.CurrentRow != null && mExtractedDataFields.CurrentRow.Selected ? mExtractedDataFields.CurrentRow.Index : -1;

          if(rowSelectedIdx >= 0)
          {
            m_SelectionMouseDown = true;
            if(!m_OcrRectSelecting)
            {
              m_SelectionBegin = m_FieldsSelectionPictureBox.PointToClient(Cursor.Position);
            }
          }
        }
      }
      catch(Exception ex)
      {
        m_Logger.Error("onSelectionPictureBoxMouseDown() failed", ex);
      }
    }
  
    private void onAccessModeAutoChanged(object sender, EventArgs e)
    {
      // Auto is stored per document type; it disables the combo box and picks Internal Use
      // when the value field is empty, Restricted otherwise. Back to manual, the stored choice
      // of the document type is shown.
      try
      {
        // A null resolver or type gives a null key for the per-type setting.
        string documentTypeId = m_Resolver != null && m_Resolver.GetDocumentType() != null ? m_Resolver.GetDocumentType().Id : null;

        m_Context.SetAccessModeAuto(documentTypeId, m_AutoAccessModeCheckBox.Checked);
        m_AccessModeComboBox.Enabled = !m_AutoAccessModeCheckBox.Checked;

        if(m_AutoAccessModeCheckBox.Checked)
        {
          // Rows from 1 are searched for the "value" item, and the loop stops at the first match.
          for(int r = 1; r < mExtractedDataFields.Rows.Count; r++)
          {
            if((string)mExtractedDataFields.Rows[r].Cells[0].Tag == "value")
            {
              if(string.IsNullOrEmpty((string)mExtractedDataFields.Rows[r].Cells[1].Value))
                m_AccessModeComboBox.SelectedIndex = 1;
              else
                m_AccessModeComboBox.SelectedIndex = 2;
              break;
            }
          }
        }
        else
          m_AccessModeComboBox.SelectedIndex = m_Context.GetSelectedAccessMode(documentTypeId);
      }
      catch(Exception ex)
      {
        m_Logger.Error("onAccessModeAutoChanged() failed", ex);
      }
    }

    /// <summary>
    /// Draws each access-mode entry as text in the item's fore colour over the standard background,
    /// followed by the focus rectangle.
    /// </summary>
    private void onDrawAccessModeComboItem(object sender, DrawItemEventArgs e)
    {
      try
      {
        ComboBox cmb = (ComboBox)sender;
        e.DrawBackground();
        if(e.Index >= 0)
        {
          using(Brush brush = new SolidBrush(e.ForeColor))
          {
            e.Graphics.DrawString(cmb.Items[e.Index].ToString(), cmb.Font, brush, e.Bounds.X, e.Bounds.Y);
          }
        }
        e.DrawFocusRectangle();
      }
      catch(Exception ex)
      {
        m_Logger.Error("onDrawAccessModeComboItem() failed", ex);
      }
    }

    private void onSelectedAccessModeChanged(object sender, EventArgs e)
    {
      // Only a manual choice is stored, per document type.
      try
      {
        if(!m_AutoAccessModeCheckBox.Checked && m_AccessModeComboBox.SelectedIndex >= 0)
        {
          string documentTypeId = m_Resolver != null && m_Resolver.GetDocumentType() != null ? m_Resolver.GetDocumentType().Id : null;
          m_Context.SetSelectedAccessMode(documentTypeId, m_AccessModeComboBox.SelectedIndex);
        }
      }
      catch(Exception ex)
      {
        m_Logger.Error("onSelectedAccessModeChanged() failed", ex);
      }
    }

    private void mProducts_CellContentDoubleClick(object sender, DataGridViewCellEventArgs e)
    {
      try
      {
        // Row -1 is the header. Read-only columns do not start an edit.
        if(e.RowIndex >= 0 && !mProducts.Columns[e.ColumnIndex].ReadOnly)
        {
          bool beginEditres = mProducts.BeginEdit(true);
          m_Logger.Info("mProducts_CellContentDoubleClick " + beginEditres.ToString());
        }
      }
      catch(Exception ex)
      {
        m_Logger.Error("mProducts_CellContentDoubleClick() failed", ex);
      }
    }

    private void mProducts_SelectionChanged(object sender, EventArgs e)
    {
      // A selected product cell ends picking a field on the page.
      try
      {
        // Acts only when both grids hold a selection at once.
        if(mProducts.SelectedCells.Count > 0 && mExtractedDataFields.SelectedRows.Count > 0)
        {
          mExtractedDataFields.ClearSelection();
          updateFieldSelection(false);
        }
      }
      catch(Exception ex)
      {
        m_Logger.Error("mProducts_SelectionChanged() failed", ex);
      }
    }
  }
}
