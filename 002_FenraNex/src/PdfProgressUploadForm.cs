/*
 * Shows PDF upload tasks in a grid and keeps it in step with the upload processor's Progress
 * events. The constructor attaches the handler, builds m_DataSource from pending tasks and from
 * processed tasks that failed or were logged out, and binds it to the grid through a
 * BindingSource. Each event runs through the context's submitAction and changes m_DataSource under
 * a lock, then resets the binding. Grid button clicks cancel or re-enqueue a task, and Clear drops
 * processed rows. BeforeClosing detaches the handler that the constructor attached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Commons;
using log4net;

namespace FenraNex
{
	public partial class PdfProgressUploadForm : Form
	{
		private PdfUploadProcessor m_UploadProcessor;
		private List<DataUploadViewItem> m_DataSource;
		/// <summary>
		/// Task ids whose completion arrived while m_DataSource was still null. createDataSource
		/// leaves them out and then sets this back to null.
		/// </summary>
		private List<string> m_CompletedBeforeStartTasks;
		
		/// <summary>
		/// One grid row. FileName is also the task id that progress events and the processor use to
		/// find the row.
		/// </summary>
		private class DataUploadViewItem
		{
			public DataUploadViewItem(string fileName, bool processed = false)
			{
				this.FileName = fileName;
				this.Processed = processed;
				// Size falls back to 0 when the file length can't be read, for example when the
				// path no longer exists.
				try { this.Size = new System.IO.FileInfo(fileName).Length; }
				catch { this.Size = 0; }
				this.Date = DateTime.Now;
				this.ButtonText = "Cancel";
				this.m_Progress = new ProgressValue();
			}

			public string ButtonText { get; set; }
			public string FileName { get; private set; }
			public long Size { get; private set; }
			public bool Processed { get; private set; }
			public DateTime Date { get; set; }
			private ProgressValue m_Progress;
			public ProgressValue Progress { get { return this.m_Progress; } }
			/// <summary>
			/// Progress always returns the same ProgressValue instance, so SetProgress changes what
			/// the State column shows once the binding is reset.
			/// </summary>
			public void SetProgress(int percent, string state = null)
			{
				this.m_Progress.Percent = percent;
				this.m_Progress.State = state;
			}
		}
		
		public PdfProgressUploadForm(PdfUploadProcessor uploadProcessor)
		{
			this.m_UploadProcessor = uploadProcessor;
			// The handler is attached before the list is built. A completion that arrives while
			// m_DataSource is null is remembered instead of shown.
			this.m_UploadProcessor.Progress += onDataUploadProgress;
			this.InitializeComponent();
			this.m_UploadItemsDataGridView.AutoGenerateColumns = false;
			// Login is offered only when the auth token is null, empty or whitespace.
			this.m_LoginButton.Visible = string.IsNullOrWhiteSpace(this.m_UploadProcessor.Context.GetAuthToken());
			this.createDataSource();
			BindingSource bs = new BindingSource();
			// The handlers below change m_DataSource and then call ResetBindings(false) on this
			// BindingSource to redraw the rows.
			bs.DataSource = new SortableBindingList<DataUploadViewItem>(m_DataSource);
			m_UploadItemsDataGridView.DataSource = bs;
			m_UploadItemsDataGridView.Refresh();
		}
		
		/// <summary>
		/// Detaches the handler attached in the constructor. Until this runs, the processor keeps
		/// calling into this form.
		/// </summary>
		public void BeforeClosing()
		{
			this.m_UploadProcessor.Progress -= this.onDataUploadProgress;
		}

		private ILog m_Logger = LogManager.GetLogger(typeof(PdfProgressUploadForm));
		
		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// The designer sets TopMost to true, so the window first opens above other windows and
			// then stops staying on top once shown.
			this.TopMost = false;
		}
		
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
		
		}
		
		private void createDataSource()
		{
			try
			{
				this.m_DataSource = new List<DataUploadViewItem>();
				// Each pending task becomes a Cancel row, unless it completed before this list
				// existed.
				foreach(string taskId in this.m_UploadProcessor.GetTasks())
				{
					if(this.m_CompletedBeforeStartTasks == null || !this.m_CompletedBeforeStartTasks.Contains(taskId))
						this.m_DataSource.Add(new DataUploadViewItem(taskId, false));
				}
				// Of the processed tasks, only Failed and LoggedOut ones get a Retry row with
				// progress -1. Every other state is skipped by the continue.
				foreach(PdfUploadProcessor.ProcessedTask tsk in this.m_UploadProcessor.ProcessedTasks)
				{
					DataUploadViewItem viewItem = new DataUploadViewItem(tsk.TaskId, true);
					viewItem.Date = tsk.Date;
					if(tsk.State == TaskProcessor.TaskState.Failed)
					{
						viewItem.ButtonText = "Retry";
						viewItem.SetProgress(-1, "Failed !");
					}
					else if(tsk.State == TaskProcessor.TaskState.LoggedOut)
					{
						viewItem.ButtonText = "Retry";
						viewItem.SetProgress(-1, "Error: You are not logged in !");
					}
					else continue;
					this.m_DataSource.Add(viewItem);
				}
				//Just to clear memory
				this.m_CompletedBeforeStartTasks = null;
			}
			catch(Exception ex)
			{
				this.m_Logger.Error("createDataSource() failed.", ex);
			}
		}
		
		/// <summary>
		/// Handles four cases. An empty TaskId clears every row. A known id that completed removes
		/// its row. A known id that failed or was logged out becomes a Retry row, and otherwise its
		/// percentage is updated. An unknown id is added as a new Cancel row.
		/// </summary>
		private void onDataUploadProgress(object sender, TaskProcessor.TaskProgressEventArgs e)
		{
			(this.m_UploadProcessor.Context as ServiceContext).submitAction(
				new Action(() =>
				{
					try
					{
						if(!string.IsNullOrWhiteSpace(e.TaskId))
						{
							if(this.m_DataSource != null)
							{
								// This is the same lock that clearProcessedTasksList takes before
								// it removes rows.
								lock(this.m_DataSource)
								{
									DataUploadViewItem viewItem = this.m_DataSource.Find(item => item.FileName == e.TaskId);
									if(viewItem != null)
									{
										if(e.Completed())
										{
											this.m_Logger.Info(e.TaskId + " completed"); 
											this.m_DataSource.Remove(viewItem);
										}
										else
										{
											if(e.State == TaskProcessor.TaskState.Failed)
											{
												viewItem.ButtonText = "Retry";
												viewItem.SetProgress(-1, "Failed !");
											}
											else if(e.State == TaskProcessor.TaskState.LoggedOut)
											{
												viewItem.ButtonText = "Retry";
												viewItem.SetProgress(-1, "Error: You are not logged in !");
												// A logged-out failure rechecks the token, so the
												// Login button reappears once the token is gone.
												this.m_LoginButton.Visible = string.IsNullOrWhiteSpace(this.m_UploadProcessor.Context.GetAuthToken());
											}
											else viewItem.SetProgress(e.Percentage, e.StateInfo);
										}
									}
									else
									{
										this.m_Logger.Info(e.TaskId + " started"); 
										// The first event for a task not yet listed, for example a
										// retried file, adds a new unprocessed row dated now.
										viewItem = new DataUploadViewItem(e.TaskId, false);
										if(viewItem != null)
											this.m_DataSource.Add(viewItem);
									}
									if(this.m_UploadItemsDataGridView.DataSource != null)
										(this.m_UploadItemsDataGridView.DataSource as BindingSource).ResetBindings(false);
								}
							}
							else if(e.Completed())
							{
								// This branch runs only while m_DataSource is still null, before
								// createDataSource has built it.
								if(this.m_CompletedBeforeStartTasks == null)
									this.m_CompletedBeforeStartTasks = new List<string>();
								this.m_CompletedBeforeStartTasks.Add(e.TaskId);
							}
						}
						else
						{
							// An event with an empty TaskId removes every row.
							this.m_DataSource.Clear();
							(this.m_UploadItemsDataGridView.DataSource as BindingSource).ResetBindings(false);
						}
					}
					catch(Exception ex)
					{
						this.m_Logger.Error("onDataUploadProgress() failed.", ex);
					}
				}
			)
			);
		}
		
		private void onGridViewCellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			try
			{
				// Column 3 is the fourth grid column, the ButtonText button column after Date,
				// File and State.
				if(e.ColumnIndex == 3)
				{
					DataUploadViewItem viewItem = e.RowIndex >= 0 && e.RowIndex < m_DataSource.Count ? m_DataSource[e.RowIndex] : null;
					if(viewItem != null)
					{
						// A Cancel click only asks the processor to cancel. The row stays until a
						// progress event changes or removes it.
						if(viewItem.ButtonText == "Cancel")
						{
							//Cancel
							this.m_UploadProcessor.CancelTask(viewItem.FileName, false);
						}
						else if(viewItem.ButtonText == "Retry")
						{
							//Retry
							lock(this.m_DataSource)
							{
								this.m_DataSource.Remove(viewItem);
								if(this.m_UploadItemsDataGridView.DataSource != null)
									(this.m_UploadItemsDataGridView.DataSource as BindingSource).ResetBindings(false);
							}
							// Retry removes the row first. If the processor then reports on this
							// id, the unknown-id branch adds it back as a fresh Cancel row.
							this.m_UploadProcessor.EnqueueTask(viewItem.FileName);
						}
					}
				}
			}
			catch(Exception ex)
			{
				this.m_Logger.Error("onGridViewCellContentClick() failed.", ex);
			}
		}
		
		private void onButtonClick(object sender, EventArgs e)
		{
			// The button Tag strings set in the designer choose the action. Any other tag does
			// nothing.
			switch((string)((Button)sender).Tag)
			{
				case "Close":	this.Close();	break;
				case "Clear":	this.clearProcessedTasksList();	break;
				case "Login":	this.doLogin();	break;
			}
		}
		
		private void clearProcessedTasksList()
		{
			// The processor's list is cleared first, then the Processed rows, which are the ones
			// createDataSource built from ProcessedTasks.
			this.m_UploadProcessor.ClearProcessedTasksList();
			if(this.m_DataSource != null)
			{
				lock(this.m_DataSource)
				{
					this.m_DataSource.RemoveAll(viewItem => viewItem.Processed);
					if(this.m_UploadItemsDataGridView.DataSource != null)
						(this.m_UploadItemsDataGridView.DataSource as BindingSource).ResetBindings(false);
				}
			}
		}
		
		private void doLogin()
		{
			try
			{
				// The context is logged out before the dialog opens. The Login button is hidden
				// only if the dialog reports LoggedIn.
				this.m_UploadProcessor.Context.LogOut();
				LoginForm frmLogin = new LoginForm(this.m_UploadProcessor.Context);
				frmLogin.ShowDialog();
				if(frmLogin.LoggedIn)
					m_LoginButton.Visible = false;
				frmLogin.Dispose();
			}
			catch (Exception ex)
			{
				this.m_Logger.Error("doLogin() failed.", ex);
			}
		}
		
		/// <summary>
		/// Rechecks the auth token through submitAction and shows Login only when no token is left.
		/// </summary>
		private void onLoginProcessExited(object sender, EventArgs e)
		{
			(this.m_UploadProcessor.Context as ServiceContext).submitAction(
				new Action(() =>
				{
					this.m_LoginButton.Visible = string.IsNullOrWhiteSpace(this.m_UploadProcessor.Context.GetAuthToken());
				}
				));
		}
	}
}
