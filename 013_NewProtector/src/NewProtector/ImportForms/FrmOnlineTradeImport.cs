/*
 * Builds a form that lists, per exchange, the trade files to import, loads each checked file into
 * the database once, and then reloads it whenever it grows. Load reads the exchange and file
 * definitions and adds a checkbox, link label and path box per file, chained through their Tag
 * properties to the file's DataRow. Start copies each checked file into a grid row, runs an
 * ImportExport upload for it and logs the result. It also attaches a FileSystemWatcher per row.
 * After the first pass, size changes trigger a reload from the line after the records already
 * counted. The import callbacks find their grid row through the shared RowNo field, so RowNo must
 * point at the row being imported whenever an upload runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace NewProtector.ImportForms
{
    public class FrmOnlineTradeImport : Form
    {
        /// <summary>
        /// Maps each watcher created by Start to the grid row it reloads; Start disposes and clears
        /// the previous set before adding new ones, and Dispose releases whatever is left.
        /// </summary>
        Dictionary<FileSystemWatcher, C1.Win.C1FlexGrid.Row> fsw = new Dictionary<FileSystemWatcher, C1.Win.C1FlexGrid.Row>();
        /// <summary>
        /// Holds one subkey per file type, whose value names are exchange names and whose values
        /// are the last folder chosen for that file.
        /// </summary>
        private RegistryKey fileImportRegKey;
        private string logFilePath;
        /// <summary>
        /// Index of the grid row that the OnError and OnComplete handlers write to; set before
        /// every upload.
        /// </summary>
        private int RowNo;
        /// <summary>
        /// False until the first pass of Start has finished, and set false again by Stop, so
        /// watcher events are ignored while it is false.
        /// </summary>
        private bool firstRead;
        private bool arbitrageModule = false; 

        private IContainer components;
        private TabControl tabExchanges;
        private Button btnUncheckAll;
        private Button btnClose;
        private Button btnStart;
        private Button btnStop;
        private C1.Win.C1FlexGrid.C1FlexGrid c1FlexGridTradeImport;
        private FileSystemWatcher fileSystemWatcher1;
        private Button btnViewLog;

        public FrmOnlineTradeImport()
        {
            InitializeComponent();
           // CreateSubKey opens the subkey if it already exists, so saved folders survive between
           // sessions.
           fileImportRegKey = GlobalVariables.RegKey.CreateSubKey("FileImportPaths\\");
            GenericMethods.FillSysParamDictionery(); 
        }

        private void FrmOnlineTradeImport_Load(object sender, EventArgs e)
        {
            // Table 0 holds one row per exchange, with its name in column 2 and a member code;
            // table 1 holds the file definitions, tied to an exchange by s_Name.
            DataSet dsFilesInfo = OnlineTradeUpload.GetFileInfo();
            DataView dvFilesInfo = new DataView(dsFilesInfo.Tables[1]);
            string tabText, folderPath,extention, namingConvention;
            int iYStep = 0;
            int chkWidth, lblWidth, txtWidth;

            int iMaxTop = 0, ExchangeCount = 0;

            lblWidth = 10;
            chkWidth = 50;
            txtWidth = 150;

           

            foreach (DataRow rExchange in dsFilesInfo.Tables[0].Rows)
            {
                iYStep = 5;
                tabText = rExchange[2].ToString();
                // Narrows the file definitions to the current exchange; an exchange with no
                // definitions gets no tab at all.
                dvFilesInfo.RowFilter = string.Format("s_Name = '{0}'", tabText);
                if (dvFilesInfo.ToTable().Rows.Count > 0)
                {
                    ExchangeCount++;
                    tabExchanges.TabPages.Add(tabText, tabText);
                    DataRow rFilesInfo = dvFilesInfo[0].Row;

                    foreach (DataRow drFiles in dvFilesInfo.ToTable().Rows)
                    {
                        LinkLabel llFileCaption = new LinkLabel();
                        TextBox txtFilePath = new TextBox();
                        CheckBox chkTickUnTick = new CheckBox();
                        FileSystemWatcher fsw = new FileSystemWatcher();

                        // Names combine file type and exchange name so the controls stay distinct
                        // across tabs.
                        llFileCaption.Name = "ll" + drFiles["s_FileType"].ToString() + tabText;
                        txtFilePath.Name = "txt" + drFiles["s_FileType"].ToString() + tabText;
                        chkTickUnTick.Name = "chk" + drFiles["s_FileType"].ToString() + tabText;

                        llFileCaption.Text = drFiles["s_StartUpDescription"] + ": ";

                        // Reads the saved folder for this file type and exchange, falling back to
                        // the application path when none is stored yet.
                        folderPath = fileImportRegKey.CreateSubKey(drFiles["s_FileType"].ToString()).GetValue(tabText, GlobalVariables.Connection.ApplicationPath).ToString();
                        if (folderPath.Substring(folderPath.Length - 1, 1) != @"\")
                            folderPath = folderPath + @"\";

                        namingConvention = drFiles["s_NamingConvention"].ToString();

                        // When the convention mentions TMCode, the first <...> span is replaced by
                        // the exchange's member code, whatever that span contains.
                        if (namingConvention.IndexOf("TMCode") >= 0)
                        {
                            namingConvention = namingConvention.Substring(0, namingConvention.IndexOf("<")) + rExchange["s_MemberCode"].ToString() + namingConvention.Substring(namingConvention.IndexOf(">") + 1);
                        }

                        if (namingConvention.IndexOf("<") >= 0)
                        {
                            // The length works out to the distance between '<' and '>' minus one,
                            // so this takes the text between them; for "Trade<ddMMyyyy>" '<' is at
                            // 5 and '>' at 14, giving 8 characters, "ddMMyyyy", which is then
                            // formatted from today's date.
                            string sDateTimeFormat = namingConvention.Substring(namingConvention.IndexOf("<") + 1, (namingConvention.Length - ((namingConvention.IndexOf("<") + (namingConvention.Length - namingConvention.IndexOf(">"))) + 1)));
                            sDateTimeFormat = DateTime.Today.ToString(sDateTimeFormat);
                            namingConvention = namingConvention.Substring(0, namingConvention.IndexOf("<")) + sDateTimeFormat + namingConvention.Substring(namingConvention.IndexOf(">") + 1);
                        }

                        // A second <...> span, if one remains, is filled from today's date in the
                        // same way.
                        if (namingConvention.IndexOf("<") >= 0)
                        {
                            string lFormat = namingConvention.Substring(namingConvention.IndexOf("<") + 1, (namingConvention.Length - ((namingConvention.IndexOf("<") + (namingConvention.Length - namingConvention.IndexOf(">"))) + 1)));
                            lFormat = DateTime.Today.ToString(lFormat);
                            namingConvention = namingConvention.Substring(0, namingConvention.IndexOf("<")) + lFormat + namingConvention.Substring(namingConvention.IndexOf(">") + 1);
                        }


                        extention = drFiles["s_Extention"].ToString();
                        string[] splitter;
                        // s_Extention is an OpenFileDialog filter such as "Text|*.txt", so part 1
                        // minus its leading '*' gives ".txt"; with no '|' the index 1 lookup
                        // throws.
                        splitter = extention.Split('|');

                        txtFilePath.Text = folderPath + namingConvention + splitter[1].Substring(1);
                        chkTickUnTick.Text = "";
                         
                        // Each file row sits 25 pixels below the last, the first at 30; the label
                        // is 5 lower to line up with the text box.
                        iYStep = iYStep + 25;
                        llFileCaption.Top = iYStep + 5;
                        txtFilePath.Top = iYStep;
                        chkTickUnTick.Top = iYStep;

                        llFileCaption.Left = chkWidth;
                        txtFilePath.Left = txtWidth;
                        chkTickUnTick.Left = lblWidth;

                        // Stretches the path box to the tab's right edge, less a 15 pixel margin.
                        txtFilePath.Width = tabExchanges.TabPages[tabText].Width - txtFilePath.Left - 15;

                        // Tag chain used by every handler: checkbox to label, label to text box,
                        // text box to the file's DataRow.
                        txtFilePath.Tag = drFiles;
                        llFileCaption.Tag = txtFilePath;
                        chkTickUnTick.Tag = llFileCaption;

                        // A file is pre-checked when it has no member-type list or when the list
                        // contains this row's n_MemberType; otherwise it starts unchecked with its
                        // label and path disabled.
                        if (drFiles["s_ForMemberType"] != DBNull.Value)
                        {
                            if (drFiles["s_ForMemberType"].ToString().IndexOf(drFiles["n_MemberType"].ToString()) >= 0)
                            {
                                chkTickUnTick.Checked = true;
                            }
                            else
                            {
                                chkTickUnTick.Checked = false;
                                llFileCaption.Enabled = false;
                                txtFilePath.Enabled = false;
                            }
                        }
                        else
                        {
                            chkTickUnTick.Checked = true;
                        }

                        llFileCaption.Click += new EventHandler(llFileCaption_Click);
                        chkTickUnTick.Click += new EventHandler(chkFilePath_Click);

                        tabExchanges.TabPages[tabText].Controls.Add(llFileCaption);
                        tabExchanges.TabPages[tabText].Controls.Add(txtFilePath);
                        tabExchanges.TabPages[tabText].Controls.Add(chkTickUnTick); 
                         
                    }
                } // if (dvFilesInfo.ToTable().Rows.Count > 0)

                if (iMaxTop < iYStep)
                    iMaxTop = iYStep;
            }
        }

        /// <summary>
        /// Keeps the label and path box enabled only while their checkbox is ticked; Start imports
        /// only ticked files.
        /// </summary>
        private void chkFilePath_Click(object sender, EventArgs e)
        {
            LinkLabel llFileCaption = (LinkLabel)((CheckBox)sender).Tag;
            TextBox txtFilePath =(TextBox) llFileCaption.Tag;
            CheckBox chkTickUnTick = (CheckBox)sender; 

            llFileCaption.Enabled = chkTickUnTick.Checked;
            txtFilePath.Enabled = chkTickUnTick.Checked;            
        }

        /// <summary>
        /// Lets the user pick the file, starting in the folder and name already shown and filtered
        /// by the file's extension filter.
        /// </summary>
        private void llFileCaption_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog(); 
            
            TextBox txtControl = (TextBox)((LinkLabel)sender).Tag;
            DataRow drFile = (DataRow)txtControl.Tag;

            openFileDialog.InitialDirectory = Path.GetDirectoryName(txtControl.Text);
            openFileDialog.FileName = Path.GetFileName(txtControl.Text);
            openFileDialog.Filter = drFile["s_Extention"].ToString();
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                txtControl.Text = openFileDialog.FileName;
                // Saves the chosen folder under the file type with the exchange name as value
                // name, which is where Load reads it back on the next opening.
                fileImportRegKey.CreateSubKey(drFile["s_FileType"].ToString()).SetValue(drFile["s_Name"].ToString(), Path.GetDirectoryName(txtControl.Text));
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Unticks every file on every tab and disables its label and path box through the Tag
        /// chain.
        /// </summary>
        private void btnUncheckAll_Click(object sender, EventArgs e)
        {
            foreach (TabPage tabPage  in tabExchanges.TabPages)
            {
                foreach (Control ctrl  in tabPage.Controls)
                {
                    if (ctrl is CheckBox)
                    {
                       CheckBox chk = (CheckBox)ctrl;
                       chk.Checked = false;

                       LinkLabel llFileCaption = (LinkLabel)chk.Tag;
                       llFileCaption.Enabled = false;

                       TextBox txtFilePath = (TextBox)llFileCaption.Tag;
                       txtFilePath.Enabled = false;
                    }
                }                
            }
          
        }


        /// <summary>
        /// Builds one grid row and one watcher per ticked file, creates a log file, then imports
        /// each row in grid order. Finally it sets firstRead so later file growth is reloaded.
        /// </summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            this.UseWaitCursor = true;
            int i = 1;
            // Keeps only the header row; i is the index of the next grid row to fill.
            c1FlexGridTradeImport.Rows.Count = i;
            // The watchers of an earlier Start watched the rows just cleared, so they are let go.
            foreach (FileSystemWatcher watcher in fsw.Keys)
                watcher.Dispose();
            fsw.Clear();

            foreach (TabPage tabPage in tabExchanges.TabPages)
            {
                foreach (Control ctrl in tabPage.Controls)
                {
                    if (ctrl is CheckBox)
                    {
                        CheckBox chk = (CheckBox)ctrl;
                        if (chk.Checked)
                        {
                            LinkLabel llFileCaption = (LinkLabel)chk.Tag;

                            TextBox txtFilePath = (TextBox)llFileCaption.Tag;
                            // A missing file ends Start before any import, with its tab selected
                            // and its path highlighted; rows and watchers already set up for
                            // earlier files stay in place.
                            if (!File.Exists(txtFilePath.Text))
                            {
                                this.UseWaitCursor = false;
                                GenericMethods.FlashMessage("File doesnot exist. Please select a valid file.", this, true);
                                ((TabControl)txtFilePath.Parent.Parent).SelectedTab = (TabPage)txtFilePath.Parent;
                                txtFilePath.Select(0, txtFilePath.Text.Length);
                                txtFilePath.Focus();
                                return;
                            }

                            DataRow drFileInfo = (DataRow)txtFilePath.Tag;
                            // Grid columns filled here: 0 serial, 1 exchange, 2 file type, 3
                            // subtype, 4 description, 9 procedure, 10 start line, 11 first-line
                            // flag, 12 exchange number, 13 import type, 14 file path; DBNull
                            // becomes an empty string.
                            c1FlexGridTradeImport .Rows.Count = c1FlexGridTradeImport.Rows.Count + 1;

                            c1FlexGridTradeImport[i, 0] = i.ToString();
                            c1FlexGridTradeImport[i, 1] = drFileInfo["s_Name"].ToString();
                            c1FlexGridTradeImport[i, 2] = drFileInfo["s_FileType"].ToString();
                            c1FlexGridTradeImport[i, 3] = (drFileInfo["s_SubType"] == DBNull.Value ? "" : drFileInfo["s_SubType"].ToString());
                            c1FlexGridTradeImport[i, 4] = (drFileInfo["s_StartUpDescription"] == DBNull.Value ? "" : drFileInfo["s_StartUpDescription"].ToString());
                            c1FlexGridTradeImport[i, 9] = (drFileInfo["s_ProcName"] == DBNull.Value ? "" : drFileInfo["s_ProcName"].ToString());
                            c1FlexGridTradeImport[i, 10] = (drFileInfo["n_StartLine"] == DBNull.Value ? "" : drFileInfo["n_StartLine"].ToString());
                            c1FlexGridTradeImport[i, 11] = (drFileInfo["s_PassFirstLineToProc"] == DBNull.Value ? "" : drFileInfo["s_PassFirstLineToProc"].ToString());
                            c1FlexGridTradeImport[i, 12] = (drFileInfo["n_ExNo"] == DBNull.Value ? "" : drFileInfo["n_ExNo"].ToString());
                            c1FlexGridTradeImport[i, 13] = (drFileInfo["n_ImpExpType"] == DBNull.Value ? "" : drFileInfo["n_ImpExpType"].ToString());
                            c1FlexGridTradeImport[i, 14] = txtFilePath.Text;

                            // The row's own index, which the watcher handler copies into RowNo
                            // before a reload.
                            c1FlexGridTradeImport.Rows[i].UserData = i;

                            // Watches the file's folder, filtered to its exact name and to size
                            // changes only, so a rewrite that keeps the same size raises no event.
                            FileSystemWatcher fswWatcher = new FileSystemWatcher(Path.GetDirectoryName(c1FlexGridTradeImport[i, 14].ToString()));
                            fswWatcher.Filter = Path.GetFileName(c1FlexGridTradeImport[i, 14].ToString());
                            fswWatcher.NotifyFilter = NotifyFilters.Size;
                            // Changes are handled on the form's thread, one at a time, as the grid
                            // and RowNo that the handler uses belong to it.
                            fswWatcher.SynchronizingObject = this;
                            fswWatcher.Changed += new FileSystemEventHandler(fswWatcher_Changed);
                            fswWatcher.EnableRaisingEvents = true;
                            fsw.Add(fswWatcher, c1FlexGridTradeImport.Rows[i]); 
                            i = i + 1;
                        }
                    }
                }
            }

            // i still being 1 means no checkbox was ticked.
            if (i == 1)
            {
                this.UseWaitCursor = false;
                GenericMethods.FlashMessage("No Files Selected!!!", this, true);
                return;
            }


            #region --- Log File ---

            logFilePath = GlobalVariables.Connection.ApplicationPath;
            if (logFilePath.Substring(logFilePath.Length - 1, 1) != @"\")
                logFilePath = logFilePath + @"\";
            // One log file per Start, named to the minute; a second Start within the same minute
            // appends to the same file.
            logFilePath = logFilePath + @"ApplicationLog\TradeLog" + DateTime.Now.ToString("ddMMyyyyHHmm") + ".txt";
            if (!Directory.Exists(Path.GetDirectoryName(logFilePath)))
                Directory.CreateDirectory(Path.GetDirectoryName(logFilePath));
            #endregion --- Log File ---

            this.c1FlexGridTradeImport.Visible = true;
            // Locks the file choices while imports and watchers are running; Stop unlocks them.
            tabExchanges.Enabled = false;
            btnUncheckAll.Enabled = true;
            btnStart.Enabled = false;
            btnStop.Enabled = true;

            c1FlexGridTradeImport.AutoSizeCols();
            // Lets the grid paint before the imports, which run on this thread.
            Application.DoEvents();

            RowNo = 0;
            // RowNo is counted up past the fixed rows first, so it equals the index of the row
            // being imported when the callbacks run.
            foreach (C1.Win.C1FlexGrid.Row row in c1FlexGridTradeImport.Rows)
            {
                if (row.Index < c1FlexGridTradeImport.Rows.Fixed)
                    RowNo = RowNo + 1;
                else
                {
                    row[5] = DateTime.Now.ToLongTimeString();

                    // The row's procedure receives the exchange number as @Exchange.
                    StoredProcedure spUploadFile = new StoredProcedure(row[9].ToString());
                    spUploadFile["@Exchange"] = row[12].ToString();

                    // The upload reads a copy with a .TXT extension, made from the temp name, and
                    // the copy is deleted after the upload; File.Copy throws if that name already
                    // exists.
                    string sTempFile = Path.GetTempFileName();
                    sTempFile = sTempFile.Remove(sTempFile.Length - 4) + ".TXT";
                    File.Copy(row[14].ToString(), sTempFile);

                    // Arguments come from the grid row: import type from column 13, start line
                    // from column 10, file type, subtype and exchange number.
                    ImportExport ieOnlineTradeUpload = new ImportExport(sTempFile, Convert.ToInt32(row[13].ToString()), Convert.ToInt32(row[10].ToString()), this, row[2].ToString(), row[3].ToString(), Convert.ToInt32(row[12]),0);
                    ieOnlineTradeUpload.OnError += new OnErrorEventHandler(i_OnError);
                    ieOnlineTradeUpload.OnComplete += new OnCompleteEventHandler(i_OnComplete);
                    ieOnlineTradeUpload.Upload(spUploadFile);

                    // Records the source file's write time as a long time string, which the
                    // watcher handler checks before reloading.
                    row["FileLastTime"] = File.GetLastWriteTime(row[14].ToString()).ToLongTimeString();
                    writeLog(row, ieOnlineTradeUpload.ErrorRecords, ieOnlineTradeUpload.RecordsUpdated);

                    row[6] = DateTime.Now.ToLongTimeString();
                    // Column 7 is the elapsed time between the start and end clock times in
                    // columns 5 and 6.
                    row[7] = Convert.ToDateTime(row[6].ToString()) - Convert.ToDateTime(row[5].ToString());

                    RowNo = RowNo + 1;

                    File.Delete(sTempFile);
                    Application.DoEvents();
                } // End of inner else 
            } //End of foreach

            // Only from here on do watcher events lead to reloads.
            firstRead = true;

            c1FlexGridTradeImport.AutoSizeCols();
            this.UseWaitCursor = false;
        }

        #region Functions defined to be used for monitoring the starter files during online trade upload.
        /// <summary>
        /// Runs on the form's thread for each size change of a watched file and reloads only the
        /// part of the file not yet loaded.
        /// </summary>
        private void fswWatcher_Changed(object sender, FileSystemEventArgs e)
        {
            //firstRead flag will be set after the first import of all files has finished. 
            //This procedure will get called as soon as watcher is enabled.
            if (!firstRead) 
                return; 
 
            FileSystemWatcher fsWatcher = (FileSystemWatcher)sender;
            // Looks up the row by watcher; a watcher missing from the dictionary would throw here.
            C1.Win.C1FlexGrid.Row rFlexRow = fsw[fsWatcher];

            // A row stopped with record errors is put back to Resume and the success style, so the
            // check below lets this change reload it.
            if (rFlexRow[16].ToString() == "Stopped" && rFlexRow[15].ToString() == "Import Completed with Errors")
            {
                rFlexRow[15] = "Resume"; 
                rFlexRow[16] = "";
                rFlexRow.Style = c1FlexGridTradeImport.Styles["SuccessRow"];
            }

            // Skips rows without a recorded write time, and changes whose write time text equals
            // the recorded one.
            if (rFlexRow == null || rFlexRow["FileLastTime"].ToString() == "" ||
                File.GetLastWriteTime(e.FullPath).ToString() == rFlexRow ["FileLastTime"].ToString() )
                return; 


            // Rows in the error style, such as failed imports, are not reloaded until a
            // double-click resets them.
            if (rFlexRow.Style.Name == "SuccessRow")
            {
                // Continues after the lines already read for this row: the records counted,
                // after the start line. With 120 records loaded from line 2, the reload starts at
                // line 122.
                int iFirstRec = Convert.ToInt32(rFlexRow[8]) + Math.Max(Convert.ToInt32(rFlexRow[10]), 1);
               
                // The callbacks below locate this row through RowNo.
                RowNo = Convert.ToInt32 (rFlexRow.UserData);

                // Same upload as in Start, but starting at iFirstRec and using the AfterWatch
                // callbacks, which add to the record count instead of replacing it.
                StoredProcedure spUploadFile = new StoredProcedure(rFlexRow[9].ToString());
                spUploadFile["@Exchange"] = rFlexRow[12].ToString();

                string sTempFile = Path.GetTempFileName();
                sTempFile = sTempFile.Remove(sTempFile.Length - 4) + ".TXT";
                File.Copy(rFlexRow[14].ToString(), sTempFile);

                ImportExport ieOnlineTradeUpload = new ImportExport(sTempFile, Convert.ToInt32(rFlexRow[13].ToString()), iFirstRec, this, rFlexRow[2].ToString(), rFlexRow[3].ToString(), Convert.ToInt32(rFlexRow[12]) ,0);
                ieOnlineTradeUpload.OnError += new OnErrorEventHandler (i_OnErrorAfterWatch);
                ieOnlineTradeUpload.OnComplete += new OnCompleteEventHandler(i_OnCompleteAfterWatch);
                ieOnlineTradeUpload.Upload(spUploadFile);

                // The log line's start time is column 5, which only Start sets, so reload entries
                // show the first import's start.
                writeLog(rFlexRow, ieOnlineTradeUpload.ErrorRecords, ieOnlineTradeUpload.RecordsUpdated);

                File.Delete(sTempFile); 
            }
        }
        #endregion
        #region button clicks
        /// <summary>
        /// Turns the watchers off without disposing them; the next Start disposes them and builds
        /// new ones.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            // Changed files are no longer loaded once stopped; Start sets up new watchers.
            firstRead = false;
            foreach (FileSystemWatcher watcher in fsw.Keys)
                watcher.EnableRaisingEvents = false;
            tabExchanges.Enabled = true;
            btnUncheckAll.Enabled = true;
            btnStart.Enabled = true;
            btnStop.Enabled = false;
            c1FlexGridTradeImport.AutoSizeCols();
        }
        #endregion
        #region Delegate functions
        /// <summary>
        /// Marks the current row failed with the exception's message and enables the log button.
        /// </summary>
        private void i_OnError(string Message, Exception ex)
        {
            C1.Win.C1FlexGrid.Row rFlexRow = c1FlexGridTradeImport.Rows[RowNo]; 
            rFlexRow[15] = "Failed - "  + ex.Message;
            rFlexRow[16] = "Stopped";
            rFlexRow.Style = c1FlexGridTradeImport.Styles["ErrorRow"];
            btnViewLog.Enabled = true;
        }
        /// <summary>
        /// More than zero records with error rows marks the row stopped with errors; more than zero
        /// without errors records the count, end time and duration and marks it successful; zero
        /// records marks it failed.
        /// </summary>
        private void i_OnComplete (object sender)
        {
            IImportExport ie = (IImportExport)sender;            
            C1.Win.C1FlexGrid.Row rFlexRow = c1FlexGridTradeImport.Rows[RowNo];

            if (ie.RecordsUpdated > 0)
            {
                if (ie.ErrorRecords != null && ie.ErrorRecords.Rows.Count > 0)
                {
                    rFlexRow[15] = "Import Completed with Errors";
                    rFlexRow[16] = "Stopped";
                    rFlexRow[8] = ie.RecordsUpdated;
                    rFlexRow.Style = c1FlexGridTradeImport.Styles["ErrorRow"];
                    btnViewLog.Enabled = true;
                }
                else
                {
                    rFlexRow[6] = DateTime.Now.ToLongTimeString();
                    rFlexRow[7] = Convert.ToDateTime(rFlexRow[6].ToString()) - Convert.ToDateTime(rFlexRow[5].ToString());
                    rFlexRow[8] = ie.RecordsUpdated;
                    rFlexRow[15] = "Import Completed successfully";
                    rFlexRow[16] = "Started";
                    rFlexRow.Style = c1FlexGridTradeImport.Styles["SuccessRow"];
                }
            }
            else
            {
                rFlexRow[15] = "Import Failed";
                rFlexRow[16] = "Stopped";
                rFlexRow.Style = c1FlexGridTradeImport.Styles["ErrorRow"];
                btnViewLog.Enabled = true;                
            }
        }
        
        /// <summary>
        /// Same as i_OnError but tolerates a null exception and drops any exception raised while
        /// updating the row.
        /// </summary>
        private void i_OnErrorAfterWatch(string Message, Exception ex)
        {
            try
            {
                C1.Win.C1FlexGrid.Row rFlexRow = c1FlexGridTradeImport.Rows[RowNo];
                rFlexRow[15] = "Failed - " + (ex == null ? "" : ex.Message);
                rFlexRow[16] = "Stopped";
                rFlexRow.Style = c1FlexGridTradeImport.Styles["ErrorRow"];
                btnViewLog.Enabled = true;
            }
            catch (Exception e)
            { }
        }
        /// <summary>
        /// Adds the new records to the running total in column 8; on success column 7 becomes the
        /// time since the previous end time in column 6, for example 10:00:00 to 10:05:00 gives
        /// 00:05:00, and column 6 then takes the new end time.
        /// </summary>
        private void i_OnCompleteAfterWatch(object sender)
        {
            IImportExport ie = (IImportExport)sender;
            C1.Win.C1FlexGrid.Row rFlexRow = c1FlexGridTradeImport.Rows[RowNo];

            if (ie.RecordsUpdated > 0)
            {
                if (ie.ErrorRecords != null && ie.ErrorRecords.Rows.Count > 0)
                {
                    rFlexRow[15] = "Import Completed with Errors";
                    rFlexRow[16] = "Stopped";
                    rFlexRow[8] = Convert.ToInt32 (rFlexRow[8]) + ie.RecordsUpdated;
                    rFlexRow.Style = c1FlexGridTradeImport.Styles["ErrorRow"];
                    btnViewLog.Enabled = true;
                }
                else
                {
                    rFlexRow[8] = Convert.ToInt32(rFlexRow[8]) + ie.RecordsUpdated;
                    rFlexRow[15] = "Import Completed successfully";
                    rFlexRow[16] = "Started";
                    rFlexRow.Style = c1FlexGridTradeImport.Styles["SuccessRow"];

                string sDate = DateTime.Now.ToLongTimeString();
                rFlexRow[7] = Convert.ToDateTime(sDate.ToString()) - Convert.ToDateTime(rFlexRow[6].ToString()); 
                rFlexRow[6] = sDate.ToString();
                }
            }
            else
            {
                rFlexRow[15] = "Import Failed";
                rFlexRow[16] = "Stopped";
                rFlexRow.Style = c1FlexGridTradeImport.Styles["ErrorRow"];
                btnViewLog.Enabled = true;
            }
        }
    #endregion 
        #region Writing to log file.
    /// <summary>
    /// Appends one entry to the log: a header line for the row, then either the error records or
    /// the uploaded count, then a blank line.
    /// </summary>
    private void writeLog(C1.Win.C1FlexGrid.Row LogRow, DataTable ErrorDataset , int UploadedRecords)
        {
            StreamWriter writer = new StreamWriter(logFilePath, true);

            writer.WriteLine(LogRow[0] + " - " + LogRow[1] + " - " + LogRow[2] + " - " + LogRow[3] + " - " + LogRow[14] + " - " + "Import Starts On: " + LogRow[5] + " - " + "Import Ends On: " + DateTime.Now.ToLongTimeString());
            string childRecord = "\t";

            // Error rows are written tab-indented and joined with '|', the captions first; the
            // trailing '|' is cut off, so columns A and B give "\tA|B".
            if (ErrorDataset != null && ErrorDataset.Rows.Count > 0)
            {
                for (int i = 0; i < ErrorDataset.Columns.Count; i++)
                {
                    childRecord = childRecord + ErrorDataset.Columns[i].Caption.ToString() + "|";
                }
                writer.WriteLine(childRecord.Substring(0, childRecord.Length - 1));

                foreach (DataRow drRow in ErrorDataset.Rows)
                {
                    childRecord = "\t";
                    for (int i = 0; i < ErrorDataset.Columns.Count; i++)
                    {
                        childRecord = childRecord + drRow[i].ToString() + "|";
                    }
                    writer.WriteLine(childRecord.Substring(0, childRecord.Length - 1));
                }
            }
            else
                writer.WriteLine("\t" + UploadedRecords.ToString() + " Records Uploaded!!!");

            writer.WriteLine();
            writer.Close();
        }
        #endregion 

        #region misc code
        /// <summary>
        /// Resets a stopped row to Resume and the success style, so the next size change of its
        /// file reloads it from where its count left off.
        /// </summary>
        private void c1FlexGridTradeImport_DoubleClick(object sender, EventArgs e)
        {
            int rowIndex = c1FlexGridTradeImport.RowSel;
            C1.Win.C1FlexGrid.Row rFlexRow = c1FlexGridTradeImport.Rows[rowIndex];

            if (rFlexRow[16].ToString() == "Stopped")
            {
                rFlexRow[15] = "Resume";
                rFlexRow[16] = "";
                rFlexRow.Style = c1FlexGridTradeImport.Styles["SuccessRow"];
            }
        }

        /// <summary>
        /// Opens the current log file with whatever program the shell associates with it.
        /// </summary>
        private void btnViewLog_Click(object sender, EventArgs e)
        {
            System.Diagnostics.Process pr = new System.Diagnostics.Process();
            pr.StartInfo.FileName = logFilePath;
            pr.StartInfo.UseShellExecute = true;
            pr.Start();
            pr.Dispose();
        }
        #endregion

        /// <summary>
        /// The watchers made in Start are not in components, so they are disposed here separately.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            if (disposing)
            {
                foreach (FileSystemWatcher watcher in fsw.Keys)
                    watcher.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The grid's columns and styles come from the form's resources; the code relies on columns
        /// 0 to 16, one named "FileLastTime", and the styles "SuccessRow" and "ErrorRow".
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmOnlineTradeImport));
            this.tabExchanges = new TabControl();
            this.btnUncheckAll = new Button();
            this.btnClose = new Button();
            this.btnStart = new Button();
            this.btnStop = new Button();
            this.c1FlexGridTradeImport = new C1.Win.C1FlexGrid.C1FlexGrid();
            this.fileSystemWatcher1 = new FileSystemWatcher();
            this.btnViewLog = new Button();
            ((ISupportInitialize)(this.c1FlexGridTradeImport)).BeginInit();
            ((ISupportInitialize)(this.fileSystemWatcher1)).BeginInit();
            this.SuspendLayout();
            // 
            // tabExchanges
            // 
            this.tabExchanges.Dock = DockStyle.Top;
            this.tabExchanges.Location = new Point(0, 0);
            this.tabExchanges.Name = "tabExchanges";
            this.tabExchanges.SelectedIndex = 0;
            this.tabExchanges.Size = new Size(682, 161);
            this.tabExchanges.TabIndex = 0;
            // 
            // btnUncheckAll
            // 
            this.btnUncheckAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            this.btnUncheckAll.Location = new Point(12, 396);
            this.btnUncheckAll.Name = "btnUncheckAll";
            this.btnUncheckAll.Size = new Size(75, 23);
            this.btnUncheckAll.TabIndex = 1;
            this.btnUncheckAll.Text = "&Uncheck All";
            this.btnUncheckAll.UseVisualStyleBackColor = true;
            this.btnUncheckAll.Click += new EventHandler(this.btnUncheckAll_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnClose.DialogResult = DialogResult.Cancel;
            this.btnClose.Location = new Point(596, 396);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new Size(75, 23);
            this.btnClose.TabIndex = 4;
            this.btnClose.Text = "&Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new EventHandler(this.btnClose_Click);
            // 
            // btnStart
            // 
            this.btnStart.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnStart.Location = new Point(434, 396);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new Size(75, 23);
            this.btnStart.TabIndex = 3;
            this.btnStart.Text = "&Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnStop.Enabled = false;
            this.btnStop.Location = new Point(515, 396);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new Size(75, 23);
            this.btnStop.TabIndex = 5;
            this.btnStop.Text = "S&top";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new EventHandler(this.btnStop_Click);
            // 
            // c1FlexGridTradeImport
            // 
            this.c1FlexGridTradeImport.ColumnInfo = resources.GetString("c1FlexGridTradeImport.ColumnInfo");
            this.c1FlexGridTradeImport.ExtendLastCol = true;
            this.c1FlexGridTradeImport.Location = new Point(0, 160);
            this.c1FlexGridTradeImport.Name = "c1FlexGridTradeImport";
            this.c1FlexGridTradeImport.Rows.Count = 1;
            this.c1FlexGridTradeImport.Rows.DefaultSize = 17;
            this.c1FlexGridTradeImport.Size = new Size(683, 232);
            this.c1FlexGridTradeImport.StyleInfo = resources.GetString("c1FlexGridTradeImport.StyleInfo");
            this.c1FlexGridTradeImport.TabIndex = 6;
            this.c1FlexGridTradeImport.Visible = false;
            this.c1FlexGridTradeImport.VisualStyle = C1.Win.C1FlexGrid.VisualStyle.Office2007Black;
            this.c1FlexGridTradeImport.DoubleClick += new EventHandler(this.c1FlexGridTradeImport_DoubleClick);
            // 
            // fileSystemWatcher1
            // 
            this.fileSystemWatcher1.EnableRaisingEvents = true;
            this.fileSystemWatcher1.SynchronizingObject = this;
            // 
            // btnViewLog
            // 
            this.btnViewLog.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.btnViewLog.Enabled = false;
            this.btnViewLog.Location = new Point(345, 396);
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.Size = new Size(83, 23);
            this.btnViewLog.TabIndex = 7;
            this.btnViewLog.Text = "&View Log";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new EventHandler(this.btnViewLog_Click);
            // 
            // FrmOnlineTradeImport
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new Size(682, 427);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.tabExchanges);
            this.Controls.Add(this.c1FlexGridTradeImport);
            this.Controls.Add(this.btnStop);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnStart);
            this.Controls.Add(this.btnUncheckAll);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "FrmOnlineTradeImport";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Online Trade Import";
            this.Load += new EventHandler(this.FrmOnlineTradeImport_Load);
            ((ISupportInitialize)(this.c1FlexGridTradeImport)).EndInit();
            ((ISupportInitialize)(this.fileSystemWatcher1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
