/*
 * Keeps the form's printer controls in step with settings stored in m_Context and sends rendered
 * page images to the file printer; for the barcode and shared-label printers it only keeps the
 * selection and the measured page data. initPrinters reads saved names and options, validates each
 * printer through checkPrinter and fills three combo boxes from the installed printers. It
 * attaches the change handlers only after that, so restoring values does not write them back. The
 * checkbox, combo and copies handlers save each change to m_Context and refresh the cached paper
 * size, printable area, resolution and hard margins that the previews use. printFile drives a
 * PrintDocument whose onPrintFilePage loads one page image per call, trims the hard margins and
 * draws it through printImage; failures go through emitPrintingError, which reports remotely in
 * background mode and shows a dialog otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Xml.Serialization;

using BarcodeLib;
using System.Management;
using System.Runtime;
using System.Runtime.Remoting;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms.VisualStyles;
using System.Xml.Schema;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using log4net;
using log4net.Config;
using log4net.Appender;

using Commons;
using RemoteQuickBooks = Commons.IInvoicesProcessor;

namespace PrintProcessor
{
    public partial class ResizableForm : Form
    {

        /// <summary>
        /// Restores state from m_Context into the controls first and subscribes the change handlers
        /// afterwards. This keeps filling the combos and checkboxes from triggering handlers that
        /// would save the same values back or rebuild previews partway through.
        /// </summary>
        protected void initPrinters()
        {
            // This name is read before updateFilePrinter runs, and below it is used only to keep
            // that printer out of all three combo lists.
            string fileOriginalPrinterName = m_Context.GetPrinterName();
            updateFilePrinter();
            m_BarcodePrinterName = m_Context.GetBarcodePrinterName();
            m_SharedLabelPrinterName = m_Context.GetSharedLabelPrinterName();

            // The handler is detached while the saved value is restored, so setting Checked does
            // not call onFitToPrinterChanged, which would write the setting back and redraw the
            // preview.
            m_FitToPrinterCheckBox.CheckedChanged -= onFitToPrinterChanged;
            m_FitToPrinterCheckBox.Checked = m_Context.GetFitImageToPrinter();
            m_FitToPrinterCheckBox.CheckedChanged += onFitToPrinterChanged;

            mIsBarcodeTemplateRotated = m_Context.GetSelectedBarCodeRotate();

            // checkPrinter returns null for a blank name or an invalid printer. In that case the
            // stored name is cleared, so no combo entry matches it below, and the cached paper
            // size, printable area and resolution keep their previous values.
            PrinterSettings barcodePS = checkPrinter(m_BarcodePrinterName);
            if (barcodePS == null)
            {
                m_BarcodePrinterName = null;
            }
            else
            {
                mBarcodePrinterPaperSize = barcodePS.DefaultPageSettings.PaperSize;
                mBarcodePrinterPrintableArea = getPrintableArea(barcodePS.DefaultPageSettings);
                // The resolution kept is the larger of the X and Y DPI; for example, 203 x 406
                // gives 406.
                mBarcodePrinterResolution = Math.Max(barcodePS.DefaultPageSettings.PrinterResolution.X, barcodePS.DefaultPageSettings.PrinterResolution.Y);
            }

            PrinterSettings sharedLabelPS = checkPrinter(m_SharedLabelPrinterName);
            if (sharedLabelPS == null)
            {
                m_SharedLabelPrinterName = null;
            }
            else
            {
                mSharedLabelPrinterPaperSize = sharedLabelPS.DefaultPageSettings.PaperSize;
                mSharedLabelPrinterPrintableArea = getPrintableArea(sharedLabelPS.DefaultPageSettings);
                mSharedLabelPrinterResolution = Math.Max(sharedLabelPS.DefaultPageSettings.PrinterResolution.X, sharedLabelPS.DefaultPageSettings.PrinterResolution.Y);
            }

            // Every remaining printer goes into all three combos in the same order, so a name has
            // the same index in each. A combo selects the item just added when its name equals the
            // stored name exactly (case-sensitive); otherwise its index stays at -1.
            foreach (String printerName in PrinterSettings.InstalledPrinters)
            {
                // exclude 'fileOriginalPrinterName' printer from the list
                if (String.Compare(printerName, fileOriginalPrinterName, true) != 0)
                {
                    m_FilePrintersComboBox.Items.Add(printerName);
                    if (null != m_FilePrinterName)
                    {
                        if (printerName == m_FilePrinterName)
                        {
                            m_FilePrintersComboBox.SelectedIndex = m_FilePrintersComboBox.Items.Count - 1;
                        }
                    }

                    m_BarcodePrintersComboBox.Items.Add(printerName);
                    if (null != m_BarcodePrinterName)
                    {
                        if (printerName == m_BarcodePrinterName)
                        {
                            m_BarcodePrintersComboBox.SelectedIndex = m_BarcodePrintersComboBox.Items.Count - 1;
                        }
                    }
                    m_SharedLabelPrintersComboBox.Items.Add(printerName);
                    if (null != m_SharedLabelPrinterName)
                    {
                        if (printerName == m_SharedLabelPrinterName)
                        {
                            m_SharedLabelPrintersComboBox.SelectedIndex = m_SharedLabelPrintersComboBox.Items.Count - 1;
                        }
                    }
                }
            }

            m_PrintBarcodeToCheckBox.Checked = m_Context.GetDoPrintToBarcodePrinter();
            m_PrintSharedLabelToCheckBox.Checked = m_Context.GetDoPrintToSharedLabelPrinter();

            mBarcodeTemplate_DrawSecondBarcode = m_Context.GetSelectedBarCodeDrawSecondBarcode();
            mDisableSecondBarcode.Checked = !mBarcodeTemplate_DrawSecondBarcode;

            // NumericUpDown rejects values outside its Minimum..Maximum, so the saved counts must
            // lie within the designer's range.
            m_BarcodesCountNumericUpDown.Value = m_Context.GetBarcodeCopiesCount();
            m_SharedLabelsCountNumericUpDown.Value = m_Context.GetSharedLabelCopiesCount();
            // The file combo and copies spinner follow m_PrintFileToCheckBox as it already stands;
            // that checkbox's state is not read from m_Context here.
            m_FilePrintersComboBox.Enabled = m_PrintFileToCheckBox.Checked;
            mFilePrinterCountNumericUpDown.Enabled = m_PrintFileToCheckBox.Checked;

            enableBarcodePrinterSection(m_PrintBarcodeToCheckBox.Checked);
            enableSharedLabelPrinterSection(m_PrintSharedLabelToCheckBox.Checked);

            // A combo's selection handler is attached now if its printing is on or it already
            // shows a saved printer. Otherwise it stays detached until the matching checkbox
            // branch in onCheckBoxCheckedChanged attaches it.
            if (m_PrintSharedLabelToCheckBox.Checked || 0 <= m_SharedLabelPrintersComboBox.SelectedIndex)
            {
                m_SharedLabelPrintersComboBox.SelectedIndexChanged += onPrinterComboSelectionChanged;
            }

            if (m_PrintBarcodeToCheckBox.Checked || 0 <= m_BarcodePrintersComboBox.SelectedIndex)
            {
                m_BarcodePrintersComboBox.SelectedIndexChanged += onPrinterComboSelectionChanged;
            }

            if (m_PrintFileToCheckBox.Checked)
            {
                m_FilePrintersComboBox.SelectedIndexChanged += onPrinterComboSelectionChanged;
            }

            // These handlers are attached only after each control holds its restored value, so
            // none of them fires during initialization.
            m_PrintSharedLabelToCheckBox.CheckedChanged += onCheckBoxCheckedChanged;
            m_PrintBarcodeToCheckBox.CheckedChanged += onCheckBoxCheckedChanged;
            m_PrintFileToCheckBox.CheckedChanged += onCheckBoxCheckedChanged;
            mFilePrinterCountNumericUpDown.ValueChanged += onCopiesNumberChanged;
            m_BarcodesCountNumericUpDown.ValueChanged += onCopiesNumberChanged;
            m_SharedLabelsCountNumericUpDown.ValueChanged += onCopiesNumberChanged;
            mDisableSecondBarcode.CheckedChanged += onDisableSecondBarcodeCheckedChanged;
            mPrintFirstPageOnlyCheckBox.Checked = m_Context.GetPrintFirstPageOnly();
            mPrintFirstPageOnlyCheckBox.CheckedChanged += onPrintFirstPageOnlyCheckBoxCheckedChanged;
            updateBarcodePrinterInfo();
            updateSharedLabelPrinterInfo();

            // The preview shows the barcode template when barcode printing is on and the shared
            // label otherwise; exactly one of the two radio buttons ends up checked.
            mViewBarcodeRadioButton.Checked = m_PrintBarcodeToCheckBox.Checked;
            mViewLabelRadioButton.Checked = !mViewBarcodeRadioButton.Checked;

            updateLabelPreview();
        }

        /// <summary>
        /// Saves the option at once. onPrintFilePage reads the checkbox itself on every page to
        /// decide whether to stop after the first.
        /// </summary>
        private void onPrintFirstPageOnlyCheckBoxCheckedChanged(object sender, System.EventArgs e)
        {
            m_Context.SetPrintFirstPageOnly(mPrintFirstPageOnlyCheckBox.Checked);
        }

        /// <summary>
        /// Builds a PrinterSettings for the name and returns it only when IsValid is true. Null,
        /// empty or whitespace names and unknown printers all yield null, which every caller here
        /// treats as no printer and answers by clearing its stored name.
        /// </summary>
        private PrinterSettings checkPrinter(string printerName)
        {
            if (!string.IsNullOrWhiteSpace(printerName))
            {
                PrinterSettings printer = new PrinterSettings();
                printer.PrinterName = printerName;
                if (printer.IsValid)
                {
                    return printer;
                }
            }
            return null;
        }

        /// <summary>
        /// One handler serves the three copies spinners, and the Tag string on each control picks
        /// which setting is saved. A missing or unknown Tag falls to default and saves nothing.
        /// </summary>
        private void onCopiesNumberChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.Control control = (System.Windows.Forms.Control)sender;
            switch ((string)control.Tag)
            {
                case "PrintFile":
                    // File copies are stored per document type, under the Id of the resolver's
                    // current type, or under null when there is no resolver or no type.
                    m_Context.SetFilePrinterCopiesCount(m_Resolver != null && m_Resolver.GetDocumentType() != null ? m_Resolver.GetDocumentType().Id : null, (int)mFilePrinterCountNumericUpDown.Value);
                    break;
                case "PrintBarcode":
                    m_Context.SetBarcodeCopiesCount((int)m_BarcodesCountNumericUpDown.Value);
                    break;
                case "PrintSharedLabel":
                    m_Context.SetSharedLabelCopiesCount((int)m_SharedLabelsCountNumericUpDown.Value);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// One handler for the print-to checkboxes and the upload checkbox, dispatched on Tag.
        /// Every branch ends in updateLabelPreview.
        /// </summary>
        private void onCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            System.Windows.Forms.CheckBox checkbox = (System.Windows.Forms.CheckBox)sender;
            switch ((string)checkbox.Tag)
            {
                case "PrintFile":
                    if (m_PrintFileToCheckBox.Checked)
                    {
                        // When nothing is selected, the first listed printer is chosen and saved
                        // to m_Context. With an existing selection, the field is only refreshed
                        // from the combo and not saved again.
                        if (0 > m_FilePrintersComboBox.SelectedIndex)
                        {
                            m_FilePrintersComboBox.SelectedIndex = 0;
                            m_FilePrinterName = (string)m_FilePrintersComboBox.Items[0];
                            m_Context.SetFilePrinterName(m_FilePrinterName);
                        }
                        else
                        {
                            m_FilePrinterName = (string)m_FilePrintersComboBox.Items[m_FilePrintersComboBox.SelectedIndex];
                        }

                        // Attached here because initPrinters attaches this combo's handler only
                        // when file printing is already checked at startup.
                        m_FilePrintersComboBox.SelectedIndexChanged += onPrinterComboSelectionChanged;

                        PrinterSettings printer = checkPrinter(m_FilePrinterName);
                        if ( printer == null)
                        {
                            m_FilePrinterName = null; 
                            mFilePrinterMarginX = 0.0f;
                            mFilePrinterMarginY = 0.0f;
                        }
                        else
                        {
                            mFilePrinterPrintableArea = printer.DefaultPageSettings.PrintableArea;
                            mFilePrinterMarginX = printer.DefaultPageSettings.HardMarginX;
                            mFilePrinterMarginY = printer.DefaultPageSettings.HardMarginY;
                        }

                        // Fit-to-printer can be chosen only when the printer reports a non-zero
                        // hard margin; an invalid printer has both margins reset to 0, which
                        // disables it.
                        m_FitToPrinterCheckBox.Enabled = (mFilePrinterMarginX > 0) || (mFilePrinterMarginY > 0);
                        m_Logger.Info("onCheckBoxCheckedChanged m_FilePrinterName [" + m_FilePrinterName + "] selected in combo " + (string)m_FilePrintersComboBox.Items[m_FilePrintersComboBox.SelectedIndex]);
                    }
                    else
                    {
                        // With file printing off, the margins drop to 0 and combo changes are no
                        // longer handled, so a later selection change neither saves a name nor
                        // redraws.
                        mFilePrinterMarginX = 0.0f;
                        mFilePrinterMarginY = 0.0f;
                        m_FitToPrinterCheckBox.Enabled = false;
                        m_FilePrintersComboBox.SelectedIndexChanged -= onPrinterComboSelectionChanged;
                    }
                    // unlockForm(false) and unlockForm(true) bracket the preview rebuild. The fit
                    // is reapplied from the saved setting because the margins may just have
                    // changed.
                    unlockForm(false);
                    fitPreviewToPrinter(m_Context.GetFitImageToPrinter());

                    m_FilePrintersComboBox.Enabled = m_PrintFileToCheckBox.Checked;
                    mFilePrinterCountNumericUpDown.Enabled = m_PrintFileToCheckBox.Checked;
                    // Like the copies count, the on/off choice is saved under the current document
                    // type Id, or under null when there is none.
                    m_Context.SetDoPrintToFilePrinter(m_Resolver != null && m_Resolver.GetDocumentType() != null ? m_Resolver.GetDocumentType().Id : null, m_PrintFileToCheckBox.Checked);
                    drawFilePagePreview(true);

                    // The barcode preview is not rebuilt for purchase orders or when there is no
                    // resolver.
                    if (null != m_Resolver && m_Resolver.GetDocumentType() != DocumentType.PurchaseOrder)
                    {
                        updateBarcodePreview();
                    }

                    updateFieldSelection(true);
                    unlockForm(true);
                    break;

                case "PrintBarcode":

                    if (m_PrintBarcodeToCheckBox.Checked)
                    {
                        // This is set only when this branch picks the first printer itself. Only
                        // then is the template orientation recomputed from the paper shape, so a
                        // printer chosen earlier keeps its saved rotation.
                        bool barcodeTemplateHasChangedInAutoMode = false;
                        if (0 > m_BarcodePrintersComboBox.SelectedIndex)
                        {
                            m_BarcodePrintersComboBox.SelectedIndex = 0;
                            // Removing the handler before adding it keeps it from being attached
                            // twice if initPrinters already attached it.
                            m_BarcodePrintersComboBox.SelectedIndexChanged -= onPrinterComboSelectionChanged;
                            m_BarcodePrintersComboBox.SelectedIndexChanged += onPrinterComboSelectionChanged;
                            m_BarcodePrinterName = (string)m_BarcodePrintersComboBox.Items[0];
                            m_Context.SetBarcodePrinterName(m_BarcodePrinterName);
                            buildBarcodePrinterPreview();
                            barcodeTemplateHasChangedInAutoMode = true;
                        }

                        PrinterSettings printer = checkPrinter(m_BarcodePrinterName);
                        if (printer == null)
                        {
                            m_BarcodePrinterName = null;
                        }
                        else
                        {
                            mBarcodePrinterPaperSize = printer.DefaultPageSettings.PaperSize;
                            mBarcodePrinterPrintableArea = getPrintableArea(printer.DefaultPageSettings);
                            if (barcodeTemplateHasChangedInAutoMode)
                            {
                                // Portrait paper means a rotated template. For example, 200 x 400
                                // hundredths of an inch gives Width < Height, so the template is
                                // rotated; a square or landscape label is not.
                                mIsBarcodeTemplateRotated = mBarcodePrinterPaperSize.Width < mBarcodePrinterPaperSize.Height;
                                m_Context.SetSelectedBarCodeRotate(mIsBarcodeTemplateRotated);
                            }
                        }

                        m_Logger.Info("onCheckBoxCheckedChanged m_BarcodePrinterName [" + m_BarcodePrinterName + "] selected in combo " + (string)m_BarcodePrintersComboBox.Items[m_BarcodePrintersComboBox.SelectedIndex]);
                        updateBarcodePrinterInfo();
                        updateBarcodeTemplateSelector();
                        checkForLatestBarcodeTemplate();
                        // If barcode printing is now on and shared-label printing is off, the
                        // preview switches to the barcode; when both are on, the current view is
                        // left alone.
                        if (!mViewBarcodeRadioButton.Checked && !m_PrintSharedLabelToCheckBox.Checked)
                        {
                            mViewBarcodeRadioButton.Checked = true;
                        }
                    }
                    else
                    {
                        // With barcode printing off, the barcode view cannot stay selected, and
                        // the label view is then selected just below.
                        if (mViewBarcodeRadioButton.Checked)
                        {
                            mViewBarcodeRadioButton.Checked = false;
                        }
                    }

                    mViewLabelRadioButton.Checked = !mViewBarcodeRadioButton.Checked;

                    enableBarcodePrinterSection(m_PrintBarcodeToCheckBox.Checked);
                    m_Context.SetDoPrintToBarcodePrinter(m_PrintBarcodeToCheckBox.Checked);
                    break;

                case "PrintSharedLabel":

                    if (m_PrintSharedLabelToCheckBox.Checked)
                    {
                        // Uses the same first-printer fallback as the barcode branch, but the
                        // template rotation is not touched.
                        if (0 > m_SharedLabelPrintersComboBox.SelectedIndex)
                        {
                            m_SharedLabelPrintersComboBox.SelectedIndex = 0;
                            m_SharedLabelPrintersComboBox.SelectedIndexChanged -= onPrinterComboSelectionChanged;
                            m_SharedLabelPrintersComboBox.SelectedIndexChanged += onPrinterComboSelectionChanged;
                            m_SharedLabelPrinterName = (string)m_SharedLabelPrintersComboBox.Items[0];
                            m_Context.SetSharedLabelPrinterName(m_SharedLabelPrinterName);
                            buildSharedLabelPrinterPreview();
                        }

                        PrinterSettings printer = checkPrinter(m_SharedLabelPrinterName);
                        if (printer == null)
                        {
                            m_SharedLabelPrinterName = null;
                        }
                        else
                        {
                            mSharedLabelPrinterPaperSize = printer.DefaultPageSettings.PaperSize;
                            mSharedLabelPrinterPrintableArea = getPrintableArea(printer.DefaultPageSettings);
                        }

                        m_Logger.Info("onCheckBoxCheckedChanged m_SharedLabelPrinterName [" + m_SharedLabelPrinterName + "] selected in combo " + (string)m_SharedLabelPrintersComboBox.Items[m_SharedLabelPrintersComboBox.SelectedIndex]);
                        updateSharedLabelPrinterInfo();
                        updateSharedLabelTemplateSelector();

                        checkForLatestBarcodeTemplate();

                        // The barcode view is cleared only when barcode printing is off; with both
                        // kinds of printing on, the barcode view stays.
                        if (mViewBarcodeRadioButton.Checked && !m_PrintBarcodeToCheckBox.Checked)
                        {
                            mViewBarcodeRadioButton.Checked = false;
                        }

                        // Shared labels turn upload on. The upload box's handler is detached while
                        // doing so, which keeps the "Upload" branch from running in a nested call.
                        if (!mUploadToServerCheckBox.Checked)
                        {
                            mUploadToServerCheckBox.CheckedChanged -= onCheckBoxCheckedChanged;
                            mUploadToServerCheckBox.Checked = true;
                            mUploadToServerCheckBox.CheckedChanged += onCheckBoxCheckedChanged;
                        }
                    }
                    else if(!mViewBarcodeRadioButton.Checked)
                    {
                        // Reached when shared labels are turned off while the label view is shown;
                        // the view then follows the barcode checkbox, switching to the barcode if
                        // barcode printing is on.
                        mViewBarcodeRadioButton.Checked = m_PrintBarcodeToCheckBox.Checked;
                    }

                    mViewLabelRadioButton.Checked = !mViewBarcodeRadioButton.Checked;
                    enableSharedLabelPrinterSection(m_PrintSharedLabelToCheckBox.Checked);
                    m_Context.SetDoPrintToSharedLabelPrinter(m_PrintSharedLabelToCheckBox.Checked);
                    break;

                case "Upload":
                    
                    // Turning upload on enables the shared-label section and image upload. The PDF
                    // and both-format options stay disabled only when output.pdf is missing under
                    // m_BasePath and m_FolderName is non-empty; an empty folder name enables them
                    // even without the file.
                    if (mUploadToServerCheckBox.Checked == true)
                    {
                        enableSharedLabelPrinterSection(true);
                        mUploadAsImageRadioButton.Enabled = true;
                        if (!File.Exists(m_BasePath + "output.pdf") && m_FolderName.Length > 0)
                        {
                            mUploadAsPdfRadioButton.Enabled = false;
                            mUploadBothRadioButton.Enabled = false;
                        }
                        else
                        {
                            mUploadAsPdfRadioButton.Enabled = true;
                            mUploadBothRadioButton.Enabled = true;
                        }
                        m_LargeQRCodeRadioButton.Enabled = true;
                    }
                    else
                    {
                        // Turning upload off also unchecks shared-label printing, which fires this
                        // handler again for "PrintSharedLabel" if that box was checked. A selected
                        // large QR code falls back to the small one, because the large option
                        // becomes disabled.
                        m_PrintSharedLabelToCheckBox.Checked = false;
                        m_LargeQRCodeRadioButton.Enabled = false;
                        mUploadAsImageRadioButton.Enabled = false;
                        mUploadAsPdfRadioButton.Enabled = false;
                        mUploadBothRadioButton.Enabled = false;
                        if (m_LargeQRCodeRadioButton.Checked)
                        {
                            m_LargeQRCodeRadioButton.Checked = false;
                            m_SmallQRCodeRadioButton.Checked = true;
                        }
                        enableSharedLabelPrinterSection(false);
                    }

                    break;
                default:
                    break;
            }

            updateLabelPreview();
        }

        /// <summary>
        /// Each branch saves the newly selected name to m_Context before validating it. An invalid
        /// printer therefore stays stored there, while the field is cleared and an error is logged.
        /// </summary>
        private void onPrinterComboSelectionChanged(object sender, EventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            if (combo == m_FilePrintersComboBox)
            {
                m_Context.SetFilePrinterName((string)combo.SelectedItem);
                m_FilePrinterName = (string)combo.SelectedItem;
                m_Logger.Info("onPrinterComboSelectionChanged m_FilePrinterName [" + m_FilePrinterName + "]");

                PrinterSettings printer = checkPrinter(m_FilePrinterName);
                if (printer == null)
                {
                    m_FilePrinterName = null;
                    mFilePrinterMarginX = 0.0f;
                    mFilePrinterMarginY = 0.0f;
                    m_Logger.Error("Wrong m_FilePrinterName");
                }
                else
                {
                    mFilePrinterPrintableArea = printer.DefaultPageSettings.PrintableArea;
                    mFilePrinterMarginX = printer.DefaultPageSettings.HardMarginX;
                    mFilePrinterMarginY = printer.DefaultPageSettings.HardMarginY;
                    m_Logger.Info("Margins=" + printer.DefaultPageSettings.Margins + " hard margins=" + printer.DefaultPageSettings.HardMarginX + " " + printer.DefaultPageSettings.HardMarginY);
                }
                
                // Repeats the fitPreviewToPrinter logic, because the new printer's printable area
                // changes the fitted result. Fitting always starts from the kept original, and a
                // null result from fitImageToPrinter falls back to it.
                unlockForm(false);
                if (m_Context.GetFitImageToPrinter())
                {
                    if (null == mOriginalFilePreviewImage)
                    {
                        mOriginalFilePreviewImage = mFilePreviewImage;
                    }
                    mFilePreviewImage = fitImageToPrinter(mOriginalFilePreviewImage) ?? mOriginalFilePreviewImage;
                }
                else
                {
                    if (null != mOriginalFilePreviewImage)
                    {
                        if (null != mFilePreviewImage && mFilePreviewImage != mOriginalFilePreviewImage)
                        {
                            mFilePreviewImage.Dispose();
                        }
                        mFilePreviewImage = mOriginalFilePreviewImage;
                        mOriginalFilePreviewImage = null;
                    }
                }

                drawFilePagePreview(true);

                updateBarcodePreview();
                unlockForm(true);
            }
            else if (combo == m_BarcodePrintersComboBox)
            {
                // Choosing a barcode printer always recomputes the rotation from its paper shape
                // and saves it, replacing the rotation used with the previous printer.
                m_Context.SetBarcodePrinterName((string)combo.SelectedItem);
                m_BarcodePrinterName = (string)combo.SelectedItem;
                m_Logger.Info("onPrinterComboSelectionChanged m_BarcodePrinterName [" + m_BarcodePrinterName + "]");
                PrinterSettings printer = checkPrinter(m_BarcodePrinterName);
                if (printer == null)
                {
                    m_BarcodePrinterName = null;
                    m_Logger.Error("Wrong m_BarcodePrinterName");
                }
                else
                {
                    mBarcodePrinterPaperSize = printer.DefaultPageSettings.PaperSize;
                    mBarcodePrinterPrintableArea = getPrintableArea(printer.DefaultPageSettings);
                    mBarcodePrinterResolution = Math.Max(printer.DefaultPageSettings.PrinterResolution.X, printer.DefaultPageSettings.PrinterResolution.Y);
                    mIsBarcodeTemplateRotated = mBarcodePrinterPaperSize.Width < mBarcodePrinterPaperSize.Height;
                    m_Context.SetSelectedBarCodeRotate(mIsBarcodeTemplateRotated);
                }
                
                updateBarcodePrinterInfo();
                updateBarcodeTemplateSelector();
            }
            else if (combo == m_SharedLabelPrintersComboBox)
            {
                // Unlike the barcode branch, this one stores no rotation.
                m_Context.SetSharedLabelPrinterName((string)combo.SelectedItem);
                m_SharedLabelPrinterName = (string)combo.SelectedItem;
                m_Logger.Info("onPrinterComboSelectionChanged m_SharedLabelPrinterName [" + m_SharedLabelPrinterName + "]");
                PrinterSettings printer = checkPrinter(m_SharedLabelPrinterName);
                if (printer == null)
                {
                    m_SharedLabelPrinterName = null;
                    m_Logger.Error("Wrong m_SharedLabelPrinterName");
                }
                else
                {
                    mSharedLabelPrinterPaperSize = printer.DefaultPageSettings.PaperSize;
                    mSharedLabelPrinterPrintableArea = getPrintableArea(printer.DefaultPageSettings);
                    mSharedLabelPrinterResolution = Math.Max(printer.DefaultPageSettings.PrinterResolution.X, printer.DefaultPageSettings.PrinterResolution.Y);
                }
                
                updateSharedLabelPrinterInfo();
                updateSharedLabelTemplateSelector();
            }
        }

        /// <summary>
        /// PaperSize is in hundredths of an inch, so width * 25.4 / 100 gives whole millimetres
        /// after truncation: 400 becomes 101.6 and shows as 101. With no paper size the text is
        /// empty.
        /// </summary>
        protected void updateBarcodePrinterInfo()
        {
            mBarcodeLabelSize.Text = mBarcodePrinterPaperSize == null ? "" : "Label size (mm): " + ((int)(mBarcodePrinterPaperSize.Width * 25.4 / 100)).ToString() + " x " + ((int)(mBarcodePrinterPaperSize.Height * 25.4 / 100)).ToString();
        }

        protected void updateSharedLabelPrinterInfo()
        {
            mSharedLabelSize.Text = mSharedLabelPrinterPaperSize == null ? "" : "Label size (mm): " + ((int)(mSharedLabelPrinterPaperSize.Width * 25.4 / 100)).ToString() + " x " + ((int)(mSharedLabelPrinterPaperSize.Height * 25.4 / 100)).ToString();
        }

        /// <summary>
        /// Enables or disables all the barcode controls together. The print-to checkbox itself is
        /// not touched, so the user can always turn the section back on.
        /// </summary>
        protected void enableBarcodePrinterSection(bool isEnabled)
        {
            m_BarcodePrintersComboBox.Enabled = isEnabled;
            m_BarcodesCountNumericUpDown.Enabled = isEnabled;
            mBarcodeTemplateLabel.Enabled = isEnabled;
            mBarcodeTemplateSelector.Enabled = isEnabled;
            mBarcodeTemplateRotateButton.Enabled = isEnabled;
            mBarcodeLabelSize.Enabled = isEnabled;
            mDisableSecondBarcode.Enabled = isEnabled;
        }

        protected void enableSharedLabelPrinterSection(bool isEnabled)
        {
            m_SharedLabelPrintersComboBox.Enabled = isEnabled;
            m_SharedLabelsCountNumericUpDown.Enabled = isEnabled;
            mSharedLabelTemplateSelector.Enabled = isEnabled;
        }

        /// <summary>
        /// In background mode no dialog is shown. The message is sent to the remote invoices
        /// processor under the resolver's predefined document id, and any exception from that call
        /// is only logged, so this method does not throw.
        /// </summary>
        private void emitPrintingError(string message, string title)
        {
            if (BackgroundMode)
            {
                try
                {
                    RemoteQuickBooks remoteQuickBooks = getRemoteQuickBooks();
                    remoteQuickBooks.SetInvoiceSendingError(m_Resolver.GetPredefinedDocumentId(), message);
                }
                catch (System.Exception ex)
                {
                    m_Logger.Error("emitError() failed", ex);
                }
            }
            else
            {
                MessageBox.Show(message, title, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// PrintDocument.Print raises PrintPage once per page until onPrintFilePage sets
        /// HasMorePages to false, and returns after the last page.
        /// </summary>
        private void printFile()
        {
            try
            {
                // Both fields carry state across PrintPage calls, so they are reset before each
                // run. The index picks the page file, and the flag stops later pages and the
                // printed report after a failure.
                m_PrintPageIdx = 0;
                m_PrintImageFailed = false;
                using (var pd = new PrintDocument())
                {
                    pd.PrintPage += onPrintFilePage;
                    m_Logger.Info("printFile to m_FilePrinterName [" + m_FilePrinterName + "] selected in combo " + (string)m_FilePrintersComboBox.Items[m_FilePrintersComboBox.SelectedIndex]);
                    pd.PrinterSettings = new PrinterSettings()
                    {
                        PrinterName = m_FilePrinterName,
                        Copies = (short)mFilePrinterCountNumericUpDown.Value
                    };
                    // The page settings are taken from the named printer, so the margins and hard
                    // margins seen in the page handler describe that printer.
                    pd.DefaultPageSettings = pd.PrinterSettings.DefaultPageSettings;
                    // Forces a full garbage collection before large page bitmaps are loaded.
                    GC.GetTotalMemory(true);
                    pd.Print();
                    string predefinedDocId = m_Resolver.GetPredefinedDocumentId();
                    // The document is reported as printed only when no page failed and a
                    // predefined id exists. A failure of that report is logged as a warning and
                    // does not count as a print error.
                    if (!m_PrintImageFailed && !string.IsNullOrWhiteSpace(predefinedDocId))
                    {
                        try
                        {
                            RemoteQuickBooks remoteQuickBooks = getRemoteQuickBooks();
                            remoteQuickBooks.SetInvoicePrinted(predefinedDocId);
                        }
                        catch (System.Exception ex)
                        {
                            m_Logger.Warn("getRemoteQuickBooks().SetInvoicePrinted(" + predefinedDocId + ") failed", ex);
                        }
                    }
                } 
            }
            catch (System.Exception ex)
            {
                m_Logger.Error("printFile failed", ex);
                string message = null;
                // A deleted printer is recognized by the Win32Exception signature in the exception
                // text and given a plain message; any other error shows the full exception text.
                if (ex.ToString().Contains("System.ComponentModel.Win32Exception (0x80004005)"))
                {
                    message = "The printer you are trying to print to has been deleted from the system.";
                }
                else
                {
                    message = ex.ToString();
                }

                emitPrintingError(message, "ZenvoRio: Print File Error");
            }
        }

        /// <summary>
        /// Set by printImage or onPrintFilePage when a page fails. onPrintFilePage reads it to stop
        /// paging, and printFile reads it to skip the printed report.
        /// </summary>
        private bool m_PrintImageFailed;

        /// <summary>
        /// Draws the image with its top-left corner at (x, y) after reserving memory.
        /// MemoryFailPoint throws InsufficientMemoryException up front when the estimated megabytes
        /// are unavailable, and the catch records that as a failed page.
        /// </summary>
        private void printImage(Image image, Graphics grp, float x, float y)
        {
            try
            {
                // Estimates the pixel data in megabytes plus 10%, with a minimum of 1. A 2000 x
                // 3000 image at 32 bits is 24,000,000 bytes; shifting right by 20 gives 22, times
                // 1.1 is 24.2, which truncates to 24.
                int approxMemoryAllocate = (int)Math.Max(1, 1.1 * (image.Width * image.Height * (Image.GetPixelFormatSize(image.PixelFormat) >> 3) >> 20));
                // The same amount in bytes is added as memory pressure and removed in the finally,
                // so the two calls balance even when drawing throws.
                GC.AddMemoryPressure(approxMemoryAllocate << 20);
                try
                {
                    GC.Collect();
                    using (new MemoryFailPoint(approxMemoryAllocate))
                    {
                        grp.DrawImage(image, new PointF(x, y));
                    }
                }
                finally
                {
                    GC.RemoveMemoryPressure(approxMemoryAllocate << 20);
                }
            }
            catch (System.Exception ex)
            {
                m_PrintImageFailed = true;
                m_Logger.Error("printImage failed", ex);
                emitPrintingError(ex.ToString(), "printFile failed");
            }
        }

        /// <summary>
        /// Called once per page. m_PrintPageIdx selects the page file and is advanced only at the
        /// end, and only when no failure has occurred.
        /// </summary>
        private void onPrintFilePage(object sender, PrintPageEventArgs e)
        {
            try
            {
                var pageBounds = e.MarginBounds;
                // The DPI is the larger of the printer's X and Y resolution and is used only to
                // log the physical offsets.
                int dpi = Math.Max(e.PageSettings.PrinterResolution.X, e.PageSettings.PrinterResolution.Y);
                m_Logger.Info("File printer info: e.PageSettings.PrinterSettings.PrinterName " + e.PageSettings.PrinterSettings.PrinterName);
                m_Logger.Info("e.Graphics.PageUnit      = " + e.Graphics.PageUnit);
                m_Logger.Info("e.Graphics.DpiX          = " + e.Graphics.DpiX);
                m_Logger.Info("Dpi = " + dpi);
                m_Logger.Info("Bounds (with margins)    = " + pageBounds);
                m_Logger.Info("Bounds (w/o margins)     = " + e.PageBounds);
                m_Logger.Info("Bounds (from settings)   = " + e.PageSettings.PrintableArea);
                m_Logger.Info("Page size(from settings) = " + e.PageSettings.PaperSize);
                m_Logger.Info("Margins (from settings)  = " + e.PageSettings.Margins);
                m_Logger.Info("HardMargins              = " + e.PageSettings.HardMarginX + " " + e.PageSettings.HardMarginY);
                m_Logger.Info("VisibleClipBounds        = " + e.Graphics.VisibleClipBounds);
                m_Logger.Info("ClipBounds               = " + e.Graphics.ClipBounds);
                m_Logger.Info("RenderingOrigin          = " + e.Graphics.RenderingOrigin);
                m_Logger.Info("Transform                = " + e.Graphics.Transform.OffsetX + " " + e.Graphics.Transform.OffsetY);
                if (null != e.Graphics.Transform.Elements && 4 <= e.Graphics.Transform.Elements.Length)
                {
                    m_Logger.Info("Scale                    = " + e.Graphics.Transform.Elements[0] + " " + e.Graphics.Transform.Elements[3]);
                }
                float x = 0.0f, y = 0.0f;
                // The device context has to be released before the Graphics is used again, hence
                // the finally. Offsets in device pixels are logged in hundredths of an inch: 75
                // pixels at 300 DPI logs 25.
                IntPtr hdc = e.Graphics.GetHdc();
                try
                {
                    x = GetDeviceCaps(hdc, PrintDeviceCapabilities.PHYSICALOFFSETX);
                    y = GetDeviceCaps(hdc, PrintDeviceCapabilities.PHYSICALOFFSETY);
                    m_Logger.Info("HardMargins (GDC)        = " + x / dpi * 100.0f + " " + y / dpi * 100.0f);
                }
                catch (EntryPointNotFoundException ex)
                {
                    // gdi32's GetDeviceCaps does not exist under Mono; the offsets are only logged.
                    m_Logger.Warn("GetDeviceCaps unavailable", ex);
                }
                finally
                {
                    // Reset in the finally so the image is drawn at the origin whether or not
                    // GetDeviceCaps was found.
                    x = y = 0.0f;
                    e.Graphics.ReleaseHdc(hdc);
                }
                // m_PagePrintFilePattern is a format string whose {0} receives the zero-based page
                // index. The stream stays open while the image is in use, as Image.FromStream
                // requires.
                using (var imageStream = new FileStream(string.Format(m_PagePrintFilePattern, m_PrintPageIdx), FileMode.Open, FileAccess.Read))
                using (var image = Image.FromStream(imageStream))
                {
                    // Pixels divided by DPI give the page size in inches; for example, 2550 pixels
                    // at 300 DPI is 8.5.
                    float width = image.Size.Width / image.HorizontalResolution;
                    float height = image.Size.Height / image.VerticalResolution;
                    m_Logger.Info("image width = " + width);
                    m_Logger.Info("image height = " + height);
                    m_Context.SetLastPrintedSize(new SizeF(width, height));
                    m_Context.SetLastPrintedDpi(m_FileDpi);
                    // When the printer has hard margins, that many pixels are cut from the left
                    // and top of the page image. HardMargin is in hundredths of an inch, so 25 at
                    // 300 DPI gives 25 * 300 / 100 + 0.5 = 75.5, which truncates to 75 pixels.
                    if (e.PageSettings.HardMarginX > 0 || e.PageSettings.HardMarginY > 0)
                    {
                        int borderX2 = (int)(e.PageSettings.HardMarginX * image.HorizontalResolution / 100.0f + 0.5f);
                        int borderY2 = (int)(e.PageSettings.HardMarginY * image.VerticalResolution / 100.0f + 0.5f);
                        using (var trimmedImage = new Bitmap(image.Size.Width - borderX2, image.Size.Height - borderY2))
                        {
                            trimmedImage.SetResolution(image.HorizontalResolution, image.VerticalResolution);
                            using (var trimmedImageGrp = Graphics.FromImage(trimmedImage))
                            {
                                // Drawing the full source at (-borderX2, -borderY2) pushes the cut
                                // pixels outside the smaller bitmap. The copied resolution keeps
                                // the printed scale unchanged.
                                trimmedImageGrp.DrawImage(image, -borderX2, -borderY2, new Rectangle(0, 0, image.Size.Width, image.Size.Height), GraphicsUnit.Pixel);
                                printImage(trimmedImage, e.Graphics, 0, 0);
                            }
                        }
                    }
                    else
                    {
                        printImage(image, e.Graphics, 0, 0);
                    }
                }
                // With first-page-only set, the job ends after this page whatever the page count.
                if (mPrintFirstPageOnlyCheckBox.Checked)
                {
                    e.HasMorePages = false;
                }
                else
                {
                    // Because of short-circuit evaluation, the index is not advanced after a
                    // failure. With 3 pages, the index goes 0→1 and 1→2 with more pages to come,
                    // then 2→3 ends the job.
                    e.HasMorePages = !m_PrintImageFailed && ++m_PrintPageIdx < m_FilePagesCount;
                }
            }
            catch (System.Exception ex)
            {
                // Any other failure on the page ends the job and sets the flag, so printFile skips
                // the printed report.
                m_PrintImageFailed = true;
                m_Logger.Error("onPrintFilePage failed", ex);
                e.HasMorePages = false;
                emitPrintingError(ex.ToString(), "printFile failed");
            }
        }

        /// <summary>
        /// Fitting keeps the page image as it came in mOriginalFilePreviewImage and shows it scaled
        /// to the printer's printable area; unfitting brings the kept image back.
        /// </summary>
        private void fitPreviewToPrinter(bool fit)
        {
            // The current preview is kept as the original only when none is kept yet. Each fit
            // therefore starts from that original and never rescales an already fitted image, and
            // a null result from fitImageToPrinter shows the original unscaled.
            if (fit)
            {
                if (null == mOriginalFilePreviewImage)
                {
                    mOriginalFilePreviewImage = mFilePreviewImage;
                }
                Image image = fitImageToPrinter(mOriginalFilePreviewImage);
                if (null != image)
                {
                    mFilePreviewImage = image;
                }
                else
                {
                    mFilePreviewImage = mOriginalFilePreviewImage;
                }
            }
            else
            {
                // The fitted copy is disposed only when it is a separate image, so the kept
                // original is never disposed; the kept reference is then cleared.
                if (null != mOriginalFilePreviewImage)
                {
                    if (null != mFilePreviewImage && mFilePreviewImage != mOriginalFilePreviewImage)
                    {
                        mFilePreviewImage.Dispose();
                    }
                    mFilePreviewImage = mOriginalFilePreviewImage;
                    mOriginalFilePreviewImage = null;
                }
            }
        }

        /// <summary>
        /// The checkbox can be toggled only while initPrinters has its handler attached and the
        /// file printer reports hard margins. The choice is saved first and then the previews are
        /// rebuilt, skipping the barcode preview for purchase orders.
        /// </summary>
        private void onFitToPrinterChanged(object sender, EventArgs e)
        {
            m_Context.SetFitImageToPrinter(m_FitToPrinterCheckBox.Checked);
            fitPreviewToPrinter(m_FitToPrinterCheckBox.Checked);
            drawFilePagePreview(true);

            if (null != m_Resolver && m_Resolver.GetDocumentType() != DocumentType.PurchaseOrder)
            {
                updateBarcodePreview();
            }

            updateFieldSelection(true);
        }
    }
}
