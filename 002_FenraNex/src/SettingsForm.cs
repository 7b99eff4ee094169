/*
 * Settings window logic: it reads stored options from the shared ServiceContext into the
 * designer's controls, keeps each service tab in step with InvoicesProcessor events, manages title
 * and notification logo files, and writes settings back when OK is pressed. OnLoad subscribes to
 * context and processor events, registers each tab's logo controls in ServiceType-keyed
 * dictionaries, and fills the general tabs. Service tabs are checked against their service lazily,
 * the first time they are selected. Connection checks run through AsyncCheckAccessKey with a
 * callback, while lockForm, m_IsInProgress and m_IsCancelled coordinate the busy state with the
 * Cancel button, and OnClosed detaches what OnLoad attached.
 */
using Commons;
using FenraNex.QuickBooksOnline;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FenraNex
{
    public partial class SettingsForm : Form
    {
        /// <summary>
        /// Per-service flag set while onServiceConnectButtonClick resets an integration. While it
        /// is set, Authorized, Unauthorized and Disconnected events for that service are dropped,
        /// so the reset callback alone refreshes the tab.
        /// </summary>
        private Dictionary<ServiceType, bool> m_IgnoreChangeServiceState = new Dictionary<ServiceType, bool>();
        /// <summary>
        /// True once a service tab has finished a successful load in its loadXData callback.
        /// onSelectedTabChanged skips the load when it is set. saveQBData writes the polling period
        /// and PO field only when it is set, so designer defaults in a never-loaded tab cannot
        /// overwrite stored values.
        /// </summary>
        private Dictionary<ServiceType, bool> m_ServiceStateLoaded = new Dictionary<ServiceType, bool>();
        /// <summary>
        /// The eight control maps let the shared logo methods find any tab's controls from a
        /// ServiceType. The account tab, whose logos belong to no service, is stored under
        /// ServiceType.Unknown, and every lookup converts a null service with serviceType ??
        /// ServiceType.Unknown.
        /// </summary>
        private Dictionary<ServiceType, PictureBox> m_ServiceCompanyLogoPictureBox = new Dictionary<ServiceType, PictureBox>();
        private Dictionary<ServiceType, Label> m_ServiceNoLogoLabel = new Dictionary<ServiceType, Label>();
        private Dictionary<ServiceType, Button> m_ServiceRemoveLogoButton = new Dictionary<ServiceType, Button>();
        private Dictionary<ServiceType, Button> m_ServiceSetLogoButton = new Dictionary<ServiceType, Button>();
        /// <summary>
        /// Notification (thumbnail) logo counterparts of the four maps above, following the same
        /// key rules.
        /// </summary>
        private Dictionary<ServiceType, PictureBox> m_ServiceCompanyNotLogoPictureBox = new Dictionary<ServiceType, PictureBox>();
        private Dictionary<ServiceType, Label> m_ServiceNoNotLogoLabel = new Dictionary<ServiceType, Label>();
        private Dictionary<ServiceType, Button> m_ServiceRemoveNotLogoButton = new Dictionary<ServiceType, Button>();
        private Dictionary<ServiceType, Button> m_ServiceSetNotLogoButton = new Dictionary<ServiceType, Button>();

        private ServiceContext m_Context;
        /// <summary>
        /// True from the start of a loadXData call until its callback or worker task finishes.
        /// onCancelButtonClick reads it to choose between cancelling the running check and closing
        /// the form.
        /// </summary>
        private bool m_IsInProgress;
        /// <summary>
        /// Reset to false at the start of every loadXData and set by cancelCurrentOperation. Only
        /// loadQBData's worker task reads it, between its slow steps.
        /// </summary>
        private bool m_IsCancelled;

        private ILog m_Logger = LogManager.GetLogger(typeof(SettingsForm));

        /// <summary>
        /// Only stores the context; no settings are read until OnLoad, after the controls exist.
        /// </summary>
        public SettingsForm(ServiceContext context)
        {
            m_Context = context;

            InitializeComponent();
        }

        /// <summary>
        /// Brings a service's tab to the front. Setting SelectedTab raises SelectedIndexChanged
        /// when the tab changes, so onSelectedTabChanged starts that service's first-time load. An
        /// unmatched service type returns before Refresh and leaves the current tab selected.
        /// </summary>
        public void OpenServiceTab(ServiceType serviceType)
        {
            if (serviceType == ServiceType.QuickBooksOnline) {
                m_TabControl.SelectedTab = m_QuickBooksTabPage;
            } else if (serviceType == ServiceType.QuickBooksDesktop) {
                m_TabControl.SelectedTab = m_QuickBooksDTabPage;
            } else if (serviceType == ServiceType.Shopify) {
                m_TabControl.SelectedTab = m_ShopifyTabPage;
            } else if (serviceType == ServiceType.FreshBooks) {
                m_TabControl.SelectedTab = m_FreshBooksTabPage;
            } else if (serviceType == ServiceType.ShipStation) {
                m_TabControl.SelectedTab = m_ShipStationTabPage;
            } else {
                return;
            }
            Refresh();
        }

        /// <summary>
        /// The hot folder tab needs no connection check, since updateHotFoldersState filled it
        /// during OnLoad.
        /// </summary>
        public void OpenHotFolderTab()
        {
            m_TabControl.SelectedTab = m_HotFolderTabPage;
            Refresh();
        }

        protected override void OnLoad(EventArgs e)
        {
            // Every step runs inside one try, so a failure at any point is only logged, and the
            // form stays open with whatever was filled so far.
            try {
                base.OnLoad(e);

                // Setting Checked raises CheckedChanged when the value changes, so a stored true
                // is written straight back by mSaveDocumentsDataCheckBox_CheckedChanged.
                mSaveDocumentsDataCheckBox.Checked = m_Context.GetSaveDocumentsSrcData();

                // These subscriptions are removed in OnClosed. The processor events drive
                // per-service tab refreshes, and the context events reload logos and the login
                // line.
                m_Context.GetInvoicesProcessor().Authorized += onServiceAuthorized;
                m_Context.GetInvoicesProcessor().Unauthorized += onServiceStateChanged;
                m_Context.GetInvoicesProcessor().Disconnected += onServiceStateChanged;
                m_Context.LogoChanged += onLogoChanged;
                m_Context.NotificationLogoChanged += onNotificationLogoChanged;
                m_Context.LoggedIn += onLoginStateChanged;
                m_Context.LoggedOut += onLoginStateChanged;

                updateLoginState();
                // If the stored hot folder flag is true, setting the checkbox here runs
                // onHotFolderEnabledCheckBoxCheckedChanged once, which also resets the main form's
                // hot folders.
                updateHotFoldersState();
                updateNotificationsState();

                // Account tab controls are registered under ServiceType.Unknown before the service
                // init methods run. isLogoFileShared later walks these keys, so this entry makes
                // the account logos part of every sharing check.
                m_ServiceCompanyLogoPictureBox.Add(ServiceType.Unknown, m_CompanyLogoPictureBox);
                m_ServiceNoLogoLabel.Add(ServiceType.Unknown, m_NoLogoLabel);
                m_ServiceRemoveLogoButton.Add(ServiceType.Unknown, m_RemoveLogoButton);
                m_ServiceSetLogoButton.Add(ServiceType.Unknown, m_SetLogoButton);
                m_ServiceCompanyNotLogoPictureBox.Add(ServiceType.Unknown, m_CompanyNotLogoPictureBox);
                m_ServiceNoNotLogoLabel.Add(ServiceType.Unknown, m_NoNotLogoLabel);
                m_ServiceRemoveNotLogoButton.Add(ServiceType.Unknown, m_RemoveNotLogoButton);
                m_ServiceSetNotLogoButton.Add(ServiceType.Unknown, m_SetNotLogoButton);

                // Each init method adds its service's flags and controls, hooks its logo buttons
                // and reads its print options. Each touches only its own keys.
                initQuickBooks();
                initQuickBooksDesktop();
                initShopify();
                initFreshBooks();
                initShipStation();

                // Account tab buttons pass null, which the logo methods treat as the account-wide
                // logo and map to the Unknown controls.
                m_ServiceSetLogoButton[ServiceType.Unknown].Click += (o, ev) => {
                    setupCompanyLogo(null);
                };
                m_ServiceRemoveLogoButton[ServiceType.Unknown].Click += (o, ev) => {
                    removeCompanyLogo(null);
                };
                m_ServiceSetNotLogoButton[ServiceType.Unknown].Click += (o, ev) => {
                    setupCompanyNotLogo(null);
                };
                m_ServiceRemoveNotLogoButton[ServiceType.Unknown].Click += (o, ev) => {
                    removeCompanyNotLogo(null);
                };

                // Loaded last, after the Unknown picture boxes and labels are registered for the
                // lookup.
                loadCompanyLogo(null);
                loadCompanyNotLogo(null);
            } catch (Exception ex) {
                m_Logger.Error("OnLoad() failed", ex);
            }
        }

        /// <summary>
        /// Mirrors OnLoad's subscriptions so the context and processor keep no handlers pointing at
        /// the closed form.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);

            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();

            if (processor != null) {
                processor.Disconnected -= onServiceStateChanged;
                processor.Authorized -= onServiceAuthorized;
                processor.Unauthorized -= onServiceStateChanged;
            }
            m_Context.LogoChanged -= onLogoChanged;
            m_Context.NotificationLogoChanged -= onNotificationLogoChanged;
            m_Context.LoggedIn -= onLoginStateChanged;
            m_Context.LoggedOut -= onLoginStateChanged;
        }

        /// <summary>
        /// e.Source picks which tab's picture box is reloaded from the stored file name.
        /// </summary>
        private void onLogoChanged(object sender, ServiceContext.LogoChangedEventArgs e)
        {
            loadCompanyLogo(e.Source);
        }

        private void onNotificationLogoChanged(object sender, ServiceContext.LogoChangedEventArgs e)
        {
            loadCompanyNotLogo(e.Source);
        }

        private void onLoginStateChanged(object sender, EventArgs e)
        {
            updateLoginState();
        }

        /// <summary>
        /// Lazy loading: a service tab's connection check runs each time the tab is shown until one
        /// load succeeds and sets m_ServiceStateLoaded. Later visits keep the values already on
        /// screen. The account, notification and hot folder tabs match no branch and do nothing.
        /// </summary>
        private void onSelectedTabChanged(object sender, EventArgs e)
        {
            if (m_TabControl.SelectedTab == m_QuickBooksTabPage) {
                if (!m_ServiceStateLoaded[ServiceType.QuickBooksOnline]) {
                    updateQBState();
                }
            } else if (m_TabControl.SelectedTab == m_QuickBooksDTabPage) {
                if (!m_ServiceStateLoaded[ServiceType.QuickBooksDesktop]) {
                    updateQBDState();
                }
            } else if (m_TabControl.SelectedTab == m_ShopifyTabPage) {
                if (!m_ServiceStateLoaded[ServiceType.Shopify]) {
                    updateShopifyState();
                }
            } else if (m_TabControl.SelectedTab == m_FreshBooksTabPage) {
                if (!m_ServiceStateLoaded[ServiceType.FreshBooks]) {
                    updateFreshBooksState();
                }
            } else if (m_TabControl.SelectedTab == m_ShipStationTabPage) {
                if (!m_ServiceStateLoaded[ServiceType.ShipStation]) {
                    updateShipStationState();
                }
            }
        }
        #region QuickBooks

        /// <summary>
        /// Registers the QuickBooks Online tab. Both flags start false, its eight logo controls go
        /// into the maps, its logo buttons are bound to this service, and print options are read
        /// for both invoice and purchase_order documents.
        /// </summary>
        private void initQuickBooks()
        {
            m_IgnoreChangeServiceState.Add(ServiceType.QuickBooksOnline, false);
            m_ServiceStateLoaded.Add(ServiceType.QuickBooksOnline, false);
            m_ServiceCompanyLogoPictureBox.Add(ServiceType.QuickBooksOnline, m_QBCompanyLogoPictureBox);
            m_ServiceNoLogoLabel.Add(ServiceType.QuickBooksOnline, m_NoQBLogoLabel);
            m_ServiceRemoveLogoButton.Add(ServiceType.QuickBooksOnline, m_RemoveQBLogoButton);
            m_ServiceSetLogoButton.Add(ServiceType.QuickBooksOnline, m_SetQBLogoButton);
            m_ServiceCompanyNotLogoPictureBox.Add(ServiceType.QuickBooksOnline, m_QBCompanyNotLogoPictureBox);
            m_ServiceNoNotLogoLabel.Add(ServiceType.QuickBooksOnline, m_NoQBNotLogoLabel);
            m_ServiceRemoveNotLogoButton.Add(ServiceType.QuickBooksOnline, m_RemoveQBNotLogoButton);
            m_ServiceSetNotLogoButton.Add(ServiceType.QuickBooksOnline, m_SetQBNotLogoButton);

            m_ServiceSetLogoButton[ServiceType.QuickBooksOnline].Click += (o, ev) => {
                setupCompanyLogo(ServiceType.QuickBooksOnline);
            };
            m_ServiceRemoveLogoButton[ServiceType.QuickBooksOnline].Click += (o, ev) => {
                removeCompanyLogo(ServiceType.QuickBooksOnline);
            };
            m_ServiceSetNotLogoButton[ServiceType.QuickBooksOnline].Click += (o, ev) => {
                setupCompanyNotLogo(ServiceType.QuickBooksOnline);
            };
            m_ServiceRemoveNotLogoButton[ServiceType.QuickBooksOnline].Click += (o, ev) => {
                removeCompanyNotLogo(ServiceType.QuickBooksOnline);
            };

            // Document types are keyed by the strings invoice and purchase_order under the
            // service's RegId. saveQBData writes back with the same keys.
            m_AutoPrintNewQBOInvoices.Checked = m_Context.GetAutoPrintNewDocuments(ServiceType.QuickBooksOnline.RegId, "invoice");
            m_AutoPrintUpdatedQBOInvoices.Checked = m_Context.GetAutoPrintUpdatedDocuments(ServiceType.QuickBooksOnline.RegId, "invoice");

            m_AutoPrintNewQBOPOs.Checked = m_Context.GetAutoPrintNewDocuments(ServiceType.QuickBooksOnline.RegId, "purchase_order");
            m_AutoPrintUpdatedQBOPOs.Checked = m_Context.GetAutoPrintUpdatedDocuments(ServiceType.QuickBooksOnline.RegId, "purchase_order");

            // The Print Item Codes checkboxes are stored through the SecondItemLine setting.
            m_PrintItemCodesQBOInvoices.Checked = m_Context.GetServicePrintSecondItemLine(ServiceType.QuickBooksOnline.RegId, "invoice");
            m_PrintItemCodesQBOPOs.Checked = m_Context.GetServicePrintSecondItemLine(ServiceType.QuickBooksOnline.RegId, "purchase_order");

            m_PrintLineNumbersQBOInvoices.Checked = m_Context.GetServicePrintLineNumbers(ServiceType.QuickBooksOnline.RegId, "invoice");
            m_PrintLineNumbersQBOPOs.Checked = m_Context.GetServicePrintLineNumbers(ServiceType.QuickBooksOnline.RegId, "purchase_order");

            // The button is hidden in the designer. When shown, it asks the processor to renew the
            // token and reports the boolean result in a message box; any exception is logged
            // instead.
            mQBRenewTokenButton.Click += (o, ev) => {
                try {
                    if (m_Context.GetInvoicesProcessor().RenewToken(ServiceType.QuickBooksOnline)) {
                        MessageBox.Show("Token has been successfully renewed", "Renew Access Token", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    } else {
                        MessageBox.Show("Can't renew acceess token!", "Renew Access Token", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    }
                } catch (Exception ex) {
                    m_Logger.Error("Renew failed", ex);
                }
            };

            // Logos load now, independent of the connection check, so they show before the tab is
            // ever opened.
            loadCompanyLogo(ServiceType.QuickBooksOnline);
            loadCompanyNotLogo(ServiceType.QuickBooksOnline);
        }

        /// <summary>
        /// Only these three controls depend on a live connection. The print and logo controls stay
        /// usable while disconnected.
        /// </summary>
        private void enableQBFields(bool value)
        {
            m_AutoCheckQBInvoices.Enabled = value;
            m_QBPeriodUpDown.Enabled = value;
            m_QBCustomFieldsList.Enabled = value;
        }

        /// <summary>
        /// Chooses the tab's mode from the stored integration flag. A valid integration starts the
        /// asynchronous load; otherwise the tab shows Connect, resets the company name and disables
        /// the polling fields.
        /// </summary>
        private void updateQBState()
        {
            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();

            m_Logger.Info("updateQBState() m_Context.GetQuickBooksIntegrationValid()=" + m_Context.GetServiceIntegrationValid(ServiceType.QuickBooksOnline).ToString());

            if (m_Context.GetServiceIntegrationValid(ServiceType.QuickBooksOnline)) {
                m_QBConnectButton.Text = "Disconnect";
                loadQBData();
            } else {
                m_QBConnectButton.Text = "Connect";
                m_QBCompanyName.Text = "Unknown";
                enableQBFields(false);
            }
        }

        /// <summary>
        /// The polling period and PO field are written only when the tab has loaded and the
        /// integration is valid; otherwise the controls still hold designer defaults. The period is
        /// saved in seconds: 5 minutes with the box checked gives 5 * 60 = 300, and an unchecked
        /// box gives 0. Print options are always written.
        /// </summary>
        private void saveQBData()
        {
            if (m_ServiceStateLoaded[ServiceType.QuickBooksOnline] && m_Context.GetServiceIntegrationValid(ServiceType.QuickBooksOnline)) {
                m_Context.SetCheckInvoicesPeriodSecs(ServiceType.QuickBooksOnline, m_AutoCheckQBInvoices.Checked ? (int)m_QBPeriodUpDown.Value * 60 : 0);
                // GetServiceProcessor's result is cast to QBOInvoicesProcessor. A null result
                // skips the PO field, and SelectedItem as string yields null when nothing is
                // selected.
                QBOInvoicesProcessor processorQB = (QBOInvoicesProcessor)m_Context.GetInvoicesProcessor().GetServiceProcessor(ServiceType.QuickBooksOnline);
                if (processorQB != null)
                    processorQB.ServiceContext.PONumberFieldName = m_QBCustomFieldsList.SelectedItem as string;
            }
            m_Context.SetAutoPrintNewDocuments(ServiceType.QuickBooksOnline.RegId, "invoice", m_AutoPrintNewQBOInvoices.Checked);
            m_Context.SetAutoPrintUpdatedDocuments(ServiceType.QuickBooksOnline.RegId, "invoice", m_AutoPrintUpdatedQBOInvoices.Checked);

            m_Context.SetAutoPrintNewDocuments(ServiceType.QuickBooksOnline.RegId, "purchase_order", m_AutoPrintNewQBOPOs.Checked);
            m_Context.SetAutoPrintUpdatedDocuments(ServiceType.QuickBooksOnline.RegId, "purchase_order", m_AutoPrintUpdatedQBOPOs.Checked);

            m_Context.SetServicePrintSecondItemLine(ServiceType.QuickBooksOnline.RegId, "invoice", m_PrintItemCodesQBOInvoices.Checked);
            m_Context.SetServicePrintSecondItemLine(ServiceType.QuickBooksOnline.RegId, "purchase_order", m_PrintItemCodesQBOPOs.Checked);

            m_Context.SetServicePrintLineNumbers(ServiceType.QuickBooksOnline.RegId, "invoice", m_PrintLineNumbersQBOInvoices.Checked);
            m_Context.SetServicePrintLineNumbers(ServiceType.QuickBooksOnline.RegId, "purchase_order", m_PrintLineNumbersQBOPOs.Checked);
        }

        /// <summary>
        /// Loads the QuickBooks Online tab in two stages. AsyncCheckAccessKey confirms the
        /// connection, then a long-running task fetches the custom field list and hands all control
        /// updates to m_Context.submitAction.
        /// </summary>
        private void loadQBData()
        {
            m_IsCancelled = false;

            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();
            // The stored period is in seconds, with 0 meaning no automatic check.
            int period = m_Context.GetCheckInvoicesPeriodSecs(ServiceType.QuickBooksOnline);

            m_AutoCheckQBInvoices.Checked = period > 0;
            // Converted to minutes and floored at 1, the up-down's minimum. 300 seconds gives 5;
            // 90 gives 1; 0 gives 0 / 60 = 0, raised to 1, with the checkbox cleared. Saving
            // multiplies by 60, so 90 seconds comes back as 60.
            m_QBPeriodUpDown.Value = Math.Max(period / 60, 1);

            // The busy state is set before the call, so Cancel, which lockForm leaves enabled,
            // cancels instead of closing.
            m_IsInProgress = true;
            lockForm(true);
            showState("Authorizing ...", false);
            processor.AsyncCheckAccessKey(ServiceType.QuickBooksOnline, this, new InvoicesProcessor.CheckServiceConnectedCallback((ok) => {
                if (ok) {
                    // The field list is fetched on a LongRunning task. showState goes through
                    // submitAction, so it can be called from here.
                    Task.Factory.StartNew(() => {
                        try {
                            showState("Loading settings ...", false);
                            List<string> customFields = processor.GetCustomFieldsList(ServiceType.QuickBooksOnline);
                            // m_IsCancelled is checked after the fetch and again before any
                            // control is touched. A Cancel press during either step ends the load
                            // with a Cancelled message and leaves m_ServiceStateLoaded false.
                            if (m_IsCancelled) {
                                showState("Cancelled", false);
                                return;
                            }
                            // null from GetCustomFieldsList is the error case. An empty list is a
                            // valid result and is handled below.
                            if (customFields == null) {
                                showState("Error loading custom fields !", true);
                                return;
                            }
                            showState("Custom fields loaded", false);
                            if (m_IsCancelled) {
                                showState("Cancelled", false);
                                return;
                            }
                            // All control changes happen in this submitted action.
                            // m_ServiceStateLoaded is set last, so the flag is true only after the
                            // list and its selection are in place.
                            m_Context.submitAction(() => {
                                showState("", false);
                                lockForm(false);
                                m_QBConnectButton.Text = "Disconnect";
                                enableQBFields(true);
                                // Overrides enableQBFields(true) for the up-down: it is enabled
                                // only when automatic checking was on at load time.
                                m_QBPeriodUpDown.Enabled = (period > 0);
                                m_QBCompanyName.Text = m_Context.GetCompanyName(ServiceType.QuickBooksOnline);

                                m_QBCustomFieldsList.Items.Clear();
                                // With fields present, the stored PO field name is found by
                                // case-sensitive IndexOf, with the first item as fallback. For
                                // [PO, Ref], a stored Ref gives index 1, while a stored ref or a
                                // blank name gives 0. An empty list leaves the combo box empty and
                                // disabled.
                                if (customFields.Count > 0) {
                                    m_QBCustomFieldsList.Items.AddRange(customFields.ToArray());
                                    QBOInvoicesProcessor processorQB = (QBOInvoicesProcessor)m_Context.GetInvoicesProcessor().GetServiceProcessor(ServiceType.QuickBooksOnline);
                                    string poFieldName = (processorQB != null ? processorQB.ServiceContext.PONumberFieldName : null);
                                    if (!String.IsNullOrWhiteSpace(poFieldName)) {
                                        int poFieldIndex = customFields.IndexOf(poFieldName);
                                        m_QBCustomFieldsList.SelectedIndex = (poFieldIndex >= 0 ? poFieldIndex : 0);
                                    } else {
                                        m_QBCustomFieldsList.SelectedIndex = 0;
                                    }
                                } else {
                                    m_QBCustomFieldsList.Enabled = false;
                                }
                                
                                m_ServiceStateLoaded[ServiceType.QuickBooksOnline] = true;
                            });
                        } finally {
                            // Cleared when the worker task ends on any path. The submitted UI
                            // action may still run after this.
                            m_IsInProgress = false;
                        }
                    }, TaskCreationOptions.LongRunning);
                } else {
                    // Failure path: unlock the form and show the error in red. The polling fields
                    // are then disabled if the stored integration is still valid; otherwise
                    // updateQBState switches the tab to Connect. updateQBState calls loadQBData
                    // only for a valid integration, so this branch never starts another load.
                    m_IsInProgress = false;
                    lockForm(false);
                    showState("Connecting QuickBooks Online failed!", true);
                    if (m_Context.GetServiceIntegrationValid(ServiceType.QuickBooksOnline)) {
                        enableQBFields(false);
                    } else {
                        updateQBState();
                    }
                }
            }));
        }
        #endregion QuickBooks
        #region QuickBooksDesktop

        /// <summary>
        /// Same registration as initQuickBooks for QuickBooks Desktop. It reads invoice and
        /// purchase_order print options and has no polling or custom field controls.
        /// </summary>
        private void initQuickBooksDesktop()
        {
            m_IgnoreChangeServiceState.Add(ServiceType.QuickBooksDesktop, false);
            m_ServiceStateLoaded.Add(ServiceType.QuickBooksDesktop, false);
            m_ServiceCompanyLogoPictureBox.Add(ServiceType.QuickBooksDesktop, m_QBDCompanyLogoPictureBox);
            m_ServiceNoLogoLabel.Add(ServiceType.QuickBooksDesktop, m_NoQBDLogoLabel);
            m_ServiceRemoveLogoButton.Add(ServiceType.QuickBooksDesktop, m_RemoveQBDLogoButton);
            m_ServiceSetLogoButton.Add(ServiceType.QuickBooksDesktop, m_SetQBDLogoButton);
            m_ServiceCompanyNotLogoPictureBox.Add(ServiceType.QuickBooksDesktop, m_QBDCompanyNotLogoPictureBox);
            m_ServiceNoNotLogoLabel.Add(ServiceType.QuickBooksDesktop, m_NoQBDNotLogoLabel);
            m_ServiceRemoveNotLogoButton.Add(ServiceType.QuickBooksDesktop, m_RemoveQBDNotLogoButton);
            m_ServiceSetNotLogoButton.Add(ServiceType.QuickBooksDesktop, m_SetQBDNotLogoButton);

            m_ServiceSetLogoButton[ServiceType.QuickBooksDesktop].Click += (o, ev) => {
                setupCompanyLogo(ServiceType.QuickBooksDesktop);
            };
            m_ServiceRemoveLogoButton[ServiceType.QuickBooksDesktop].Click += (o, ev) => {
                removeCompanyLogo(ServiceType.QuickBooksDesktop);
            };
            m_ServiceSetNotLogoButton[ServiceType.QuickBooksDesktop].Click += (o, ev) => {
                setupCompanyNotLogo(ServiceType.QuickBooksDesktop);
            };
            m_ServiceRemoveNotLogoButton[ServiceType.QuickBooksDesktop].Click += (o, ev) => {
                removeCompanyNotLogo(ServiceType.QuickBooksDesktop);
            };

            m_AutoPrintNewQBDInvoices.Checked = m_Context.GetAutoPrintNewDocuments(ServiceType.QuickBooksDesktop.RegId, "invoice");
            m_AutoPrintUpdatedQBDInvoices.Checked = m_Context.GetAutoPrintUpdatedDocuments(ServiceType.QuickBooksDesktop.RegId, "invoice");

            m_PrintItemCodesQBDInvoices.Checked = m_Context.GetServicePrintSecondItemLine(ServiceType.QuickBooksDesktop.RegId, "invoice");
            m_PrintItemCodesQBDPOs.Checked = m_Context.GetServicePrintSecondItemLine(ServiceType.QuickBooksDesktop.RegId, "purchase_order");

            m_PrintLineNumbersQBDInvoices.Checked = m_Context.GetServicePrintLineNumbers(ServiceType.QuickBooksDesktop.RegId, "invoice");
            m_PrintLineNumbersQBDPOs.Checked = m_Context.GetServicePrintLineNumbers(ServiceType.QuickBooksDesktop.RegId, "purchase_order");

            m_AutoPrintNewQBDPOs.Checked = m_Context.GetAutoPrintNewDocuments(ServiceType.QuickBooksDesktop.RegId, "purchase_order");
            m_AutoPrintUpdatedQBDPOs.Checked = m_Context.GetAutoPrintUpdatedDocuments(ServiceType.QuickBooksDesktop.RegId, "purchase_order");

            loadCompanyLogo(ServiceType.QuickBooksDesktop);
            loadCompanyNotLogo(ServiceType.QuickBooksDesktop);
        }

        /// <summary>
        /// Empty body, so the calls from updateQBDState and loadQBDData leave the Desktop tab's
        /// controls as they are.
        /// </summary>
        private void enableQBDFields(bool value)
        {
        }

        /// <summary>
        /// Same decision as updateQBState, keyed on the Desktop integration flag.
        /// </summary>
        private void updateQBDState()
        {
            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();

            m_Logger.Info("updateQBState() m_Context.GetQuickBooksIntegrationValid()=" + m_Context.GetServiceIntegrationValid(ServiceType.QuickBooksDesktop).ToString());

            if (m_Context.GetServiceIntegrationValid(ServiceType.QuickBooksDesktop)) {
                m_QBDConnectButton.Text = "Disconnect";
                loadQBDData();
            } else {
                m_QBDConnectButton.Text = "Connect";
                m_QBDCompanyName.Text = "Unknown";
                enableQBDFields(false);
            }
        }

        /// <summary>
        /// Writes print options for both document types unconditionally; there are no
        /// connection-dependent values to guard here.
        /// </summary>
        private void saveQBDData()
        {
            m_Context.SetAutoPrintNewDocuments(ServiceType.QuickBooksDesktop.RegId, "invoice", m_AutoPrintNewQBDInvoices.Checked);
            m_Context.SetAutoPrintUpdatedDocuments(ServiceType.QuickBooksDesktop.RegId, "invoice", m_AutoPrintUpdatedQBDInvoices.Checked);

            m_Context.SetAutoPrintNewDocuments(ServiceType.QuickBooksDesktop.RegId, "purchase_order", m_AutoPrintNewQBDPOs.Checked);
            m_Context.SetAutoPrintUpdatedDocuments(ServiceType.QuickBooksDesktop.RegId, "purchase_order", m_AutoPrintUpdatedQBDPOs.Checked);

            m_Context.SetServicePrintSecondItemLine(ServiceType.QuickBooksDesktop.RegId, "invoice", m_PrintItemCodesQBDInvoices.Checked);
            m_Context.SetServicePrintSecondItemLine(ServiceType.QuickBooksDesktop.RegId, "purchase_order", m_PrintItemCodesQBDPOs.Checked);

            m_Context.SetServicePrintLineNumbers(ServiceType.QuickBooksDesktop.RegId, "invoice", m_PrintLineNumbersQBDInvoices.Checked);
            m_Context.SetServicePrintLineNumbers(ServiceType.QuickBooksDesktop.RegId, "purchase_order", m_PrintLineNumbersQBDPOs.Checked);
        }

        /// <summary>
        /// There is no second fetch here. On success the callback takes the company name from the
        /// context and marks the tab loaded.
        /// </summary>
        private void loadQBDData()
        {
            m_IsCancelled = false;

            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();

            m_IsInProgress = true;
            lockForm(true);
            showState("Connecting ...", false);
            processor.AsyncCheckAccessKey(ServiceType.QuickBooksDesktop, this, new InvoicesProcessor.CheckServiceConnectedCallback((ok) => {
                if (ok) {
                    try {
                        showState("", false);
                        lockForm(false);
                        m_QBDConnectButton.Text = "Disconnect";
                        enableQBDFields(true);
                        m_QBDCompanyName.Text = m_Context.GetCompanyName(ServiceType.QuickBooksDesktop);

                        m_ServiceStateLoaded[ServiceType.QuickBooksDesktop] = true;
                    } finally {
                        // Cleared in finally, so an exception from the label updates still ends
                        // the busy state that Cancel checks.
                        m_IsInProgress = false;
                    }
                } else {
                    m_IsInProgress = false;
                    lockForm(false);
                    showState("Connecting QuickBooks Desktop failed!", true);
                    // If the stored integration is still valid, the tab keeps Disconnect with the
                    // error shown. Otherwise updateQBDState switches it to Connect without
                    // starting another check.
                    if (m_Context.GetServiceIntegrationValid(ServiceType.QuickBooksDesktop)) {
                        enableQBDFields(false);
                    } else {
                        updateQBDState();
                    }
                }
            }));
        }
        #endregion QuickBooksDesktop

        #region ShipStation

        /// <summary>
        /// ShipStation registration. Only invoice print options exist for this service, so no
        /// purchase_order keys are read.
        /// </summary>
        private void initShipStation()
        {
            m_IgnoreChangeServiceState.Add(ServiceType.ShipStation, false);
            m_ServiceStateLoaded.Add(ServiceType.ShipStation, false);
            m_ServiceCompanyLogoPictureBox.Add(ServiceType.ShipStation, m_SSTCompanyLogoPictureBox);
            m_ServiceNoLogoLabel.Add(ServiceType.ShipStation, m_NoSSTLogoLabel);
            m_ServiceRemoveLogoButton.Add(ServiceType.ShipStation, m_RemoveSSTLogoButton);
            m_ServiceSetLogoButton.Add(ServiceType.ShipStation, m_SetSSTLogoButton);
            m_ServiceCompanyNotLogoPictureBox.Add(ServiceType.ShipStation, m_SSTCompanyNotLogoPictureBox);
            m_ServiceNoNotLogoLabel.Add(ServiceType.ShipStation, m_NoSSTNotLogoLabel);
            m_ServiceRemoveNotLogoButton.Add(ServiceType.ShipStation, m_RemoveSSTNotLogoButton);
            m_ServiceSetNotLogoButton.Add(ServiceType.ShipStation, m_SetSSTNotLogoButton);

            m_ServiceSetLogoButton[ServiceType.ShipStation].Click += (o, ev) => {
                setupCompanyLogo(ServiceType.ShipStation);
            };
            m_ServiceRemoveLogoButton[ServiceType.ShipStation].Click += (o, ev) => {
                removeCompanyLogo(ServiceType.ShipStation);
            };
            m_ServiceSetNotLogoButton[ServiceType.ShipStation].Click += (o, ev) => {
                setupCompanyNotLogo(ServiceType.ShipStation);
            };
            m_ServiceRemoveNotLogoButton[ServiceType.ShipStation].Click += (o, ev) => {
                removeCompanyNotLogo(ServiceType.ShipStation);
            };

            m_AutoPrintNewSSTInvoices.Checked = m_Context.GetAutoPrintNewDocuments(ServiceType.ShipStation.RegId, "invoice");
            m_AutoPrintUpdatedSSTInvoices.Checked = m_Context.GetAutoPrintUpdatedDocuments(ServiceType.ShipStation.RegId, "invoice");

            m_PrintItemCodesSSTInvoices.Checked = m_Context.GetServicePrintSecondItemLine(ServiceType.ShipStation.RegId, "invoice");

            m_PrintLineNumbersSSTInvoices.Checked = m_Context.GetServicePrintLineNumbers(ServiceType.ShipStation.RegId, "invoice");

            loadCompanyLogo(ServiceType.ShipStation);
            loadCompanyNotLogo(ServiceType.ShipStation);
        }

        /// <summary>
        /// No enable-fields step here: a disconnected ShipStation tab only gets Connect and an
        /// Unknown company name.
        /// </summary>
        private void updateShipStationState()
        {
            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();

            m_Logger.Info("updateFreshBooksState() m_Context.GetQuickBooksIntegrationValid()=" + m_Context.GetServiceIntegrationValid(ServiceType.ShipStation).ToString());

            if (m_Context.GetServiceIntegrationValid(ServiceType.ShipStation)) {

                m_SSTConnectButton.Text = "Disconnect";

                loadShipStationData();
            } else {
                m_SSTConnectButton.Text = "Connect";
                m_SSTCompanyName.Text = "Unknown";
            }
        }

        /// <summary>
        /// Invoice options only, matching the controls read in initShipStation.
        /// </summary>
        private void saveShipStationData()
        {
            m_Context.SetAutoPrintNewDocuments(ServiceType.ShipStation.RegId, "invoice", m_AutoPrintNewSSTInvoices.Checked);
            m_Context.SetAutoPrintUpdatedDocuments(ServiceType.ShipStation.RegId, "invoice", m_AutoPrintUpdatedSSTInvoices.Checked);

            m_Context.SetServicePrintSecondItemLine(ServiceType.ShipStation.RegId, "invoice", m_PrintItemCodesSSTInvoices.Checked);
            m_Context.SetServicePrintLineNumbers(ServiceType.ShipStation.RegId, "invoice", m_PrintLineNumbersSSTInvoices.Checked);
        }

        /// <summary>
        /// Same connect-check flow as the Shopify and FreshBooks loaders. Success fills the company
        /// name from the context and sets m_ServiceStateLoaded.
        /// </summary>
        private void loadShipStationData()
        {
            m_IsCancelled = false;

            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();

            m_IsInProgress = true;
            lockForm(true);
            showState("Authorizing ...", false);
            processor.AsyncCheckAccessKey(ServiceType.ShipStation, this, new InvoicesProcessor.CheckServiceConnectedCallback((ok) => {
                if (ok) {
                    try {
                        showState("", false);
                        lockForm(false);
                        m_SSTConnectButton.Text = "Disconnect";
                        m_SSTCompanyName.Text = m_Context.GetCompanyName(ServiceType.ShipStation);

                        m_ServiceStateLoaded[ServiceType.ShipStation] = true;
                    } finally {
                        m_IsInProgress = false;
                    }
                } else {
                    m_IsInProgress = false;
                    lockForm(false);
                    showState("Connecting ShipStation failed!", true);
                    // Only an invalid stored integration triggers updateShipStationState, whose
                    // else branch cannot call back into this loader.
                    if (!m_Context.GetServiceIntegrationValid(ServiceType.ShipStation)) {
                        updateShipStationState();
                    }
                }
            }));
        }
        #endregion ShipStation
        #region Shopify

        /// <summary>
        /// Shopify registration, with invoice print options only.
        /// </summary>
        private void initShopify()
        {
            m_IgnoreChangeServiceState.Add(ServiceType.Shopify, false);
            m_ServiceStateLoaded.Add(ServiceType.Shopify, false);
            m_ServiceCompanyLogoPictureBox.Add(ServiceType.Shopify, m_ShopifyCompanyLogoPictureBox);
            m_ServiceNoLogoLabel.Add(ServiceType.Shopify, m_NoShopifyLogoLabel);
            m_ServiceRemoveLogoButton.Add(ServiceType.Shopify, m_RemoveShopifyLogoButton);
            m_ServiceSetLogoButton.Add(ServiceType.Shopify, m_SetShopifyLogoButton);
            m_ServiceCompanyNotLogoPictureBox.Add(ServiceType.Shopify, m_ShopifyCompanyNotLogoPictureBox);
            m_ServiceNoNotLogoLabel.Add(ServiceType.Shopify, m_NoShopifyNotLogoLabel);
            m_ServiceRemoveNotLogoButton.Add(ServiceType.Shopify, m_RemoveShopifyNotLogoButton);
            m_ServiceSetNotLogoButton.Add(ServiceType.Shopify, m_SetShopifyNotLogoButton);

            m_ServiceSetLogoButton[ServiceType.Shopify].Click += (o, ev) => {
                setupCompanyLogo(ServiceType.Shopify);
            };
            m_ServiceRemoveLogoButton[ServiceType.Shopify].Click += (o, ev) => {
                removeCompanyLogo(ServiceType.Shopify);
            };
            m_ServiceSetNotLogoButton[ServiceType.Shopify].Click += (o, ev) => {
                setupCompanyNotLogo(ServiceType.Shopify);
            };
            m_ServiceRemoveNotLogoButton[ServiceType.Shopify].Click += (o, ev) => {
                removeCompanyNotLogo(ServiceType.Shopify);
            };

            m_AutoPrintNewShopifyInvoices.Checked = m_Context.GetAutoPrintNewDocuments(ServiceType.Shopify.RegId, "invoice");
            m_AutoPrintUpdatedShopifyInvoices.Checked = m_Context.GetAutoPrintUpdatedDocuments(ServiceType.Shopify.RegId, "invoice");

            m_PrintItemCodesShopifyInvoices.Checked = m_Context.GetServicePrintSecondItemLine(ServiceType.Shopify.RegId, "invoice");

            m_PrintLineNumbersShopifyInvoices.Checked = m_Context.GetServicePrintLineNumbers(ServiceType.Shopify.RegId, "invoice");

            loadCompanyLogo(ServiceType.Shopify);
            loadCompanyNotLogo(ServiceType.Shopify);
        }

        /// <summary>
        /// Empty body, so calls to it change no controls.
        /// </summary>
        private void enableShopifyFields(bool value)
        {
        }

        /// <summary>
        /// Shows Disconnect and starts a load when the stored Shopify integration is valid;
        /// otherwise shows Connect and Unknown.
        /// </summary>
        private void updateShopifyState()
        {
            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();

            m_Logger.Info("updateShopifyState() m_Context.GetQuickBooksIntegrationValid()=" + m_Context.GetServiceIntegrationValid(ServiceType.Shopify).ToString());

            if (m_Context.GetServiceIntegrationValid(ServiceType.Shopify)) {
                m_ShopifyConnectButton.Text = "Disconnect";
                loadShopifyData();
            } else {
                m_ShopifyConnectButton.Text = "Connect";
                m_ShopifyCompanyName.Text = "Unknown";
                enableShopifyFields(false);
            }
        }

        /// <summary>
        /// Invoice options only, mirroring initShopify's reads.
        /// </summary>
        private void saveShopifyData()
        {
            m_Context.SetAutoPrintNewDocuments(ServiceType.Shopify.RegId, "invoice", m_AutoPrintNewShopifyInvoices.Checked);
            m_Context.SetAutoPrintUpdatedDocuments(ServiceType.Shopify.RegId, "invoice", m_AutoPrintUpdatedShopifyInvoices.Checked);

            m_Context.SetServicePrintSecondItemLine(ServiceType.Shopify.RegId, "invoice", m_PrintItemCodesShopifyInvoices.Checked);
            m_Context.SetServicePrintLineNumbers(ServiceType.Shopify.RegId, "invoice", m_PrintLineNumbersShopifyInvoices.Checked);
        }

        /// <summary>
        /// On success, later visits to the tab skip the check because m_ServiceStateLoaded becomes
        /// true.
        /// </summary>
        private void loadShopifyData()
        {
            m_IsCancelled = false;

            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();

            m_IsInProgress = true;
            lockForm(true);
            showState("Authorizing ...", false);
            processor.AsyncCheckAccessKey(ServiceType.Shopify, this, new InvoicesProcessor.CheckServiceConnectedCallback((ok) => {
                if (ok) {
                    try {
                        showState("", false);
                        lockForm(false);
                        m_ShopifyConnectButton.Text = "Disconnect";
                        enableShopifyFields(true);
                        m_ShopifyCompanyName.Text = m_Context.GetCompanyName(ServiceType.Shopify);

                        m_ServiceStateLoaded[ServiceType.Shopify] = true;
                    } finally {
                        m_IsInProgress = false;
                    }
                } else {
                    m_IsInProgress = false;
                    lockForm(false);
                    showState("Connecting Shopify failed!", true);
                    // An invalid stored integration makes updateShopifyState take its Connect
                    // branch, which starts no further load.
                    if (!m_Context.GetServiceIntegrationValid(ServiceType.Shopify)) {
                        updateShopifyState();
                    }
                }
            }));
        }
        #endregion Shopify

        #region FreshBooks

        /// <summary>
        /// FreshBooks registration, with invoice print options only.
        /// </summary>
        private void initFreshBooks()
        {
            m_IgnoreChangeServiceState.Add(ServiceType.FreshBooks, false);
            m_ServiceStateLoaded.Add(ServiceType.FreshBooks, false);
            m_ServiceCompanyLogoPictureBox.Add(ServiceType.FreshBooks, m_FBCompanyLogoPictureBox);
            m_ServiceNoLogoLabel.Add(ServiceType.FreshBooks, m_NoFBLogoLabel);
            m_ServiceRemoveLogoButton.Add(ServiceType.FreshBooks, m_RemoveFBLogoButton);
            m_ServiceSetLogoButton.Add(ServiceType.FreshBooks, m_SetFBLogoButton);
            m_ServiceCompanyNotLogoPictureBox.Add(ServiceType.FreshBooks, m_FBCompanyNotLogoPictureBox);
            m_ServiceNoNotLogoLabel.Add(ServiceType.FreshBooks, m_NoFBNotLogoLabel);
            m_ServiceRemoveNotLogoButton.Add(ServiceType.FreshBooks, m_RemoveFBNotLogoButton);
            m_ServiceSetNotLogoButton.Add(ServiceType.FreshBooks, m_SetFBNotLogoButton);

            m_ServiceSetLogoButton[ServiceType.FreshBooks].Click += (o, ev) => {
                setupCompanyLogo(ServiceType.FreshBooks);
            };
            m_ServiceRemoveLogoButton[ServiceType.FreshBooks].Click += (o, ev) => {
                removeCompanyLogo(ServiceType.FreshBooks);
            };
            m_ServiceSetNotLogoButton[ServiceType.FreshBooks].Click += (o, ev) => {
                setupCompanyNotLogo(ServiceType.FreshBooks);
            };
            m_ServiceRemoveNotLogoButton[ServiceType.FreshBooks].Click += (o, ev) => {
                removeCompanyNotLogo(ServiceType.FreshBooks);
            };

            m_AutoPrintNewFBInvoices.Checked = m_Context.GetAutoPrintNewDocuments(ServiceType.FreshBooks.RegId, "invoice");
            m_AutoPrintUpdatedFBInvoices.Checked = m_Context.GetAutoPrintUpdatedDocuments(ServiceType.FreshBooks.RegId, "invoice");

            m_PrintItemCodesFBInvoices.Checked = m_Context.GetServicePrintSecondItemLine(ServiceType.FreshBooks.RegId, "invoice");

            m_PrintLineNumbersFBInvoices.Checked = m_Context.GetServicePrintLineNumbers(ServiceType.FreshBooks.RegId, "invoice");

            loadCompanyLogo(ServiceType.FreshBooks);
            loadCompanyNotLogo(ServiceType.FreshBooks);
        }

        private void enableFreshBooksFields(bool value)
        {
        }

        /// <summary>
        /// Same branch structure as updateShopifyState, keyed on the FreshBooks integration flag.
        /// </summary>
        private void updateFreshBooksState()
        {
            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();

            m_Logger.Info("updateFreshBooksState() m_Context.GetQuickBooksIntegrationValid()=" + m_Context.GetServiceIntegrationValid(ServiceType.FreshBooks).ToString());

            if (m_Context.GetServiceIntegrationValid(ServiceType.FreshBooks)) {
                m_FBConnectButton.Text = "Disconnect";
                loadFreshBooksData();
            } else {
                m_FBConnectButton.Text = "Connect";
                m_FBCompanyName.Text = "Unknown";
                enableFreshBooksFields(false);
            }
        }

        private void saveFreshBooksData()
        {
            m_Context.SetAutoPrintNewDocuments(ServiceType.FreshBooks.RegId, "invoice", m_AutoPrintNewFBInvoices.Checked);
            m_Context.SetAutoPrintUpdatedDocuments(ServiceType.FreshBooks.RegId, "invoice", m_AutoPrintUpdatedFBInvoices.Checked);

            m_Context.SetServicePrintSecondItemLine(ServiceType.FreshBooks.RegId, "invoice", m_PrintItemCodesFBInvoices.Checked);
            m_Context.SetServicePrintLineNumbers(ServiceType.FreshBooks.RegId, "invoice", m_PrintLineNumbersFBInvoices.Checked);
        }

        /// <summary>
        /// Same connect-check flow as loadShopifyData, with FreshBooks controls.
        /// </summary>
        private void loadFreshBooksData()
        {
            m_IsCancelled = false;

            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();

            m_IsInProgress = true;
            lockForm(true);
            showState("Authorizing ...", false);
            processor.AsyncCheckAccessKey(ServiceType.FreshBooks, this, new InvoicesProcessor.CheckServiceConnectedCallback((ok) => {
                if (ok) {
                    try {
                        showState("", false);
                        lockForm(false);
                        m_FBConnectButton.Text = "Disconnect";
                        enableFreshBooksFields(true);
                        m_FBCompanyName.Text = m_Context.GetCompanyName(ServiceType.FreshBooks);

                        m_ServiceStateLoaded[ServiceType.FreshBooks] = true;
                    } finally {
                        m_IsInProgress = false;
                    }
                } else {
                    m_IsInProgress = false;
                    lockForm(false);
                    showState("Connecting FreshBooks failed!", true);
                    // As in the other loaders, only an invalid stored integration resets the tab
                    // to Connect.
                    if (!m_Context.GetServiceIntegrationValid(ServiceType.FreshBooks)) {
                        updateFreshBooksState();
                    }
                }
            }));
        }
        #endregion FreshBooks
        #region Hot Folder

        /// <summary>
        /// Re-reads all three hot folder values from the context. The delay must fit the up-down's
        /// 1..1000 range, or assigning Value throws ArgumentOutOfRangeException.
        /// </summary>
        private void updateHotFoldersState()
        {
            m_HotFolderEnabledCheckBox.Checked = m_Context.GetHotFolderEnabled();
            m_HotFolderTextBox.Text = m_Context.GetHotFolder();
            m_HotFolderDelayUpDown.Value = m_Context.GetHotFolderDelay();
        }

        /// <summary>
        /// The enabled flag is saved and applied at once, not on OK, so Cancel does not undo it,
        /// and the main form (cast to ServiceForm) resets its hot folders. updateHotFoldersState
        /// then sets Checked to the value it already has, which raises no second CheckedChanged.
        /// </summary>
        private void onHotFolderEnabledCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            m_Context.SetHotFolderEnabled(m_HotFolderEnabledCheckBox.Checked);
            ((ServiceForm)m_Context.GetMainForm()).ResetHotFolders();

            updateHotFoldersState();
        }

        /// <summary>
        /// Only the dialog changes the path text; nothing is stored until OK.
        /// </summary>
        private void onSelectHotFolderButtonClick(object sender, EventArgs e)
        {
            selectHotFolder();
        }

        #endregion Hot Folder

        #region Notifications

        /// <summary>
        /// Setting the top checkbox first may raise onShowNotificationsCheckBoxChanged, which
        /// enables both dependent controls. The lines after it set the final state, so the period
        /// up-down is enabled only when notifications are on and until-clicked is off. For example,
        /// show true and until-clicked true leave the checkbox enabled and the period disabled.
        /// </summary>
        private void updateNotificationsState()
        {
            m_ShowNotificationsCheckBox.Checked = m_Context.GetShowNotifications();
            if (m_ShowNotificationsCheckBox.Checked) {
                m_ShowNotificationUntilClickedCheckBox.Enabled = true;
                m_ShowNotificationUntilClickedCheckBox.Checked = m_Context.GetShowNotificationsUntilClicked();
                // The stored period must be 1..1000 seconds to fit the up-down.
                m_ShowNotificationPeriodNumericUpDown.Value = m_Context.GetShowNotificationPeriod();
                m_ShowNotificationPeriodNumericUpDown.Enabled = !m_Context.GetShowNotificationsUntilClicked();
            } else {
                m_ShowNotificationUntilClickedCheckBox.Enabled = false;
                m_ShowNotificationPeriodNumericUpDown.Enabled = false;
            }
        }

        private void onShowNotificationUntilClickedCheckBoxChanged(object sender, EventArgs e)
        {
            m_ShowNotificationPeriodNumericUpDown.Enabled = !m_ShowNotificationUntilClickedCheckBox.Checked;
        }

        /// <summary>
        /// Turning notifications off greys out both dependent controls; turning them on enables
        /// both.
        /// </summary>
        private void onShowNotificationsCheckBoxChanged(object sender, EventArgs e)
        {
            m_ShowNotificationUntilClickedCheckBox.Enabled = m_ShowNotificationsCheckBox.Checked;
            m_ShowNotificationPeriodNumericUpDown.Enabled = m_ShowNotificationsCheckBox.Checked;
        }
        #endregion Notifications

        #region Service Events

        /// <summary>
        /// Handles Unauthorized and Disconnected. Events for a service being reset through its
        /// connect button are dropped via m_IgnoreChangeServiceState. Others are handed to
        /// submitAction to refresh the matching tab with its updateXState method. A source matching
        /// none of the five services does nothing.
        /// </summary>
        private void onServiceStateChanged(object sender, InvoicesProcessor.ServiceEventArgs e)
        {
            m_Logger.Info("onServiceStateChanged()");
            if (!m_IgnoreChangeServiceState[e.Source ?? ServiceType.Unknown]) {
                if (e.Source == ServiceType.QuickBooksOnline) {
                    m_Context.submitAction(() => {
                        updateQBState();
                    });
                } else if (e.Source == ServiceType.QuickBooksDesktop) {
                    m_Context.submitAction(() => {
                        updateQBDState();
                    });
                } else if (e.Source == ServiceType.Shopify) {
                    m_Context.submitAction(() => {
                        updateShopifyState();
                    });
                } else if (e.Source == ServiceType.FreshBooks) {
                    m_Context.submitAction(() => {
                        updateFreshBooksState();
                    });
                } else if (e.Source == ServiceType.ShipStation) {
                    m_Context.submitAction(() => {
                        updateShipStationState();
                    });
                }
            }
        }
        /// <summary>
        /// Sets the button to Disconnect and reloads directly rather than through updateXState, so
        /// the load starts without first reading the stored integration flag.
        /// </summary>
        private void onServiceAuthorized(object sender, InvoicesProcessor.ServiceEventArgs e)
        {
            m_Logger.Info("onServiceAuthorized()");
            if (!m_IgnoreChangeServiceState[e.Source ?? ServiceType.Unknown]) {
                if (e.Source == ServiceType.QuickBooksOnline) {
                    m_Context.submitAction(() => {
                        m_QBConnectButton.Text = "Disconnect";
                        loadQBData();
                    });
                } else if (e.Source == ServiceType.QuickBooksDesktop) {
                    m_Context.submitAction(() => {
                        m_QBDConnectButton.Text = "Disconnect";
                        loadQBDData();
                    });
                } else if (e.Source == ServiceType.Shopify) {
                    m_Context.submitAction(() => {
                        m_ShopifyConnectButton.Text = "Disconnect";
                        loadShopifyData();
                    });
                } else if (e.Source == ServiceType.FreshBooks) {
                    m_Context.submitAction(() => {
                        m_FBConnectButton.Text = "Disconnect";
                        loadFreshBooksData();
                    });
                } else if (e.Source == ServiceType.ShipStation) {
                    m_Context.submitAction(() => {
                        m_SSTConnectButton.Text = "Disconnect";
                        loadShipStationData();
                    });
                }
            }
        }

        /// <summary>
        /// Shared by all five connect buttons. The designer gives each button a Tag (QBO, QBD,
        /// Shopify, FB, SST), which ServiceType.FromId turns into the service; a null result does
        /// nothing.
        /// </summary>
        private void onServiceConnectButtonClick(object sender, EventArgs e)
        {
            try {
                string serviceTag = (string)((Button)sender).Tag;

                ServiceType serviceType = ServiceType.FromId(serviceTag);
                if (serviceType != null) {
                    // Authorizing ... is shown only when the stored integration is not valid;
                    // otherwise no progress text appears.
                    if (!m_Context.GetServiceIntegrationValid(serviceType)) {
                        showState("Authorizing ...", false);
                    }
                    lockForm(true);
                    // Set before ResetServiceIntegration so processor events raised by the reset
                    // are ignored. The callback clears it and refreshes the tab itself, so the
                    // refresh comes from the callback rather than from those events.
                    m_IgnoreChangeServiceState[serviceType ?? ServiceType.Unknown] = true;
                    ((ServiceForm)m_Context.GetMainForm()).ResetServiceIntegration(serviceType, new InvoicesProcessor.CheckServiceConnectedCallback((ok) => {
                        // The callback's ok value is not checked: the tab is rebuilt from the
                        // stored integration flag either way.
                        m_IgnoreChangeServiceState[serviceType ?? ServiceType.Unknown] = false;
                        showState("", false);
                        lockForm(false);
                        if (serviceType == ServiceType.QuickBooksOnline) {
                            updateQBState();
                        } else if (serviceType == ServiceType.QuickBooksDesktop) {
                            updateQBDState();
                        } else if (serviceType == ServiceType.Shopify) {
                            updateShopifyState();
                        } else if (serviceType == ServiceType.FreshBooks) {
                            updateFreshBooksState();
                        } else if (serviceType == ServiceType.ShipStation) {
                            updateShipStationState();
                        }
                    }));
                }
            } catch (Exception ex) {
                m_Logger.Error("onQBConnectButtonClick() gailed", ex);
            }
        }
        #endregion Service Events

        #region Login

        /// <summary>
        /// Toggles the session. Logging in opens LoginForm modally and, when it reports LoggedIn,
        /// asks the context to refresh notifications. The finally block clears the status text and
        /// redraws the login line even after a failure; the LoggedIn and LoggedOut events also call
        /// updateLoginState.
        /// </summary>
        private void onLoginButtonClick(object sender, EventArgs e)
        {
            try {
                if (m_Context.IsLoggedIn()) {
                    m_StateLabel.Text = "Logging out ...";
                    m_Context.LogOut();
                } else {
                    m_StateLabel.Text = "Logging in ...";
                    m_Context.LogOut();
                
                    // ShowDialog blocks until the login form closes, and using disposes it
                    // afterwards.
                    using (LoginForm loginForm = new LoginForm(m_Context)) {
                        loginForm.ShowDialog();
                        if (loginForm.LoggedIn) {
                            m_Context.EmitRefreshNotifications();
                        }
                    }
                }
            } catch (Exception ex) {
                m_Logger.Error("onLoginButtonClick() gailed", ex);
            } finally {
                m_StateLabel.Text = "";
                updateLoginState();
            }
        }
        #endregion Login
        #region Buttons

        /// <summary>
        /// The hot folder path and delay are saved only while hot folders are enabled, and the flag
        /// is read from the context, which the checkbox has already updated. Notification and
        /// per-service settings are saved unconditionally, then the form closes.
        /// </summary>
        private void onOKButtonClick(object sender, EventArgs e)
        {
            if (m_Context.GetHotFolderEnabled()) {
                m_Context.SetHotFolder(m_HotFolderTextBox.Text);
                m_Context.SetHotFolderDelay((int)m_HotFolderDelayUpDown.Value);
            }

            m_Context.SetShowNotifications(m_ShowNotificationsCheckBox.Checked);
            m_Context.SetShowNotificationsUntilClicked(m_ShowNotificationUntilClickedCheckBox.Checked);
            m_Context.SetShowNotificationPeriod((int)m_ShowNotificationPeriodNumericUpDown.Value);

            // Each save method decides which of its values to write; only saveQBData has a guarded
            // part.
            saveQBData();
            saveQBDData();
            saveShopifyData();
            saveFreshBooksData();
            saveShipStationData();

            Close();
        }

        /// <summary>
        /// While a check is running, Cancel cancels the operation instead of closing. A press after
        /// the operation has ended closes the form.
        /// </summary>
        private void onCancelButtonClick(object sender, EventArgs e)
        {
            if (m_IsInProgress) {
                cancelCurrentOperation();
            } else {
                Close();
            }
        }
        #endregion Buttons
        #region UI

        /// <summary>
        /// Reads the login state from the context on every call, so it can be called from any event
        /// handler.
        /// </summary>
        private void updateLoginState()
        {
            if (m_Context.IsLoggedIn()) {
                m_LoginStateLabel.Text = "Logged in as: " + m_Context.GetUserName();
                m_LoginButton.Text = "Log out";
            } else {
                m_LoginStateLabel.Text = "Not Logged in";
                m_LoginButton.Text = "Log in";
            }
        }
        /// <summary>
        /// The text box is read-only, so this dialog is the only way to change the path. The
        /// current path is preselected when not blank, and a dialog cancel leaves the path
        /// unchanged.
        /// </summary>
        private void selectHotFolder()
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog()) {
                dlg.Description = "Please select Hot Folder";
                string path = m_HotFolderTextBox.Text;
                if (!String.IsNullOrWhiteSpace(path)) {
                    dlg.SelectedPath = path;
                }
                dlg.ShowNewFolderButton = true;
                if (dlg.ShowDialog() == DialogResult.OK) {
                    m_HotFolderTextBox.Text = dlg.SelectedPath;
                }
            }
        }
        #endregion UI
        #region Logos

        /// <summary>
        /// Reloads a tab's title logo from the stored file name appended to InvoicesBaseFolder. A
        /// blank name or a missing file leaves the tab unchanged. A file that fails to load has its
        /// stored name cleared.
        /// </summary>
        private void loadCompanyLogo(ServiceType serviceType)
        {
            string fileName = m_Context.GetCompanyLogoFileName(serviceType);
            if (!String.IsNullOrWhiteSpace(fileName)) {
                string filePath = m_Context.InvoicesBaseFolder + fileName;
                if (File.Exists(filePath)) {
                    try {
                        // The previous image is disposed before replacement, so repeated reloads
                        // do not keep old bitmaps alive.
                        if (m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image != null) {
                            m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image.Dispose();
                            m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image = null;
                        }
                        // Image.FromStream needs its stream for the image's lifetime, so the image
                        // is copied into a new Bitmap before the stream and source image close.
                        // The file is left unlocked for a later overwrite or delete.
                        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        using (Image img = Image.FromStream(fs)) {
                            m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image = new Bitmap(img);
                        }
                        // A successful load hides No logo and enables Remove; the designer starts
                        // Remove disabled.
                        m_ServiceNoLogoLabel[serviceType ?? ServiceType.Unknown].Visible = false;
                        m_ServiceRemoveLogoButton[serviceType ?? ServiceType.Unknown].Enabled = true;
                    } catch {
                        m_Context.SetCompanyLogoFileName(serviceType, null);
                    }
                }
            }
        }
        /// <summary>
        /// Same steps as loadCompanyLogo, for the notification logo and its own stored name.
        /// </summary>
        private void loadCompanyNotLogo(ServiceType serviceType)
        {
            string fileName = m_Context.GetCompanyNotificationLogoFileName(serviceType);
            if (!String.IsNullOrWhiteSpace(fileName)) {
                string filePath = m_Context.InvoicesBaseFolder + fileName;
                if (File.Exists(filePath)) {
                    try {
                        if (m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image != null) {
                            m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image.Dispose();
                            m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image = null;
                        }
                        using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                        using (Image img = Image.FromStream(fs)) {
                            m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image = new Bitmap(img);
                        }
                        m_ServiceNoNotLogoLabel[serviceType ?? ServiceType.Unknown].Visible = false;
                        m_ServiceRemoveNotLogoButton[serviceType ?? ServiceType.Unknown].Enabled = true;
                    } catch {
                        m_Context.SetCompanyNotificationLogoFileName(serviceType, null);
                    }
                }
            }
        }
        /// <summary>
        /// Lets the user pick an image, copies it into InvoicesBaseFolder under its own file name,
        /// shows it and stores the name for the service (null for the account logo). If the dialog
        /// is cancelled, path stays null and nothing happens.
        /// </summary>
        private void setupCompanyLogo(ServiceType serviceType)
        {
            string path = null;

            OpenFileDialog openDialog = new OpenFileDialog();
            string title = "Please select ";
            if (serviceType != null) {
                title += serviceType.Name + " ";
            }
            title += "Company Logo file";
            openDialog.Title = title;
            openDialog.Filter = "Image Files(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG";
            if (openDialog.ShowDialog() == DialogResult.OK) {
                path = openDialog.FileName;
            }

            if (!String.IsNullOrWhiteSpace(path)) {
                if (!File.Exists(path)) {
                    MessageBox.Show("Invalid logo file path !", "ZenvoRio: Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                string fileName = Path.GetFileName(path);
                // Recorded before copying, so the failure path deletes only a file this call
                // created, never one that was already there.
                bool existed = File.Exists(m_Context.InvoicesBaseFolder + fileName);
                try {
                    var destinationFilename = m_Context.InvoicesBaseFolder + fileName;
                    // Skips the copy when the picked file is already the destination, compared by
                    // full path ignoring case, since File.Copy onto the same file throws.
                    if(!Path.GetFullPath(path).Equals(Path.GetFullPath(destinationFilename), StringComparison.OrdinalIgnoreCase))
                        File.Copy(path, destinationFilename, true);

                    if (m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image != null) {
                        m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image.Dispose();
                        m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image = null;
                    }
                    // Loaded from the copy rather than the original, so the shown image matches
                    // what the stored name points at. A non-image file throws here and lands in
                    // the catch.
                    using (FileStream fs = new FileStream(m_Context.InvoicesBaseFolder + fileName, FileMode.Open, FileAccess.Read))
                    using (Image img = Image.FromStream(fs)) {
                        m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image = new Bitmap(img);
                    }
                    // The name is stored only after the image has loaded, so an unreadable file
                    // never becomes the configured logo. It is written at once, not on OK.
                    m_Context.SetCompanyLogoFileName(serviceType, fileName);
                    m_ServiceNoLogoLabel[serviceType ?? ServiceType.Unknown].Visible = false;
                    m_ServiceRemoveLogoButton[serviceType ?? ServiceType.Unknown].Enabled = true;
                } catch {
                    // Deletion errors are swallowed so the user still sees the invalid-file
                    // message.
                    try  {
                        if (!existed)
                            File.Delete(m_Context.InvoicesBaseFolder + fileName);
                    } catch{
                    }
                    MessageBox.Show("Invalid logo file !", "ZenvoRio: Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Notification logo version of setupCompanyLogo, storing the name through
        /// SetCompanyNotificationLogoFileName.
        /// </summary>
        private void setupCompanyNotLogo(ServiceType serviceType)
        {
            string path = null;

            OpenFileDialog openDialog = new OpenFileDialog();
            string title = "Please select ";
            if (serviceType != null) {
                title += serviceType.Name + " ";
            }
            title += "Company Notification Logo file";
            openDialog.Title = title;
            openDialog.Filter = "Image Files(*.BMP;*.JPG;*.GIF;*.PNG)|*.BMP;*.JPG;*.GIF;*.PNG";
            if (openDialog.ShowDialog() == DialogResult.OK) {
                path = openDialog.FileName;
            }

            if (!String.IsNullOrWhiteSpace(path)) {
                if (!File.Exists(path)) {
                    MessageBox.Show("Invalid logo file path !", "ZenvoRio: Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                string fileName = Path.GetFileName(path);
                bool existed = File.Exists(m_Context.InvoicesBaseFolder + fileName);
                try {
                    var destinationFilename = m_Context.InvoicesBaseFolder + fileName;
                    if(!Path.GetFullPath(path).Equals(Path.GetFullPath(destinationFilename), StringComparison.OrdinalIgnoreCase))
                        File.Copy(path, destinationFilename, true);
                    
                    if (m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image != null) {
                        m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image.Dispose();
                        m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image = null;
                    }
                    using (FileStream fs = new FileStream(m_Context.InvoicesBaseFolder + fileName, FileMode.Open, FileAccess.Read))
                    using (Image img = Image.FromStream(fs)) {
                        m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image = new Bitmap(img);
                    }
                    m_Context.SetCompanyNotificationLogoFileName(serviceType, fileName);
                    m_ServiceNoNotLogoLabel[serviceType ?? ServiceType.Unknown].Visible = false;
                    m_ServiceRemoveNotLogoButton[serviceType ?? ServiceType.Unknown].Enabled = true;
                } catch {
                    try {
                        if (!existed)
                            File.Delete(m_Context.InvoicesBaseFolder + fileName);
                    } catch {
                    }
                    MessageBox.Show("Invalid logo file !", "ZenvoRio: Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
        /// <summary>
        /// Asks for confirmation, deletes the file only when no other logo entry uses the same
        /// name, then clears the stored name and the picture. With no stored name, the path is
        /// InvoicesBaseFolder alone; File.Exists reports false for a folder, so nothing is deleted.
        /// </summary>
        private void removeCompanyLogo(ServiceType serviceType)
        {
            string title = "Do you really want to remove the ";
            if (serviceType != null) {
                title += serviceType.Name + " ";
            }
            title += "Company Logo ?";
            if (MessageBox.Show(title, "ZenvoRio: Remove Logo", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;
            string filePath = m_Context.InvoicesBaseFolder + m_Context.GetCompanyLogoFileName(serviceType);
            if (File.Exists(filePath) && !isLogoFileShared(serviceType, m_Context.GetCompanyLogoFileName(serviceType), false)) {
                try {
                    // Delete failures are ignored; the stored name is cleared below either way.
                    File.Delete(filePath);
                } catch {
                }
            }
            m_Context.SetCompanyLogoFileName(serviceType, null);
            if (m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image != null) {
                m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image.Dispose();
                m_ServiceCompanyLogoPictureBox[serviceType ?? ServiceType.Unknown].Image = null;
            }
            m_ServiceNoLogoLabel[serviceType ?? ServiceType.Unknown].Visible = true;
            m_ServiceRemoveLogoButton[serviceType ?? ServiceType.Unknown].Enabled = false;
        }
        /// <summary>
        /// Reports whether fileName is used by another logo entry, walking every registered key and
        /// mapping Unknown back to null for the context calls. For a title logo, it skips the same
        /// service's title entry but checks every notification entry, including that service's own.
        /// For a notification logo, it checks every title entry and skips only the same service's
        /// notification entry. Names compare ignoring case. For example, removing QuickBooks
        /// Online's title logo.png while Shopify's notification logo is LOGO.PNG returns true, so
        /// the file stays.
        /// </summary>
        private bool isLogoFileShared(ServiceType serviceType, string fileName, bool isNotificationLogo)
        {
            foreach (ServiceType key in m_ServiceCompanyLogoPictureBox.Keys) {
                ServiceType other = (key == ServiceType.Unknown ? null : key);
                if ((isNotificationLogo || other != serviceType) && String.Equals(m_Context.GetCompanyLogoFileName(other), fileName, StringComparison.OrdinalIgnoreCase)) return true;
                if ((!isNotificationLogo || other != serviceType) && String.Equals(m_Context.GetCompanyNotificationLogoFileName(other), fileName, StringComparison.OrdinalIgnoreCase)) return true;
            }
            return false;
        }
        /// <summary>
        /// Notification logo version of removeCompanyLogo. It passes true, so isLogoFileShared
        /// skips only this service's own notification entry.
        /// </summary>
        private void removeCompanyNotLogo(ServiceType serviceType)
        {
            string title = "Do you really want to remove the ";
            if (serviceType != null) {
                title += serviceType.Name + " ";
            }
            title += "Company Notification Logo ?";
            if (MessageBox.Show(title, "ZenvoRio: Remove Logo", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;
            string filePath = m_Context.InvoicesBaseFolder + m_Context.GetCompanyNotificationLogoFileName(serviceType);
            if (File.Exists(filePath) && !isLogoFileShared(serviceType, m_Context.GetCompanyNotificationLogoFileName(serviceType), true)) {
                try {
                    File.Delete(filePath);
                } catch {
                }
            }
            m_Context.SetCompanyNotificationLogoFileName(serviceType, null);
            if (m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image != null) {
                m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image.Dispose();
                m_ServiceCompanyNotLogoPictureBox[serviceType ?? ServiceType.Unknown].Image = null;
            }
            m_ServiceNoNotLogoLabel[serviceType ?? ServiceType.Unknown].Visible = true;
            m_ServiceRemoveNotLogoButton[serviceType ?? ServiceType.Unknown].Enabled = false;
        }
        #endregion Logos

        /// <summary>
        /// Colours the status label red for errors and black otherwise. It always goes through
        /// submitAction, which lets loadQBData's worker task call it.
        /// </summary>
        private void showState(string msg, bool isError)
        {
            m_Context.submitAction(() => {
                m_StateLabel.ForeColor = (isError ? Color.Red : Color.Black);
                m_StateLabel.Text = msg;
            });
        }

        /// <summary>
        /// Disables the tabs and OK but leaves Cancel usable, which is how a running check can be
        /// cancelled.
        /// </summary>
        private void lockForm(bool value)
        {
            m_TabControl.Enabled = !value;
            m_OKButton.Enabled = !value;
        }
        /// <summary>
        /// The flag is read by loadQBData's worker between steps, and the processor call asks the
        /// processor to stop its own current work.
        /// </summary>
        private void cancelCurrentOperation()
        {
            m_IsCancelled = true;
            m_Context.GetInvoicesProcessor().CancelCurrentOperation();
        }

        /// <summary>
        /// Saved immediately rather than on OK, so Cancel does not undo it.
        /// </summary>
        private void mSaveDocumentsDataCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            m_Context.SetSaveDocumentsSrcData(mSaveDocumentsDataCheckBox.Checked);
        }

        /// <summary>
        /// Disposes the logo bitmaps in both picture-box maps before the designer components. The
        /// logo methods created these with new Bitmap, so the form is responsible for them.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                if (m_ServiceCompanyLogoPictureBox != null) {
                    foreach(KeyValuePair<ServiceType, PictureBox> kv in m_ServiceCompanyLogoPictureBox) {
                        if (kv.Value != null && kv.Value.Image != null) {
                            kv.Value.Image.Dispose();
                            kv.Value.Image = null;
                        }
                    }
                }
                if (m_ServiceCompanyNotLogoPictureBox != null) {
                    foreach (KeyValuePair<ServiceType, PictureBox> kv in m_ServiceCompanyNotLogoPictureBox) {
                        if (kv.Value != null && kv.Value.Image != null) {
                            kv.Value.Image.Dispose();
                            kv.Value.Image = null;
                        }
                    }
                }
            }
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
