/*
 * Lists upload tasks as grid rows and keeps them current from the upload processor's progress
 * events. Pending rows come from the processor's task list and are read from each task's task.xml
 * in the data folder, and completed rows come from the subfolders of the sent folder. Progress
 * events run through the context's submitAction and then update, add or clear rows, after which
 * the binding is reset so the grid redraws. Progress.Percent also serves as a state code: -2 means
 * uploaded, -1 means failed or logged out, and any other value means running. The button column
 * acts on that code.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Xml;
using Commons;

namespace FenraNex
{
    public class PrintedDataProgressUploadForm : Form
    {
        //--------------------------------
        private class DataUploadViewItem
        {
            /// <summary>
            /// Holds the percent and state text that the progress column displays; it is replaced
            /// only through SetProgress.
            /// </summary>
            private ProgressValue m_Progress;
            private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(PrintedDataProgressUploadForm.DataUploadViewItem));
            /// <summary>
            /// Both Label and Date get fallbacks here, the task id and the current time, in case
            /// Deserialize does not overwrite them.
            /// </summary>
            public DataUploadViewItem(string taskId)
            {
                TaskId = taskId;
                Label = taskId;
                Date = DateTime.Now;
                ButtonText = "Cancel";
                m_Progress = new ProgressValue();
            }
            public string ButtonText { get; set; }
            public string TaskId { get; private set; }
            //--------------------------------
            public string Label { get; set; }
            public DateTime Date { get; set; }
            //--------------------------------
            public ProgressValue Progress { get { return m_Progress; } }
            /// <summary>
            /// Callers pass -2 for uploaded and -1 for failed, so Percent doubles as the code that
            /// onGridViewCellContentClick switches on.
            /// </summary>
            public void SetProgress(int percent, string state = null)
            {
                m_Progress.Percent = percent;
                m_Progress.State = state;
            }
            //--------------------------------
            public void Deserialize(XmlElement elem)
            {
                // XmlElement.GetAttribute returns an empty string for a missing attribute, so a
                // task.xml without Label leaves an empty description rather than the task id.
                Label = elem.GetAttribute("Label");
                //--------------------------------
                DateTime dateValue;
                // A missing or unparsable Date keeps the creation time set in the constructor, and
                // only a warning is logged.
                if (DateTime.TryParse(elem.GetAttribute("Date"), out dateValue))
                {
                    Date = dateValue;
                }
                else
                {
                    m_Logger.Warn("Invalid date: [" + elem.GetAttribute("Date") + "]");
                }
                //--------------------------------
            }
        };
        /// <summary>
        /// Shared with the progress handler; its Context supplies the folders, the auth token and
        /// submitAction.
        /// </summary>
        private PrintedDataUploadProcessor m_UploadProcessor;
        /// <summary>
        /// Rows in grid order; the binding source wraps this list, so every change to it is
        /// followed by ResetBindings.
        /// </summary>
        private List<DataUploadViewItem> m_DataSource;
        /// <summary>
        /// Ids of tasks reported complete before m_DataSource existed; consulted once by
        /// createDataSource and then set to null.
        /// </summary>
        private List<string> m_CompletedBeforeStartTasks;
        //--------------------------------
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Button m_CloseButton;
        private DataGridView m_UploadItemsDataGridView;
        private DataGridViewProgressColumn dataGridViewProgressColumn1;
        private Button m_LoginButton;
        private DataGridViewTextBoxColumn m_DateColumn;
        private DataGridViewTextBoxColumn m_LabelColumn;
        private DataGridViewProgressColumn m_ProgressColumn;
        private DataGridViewButtonColumn m_CancelButtonColumn;
        //--------------------------------
        private log4net.ILog m_Logger = log4net.LogManager.GetLogger(typeof(PrintedDataProgressUploadForm));
        //--------------------------------
        public PrintedDataProgressUploadForm(PrintedDataUploadProcessor uploadProcessor)
        {
            m_UploadProcessor = uploadProcessor;
            // Subscribed before createDataSource runs, so an event may reach the handler while
            // m_DataSource is still null; the handler's else branch covers that case.
            m_UploadProcessor.Progress += new EventHandler<TaskProcessor.TaskProgressEventArgs>(onDataUploadProgress);

            InitializeComponent();
            //--------------------------------
            m_LoginButton.Visible = string.IsNullOrWhiteSpace(m_UploadProcessor.Context.GetAuthToken());
            m_UploadItemsDataGridView.AutoGenerateColumns = false;

            createDataSource();

            BindingSource bindingSource = new BindingSource();
            bindingSource.DataSource = new SortableBindingList<DataUploadViewItem>(m_DataSource);

            m_UploadItemsDataGridView.DataSource = bindingSource;
            m_UploadItemsDataGridView.Refresh();
        }
        protected override void OnClosed(EventArgs e)
        {
            // Delegate equality compares the target and the method, so this new instance removes
            // the handler added in the constructor. Without it, the processor would keep posting
            // updates to a closed form.
            m_UploadProcessor.Progress -= new EventHandler<TaskProcessor.TaskProgressEventArgs>(onDataUploadProgress);
            //----------------------
            base.OnClosed(e);
        }
        /// <summary>
        /// Any exception leaves m_DataSource holding whatever rows were added before the failure,
        /// and the form still opens.
        /// </summary>
        private void createDataSource()
        {
            try
            {
                m_DataSource = new List<DataUploadViewItem>();
                //-------------------
                List<string> taskIds = m_UploadProcessor.GetTasks();

                foreach (string taskId in taskIds)
                {
                    // Example: if task A finished before the dialog was built, it is in
                    // m_CompletedBeforeStartTasks and is skipped here. It is then added once, as a
                    // completed row, by the sent folder scan below.
                    bool shouldAdd = m_CompletedBeforeStartTasks == null || !m_CompletedBeforeStartTasks.Contains(taskId);
                    if (shouldAdd)
                    {
                        DataUploadViewItem item = createViewItem(taskId, false);
                        if (item != null)
                        {
                            m_DataSource.Add(item);
                        }
                    }
                }

                // Releasing collection that is no longer needed
                m_CompletedBeforeStartTasks = null;

                DirectoryInfo dirInfo = new DirectoryInfo(m_UploadProcessor.Context.GetSentFolder());
                // Each subfolder name of the sent folder is taken as a task id.
                foreach (DirectoryInfo taskDirInfo in dirInfo.GetDirectories())
                {
                    m_Logger.Info("Add completed [" + taskDirInfo.Name + "]");

                    DataUploadViewItem item = createViewItem(taskDirInfo.Name, true);
                    if (item != null)
                    {
                        m_DataSource.Add(item);
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("createDataSource() failed.", ex);
            }
        }
        /// <summary>
        /// Returns null on any load or parse failure, so callers add no row for that task rather
        /// than a blank one.
        /// </summary>
        private DataUploadViewItem createViewItem(string taskId, bool isCompleted)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                m_Logger.Info("createViewItem " + taskId + "|" + isCompleted);
                if (isCompleted)
                {
                    xmlDoc.Load(m_UploadProcessor.Context.GetSentFolder() + "\\" + taskId + "\\task.xml");
                }
                else
                {
                    xmlDoc.Load(m_UploadProcessor.Context.GetDataFolder() + "\\" + taskId + "\\task.xml");
                }

                DataUploadViewItem item = new DataUploadViewItem(taskId);
                item.Deserialize(xmlDoc.DocumentElement);

                if (isCompleted)
                {
                    item.ButtonText = "Remove";
                    // -2 marks the row as finished, so a click on its button removes the row
                    // instead of cancelling the upload.
                    item.SetProgress(-2, "Uploaded");
                }
                return item;
            }
            catch (Exception ex)
            {
                m_Logger.Error("createViewItem() failed", ex);
                return null;
            }
        }
        /// <summary>
        /// All work happens inside the submitted delegate, and exceptions there are logged, not
        /// rethrown to the processor.
        /// </summary>
        private void onDataUploadProgress(object sender, TaskProcessor.TaskProgressEventArgs e)
        {
            (m_UploadProcessor.Context as ServiceContext).submitAction(delegate {
                try
                {
                    // A blank TaskId signals that the processor stopped; that case is handled by
                    // the final else branch.
                    if (!String.IsNullOrWhiteSpace(e.TaskId))
                    {
                        if (m_DataSource != null)
                        {
                            DataUploadViewItem viewItem = m_DataSource.Find(delegate(DataUploadViewItem item) {
                                return (item.TaskId == e.TaskId);
                            });

                            if (viewItem != null)
                            {
                                // Completion is tested before the state, so a completed event
                                // never shows as failed.
                                if (e.Completed())
                                {
                                    m_Logger.Info(e.TaskId + " completed");
                                    viewItem.ButtonText = "Remove";
                                    viewItem.SetProgress(-2, "Uploaded");
                                }
                                else if (e.State == TaskProcessor.TaskState.Failed)
                                {
                                    viewItem.ButtonText = "Retry";
                                    viewItem.SetProgress(-1, "Failed !");
                                }
                                else if (e.State == TaskProcessor.TaskState.LoggedOut)
                                {
                                    viewItem.ButtonText = "Retry";
                                    viewItem.SetProgress(-1, "Error: You are not logged in !");
                                    // Re-checks the token, because a logged-out failure may mean
                                    // the session has expired.
                                    m_LoginButton.Visible = string.IsNullOrWhiteSpace(m_UploadProcessor.Context.GetAuthToken());
                                }
                                else
                                {
                                    // Any other state is in progress; the percent and state text
                                    // are shown as they arrive.
                                    viewItem.SetProgress(e.Percentage, e.StateInfo);
                                }
                            }
                            else
                            {
                                // An unknown id is treated as a newly started task, and its row is
                                // read from the data folder. If that read fails, no row is added,
                                // but the next event for the same id tries again.
                                m_Logger.Info(e.TaskId + " started");
                                viewItem = createViewItem(e.TaskId, false);
                                if (viewItem != null)
                                {
                                    m_DataSource.Add(viewItem);
                                }
                            }

                            (m_UploadItemsDataGridView.DataSource as BindingSource).ResetBindings(false);
                        }
                        else if( e.Completed())
                        {
                            // Upload process is completed before this dialog was created
                            // When this dialog is created, m_DataSource is re-created including completed tasks
                            // Remebering these tasks to avoid adding them twice
                            if (m_CompletedBeforeStartTasks == null)
	                        {
                                // Created on first use, because createDataSource checks for null
                                // to decide whether any tasks were recorded.
                                m_CompletedBeforeStartTasks = new List<string>();
	                        }
                            m_CompletedBeforeStartTasks.Add(e.TaskId);
                        }
                    }
                    else
                    {
                        // Upload process is stopped
                        // Clearing data source
                        m_DataSource.Clear();
                        (m_UploadItemsDataGridView.DataSource as BindingSource).ResetBindings(false);
                    }
                }
                catch (Exception ex)
                {
                    m_Logger.Error("onDataUploadProgress() failed.", ex);
                }
            });
        }
        //--------------------------------
        private void onGridViewCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            try
            {
                // Index 3 is the button column, the fourth entry in the Columns.AddRange order.
                if (e.ColumnIndex == 3)
                {
                    // Maps the grid row to the list item by position; header clicks (row -1) and
                    // out-of-range rows give null and do nothing.
                    DataUploadViewItem viewItem = (e.RowIndex >= 0 && e.RowIndex < m_DataSource.Count) ? m_DataSource[e.RowIndex] : null;

                    if (viewItem != null)
                    {
                        // Chooses the button's action from the state code set by SetProgress.
                        switch (viewItem.Progress.Percent)
                        {
                            case -2:
                                {
                                    try
                                    {
                                        // Deletes the task's folder under the sent folder
                                        // recursively. The finally block drops the row even if the
                                        // delete throws, and the outer catch logs that exception.
                                        Directory.Delete(m_UploadProcessor.Context.GetSentFolder() + "\\" + viewItem.TaskId, true);
                                    }
                                    finally
                                    {
                                        m_DataSource.Remove(viewItem);
                                        (m_UploadItemsDataGridView.DataSource as BindingSource).ResetBindings(false);
                                    }
                                }
                                break;
                            case -1:
                                 // Sends a failed or logged-out task back to the processor; its
                                 // next progress events update the same row.
                                 m_UploadProcessor.EnqueueTask(viewItem.TaskId);
                                 break;
                            default:
                                // Applies to running tasks; the row changes only when the
                                // processor reports a new state.
                                m_UploadProcessor.CancelTask(viewItem.TaskId, false);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error("onGridViewCellContentClick() failed.", ex);
            }
        }
        //--------------------------------
        private void onButtonClick(object sender, EventArgs e)
        {
            // The Tag strings set in InitializeComponent select the action, and any other tag does
            // nothing.
            switch ((string)(sender as Button).Tag)
            {
                case "Login": 
                    doLogin(); 
                    break; 
                case "Close": 
                    Close(); 
                    break;
            }
         }
        //--------------------------------
        private void doLogin()
        {
            try
            {
                // Ends the current session first, so the login dialog always starts from a
                // logged-out context.
                m_UploadProcessor.Context.LogOut();

                using (LoginForm dialog = new LoginForm(m_UploadProcessor.Context))
                {
                    dialog.ShowDialog();

                    // If the dialog is closed without logging in, the button stays visible so the user
                    // can try again.
                    if (dialog.LoggedIn)
                    {
                        m_LoginButton.Visible = false;
                    }
                }
            }
            catch(Exception ex)
            {
                m_Logger.Error("doLogin() failed.", ex);
            }
        }
        private void onLoginProcessExited(Object sender, EventArgs e)
        {
            (m_UploadProcessor.Context as ServiceContext).submitAction(delegate {
                // Recomputes the button's visibility from the current auth token, the same rule
                // the constructor uses.
                m_LoginButton.Visible = string.IsNullOrWhiteSpace(m_UploadProcessor.Context.GetAuthToken());
            });
        }
        //--------------------------------
        protected override void Dispose(bool disposing)
        {
            // The container is released only on explicit disposal, not when Dispose is called from
            // a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        //--------------------------------
        private void InitializeComponent()
        {
            if (!string.IsNullOrEmpty(Thread.CurrentThread.Name) && Thread.CurrentThread.Name != "MainGUI")
            {
                throw new Exception("Not a GUI thread !");
            }
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PrintedDataProgressUploadForm));
            this.tableLayoutPanel1 = new TableLayoutPanel();
            this.tableLayoutPanel2 = new TableLayoutPanel();
            this.m_CloseButton = new Button();
            this.m_LoginButton = new Button();
            this.m_UploadItemsDataGridView = new DataGridView();
            this.dataGridViewProgressColumn1 = new DataGridViewProgressColumn();
            this.m_DateColumn = new DataGridViewTextBoxColumn();
            this.m_LabelColumn = new DataGridViewTextBoxColumn();
            this.m_ProgressColumn = new DataGridViewProgressColumn();
            this.m_CancelButtonColumn = new DataGridViewButtonColumn();
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_UploadItemsDataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.m_UploadItemsDataGridView, 0, 0);
            this.tableLayoutPanel1.Dock = DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(783, 300);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel2.ColumnCount = 3;
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70F));
            this.tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 70F));
            this.tableLayoutPanel2.Controls.Add(this.m_CloseButton, 2, 0);
            this.tableLayoutPanel2.Controls.Add(this.m_LoginButton, 1, 0);
            this.tableLayoutPanel2.Dock = DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(0, 270);
            this.tableLayoutPanel2.Margin = new Padding(0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(783, 30);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // m_CloseButton
            // 
            this.m_CloseButton.DialogResult = DialogResult.Cancel;
            this.m_CloseButton.Dock = DockStyle.Fill;
            this.m_CloseButton.Location = new System.Drawing.Point(714, 1);
            this.m_CloseButton.Margin = new Padding(1);
            this.m_CloseButton.Name = "m_CloseButton";
            this.m_CloseButton.Size = new System.Drawing.Size(68, 28);
            this.m_CloseButton.TabIndex = 0;
            this.m_CloseButton.Tag = "Close";
            this.m_CloseButton.Text = "Close";
            this.m_CloseButton.UseVisualStyleBackColor = true;
            this.m_CloseButton.Click += new EventHandler(this.onButtonClick);
            // 
            // m_LoginButton
            // 
            this.m_LoginButton.Dock = DockStyle.Fill;
            this.m_LoginButton.Location = new System.Drawing.Point(644, 1);
            this.m_LoginButton.Margin = new Padding(1);
            this.m_LoginButton.Name = "m_LoginButton";
            this.m_LoginButton.Size = new System.Drawing.Size(68, 28);
            this.m_LoginButton.TabIndex = 1;
            this.m_LoginButton.Tag = "Login";
            this.m_LoginButton.Text = "Login";
            this.m_LoginButton.UseVisualStyleBackColor = true;
            this.m_LoginButton.Click += new EventHandler(this.onButtonClick);
            // 
            // m_UploadItemsDataGridView
            // 
            this.m_UploadItemsDataGridView.AllowUserToAddRows = false;
            this.m_UploadItemsDataGridView.AllowUserToDeleteRows = false;
            this.m_UploadItemsDataGridView.AllowUserToResizeRows = false;
            this.m_UploadItemsDataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.m_UploadItemsDataGridView.Columns.AddRange(new DataGridViewColumn[] {
            this.m_DateColumn,
            this.m_LabelColumn,
            this.m_ProgressColumn,
            this.m_CancelButtonColumn});
            this.m_UploadItemsDataGridView.Dock = DockStyle.Fill;
            this.m_UploadItemsDataGridView.Location = new System.Drawing.Point(3, 3);
            this.m_UploadItemsDataGridView.Name = "m_UploadItemsDataGridView";
            this.m_UploadItemsDataGridView.ReadOnly = true;
            this.m_UploadItemsDataGridView.RowHeadersVisible = false;
            this.m_UploadItemsDataGridView.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.m_UploadItemsDataGridView.Size = new System.Drawing.Size(777, 264);
            this.m_UploadItemsDataGridView.TabIndex = 1;
            this.m_UploadItemsDataGridView.CellContentClick += new DataGridViewCellEventHandler(this.onGridViewCellContentClick);
            // 
            // dataGridViewProgressColumn1
            // 
            this.dataGridViewProgressColumn1.DataPropertyName = "Progress";
            this.dataGridViewProgressColumn1.HeaderText = "Progress";
            this.dataGridViewProgressColumn1.MinimumWidth = 100;
            this.dataGridViewProgressColumn1.Name = "dataGridViewProgressColumn1";
            this.dataGridViewProgressColumn1.Resizable = DataGridViewTriState.True;
            this.dataGridViewProgressColumn1.Width = 200;
            // 
            // m_DateColumn
            // 
            this.m_DateColumn.DataPropertyName = "Date";
            dataGridViewCellStyle1.Format = "MM/dd/yyyy HH:mm";
            this.m_DateColumn.DefaultCellStyle = dataGridViewCellStyle1;
            this.m_DateColumn.HeaderText = "Date";
            this.m_DateColumn.MinimumWidth = 100;
            this.m_DateColumn.Name = "m_DateColumn";
            this.m_DateColumn.ReadOnly = true;
            this.m_DateColumn.Resizable = DataGridViewTriState.True;
            // 
            // m_LabelColumn
            // 
            this.m_LabelColumn.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.m_LabelColumn.DataPropertyName = "Label";
            this.m_LabelColumn.HeaderText = "Description";
            this.m_LabelColumn.Name = "m_LabelColumn";
            this.m_LabelColumn.ReadOnly = true;
            this.m_LabelColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            // 
            // m_ProgressColumn
            // 
            this.m_ProgressColumn.DataPropertyName = "Progress";
            this.m_ProgressColumn.HeaderText = "State";
            this.m_ProgressColumn.MinimumWidth = 100;
            this.m_ProgressColumn.Name = "m_ProgressColumn";
            this.m_ProgressColumn.ReadOnly = true;
            this.m_ProgressColumn.Resizable = DataGridViewTriState.False;
            this.m_ProgressColumn.Width = 200;
            // 
            // m_CancelButtonColumn
            // 
            this.m_CancelButtonColumn.DataPropertyName = "ButtonText";
            this.m_CancelButtonColumn.HeaderText = " ";
            this.m_CancelButtonColumn.MinimumWidth = 100;
            this.m_CancelButtonColumn.Name = "m_CancelButtonColumn";
            this.m_CancelButtonColumn.ReadOnly = true;
            this.m_CancelButtonColumn.Resizable = DataGridViewTriState.False;
            this.m_CancelButtonColumn.Text = "Cancel";
            // 
            // PrintedDataProgressUploadForm
            // 
            this.AcceptButton = this.m_CloseButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.m_CloseButton;
            this.ClientSize = new System.Drawing.Size(783, 300);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "PrintedDataProgressUploadForm";
            this.Text = "ZenvoRio: Data Uploading";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_UploadItemsDataGridView)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
