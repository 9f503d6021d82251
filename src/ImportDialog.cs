/*
 * Creates a fresh temporary tree database, picks an import provider from the file extension and
 * runs the import on a background thread while a modal progress dialog shows counts and errors.
 * The caller calls RunImport, which calls DoImport; DoImport builds the progress dialog and blocks
 * on it until ImportThread sets its DialogResult. The provider's events drive the progress bar and
 * the counters through the handlers below, and those handlers skip most updates so the dialog does
 * not redraw for every record. Any setup failure is kept in CriticalError rather than thrown, so
 * callers check that string after construction or a failed RunImport.
 */
using FTM.Data.DB;
using FTM.Data.DF.Demographics;
using FTM.Data.DF.Events;
using FTM.Data.DF.Media;
using FTM.Data.DF.People;
using FTM.Data.DF.Places;
using FTM.Data.DF.Sources;
using FTM.Data.DF.Tasks;
using FTM.Data.DF.Utils;
using FTM.Data.NextDB;
using FTM.Import;
using FTM.Shared;
using FTM.Shared.Controls;
using FTM.Sync;
using FTM.Sync.Atm3;
using FTM.UI;
using FTM.UI.App;
using FTM.UI.Common;
using FTM.UI.Dialog;
using FTM.UI.Media;
using FTM.Data;
using TaldaTor.Shared.Interfaces;

using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Threading;

using Strings = FTM.Import.ImportStrings;


namespace FTM.Research
{
    /// <summary>
    /// Summary description for ImportDialog.
    /// </summary>
    [ToolboxItem( false )]
    public class ImportDialog : System.Windows.Forms.Form
    {
        #region Properties

        /// <summary>
        /// Path given to the constructor; RunImport does nothing when it is null or blank.
        /// </summary>
        string _fileToImport;
        /// <summary>
        /// Set only for .FTW and .FBK files, where the provider writes its working database into
        /// this directory.
        /// </summary>
        string _tempDirectory;

        /// <summary>
        /// Chosen by extension in InitImport and set to null again at the end of RunImport, so
        /// anything that reads the provider must run before RunImport returns.
        /// </summary>
        ImportProvider _importProvider;

        /// <summary>
        /// Data layer over _dbStorage; both are created in InitImport whatever the extension, even
        /// when the extension is then rejected.
        /// </summary>
        IFtmDatabaseNext _dbProvider;
        IFtmFileDatabase _dbStorage;

        /// <summary>
        /// Text counters refresh only when the provider's item count is a multiple of this;
        /// SetProgressRange replaces the starting value of 7 with a hundredth of the record total.
        /// </summary>
        int _progressUpdateDivisor = 7;

        bool _isTransaction;

        protected bool IsCancelling
        {
            // Reads false until the progress dialog exists, so errors raised before that point are
            // never treated as a cancel.
            get { return (_progressDlg != null) && _progressDlg.IsCancelling; }
        }

        public IFtmDatabaseNext DbProvider
        {
            get { return _dbProvider; }
        }

        /// <summary>
        /// An empty string means no error; RunImport checks this before it starts.
        /// </summary>
        public string CriticalError
        {
            get { return _criticalError; }
        }

        public string TempDirectory
        {
            get { return _tempDirectory; }
        }

        #endregion
        #region Initialization

        string _criticalError = "";

        // Forbid default constructor
        ImportDialog()
        {
        }

        public ImportDialog(string fileToImport)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            BackColor = Settings.Default.ControlLightColor;
            InitImport(fileToImport);
        }
        
        /// <summary>
        /// Sets up storage and the provider and subscribes to the provider's events; on an
        /// unsupported extension it stores a message in _criticalError and returns false with no
        /// provider, which RunImport later sees through that message.
        /// </summary>
        bool InitImport(string fileToImport)
        {
            _fileToImport = fileToImport;

            // The file name comes from the current time and a unique identifier and goes in the
            // shared temp directory, so each dialog gets its own database file.
            _dbStorage = DbProviderFactory.Default.CreateStorageProvider(Path.Combine(FileUtils.TempDirectory, DateTime.Now.ToString("yyMMddHHmmss") + "_" + Guid.NewGuid().ToString("N") + ".ftm.tmp"));
            _dbStorage.Create(false, true, true, false, false);
            _dbProvider = DbProviderFactory.Default.CreateDataProvider(_dbStorage, true);

            FileInfo info = new FileInfo(_fileToImport);
            // Upper-cased so ".ged" and ".GED" match the same branch.
            string ext = info.Extension.ToUpper();

            if( ext == ".GED" )
                _importProvider = new GedcomImportProvider(_fileToImport);
            else if( ext == ".GDZ" )
                _importProvider = new GedzipImportProvider(_fileToImport);
            else if( ext == ".FTW" || ext == ".FBK" )
            {
                // These formats are first converted into a separate database, so they get their
                // own temp directory and a fixed file name inside it.
                _tempDirectory = FileUtils.GetNextTempDir(true);
                _importProvider = new FTWImportProvider(_fileToImport);
                _importProvider.DatabaseFilename = Path.Combine(_tempDirectory, "merge-import.ftm");
            }
            else if( ext == ".FTV" || ext == ".PAF" || ext == ".PJC" || ext == ".TMG" || ext == ".UFT" || ext == ".UDS" || ext == ".LEG" || ext == ".FDB" )
            {
                _importProvider = new XMLImportProvider(_fileToImport);
            }
            else
            {
                // The extension was upper-cased above, so it is lowered again for this comparison;
                // .ftm gets its own message instead of the generic unsupported-format text.
                if( ext.ToLower().Equals(".ftm") )
                    _criticalError = FTM.Shared.GlobalStrings.CannotOpenOldFtmFiles;
                else
                    _criticalError = String.Format(FTM.Shared.GlobalStrings.FileExtensionNotSupportedForImportFormat, ext);
                return false;
            }
            
            // The provider raises these events on the import thread, and each handler reaches the
            // dialog only through _progressDlg, which stays null until InitializeProgressDialog
            // runs.
            _importProvider.PreProcessingCompleted += importProvider_PreProcessingCompleted;

            _importProvider.IncrementRecordsProcessed  += IncrementProgressDialog;
            _importProvider.RecordsProcessed           += SetProgressPos;
            _importProvider.RecordsToProcessUpdated    += SetProgressRange;

            _importProvider.IncrementedErrors          += IncErrors;
            _importProvider.IncrementedFamilies        += IncFamilies;
            _importProvider.IncrementedIndividuals     += IncInds;
            _importProvider.IncrementedOther           += IncMisc;
            _importProvider.IncrementedSources         += IncSources;

            return true;
        }

        /// <summary>
        /// Ends the analysis phase that InitializeProgressDialog starts: cancelling is allowed
        /// again, the marquee becomes a normal bar, and the record total in e.Data becomes the new
        /// range.
        /// </summary>
        private void importProvider_PreProcessingCompleted(object sender, EventArgs<int> e)
        {
            if (_progressDlg != null)
            {
                _progressDlg.SetCancellable(true);
                _progressDlg.SetProgressBarStyle(ProgressBarStyle.Blocks);
                _progressDlg.SetText(null, Strings.ImportPercentComplete);
                // Goes through SetProgressRange so that the update divisor is recomputed from the
                // real total as well.
                this.SetProgressRange(this, new EventArgs<int>(e.Data));
            }
        }

        #endregion


        //=========================================================================
        #region Import

        public bool RunImport()
        {
            bool retVal = false;

            // Skips the import when setup failed or no file was given, and returns false with any
            // existing error left in place.
            if (string.IsNullOrEmpty(_criticalError) && _fileToImport != null && _fileToImport.Trim().Length > 0)
            {
                try
                {
                    if (DoImport())
                        retVal = true;
                    else
                        _criticalError = _importProvider.CriticalError;
                }
                finally
                {
                    // Runs on success, failure or exception, so the provider and what it holds are
                    // released and a collection is forced after every attempt.
                    _importProvider = null;

                    GC.Collect();
                }
            }

            return retVal;
        }

        bool DoImport()
        {
            bool retVal = false;

            // Only these two provider types get a DataManager over the new database; all others
            // receive null.
            DataManager dataService = (_importProvider is VeldaniaSyncImportProvider) ||
                                      (_importProvider is VeldaniaSyncBulkImportProvider)
                ? new DataManager(_dbProvider)
                : null;

            // When provider set-up fails, the dialog is never shown and the method returns false,
            // but OnImportCompleted still runs.
            if( _importProvider.InitImport( ImportMode.Merge, _dbProvider, dataService, false ) )
            {
                ImportPreviewInfo info = _importProvider.GetImportPreviewInfo();

                IDQTransaction trans = null;
                if (_isTransaction)
                {
                    trans = _dbProvider.BeginTransaction();
                }

                try
                {
                    if( info != null )
                    {
                        InitializeProgressDialog(info);
                        // Blocks the UI thread until ImportThread's finally block sets
                        // DialogResult: OK on success, Cancel on failure or cancel.
                        retVal = _progressDlg.ShowDialog(Parent) == DialogResult.OK;
                    }
                    else
                    {
                        // Leaving through this throw skips Commit, so any open transaction is only
                        // disposed.
                        throw new Exception("Incorrect import provider.");
                    }

                    if (trans != null)
                    {
                        // Committed only after the dialog closes, which means after the import
                        // thread has finished, whatever the result.
                        trans.Commit();
                    }
                }
                finally
                {
                    trans?.Dispose();
                }
            }

            // Called on every path that does not throw, including failed provider set-up.
            OnImportCompleted();

            return retVal;
        }

        void OnImportCompleted()
        {
            ShowSummary(Parent);
        }

        void ShowSummary( IWin32Window parentWindow )
        {
            // Reads the provider, so this must run before RunImport clears _importProvider.
            ImportSummaryInfo info = _importProvider.GetImportSummaryInfo();
            if( info != null )
            {
                using (ImportSummary summary = new ImportSummary())
                {
                    summary.ShowInTaskbar = true;
                    summary.StartPosition = FormStartPosition.CenterParent;

                    double importTime = info.ImportTime;
                    TimeSpan timespan = info.Timespan;
                    // Elapsed time measured outside the provider is added to both the time span
                    // and the seconds figure.
                    if (_stopwatch != null && _stopwatch.ElapsedTicks > 0)
                    {
                        timespan += _stopwatch.Elapsed;
                        // Ticks divided by Frequency gives seconds; with a frequency of
                        // 10,000,000, 25,000,000 ticks add 2.5 seconds.
                        importTime += (double) _stopwatch.ElapsedTicks/Stopwatch.Frequency;
                    }

                    summary.SetData(info.ImportFileName, info.LogFilename, info.NumIndividuals, info.NumFamilies,
                                    info.NumMedia, info.NumSources, info.NumRecords, info.NumErrors,
                                    importTime, timespan);

                        summary.ShowDialog(parentWindow);
                }
            }
        }

        #endregion


        //=========================================================================
        #region Progress dialog

        protected void InitializeProgressDialog(ImportPreviewInfo info)
        {
            string[] progressLabels;
            string[] labels = info.Labels;
            if (labels != null && labels.Length > 0)
            {
                // Three extra slots hold the file line first and the error and percent lines last;
                // with 2 provider labels the array has 5 entries and those labels fill slots 1 and
                // 2.
                progressLabels = new string[labels.Length + 3];
                Array.Copy(labels, 0, progressLabels, 1, labels.Length);
            }
            else
            {
                progressLabels = new string[3];
            }

            // Each entry is pipe-separated and starts with the key that SetText later uses, such
            // as "errs" in IncErrors.
            progressLabels[0] = "file|p|" + Strings.LabelFile + "|" + _fileToImport;
            progressLabels[progressLabels.Length - 2] = "errs||" + Strings.LabelErrors + "|0";
            progressLabels[progressLabels.Length - 1] = "comp|%c+||" + Strings.ImportPercentComplete;

            // The worker copies the UI culture so that localized text it shows, such as message
            // boxes, matches the main thread; it is a background thread, so it cannot keep the
            // process alive.
            Thread thread = new Thread(ImportThread);
            thread.CurrentUICulture = Thread.CurrentThread.CurrentUICulture;
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Lowest;

            // The dialog receives the thread with the labels; the Canceled event sends the user's
            // cancel on to the provider.
            _progressDlg = new ProgressDialog( info.Title, false, info.Maximum, thread, progressLabels );
            _progressDlg.ShowInTaskbar = true;
            _progressDlg.StartPosition = FormStartPosition.CenterParent;
            _progressDlg.Canceled += CancelImporting;
            // While the provider analyses the file, cancelling is off and the bar shows a marquee;
            // importProvider_PreProcessingCompleted undoes both.
            if( _importProvider.PerformsPreProcessing )
            {
                _progressDlg.SetCancellable( false );
                _progressDlg.SetProgressBarStyle( ProgressBarStyle.Marquee );
                _progressDlg.SetText( null, Strings.AnalyzingFileProgress );
            }
        }

        internal Stopwatch _stopwatch;

        private ProgressDialog _progressDlg;

        void ImportThread()
        {
            bool didImport = false;
            try
            {
                // Indexes the new tables only when the provider reports that it completed.
                _importProvider.ImportHasBeenCompleted += (completeFlag) =>
                {
                    if (completeFlag)
                    {
                        _dbStorage.IndexTables();
                    }
                };
                // Every outcome, thrown or returned, ends in the finally block, which closes the
                // modal dialog in DoImport.
                didImport = _importProvider.DoImport( true, default(CancellationToken) );
            }
            catch( OutOfMemoryException )
            {
                didImport = false;
                // Errors are not reported when the user is cancelling, since an interrupted import
                // may throw.
                if( !IsCancelling )
                    MessageBox.Show(Strings.OutOfMemoryMessage, Strings.ImportErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (AccessViolationException)
            {
                didImport = false;
                if (!IsCancelling)
                    MessageBox.Show(String.Format(FTM.Shared.GlobalStrings.CannotCreateAFileInBecauseYouDoNotHaveRightsInThatDirectory, Path.GetTempPath()),
                        Strings.ImportErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (FtmDbException)
            {
                didImport = false;
                if (!IsCancelling)
                    MessageBox.Show(Strings.ImportFailedUnknownErrorWarning, Strings.ImportErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch (ImportException ex)
            {
                didImport = false;
                // This message is shown even when cancelling, and the return still runs the
                // finally block, so the dialog closes with Cancel.
                if (ex.Type == ImportExceptionType.TooOldFtWinExportFile)
                {
                    MessageBox.Show(FTM.Shared.GlobalStrings.ErrorImportingFTW4OrOlder, Strings.ImportErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // For FTW imports this message is shown even during a cancel; other providers stay
                // silent when cancelling.
                if (_importProvider is FTWImportProvider)
                    MessageBox.Show(Strings.ImportFTWFailedUnknownErrorWarning, Strings.ImportErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                {
                    if (!IsCancelling)
                        MessageBox.Show(Strings.ImportFailedUnknownErrorWarning, Strings.ImportErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            catch (Exception)
            {
                didImport = false;
                if (!IsCancelling)
                {
                    if (_importProvider is FTWImportProvider)
                        MessageBox.Show(Strings.ImportFTWFailedUnknownErrorWarning, Strings.ImportErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    else
                        MessageBox.Show(Strings.ImportFailedUnknownErrorWarning, Strings.ImportErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            finally
            {
                // Setting DialogResult from this thread is what ends ShowDialog in DoImport.
                _progressDlg.DialogResult = didImport ? DialogResult.OK : DialogResult.Cancel;

                if (didImport)
                {
                    // Null-tolerant because the provider reference may already have been cleared.
                    if (_importProvider?.HasFactMedia ?? false)
                    {
                        Settings.Default.DisplayFactMedia = true;
                    }
                }
            }
        }

        void CancelImporting(object sender, EventArgs e)
        {
            // Sets the provider flag at once; IncrementProgressDialog also copies the dialog's
            // state on every step.
            _importProvider.IsCancelling = true;
        }

        bool DoUpdateProgress(bool forceUpdate)
        {
            // Always true for the first item, when forced, or when the divisor is 0; with divisor
            // 50, items 50, 100, 150 update and item 51 does not.
            return (_progressDlg != null) && (forceUpdate || _importProvider.NumItems == 1 || _progressUpdateDivisor == 0 || (_importProvider.NumItems % _progressUpdateDivisor) == 0);
        }

        void SetText(string item, string text, bool forceUpdate)
        {
            if (DoUpdateProgress(forceUpdate))
            {
                _progressDlg.SetText(item, text);
            }
        }

        void SetText(string item, string text)
        {
            if (DoUpdateProgress(false))
            {
                _progressDlg.SetText(item, text);
            }
        }

        /// <summary>
        /// Skipped updates are not queued, so a label may lag until the next matching item.
        /// </summary>
        void SetText(string item, int count)
        {
            if (DoUpdateProgress(false))
            {
                _progressDlg.SetText(item, count.ToString());
            }
        }

        /// <summary>
        /// Shows two counts as "count1/count2", for example "12/40".
        /// </summary>
        void SetText(string item, int count1, int count2)
        {
            if (DoUpdateProgress(false))
            {
                _progressDlg.SetText(item, count1 + "/" + count2);
            }
        }

        void SetProgressPos(object sender, EventArgs<int> args)
        {
            // Moves the bar to an absolute position, unlike PerformStep, which advances by one
            // step.
            if (_progressDlg != null) _progressDlg.StepTo(args.Data);
        }

        void IncrementProgressDialog(object sender, EventArgs e)
        {
            if (_progressDlg != null)
            {
                _progressDlg.PerformStep();
                // The dialog's cancel state is checked on every step, so a cancel reaches the
                // provider by the next record at the latest.
                if (IsCancelling)
                    _importProvider.IsCancelling = true;
            }
        }

        void SetProgressRange(object sender, EventArgs<int> args)
        {
            if (_progressDlg != null)
            {
                _progressDlg.SetRange(0, args.Data);
                // Integer division: a total of 5,000 gives a divisor of 50, while any total under
                // 100 gives 0, which makes DoUpdateProgress update every time.
                _progressUpdateDivisor = args.Data/100;
            }
        }

        void ProgressSetStep(int val)
        {
            // Sets the bar position directly, with no throttling.
            if (_progressDlg != null) _progressDlg.SetPosition(val);
        }

        void IncErrors(object sender, EventArgs<int> args)
        {
            // The key must match the first field of a progress label, as "errs" does in
            // InitializeProgressDialog.
            SetText("errs", args.Data);
        }

        void IncMisc(object sender, EventArgs<int> args)
        {
            // Several kinds of record write to this same "misc" key, so the label shows whichever
            // count arrived last.
            SetText("misc", args.Data);
        }

        void IncInds(object sender, EventArgs<int> args)
        {
            SetText("inds", args.Data);
        }

        void IncFamilies(object sender, EventArgs<int> args)
        {
            SetText("fams", args.Data);
        }

        void IncSources(object sender, EventArgs<int> args)
        {
            SetText("srcs", args.Data);
        }

        void IncMedia(object sender, EventArgs<int> args)
        {
            SetText("misc", args.Data);
        }

        void IncRepositories(object sender, EventArgs<int> args)
        {
            SetText("misc", args.Data);
        }

        void IncNotes(object sender, EventArgs<int> args)
        {
            SetText("misc", args.Data);
        }

        void IncSubmissions(object sender, EventArgs<int> args)
        {
            SetText("misc", args.Data);
        }

        void IncSubmitters(object sender, EventArgs<int> args)
        {
            SetText("misc", args.Data);
        }


        #endregion


        //=========================================================================
        // Windows Form Designer generated code.

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //=========================================================================
        #region Private instance fields

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        #endregion


        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImportDialog));
            this.SuspendLayout();
            // 
            // $this
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ImportDialog";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.ResumeLayout(false);
        }
        #endregion
    }
}
