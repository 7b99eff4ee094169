/*
 * Runs a small status window that prints one invoice or purchase order. OnLoad marks the document
 * seen and checks the source's access key asynchronously. On success it updates the reports
 * manager on a long-running task, picks the default report for the document type, prints, and
 * closes the window if printing succeeded. Messages go through ShowState, which hands label
 * changes to submitAction. Every failed path ends with the button reading Close. Cancel stops the
 * processor's current operation and closes.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

using Commons;
using log4net;

namespace FenraNex
{
	public partial class PrintInvoiceForm : Form, IOperationProgressUI
	{
		private Invoice m_Invoice;
		private ServiceContext m_Context;
		
		public PrintInvoiceForm(ServiceContext context, Invoice invoice)
		{
			this.m_Context = context;
			this.m_Invoice = invoice;
			this.InitializeComponent();
			this.m_CancelButton.Click += this.onCancelButtonClick;
		}
		
		private ILog m_Logger = LogManager.GetLogger(typeof(PrintInvoiceForm));

		/// <summary>
		/// A null msg is ignored. An error is shown in red, anything else in black.
		/// </summary>
		public void ShowState(string msg, bool isError)
		{
			if(msg != null)
				this.m_Context.submitAction(
					new Action(() =>
					{
						this.m_StateLabel.ForeColor = isError? System.Drawing.Color.Red : System.Drawing.Color.Black;
						this.m_StateLabel.Text = msg;
					}
				)
				);
		}
		
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			InvoicesProcessor invProcessor = this.m_Context.GetInvoicesProcessor();
			// Only purchase_order, in any letter case, counts as a purchase order. Any other
			// DocType, including null, is printed as an invoice.
			bool isPurchaseDoc = "purchase_order".Equals(m_Invoice.DocType, StringComparison.InvariantCultureIgnoreCase);
			string docType = isPurchaseDoc? "purchase_order" : "invoice"; 
			string docTypeName = isPurchaseDoc? "Purchase Order" : "Invoice";
			this.Text = "ZenvoRio: Print " + docTypeName;
			invProcessor.SetInvoiceSeen(m_Invoice);
			invProcessor.AsyncCheckAccessKey(m_Invoice.Source, this,
			                (bool ok) =>
			                {
			                	if(ok)
			                	{
									ReportsManager rptManager = invProcessor.GetReportsManager();
									this.ShowState("Downloading the " + docTypeName + " data ...", false);
									// The report update and the printing run on a LongRunning
									// task. UI changes are handed back through submitAction.
									Task.Factory.StartNew(() =>
									{
										try
										{
											// If Update returns false, no default report exists or
											// PrintInvoice returns false, no message is shown; the
											// code falls through to the Close text change.
											if(rptManager.Update())
											{
												Report rpt = rptManager.GetDefaultReport(docType);
												if(rpt != null)
												{
													if(invProcessor.PrintInvoice(m_Invoice.Id, rpt, this, false))
													{
														this.m_Context.submitAction(new Action(() => this.Close()));
														return;
													}
												}
											}
										}
										catch(UnauthorizedException)
										{
											this.ShowState("Please sign in to " + m_Invoice.Source.Name + " !", true);
										}
										catch(FenraNex.Services.ObjectDeletedException)
										{
											this.ShowState("The " + docTypeName + " is deleted in " + m_Invoice.Source.Name + " !", true);
										}
										catch(Exception ex)
										{
											this.m_Logger.Error("printInvoice() failed.", ex);
											this.ShowState("The " + docTypeName + " printing failed !", true);
										}
										this.m_Context.submitAction(new Action(() => this.m_CancelButton.Text = "Close"));
									}, TaskCreationOptions.LongRunning);								
			                	}
			                	else
			                	{
									this.ShowState("Please sign in to " + m_Invoice.Source.Name + " !", true);
									this.m_CancelButton.Text = "Close";
			                	}
			                }
			    );
		}
		
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// Restores the window from minimized or maximized and brings it to the front.
			this.WindowState = FormWindowState.Normal;
			this.Activate();
		}

		private void onCancelButtonClick(object sender, EventArgs e)
		{
			// Cancels whatever the shared invoices processor is running, not only this window's
			// print.
			this.m_Context.GetInvoicesProcessor().CancelCurrentOperation();
			this.Close();
		}
	}
}
