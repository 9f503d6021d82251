/*
 * Collects a favourite site's name and address and hands it back through GetFavorite once the
 * dialog closes with OK. The OK button is enabled only while both boxes hold text. The
 * use-current-site button copies in the site given through CurrentSite, and it is enabled only
 * when that site has a name or an address. CheckInputs reads _currentSite on every text change and
 * when the form is shown, so set CurrentSite before calling SetURL or SetName, or before showing
 * the dialog.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using FTM.Shared;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public class NewEditFavorite : Form
    {
        /// <summary>
        /// Site offered by the use-current-site button; only read, never changed, by this form.
        /// </summary>
        private FavoriteSite _currentSite;
        private IContainer components;
        private Label labelURL;
        private Label labelName;
        private TextBox textBoxURL;
        private TextBox textBoxName;
        private Button buttonOK;
        private Button buttonCancel;
        private Button buttonHelp;
        private HelpProvider helpProvider;
        private Button buttonUseCurrentSite;

        public NewEditFavorite()
        {
            InitializeComponent();
            // Runs after InitializeComponent because helpProvider exists only from then on.
            helpProvider.HelpNamespace = Utils.GetHelpFilePath();
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // The base handling runs first, then F1 opens help whichever control has focus, and
            // returning true marks the key as handled.
            bool b = base.ProcessCmdKey(ref msg, keyData);
            if (keyData == Keys.F1)
            {
                this.buttonHelp_Click(null, null);
                return true;
            }
            return b;
        }

        #region common
        public void ToggleEditMode(bool EditMode)
        {
            if (EditMode)
            {
                Text = GlobalStrings.EditSearchFavorite;
                // Only edit mode replaces the help keyword; new mode keeps the one loaded from
                // resources.
                helpProvider.SetHelpKeyword(this, @"z_CS_Help\edit_favorite.htm");
            }
            else
            {
                Text = GlobalStrings.NewSearchFavorite;
            }
        }

        public FavoriteSite GetFavorite()
        {
            // Builds from the current text without validating it; read it after the dialog returns
            // OK.
            return new FavoriteSite(this.textBoxName.Text, this.textBoxURL.Text);
        }

        public FavoriteSite CurrentSite { set { _currentSite = value; } }
        public void SetURL(string URL)
        {
            this.textBoxURL.Text = URL;
        }
        public void SetName(string name)
        {
            this.textBoxName.Text = name;
        }
        #endregion

        #region events
        private void buttonOK_Click(object sender, EventArgs e)
        {
            //if the url is invalid show a message and exit
            if (textBoxURL.Text.Equals("http://", StringComparison.OrdinalIgnoreCase) ||
                !Utils.IsValidUrlFromUser(textBoxURL.Text))
            {
                MessageBox.Show(string.Format(Properties.Resources.IsNotAValidURL, textBoxURL.Text),
                                Properties.Resources.InvalidURL);
                return;
            }

            if (textBoxName.Text != "" && textBoxURL.Text != "")
            {
                // Setting DialogResult on a modal form closes it.
                DialogResult = DialogResult.OK;
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
        }

        private void textBoxURL_TextChanged(object sender, EventArgs e)
        {
            CheckInputs();
        }

        private void textBoxName_TextChanged(object sender, EventArgs e)
        {
            CheckInputs();
        }
        private void CheckInputs()
        {
            if (textBoxName.Text != "" && textBoxURL.Text != "")
            {
                buttonOK.Enabled = true;
            }
            else
            {
                buttonOK.Enabled = false;
            }
            // Enabled when either field is non-empty, for example Name "" and URL "a.org" gives
            // true; only both empty disables it.
            this.buttonUseCurrentSite.Enabled = !(string.IsNullOrEmpty(_currentSite.Name) &&
                                                 string.IsNullOrEmpty(_currentSite.URL));
        }

        private void textBoxName_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Both text boxes share this handler, so Enter in either one runs the same OK
            // validation, but only while OK is enabled.
            if (buttonOK.Enabled && e.KeyChar == '\r')
            {
                buttonOK_Click(sender, new EventArgs());
            }
        }

        private void buttonHelp_Click(object sender, EventArgs e)
        {
            HelpUtility.ShowHelp(helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), helpProvider.GetHelpKeyword(this));
        }

        private void buttonUseCurrentSite_Click(object sender, EventArgs e)
        {
            SetURL(_currentSite.URL);
            if (string.IsNullOrWhiteSpace(_currentSite.Name))
            {
                if (!string.IsNullOrWhiteSpace(_currentSite.URL))
                {
                    string siteName = GetSiteName(_currentSite.URL);
                    SetName(siteName);
                }
            }
            else
                SetName(_currentSite.Name);
        }

        /// <summary>
        /// find the site name 
        /// for example for "http://www.familysearch.org/Eng/Search/frameset_search.asp?PAGE=share.asp&ACTION=LOGIN&uiLanguage=en&from=http%3a%2f%2fwww.familysearch.org...."
        ///  the site name will be www.familysearch.org
        /// </summary>
        /// <param name="url"></param>
        /// <returns>Url without scheme (HTTP: ,FTP:) and rest after slash</returns>
        public static string GetSiteName(string url)
        {
            string retStr = "";

            string strToken = "://";
            int iIndex = url.IndexOf(strToken);
            if (iIndex > 0)
            {
                // found so time to cut down and look starting from rest
                string newSubStr = url.Substring(iIndex + strToken.Length);
                if (newSubStr.Length > 0)
                {
                    retStr = GetSiteNameBeforeSlash(newSubStr);
                }
            }
            else
            {
                // string without scheme
                retStr = GetSiteNameBeforeSlash(url);
            }
            return retStr;
        }

        public static string GetSiteNameBeforeSlash(string subStr)
        {
            string retStr;
            int iIndex = subStr.IndexOf('/');
            // Only a slash after the first character cuts the string, so "/a/b" comes back
            // unchanged, and "a.org?q=1" keeps its query because it has no slash.
            if (iIndex > 0)
            {
                retStr = subStr.Substring(0, iIndex);
            }
            else
            {
                retStr = subStr;
            }
            return retStr;
        }

        private void NewEditFavorite_Shown(object sender, EventArgs e)
        {
            // Sets the starting button states even when no text changed after the form was built.
            CheckInputs();
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout, text and per-control help settings come from the form's resources; OK is the
        /// AcceptButton and Cancel the CancelButton, so Enter and Esc reach them too.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NewEditFavorite));
            this.labelURL = new Label();
            this.labelName = new Label();
            this.textBoxURL = new TextBox();
            this.textBoxName = new TextBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.buttonHelp = new Button();
            this.helpProvider = new HelpProvider();
            this.buttonUseCurrentSite = new Button();
            this.SuspendLayout();
            // 
            // labelURL
            // 
            resources.ApplyResources(this.labelURL, "labelURL");
            this.helpProvider.SetHelpKeyword(this.labelURL, resources.GetString("labelURL.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelURL, (HelpNavigator)resources.GetObject("labelURL.HelpNavigator"));
            this.helpProvider.SetHelpString(this.labelURL, resources.GetString("labelURL.HelpString"));
            this.labelURL.Name = "labelURL";
            this.helpProvider.SetShowHelp(this.labelURL, (bool)resources.GetObject("labelURL.ShowHelp"));
            // 
            // labelName
            // 
            resources.ApplyResources(this.labelName, "labelName");
            this.helpProvider.SetHelpKeyword(this.labelName, resources.GetString("labelName.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelName, (HelpNavigator)resources.GetObject("labelName.HelpNavigator"));
            this.helpProvider.SetHelpString(this.labelName, resources.GetString("labelName.HelpString"));
            this.labelName.Name = "labelName";
            this.helpProvider.SetShowHelp(this.labelName, (bool)resources.GetObject("labelName.ShowHelp"));
            // 
            // textBoxURL
            // 
            resources.ApplyResources(this.textBoxURL, "textBoxURL");
            this.helpProvider.SetHelpKeyword(this.textBoxURL, resources.GetString("textBoxURL.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.textBoxURL, (HelpNavigator)resources.GetObject("textBoxURL.HelpNavigator"));
            this.helpProvider.SetHelpString(this.textBoxURL, resources.GetString("textBoxURL.HelpString"));
            this.textBoxURL.Name = "textBoxURL";
            this.helpProvider.SetShowHelp(this.textBoxURL, (bool)resources.GetObject("textBoxURL.ShowHelp"));
            this.textBoxURL.TextChanged += new EventHandler(this.textBoxURL_TextChanged);
            this.textBoxURL.KeyPress += new KeyPressEventHandler(this.textBoxName_KeyPress);
            // 
            // textBoxName
            // 
            resources.ApplyResources(this.textBoxName, "textBoxName");
            this.helpProvider.SetHelpKeyword(this.textBoxName, resources.GetString("textBoxName.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.textBoxName, (HelpNavigator)resources.GetObject("textBoxName.HelpNavigator"));
            this.helpProvider.SetHelpString(this.textBoxName, resources.GetString("textBoxName.HelpString"));
            this.textBoxName.Name = "textBoxName";
            this.helpProvider.SetShowHelp(this.textBoxName, (bool)resources.GetObject("textBoxName.ShowHelp"));
            this.textBoxName.TextChanged += new EventHandler(this.textBoxName_TextChanged);
            this.textBoxName.KeyPress += new KeyPressEventHandler(this.textBoxName_KeyPress);
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.helpProvider.SetHelpKeyword(this.buttonOK, resources.GetString("buttonOK.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonOK, (HelpNavigator)resources.GetObject("buttonOK.HelpNavigator"));
            this.helpProvider.SetHelpString(this.buttonOK, resources.GetString("buttonOK.HelpString"));
            this.buttonOK.Name = "buttonOK";
            this.helpProvider.SetShowHelp(this.buttonOK, (bool)resources.GetObject("buttonOK.ShowHelp"));
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new EventHandler(this.buttonOK_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.helpProvider.SetHelpKeyword(this.buttonCancel, resources.GetString("buttonCancel.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonCancel, (HelpNavigator)resources.GetObject("buttonCancel.HelpNavigator"));
            this.helpProvider.SetHelpString(this.buttonCancel, resources.GetString("buttonCancel.HelpString"));
            this.buttonCancel.Name = "buttonCancel";
            this.helpProvider.SetShowHelp(this.buttonCancel, (bool)resources.GetObject("buttonCancel.ShowHelp"));
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.helpProvider.SetHelpKeyword(this.buttonHelp, resources.GetString("buttonHelp.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonHelp, (HelpNavigator)resources.GetObject("buttonHelp.HelpNavigator"));
            this.helpProvider.SetHelpString(this.buttonHelp, resources.GetString("buttonHelp.HelpString"));
            this.buttonHelp.Name = "buttonHelp";
            this.helpProvider.SetShowHelp(this.buttonHelp, (bool)resources.GetObject("buttonHelp.ShowHelp"));
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new EventHandler(this.buttonHelp_Click);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // buttonUseCurrentSite
            // 
            resources.ApplyResources(this.buttonUseCurrentSite, "buttonUseCurrentSite");
            this.helpProvider.SetHelpKeyword(this.buttonUseCurrentSite, resources.GetString("buttonUseCurrentSite.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonUseCurrentSite, (HelpNavigator)resources.GetObject("buttonUseCurrentSite.HelpNavigator"));
            this.helpProvider.SetHelpString(this.buttonUseCurrentSite, resources.GetString("buttonUseCurrentSite.HelpString"));
            this.buttonUseCurrentSite.Name = "buttonUseCurrentSite";
            this.helpProvider.SetShowHelp(this.buttonUseCurrentSite, (bool)resources.GetObject("buttonUseCurrentSite.ShowHelp"));
            this.buttonUseCurrentSite.UseVisualStyleBackColor = true;
            this.buttonUseCurrentSite.Click += new EventHandler(this.buttonUseCurrentSite_Click);
            // 
            // NewEditFavorite
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.buttonUseCurrentSite);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.textBoxName);
            this.Controls.Add(this.textBoxURL);
            this.Controls.Add(this.labelName);
            this.Controls.Add(this.labelURL);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NewEditFavorite";
            this.helpProvider.SetShowHelp(this, (bool)resources.GetObject("$this.ShowHelp"));
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = SizeGripStyle.Hide;
            this.Shown += new EventHandler(this.NewEditFavorite_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
