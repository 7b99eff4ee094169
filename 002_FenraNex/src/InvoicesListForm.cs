/*
 * "View Invoices": the documents the invoices hub keeps for the connected services, with their state
 * (new, updated, printed, failed). Filters are the ShowDocs<R> and Show<d> settings. Print and a double
 * click ask the hub to print the selected document, Settings opens the settings of its service, Refresh
 * checks every service again. The grid follows the hub's list-changed and processed events.
 */
using Commons;
using log4net;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FenraNex
{
    public class InvoicesListForm : Form
    {
        private ServiceContext m_Context;
        private DataGridView m_Grid;
        private FlowLayoutPanel m_FilterPanel;
        private ILog m_Logger = LogManager.GetLogger(typeof(InvoicesListForm));

        public InvoicesListForm(ServiceContext context)
        {
            m_Context = context;

            Text = "ZenvoRio: Invoices";
            Size = new Size(900, 450);
            StartPosition = FormStartPosition.CenterScreen;

            m_Grid = new DataGridView();
            m_Grid.Dock = DockStyle.Fill;
            m_Grid.ReadOnly = true;
            m_Grid.AllowUserToAddRows = false;
            m_Grid.AllowUserToDeleteRows = false;
            m_Grid.RowHeadersVisible = false;
            m_Grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            m_Grid.MultiSelect = false;
            m_Grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            foreach (string column in new string[] { "Service", "Type", "No.", "Date", "Customer", "Item", "Amount", "State", "Printed", "Sent" })
            {
                m_Grid.Columns.Add(column, column);
            }
            m_Grid.CellDoubleClick += (o, ev) => { if (ev.RowIndex >= 0) printSelected(); };

            m_FilterPanel = new FlowLayoutPanel();
            m_FilterPanel.Dock = DockStyle.Top;
            m_FilterPanel.AutoSize = true;
            addFilter("Invoices", () => m_Context.GetShowDocumentType("invoice"), v => m_Context.SetShowDocumentType("invoice", v));
            addFilter("Purchase Orders", () => m_Context.GetShowDocumentType("purchase_order"), v => m_Context.SetShowDocumentType("purchase_order", v));
            foreach (ServiceType serviceType in ServiceType.GetList().Where(t => m_Context.GetServiceIntegrationEnabled(t)))
            {
                ServiceType t = serviceType;
                addFilter(t.Name, () => m_Context.GetShowServiceDocuments(t), v => m_Context.SetShowServiceDocuments(t, v));
            }

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.Dock = DockStyle.Bottom;
            buttons.AutoSize = true;
            buttons.FlowDirection = FlowDirection.RightToLeft;
            addButton(buttons, "Close", () => Close());
            addButton(buttons, "Refresh", () => Task.Factory.StartNew(() => m_Context.GetInvoicesProcessor().CheckAllServicesForInvoices(true), TaskCreationOptions.LongRunning));
            addButton(buttons, "Settings", () =>
            {
                Invoice invoice = selectedInvoice();
                m_Context.GetInvoicesProcessor().EmitWantEditSettings(this, invoice != null ? invoice.Source : ServiceType.Unknown);
            });
            addButton(buttons, "Print", printSelected);

            Controls.Add(m_Grid);
            Controls.Add(m_FilterPanel);
            Controls.Add(buttons);

            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();
            processor.InvoicesListChanged += onInvoicesChanged;
            processor.InvoicesProcessed += onInvoicesChanged;
            fill();
        }

        protected override void OnClosed(EventArgs e)
        {
            InvoicesProcessor processor = m_Context.GetInvoicesProcessor();
            processor.InvoicesListChanged -= onInvoicesChanged;
            processor.InvoicesProcessed -= onInvoicesChanged;
            base.OnClosed(e);
        }

        private void addFilter(string text, Func<bool> get, Action<bool> set)
        {
            CheckBox box = new CheckBox();
            box.Text = text;
            box.AutoSize = true;
            box.Checked = get();
            box.CheckedChanged += (o, ev) => { set(box.Checked); fill(); };
            m_FilterPanel.Controls.Add(box);
        }

        private void addButton(FlowLayoutPanel panel, string text, Action action)
        {
            Button button = new Button();
            button.Text = text;
            button.Click += (o, ev) => action();
            panel.Controls.Add(button);
        }

        private void onInvoicesChanged(object sender, EventArgs e)
        {
            m_Context.submitAction(() =>
            {
                if (!IsDisposed)
                    fill();
            });
        }

        private void fill()
        {
            try
            {
                InvoicesProcessor processor = m_Context.GetInvoicesProcessor();
                List<Invoice> invoices = new List<Invoice>();
                foreach (ServiceType serviceType in ServiceType.GetList())
                {
                    if (m_Context.GetServiceIntegrationEnabled(serviceType) && m_Context.GetShowServiceDocuments(serviceType))
                    {
                        invoices.AddRange(processor.GetInvoices(serviceType).Where(i =>
                            m_Context.GetShowDocumentType(i.OfType("purchase_order") ? "purchase_order" : "invoice")));
                    }
                }

                m_Grid.Rows.Clear();
                foreach (Invoice invoice in invoices.OrderByDescending(i => i.LastUpdateDate))
                {
                    int row = m_Grid.Rows.Add(invoice.Source.Name, invoice.DocTypeStr, invoice.No, invoice.DateStr, invoice.CompanyName,
                        invoice.ItemName, invoice.Value, stateOf(invoice), invoice.PrintDateStr, invoice.SendDateStr);
                    m_Grid.Rows[row].Tag = invoice;
                    if (!invoice.IsSeen)
                        m_Grid.Rows[row].DefaultCellStyle.Font = new Font(m_Grid.Font, FontStyle.Bold);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("fill() failed", ex);
            }
        }

        private static string stateOf(Invoice invoice)
        {
            if (invoice.PrintingFailed || invoice.SendingFailed)
                return "Failed";
            if (!invoice.IsSeen)
                return invoice.IsUpdated ? "Updated" : "New";
            if (invoice.PrintDate != DateTime.MinValue)
                return "Printed";
            return "";
        }

        private Invoice selectedInvoice()
        {
            return m_Grid.SelectedRows.Count > 0 ? m_Grid.SelectedRows[0].Tag as Invoice : null;
        }

        private void printSelected()
        {
            Invoice invoice = selectedInvoice();
            if (invoice != null)
            {
                m_Context.GetInvoicesProcessor().EmitWantPrintInvoice(this, invoice);
            }
        }
    }
}
