/*
 * Prints documents automatically as queued tasks, using a single worker (m_MaxWorkersCount = 1)
 * built by createWorker. For each document id, the worker refreshes the report list once per
 * processor and blocks until the user is logged in. It then loads the document, picks a report
 * matching its type and prints it through InvoicesProcessor. Failures are recorded on the document
 * as a warning or error and then rethrown to TaskProcessor. The login wait is a ManualResetEvent,
 * released by the Context.LoggedIn handler.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using log4net;
using Commons;

namespace FenraNex
{
	public class InvoiceAutoPrintProcessor : TaskProcessor
	{
		private class PrintWorker : TaskProcessor.Worker
		{
			public PrintWorker(TaskProcessor processor, bool isBackground)
				: base(processor, isBackground)
			{
				m_Logger = LogManager.GetLogger(typeof(PrintWorker));
			}

			protected override void processTask()
			{
				InvoiceAutoPrintProcessor processor = base.Processor as InvoiceAutoPrintProcessor;

				try
				{
					m_Logger.Info("process task " + m_TaskId);

					processor.updateReports();
					m_Logger.Info("process task " + m_TaskId + " reports updated");

					processor.checkLoggedIn(m_TaskId);
					m_Logger.Info("process task " + m_TaskId + " login checked");

					Invoice task = processor.m_InvoicesProcessor.GetInvoice(m_TaskId);
					if (task == null)
						throw new Exception("Can't find document by id:" + m_TaskId);

					bool isPurchase = "purchase_order".Equals(task.DocType, StringComparison.InvariantCultureIgnoreCase);
					// The default report is looked up by document type. If its report type still
					// does not match, the first report of the right type is used. For example, a
					// purchase order whose default is an invoice report falls back to the first
					// PurchaseOrder report, or fails with "No report found".
					Report defReport = processor.m_InvoicesProcessor.GetReportsManager().GetDefaultReport(isPurchase ? "purchase_order" : "invoice");
					if (defReport == null)
						throw new Exception("No default report found");

					if (isPurchase && (defReport.Type != Report.ReportType.PurchaseOrder))
					{
						List<Report> lst = processor.m_InvoicesProcessor.GetReportsManager().GetReports(Report.ReportType.PurchaseOrder);
						defReport = (lst != null && lst.Count > 0) ? lst[0] : null;
					}
					else if (!isPurchase && (defReport.Type == Report.ReportType.PurchaseOrder))
					{
						List<Report> lst = processor.m_InvoicesProcessor.GetReportsManager().GetReports(Report.ReportType.Invoice);
						defReport = (lst != null && lst.Count > 0) ? lst[0] : null;
					}

					if (defReport == null)
						throw new Exception("No report found");

					// The exception from PrintInvoice is caught and rethrown so it reaches the
					// handlers below.
					Exception error = null;
					try { processor.m_InvoicesProcessor.PrintInvoice(m_TaskId, defReport, null, true); }
					catch (Exception ex) { error = ex; }
					if (error != null)
						throw error;
				}
				catch (Services.ObjectDeletedException oex)
				{
					processor.m_InvoicesProcessor.SetInvoiceSendingWarning(m_TaskId, "The document is deleted in " + oex.Service.Name);
					throw;
				}
				catch (UnauthorizedException uex)
				{
					processor.m_InvoicesProcessor.EmitUnauthorized(uex.Service);
					throw;
				}
				catch (Exception ex)
				{
					m_Logger.Error("processTask() failed.", ex);
					processor.m_InvoicesProcessor.SetInvoiceSendingError(m_TaskId, "Internal Server Error");
					throw;
				}
			}
		}

		private InvoicesProcessor m_InvoicesProcessor;

		/// <summary>
		/// Set only after Update returns, so an Update that throws is retried on the next task.
		/// </summary>
		private bool m_ReportsUpdated = false;

		private ManualResetEvent m_LoginEvent = new ManualResetEvent(false);

		public InvoiceAutoPrintProcessor(InvoicesProcessor processor)
			: base(processor.Context)
		{
			m_InvoicesProcessor = processor;
			m_Logger = LogManager.GetLogger(typeof(InvoiceAutoPrintProcessor));
			m_MaxWorkersCount = 1;

			Context.LoggedIn += new EventHandler<EventArgs>(onLoggedIn);
		}

		protected override TaskProcessor.Worker createWorker(bool isBackground)
		{
			return new PrintWorker(this, isBackground);
		}

		private void updateReports()
		{
			if (!m_ReportsUpdated)
			{
				m_InvoicesProcessor.GetReportsManager().Update();
				m_ReportsUpdated = true;
			}
		}

		private void checkLoggedIn(string id)
		{
			// The event is reset first so that a Set left over from an earlier login cannot
			// release this wait. A login that arrives between the check and WaitOne still sets the
			// event, so the wait returns. The wait has no timeout, so the single worker stays
			// blocked until LoggedIn fires.
			m_LoginEvent.Reset();
			if (!Context.IsLoggedIn())
			{
				m_InvoicesProcessor.SetInvoiceSendingWarning(id, "Please Log in to ZenvoRio");
				m_LoginEvent.WaitOne();
			}
		}

		private void onLoggedIn(object sender, EventArgs e)
		{
			m_LoginEvent.Set();
		}
	}
}
