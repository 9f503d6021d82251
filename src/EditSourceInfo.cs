/*
 * Shows one citation for editing and writes the edits back into the same CitationData object when
 * OK is clicked. The constructor copies the citation's text, detail, URL and flag bits into the
 * controls, and callers read the edited object back through ResultCitation. The caller assigns
 * Repositories before MasterSources, because filling the source combo selects an item, and that
 * selection looks the repository up by ID to set the repository label. Every text change checks
 * the web address. A valid or empty URL plus some citation text enables OK. Leaving the URL box
 * rewrites a valid address into its absolute form.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using FTM.Shared;
using TaldaTor.Shared.Interfaces;
using System.Diagnostics;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public partial class EditSourceInfo : Form
    {
        /// <summary>
        /// Only buttonOK_Click changes this object, and it changes it in place, so Cancel leaves
        /// the caller's citation untouched.
        /// </summary>
        private CitationData _citationData;
        /// <summary>
        /// The master source assigned at open time, which the MasterSources setter preselects in
        /// the combo.
        /// </summary>
        private MasterSourceData _msData;
        /// <summary>
        /// Gives the fallback repository name when a chosen source's repository ID is not in
        /// _repositories.
        /// </summary>
        private RepositoryData _repData;
        
        /// <summary>
        /// Holds null while the "none" entry is selected, and buttonOK_Click then stores
        /// MasterSourceID 0.
        /// </summary>
        public MasterSourceData SelectedMasterSource;

        /// <summary>
        /// Keyed by repository ID, and on a duplicate ID the first entry added is kept.
        /// </summary>
        readonly Dictionary<RepositoryID, RepositoryData> _repositories = new Dictionary<RepositoryID, RepositoryData>();
        /// <summary>
        /// Keyed by the text shown in the combo, so the selected item's string maps back to its
        /// data; the "none" text maps to null.
        /// </summary>
        readonly Dictionary<string, MasterSourceData> _masterSources = new Dictionary<string, MasterSourceData>();

        public EditSourceInfo(CitationData citation, MasterSourceData msData, RepositoryData repData)
        {
            InitializeComponent();

            lblRepository.Text = "";
        
            _citationData = citation;
            _msData = msData;
            _repData = repData;
                      

            // Initialize the UI with the input parameters
            textBoxWithLabelInside1.Text = citation.CitationText;
            textBoxWithLabelInside2.Text = citation.Location;
            textBoxWebAddress.Text = citation.Url;
            // Each box is checked only if its bit is set; with Info holding both flags, both boxes
            // start checked.
            checkBox1.Checked = (citation.Info & CitationInfo.ShowInFootnote) == CitationInfo.ShowInFootnote;
            checkBox2.Checked = (citation.Info & CitationInfo.ShowInSummary) == CitationInfo.ShowInSummary;

            var name = _repData != null ? _repData.Name : GlobalStrings.RepositoryNone;
            UpdateRepositoryLabel(name);

            buttonGotoWebAddress.Image = GlobalResources.rpane_weblinks;
            // Passes false so opening the dialog never rewrites the stored URL; it only enables
            // the browse button when the URL is valid.
            EnableGotoButton(false);

            // Setup Help Namespace to file location
            helpProvider.HelpNamespace = Utils.GetHelpFilePath();
        }

        /// <summary>
        /// Process dialog shortcut keys
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="keyData"></param>
        /// <returns></returns>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The base handling runs first, and F1 then forces true so the key counts as handled.
            bool result = base.ProcessCmdKey(ref msg, keyData);

            // Trap and forward just Help (F1) to call the proper Help namespace
            if (keyData == Keys.F1)
            {
                buttonHelp_Click(null, null);
                result = true;
            }
            return result;
        }

        public IList<IRepository> Repositories
        {
            set
            {
                foreach (var repository in value)
                {
                    // Entries build up across assignments, and repeated IDs are skipped.
                    if (!_repositories.ContainsKey(repository.ID))
                    {
                        _repositories.Add(repository.ID, new RepositoryData(repository));
                    }
                }
            }
        }

        public IList<IMasterSource> MasterSources
        {
            set
            {
                // Sources can have the same name - so we need to disambiguate
                _masterSources.Clear();  // remove stale entries

                // Add the "none" option
                _masterSources.Add(GlobalStrings.ComboOptionNone, null);
                // The "none" entry is added first, which places it at index 0, the index selected
                // when there is no current source.
                comboBoxSourceTitle.Items.Add(GlobalStrings.ComboOptionNone);

                // Add the current assigned title
                if (_msData != null)
                {
                    _masterSources.Add(_msData.Title, _msData);
                    comboBoxSourceTitle.Items.Add(_msData.Title);
                    // This fires SelectedIndexChanged at once, so repositories assigned later are
                    // not reflected in the label until the selection changes.
                    comboBoxSourceTitle.SelectedItem = _msData.Title;
                }
                else
                {
                    comboBoxSourceTitle.SelectedIndex = 0;
                }

                foreach (var sc in value)
                {
                    // A title already in the combo is skipped, so only the first source with a
                    // given display text is kept, and the dictionary never gets a duplicate key.
                    if (!comboBoxSourceTitle.Items.Contains(sc.ToString()))
                    {
                        _masterSources.Add(sc.ToString(), new MasterSourceData(sc));
                        comboBoxSourceTitle.Items.Add(sc.ToString());
                    }
                }
            }
        }

        public CitationData ResultCitation
        {
            get { return _citationData; }
        }

        public bool IncludeInFootnote
        {
            get { return checkBox1.Checked; }
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            if (SelectedMasterSource == null)
            {
                // A stored 0 means the citation has no master source.
                _citationData.MasterSourceID = 0;
            }
            else
            {
                _citationData.MasterSourceID = SelectedMasterSource.ID;
            }

            Utils.InstrumentationTracer.TraceEvent(TraceEventType.Information,
                6, "WebSearch.MergeEditCitation", null);

            // Update CitationData values and status.
            _citationData.Info = 0;
            // Info was reset to zero first, so the result holds only these two bits; with only the
            // summary box checked, Info becomes ShowInSummary.
            _citationData.Info |= checkBox1.Checked ? CitationInfo.ShowInFootnote : 0;
            _citationData.Info |= checkBox2.Checked ? CitationInfo.ShowInSummary : 0;

            _citationData.CitationText = textBoxWithLabelInside1.Text;
            _citationData.Location = textBoxWithLabelInside2.Text;
            _citationData.Url = textBoxWebAddress.Text;

            // Set explicitly because the dialog is closed here, not by the button's own
            // DialogResult.
            DialogResult = DialogResult.OK;
            Close();
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // The designer sets this button's DialogResult to Cancel, so the caller sees Cancel
            // and _citationData keeps its original values.
            Close();
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            HelpUtility.ShowHelp(helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void comboBoxSourceTitle_SelectedIndexChanged(object sender, EventArgs e)
        {
            // SelectedIndex is -1 when nothing is selected, and a lookup in that state would fail.
            if (comboBoxSourceTitle.SelectedIndex > -1 && comboBoxSourceTitle.SelectedIndex < comboBoxSourceTitle.Items.Count)
            {
                SelectedMasterSource = _masterSources[comboBoxSourceTitle.SelectedItem.ToString()];
                if (SelectedMasterSource != null && SelectedMasterSource.RepositoryID.HasValue && _repositories.ContainsKey(SelectedMasterSource.RepositoryID.Value))
                {
                    SelectedRepository = _repositories[SelectedMasterSource.RepositoryID.Value];
                }
                else
                {
                    SelectedRepository = null;
                }
                UpdateRepositoryLabel(SelectedMasterSource);
            }
        }

        /// <summary>
        /// Shows the chosen source's repository name when its ID is in _repositories, and otherwise
        /// _repData's name or the "none" text. For example, a source whose repository ID is unknown
        /// shows the repository passed to the constructor.
        /// </summary>
        private void UpdateRepositoryLabel(MasterSourceData masterSource)
        {
            var name = _repData == null ? GlobalStrings.RepositoryNone : _repData.Name;
            if (masterSource != null && masterSource.RepositoryID != null)
            {
                lblRepository.Text = _repositories.ContainsKey(masterSource.RepositoryID.Value)
                    ? _repositories[masterSource.RepositoryID.Value].Name
                    : name;
            }
            else if (SelectedMasterSource != null && SelectedMasterSource.RepositoryID != null 
                && _repositories[SelectedMasterSource.RepositoryID.Value].Name != null)
            {
                lblRepository.Text = _repositories.ContainsKey(SelectedMasterSource.RepositoryID.Value)
                    ? _repositories[SelectedMasterSource.RepositoryID.Value].Name
                    : name;
            }
            else
            {
                // Reached when neither the given source nor SelectedMasterSource has a repository
                // ID.
                lblRepository.Text = GlobalStrings.RepositoryNone;
            }
        }

        private void UpdateRepositoryLabel(string name)
        {
            lblRepository.Text = name;
        }

        private void textBoxWithLabelInside2_TextChanged(object sender, EventArgs e)
        {
            EnableOkButton();
        }

        /// <summary>
        /// Activate the OK only when:
        /// 1) Either Citation text or Detail text are not empty;
        /// 2) The web address is empty or a valid URL
        /// </summary>
        private void EnableOkButton()
        {
            // By default --> we enable
            bool goodHttpLink = true;

            // Check the web address and enable only if empty or a valid Uri addy
            if (0 < textBoxWebAddress.Text.Length)
            {
                Uri tempUri;
               goodHttpLink = Utils.IsValidUrl(textBoxWebAddress.Text, out tempUri);
            }

            // Requires either the citation text or the detail to be non-empty, plus a URL that is
            // empty or valid; with both texts empty, OK stays disabled whatever the URL.
            buttonOK.Enabled = !(string.IsNullOrEmpty(textBoxWithLabelInside1.Text) && string.IsNullOrEmpty(textBoxWithLabelInside2.Text))
                          && goodHttpLink;
        }

        /// <summary>
        /// Updated on every combo change, and null when the source has no repository or its ID is
        /// unknown.
        /// </summary>
        public RepositoryData SelectedRepository { set; get; }

        private void textBoxWebAddress_TextChanged(object sender, EventArgs e)
        {
            // Passes false because rewriting the text while the user types would replace what they
            // are typing.
            EnableGotoButton(false);
            EnableOkButton();
        }

        private void textBoxWebAddress_Leave(object sender, EventArgs e)
        {
            // Passes true so the URL is normalised once focus leaves the box; the resulting
            // TextChanged calls this method with false, so no loop occurs.
            EnableGotoButton(true);
            EnableOkButton();
        }

        private void buttonGotoWebAddress_Click(object sender, EventArgs e)
        {
            Utils.OpenUrlInBrowser(textBoxWebAddress.Text);
        }

        private void EnableGotoButton(bool updateWebAddress)
        {
            Uri tempUri;
            var result = Utils.IsValidUrl(textBoxWebAddress.Text, out tempUri);
            // This will fix the web text to reflect absolute URI (http https prefix added to the string).
            if (updateWebAddress == true && result == true && !textBoxWebAddress.Text.Equals(tempUri.AbsoluteUri, StringComparison.InvariantCultureIgnoreCase))
            {
                textBoxWebAddress.Text = tempUri.AbsoluteUri;
            }
            // The browse button is enabled only while the current text is a valid URL.
            buttonGotoWebAddress.Enabled = result;
        }
    }
}
