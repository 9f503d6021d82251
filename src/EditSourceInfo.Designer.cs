namespace FTM.Research
{
    partial class EditSourceInfo
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EditSourceInfo));
            this.buttonHelp = new System.Windows.Forms.Button();
            this.buttonCancel = new System.Windows.Forms.Button();
            this.labelRepositoryTitle = new System.Windows.Forms.Label();
            this.labelRepository = new System.Windows.Forms.Label();
            this.buttonEditMasterSource = new System.Windows.Forms.Button();
            this.buttonNewMasterSource = new System.Windows.Forms.Button();
            this.checkBoxIncludeInFootnote = new System.Windows.Forms.CheckBox();
            this.labelCitationText = new System.Windows.Forms.Label();
            this.labelPage = new System.Windows.Forms.Label();
            this.labelMaster = new System.Windows.Forms.Label();
            this.textBoxCitationText = new FTM.Shared.Controls.HintTextBox(this.components);
            this.textBoxCitationDetail = new FTM.Shared.Controls.HintTextBox(this.components);
            this.buttonOK = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.textBoxWithLabelInside1 = new FTM.Shared.Controls.HintTextBox(this.components);
            this.textBoxWithLabelInside2 = new FTM.Shared.Controls.HintTextBox(this.components);
            this.helpProvider = new System.Windows.Forms.HelpProvider();
            this.groupBoxIncludeInRef = new System.Windows.Forms.GroupBox();
            this.checkBox2 = new System.Windows.Forms.CheckBox();
            this.checkBox1 = new System.Windows.Forms.CheckBox();
            this.labelWebAddress = new System.Windows.Forms.Label();
            this.buttonGotoWebAddress = new System.Windows.Forms.Button();
            this.textBoxWebAddress = new System.Windows.Forms.TextBox();
            this.lblRepository = new System.Windows.Forms.Label();
            this.comboBoxSourceTitle = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCitationText)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCitationDetail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxWithLabelInside1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxWithLabelInside2)).BeginInit();
            this.groupBoxIncludeInRef.SuspendLayout();
            this.SuspendLayout();
            // 
            // buttonHelp
            // 
            resources.ApplyResources(this.buttonHelp, "buttonHelp");
            this.helpProvider.SetHelpKeyword(this.buttonHelp, resources.GetString("buttonHelp.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonHelp, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonHelp.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.buttonHelp, resources.GetString("buttonHelp.HelpString"));
            this.buttonHelp.Name = "buttonHelp";
            this.helpProvider.SetShowHelp(this.buttonHelp, ((bool)(resources.GetObject("buttonHelp.ShowHelp"))));
            this.buttonHelp.UseVisualStyleBackColor = true;
            this.buttonHelp.Click += new System.EventHandler(this.buttonHelp_Click);
            // 
            // buttonCancel
            // 
            resources.ApplyResources(this.buttonCancel, "buttonCancel");
            this.buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.helpProvider.SetHelpKeyword(this.buttonCancel, resources.GetString("buttonCancel.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonCancel, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonCancel.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.buttonCancel, resources.GetString("buttonCancel.HelpString"));
            this.buttonCancel.Name = "buttonCancel";
            this.helpProvider.SetShowHelp(this.buttonCancel, ((bool)(resources.GetObject("buttonCancel.ShowHelp"))));
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
            // 
            // labelRepositoryTitle
            // 
            resources.ApplyResources(this.labelRepositoryTitle, "labelRepositoryTitle");
            this.helpProvider.SetHelpKeyword(this.labelRepositoryTitle, resources.GetString("labelRepositoryTitle.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelRepositoryTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelRepositoryTitle.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.labelRepositoryTitle, resources.GetString("labelRepositoryTitle.HelpString"));
            this.labelRepositoryTitle.Name = "labelRepositoryTitle";
            this.helpProvider.SetShowHelp(this.labelRepositoryTitle, ((bool)(resources.GetObject("labelRepositoryTitle.ShowHelp"))));
            // 
            // labelRepository
            // 
            resources.ApplyResources(this.labelRepository, "labelRepository");
            this.labelRepository.ForeColor = System.Drawing.Color.DimGray;
            this.helpProvider.SetHelpKeyword(this.labelRepository, resources.GetString("labelRepository.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelRepository, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelRepository.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.labelRepository, resources.GetString("labelRepository.HelpString"));
            this.labelRepository.Name = "labelRepository";
            this.helpProvider.SetShowHelp(this.labelRepository, ((bool)(resources.GetObject("labelRepository.ShowHelp"))));
            // 
            // buttonEditMasterSource
            // 
            resources.ApplyResources(this.buttonEditMasterSource, "buttonEditMasterSource");
            this.helpProvider.SetHelpKeyword(this.buttonEditMasterSource, resources.GetString("buttonEditMasterSource.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonEditMasterSource, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonEditMasterSource.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.buttonEditMasterSource, resources.GetString("buttonEditMasterSource.HelpString"));
            this.buttonEditMasterSource.Name = "buttonEditMasterSource";
            this.helpProvider.SetShowHelp(this.buttonEditMasterSource, ((bool)(resources.GetObject("buttonEditMasterSource.ShowHelp"))));
            this.buttonEditMasterSource.UseVisualStyleBackColor = true;
            // 
            // buttonNewMasterSource
            // 
            resources.ApplyResources(this.buttonNewMasterSource, "buttonNewMasterSource");
            this.helpProvider.SetHelpKeyword(this.buttonNewMasterSource, resources.GetString("buttonNewMasterSource.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonNewMasterSource, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonNewMasterSource.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.buttonNewMasterSource, resources.GetString("buttonNewMasterSource.HelpString"));
            this.buttonNewMasterSource.Name = "buttonNewMasterSource";
            this.helpProvider.SetShowHelp(this.buttonNewMasterSource, ((bool)(resources.GetObject("buttonNewMasterSource.ShowHelp"))));
            this.buttonNewMasterSource.UseVisualStyleBackColor = true;
            // 
            // checkBoxIncludeInFootnote
            // 
            resources.ApplyResources(this.checkBoxIncludeInFootnote, "checkBoxIncludeInFootnote");
            this.checkBoxIncludeInFootnote.Checked = true;
            this.checkBoxIncludeInFootnote.CheckState = System.Windows.Forms.CheckState.Checked;
            this.helpProvider.SetHelpKeyword(this.checkBoxIncludeInFootnote, resources.GetString("checkBoxIncludeInFootnote.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.checkBoxIncludeInFootnote, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("checkBoxIncludeInFootnote.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.checkBoxIncludeInFootnote, resources.GetString("checkBoxIncludeInFootnote.HelpString"));
            this.checkBoxIncludeInFootnote.Name = "checkBoxIncludeInFootnote";
            this.helpProvider.SetShowHelp(this.checkBoxIncludeInFootnote, ((bool)(resources.GetObject("checkBoxIncludeInFootnote.ShowHelp"))));
            this.checkBoxIncludeInFootnote.UseVisualStyleBackColor = true;
            // 
            // labelCitationText
            // 
            resources.ApplyResources(this.labelCitationText, "labelCitationText");
            this.helpProvider.SetHelpKeyword(this.labelCitationText, resources.GetString("labelCitationText.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelCitationText, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelCitationText.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.labelCitationText, resources.GetString("labelCitationText.HelpString"));
            this.labelCitationText.Name = "labelCitationText";
            this.helpProvider.SetShowHelp(this.labelCitationText, ((bool)(resources.GetObject("labelCitationText.ShowHelp"))));
            // 
            // labelPage
            // 
            resources.ApplyResources(this.labelPage, "labelPage");
            this.helpProvider.SetHelpKeyword(this.labelPage, resources.GetString("labelPage.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelPage, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelPage.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.labelPage, resources.GetString("labelPage.HelpString"));
            this.labelPage.Name = "labelPage";
            this.helpProvider.SetShowHelp(this.labelPage, ((bool)(resources.GetObject("labelPage.ShowHelp"))));
            // 
            // labelMaster
            // 
            resources.ApplyResources(this.labelMaster, "labelMaster");
            this.helpProvider.SetHelpKeyword(this.labelMaster, resources.GetString("labelMaster.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelMaster, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelMaster.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.labelMaster, resources.GetString("labelMaster.HelpString"));
            this.labelMaster.Name = "labelMaster";
            this.helpProvider.SetShowHelp(this.labelMaster, ((bool)(resources.GetObject("labelMaster.ShowHelp"))));
            // 
            // textBoxCitationText
            // 
            this.textBoxCitationText.AcceptsReturn = true;
            resources.ApplyResources(this.textBoxCitationText, "textBoxCitationText");
            this.textBoxCitationText.FastFillLetterMinimum = 4;
            this.textBoxCitationText.FastFillMode = default(FTM.Shared.Controls.FastFillMode);
            this.textBoxCitationText.ForeColor = System.Drawing.SystemColors.GrayText;
            this.helpProvider.SetHelpKeyword(this.textBoxCitationText, resources.GetString("textBoxCitationText.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.textBoxCitationText, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("textBoxCitationText.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.textBoxCitationText, resources.GetString("textBoxCitationText.HelpString"));
            this.textBoxCitationText.HintColor = System.Drawing.SystemColors.GrayText;
            this.textBoxCitationText.HintText = "Enter pertinent text from the source";
            this.textBoxCitationText.LeaveOnEnter = false;
            this.textBoxCitationText.Name = "textBoxCitationText";
            this.textBoxCitationText.PopupEnabled = true;
            this.textBoxCitationText.ResetTextOnEscape = true;
            this.helpProvider.SetShowHelp(this.textBoxCitationText, ((bool)(resources.GetObject("textBoxCitationText.ShowHelp"))));
            // 
            // textBoxCitationDetail
            // 
            this.textBoxCitationDetail.AcceptsReturn = true;
            resources.ApplyResources(this.textBoxCitationDetail, "textBoxCitationDetail");
            this.textBoxCitationDetail.FastFillLetterMinimum = 4;
            this.textBoxCitationDetail.FastFillMode = default(FTM.Shared.Controls.FastFillMode);
            this.textBoxCitationDetail.ForeColor = System.Drawing.SystemColors.GrayText;
            this.helpProvider.SetHelpKeyword(this.textBoxCitationDetail, resources.GetString("textBoxCitationDetail.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.textBoxCitationDetail, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("textBoxCitationDetail.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.textBoxCitationDetail, resources.GetString("textBoxCitationDetail.HelpString"));
            this.textBoxCitationDetail.HintColor = System.Drawing.SystemColors.GrayText;
            this.textBoxCitationDetail.HintText = "Enter the title, page #, file #, volume, Internet address, etc.";
            this.textBoxCitationDetail.LeaveOnEnter = false;
            this.textBoxCitationDetail.Name = "textBoxCitationDetail";
            this.textBoxCitationDetail.PopupEnabled = true;
            this.textBoxCitationDetail.ResetTextOnEscape = true;
            this.helpProvider.SetShowHelp(this.textBoxCitationDetail, ((bool)(resources.GetObject("textBoxCitationDetail.ShowHelp"))));
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.helpProvider.SetHelpKeyword(this.buttonOK, resources.GetString("buttonOK.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonOK, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonOK.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.buttonOK, resources.GetString("buttonOK.HelpString"));
            this.buttonOK.Name = "buttonOK";
            this.helpProvider.SetShowHelp(this.buttonOK, ((bool)(resources.GetObject("buttonOK.ShowHelp"))));
            this.buttonOK.UseVisualStyleBackColor = true;
            this.buttonOK.Click += new System.EventHandler(this.buttonOK_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.helpProvider.SetHelpKeyword(this.label1, resources.GetString("label1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label1, resources.GetString("label1.HelpString"));
            this.label1.Name = "label1";
            this.helpProvider.SetShowHelp(this.label1, ((bool)(resources.GetObject("label1.ShowHelp"))));
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.helpProvider.SetHelpKeyword(this.label2, resources.GetString("label2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label2, resources.GetString("label2.HelpString"));
            this.label2.Name = "label2";
            this.helpProvider.SetShowHelp(this.label2, ((bool)(resources.GetObject("label2.ShowHelp"))));
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.helpProvider.SetHelpKeyword(this.label3, resources.GetString("label3.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label3, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label3.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label3, resources.GetString("label3.HelpString"));
            this.label3.Name = "label3";
            this.helpProvider.SetShowHelp(this.label3, ((bool)(resources.GetObject("label3.ShowHelp"))));
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.helpProvider.SetHelpKeyword(this.label4, resources.GetString("label4.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.label4, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("label4.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.label4, resources.GetString("label4.HelpString"));
            this.label4.Name = "label4";
            this.helpProvider.SetShowHelp(this.label4, ((bool)(resources.GetObject("label4.ShowHelp"))));
            // 
            // textBoxWithLabelInside1
            // 
            this.textBoxWithLabelInside1.AcceptsReturn = true;
            resources.ApplyResources(this.textBoxWithLabelInside1, "textBoxWithLabelInside1");
            this.textBoxWithLabelInside1.FastFillLetterMinimum = 4;
            this.textBoxWithLabelInside1.FastFillMode = default(FTM.Shared.Controls.FastFillMode);
            this.textBoxWithLabelInside1.ForeColor = System.Drawing.SystemColors.GrayText;
            this.helpProvider.SetHelpKeyword(this.textBoxWithLabelInside1, resources.GetString("textBoxWithLabelInside1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.textBoxWithLabelInside1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("textBoxWithLabelInside1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.textBoxWithLabelInside1, resources.GetString("textBoxWithLabelInside1.HelpString"));
            this.textBoxWithLabelInside1.HintColor = System.Drawing.SystemColors.GrayText;
            this.textBoxWithLabelInside1.HintText = "Enter pertinent text from the source";
            this.textBoxWithLabelInside1.LeaveOnEnter = false;
            this.textBoxWithLabelInside1.Name = "textBoxWithLabelInside1";
            this.textBoxWithLabelInside1.PopupEnabled = true;
            this.textBoxWithLabelInside1.ResetTextOnEscape = true;
            this.helpProvider.SetShowHelp(this.textBoxWithLabelInside1, ((bool)(resources.GetObject("textBoxWithLabelInside1.ShowHelp"))));
            this.textBoxWithLabelInside1.TextChanged += new System.EventHandler(this.textBoxWithLabelInside2_TextChanged);
            // 
            // textBoxWithLabelInside2
            // 
            this.textBoxWithLabelInside2.AcceptsReturn = true;
            resources.ApplyResources(this.textBoxWithLabelInside2, "textBoxWithLabelInside2");
            this.textBoxWithLabelInside2.FastFillLetterMinimum = 4;
            this.textBoxWithLabelInside2.FastFillMode = default(FTM.Shared.Controls.FastFillMode);
            this.textBoxWithLabelInside2.ForeColor = System.Drawing.SystemColors.GrayText;
            this.helpProvider.SetHelpKeyword(this.textBoxWithLabelInside2, resources.GetString("textBoxWithLabelInside2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.textBoxWithLabelInside2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("textBoxWithLabelInside2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.textBoxWithLabelInside2, resources.GetString("textBoxWithLabelInside2.HelpString"));
            this.textBoxWithLabelInside2.HintColor = System.Drawing.SystemColors.GrayText;
            this.textBoxWithLabelInside2.HintText = "Enter the title, page #, file #, volume, Internet address, etc.";
            this.textBoxWithLabelInside2.LeaveOnEnter = false;
            this.textBoxWithLabelInside2.Name = "textBoxWithLabelInside2";
            this.textBoxWithLabelInside2.PopupEnabled = true;
            this.textBoxWithLabelInside2.ResetTextOnEscape = true;
            this.helpProvider.SetShowHelp(this.textBoxWithLabelInside2, ((bool)(resources.GetObject("textBoxWithLabelInside2.ShowHelp"))));
            this.textBoxWithLabelInside2.TextChanged += new System.EventHandler(this.textBoxWithLabelInside2_TextChanged);
            // 
            // helpProvider
            // 
            resources.ApplyResources(this.helpProvider, "helpProvider");
            // 
            // groupBoxIncludeInRef
            // 
            resources.ApplyResources(this.groupBoxIncludeInRef, "groupBoxIncludeInRef");
            this.groupBoxIncludeInRef.Controls.Add(this.checkBox2);
            this.groupBoxIncludeInRef.Controls.Add(this.checkBox1);
            this.helpProvider.SetHelpKeyword(this.groupBoxIncludeInRef, resources.GetString("groupBoxIncludeInRef.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.groupBoxIncludeInRef, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("groupBoxIncludeInRef.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.groupBoxIncludeInRef, resources.GetString("groupBoxIncludeInRef.HelpString"));
            this.groupBoxIncludeInRef.Name = "groupBoxIncludeInRef";
            this.helpProvider.SetShowHelp(this.groupBoxIncludeInRef, ((bool)(resources.GetObject("groupBoxIncludeInRef.ShowHelp"))));
            this.groupBoxIncludeInRef.TabStop = false;
            // 
            // checkBox2
            // 
            resources.ApplyResources(this.checkBox2, "checkBox2");
            this.checkBox2.Checked = true;
            this.checkBox2.CheckState = System.Windows.Forms.CheckState.Checked;
            this.helpProvider.SetHelpKeyword(this.checkBox2, resources.GetString("checkBox2.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.checkBox2, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("checkBox2.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.checkBox2, resources.GetString("checkBox2.HelpString"));
            this.checkBox2.Name = "checkBox2";
            this.helpProvider.SetShowHelp(this.checkBox2, ((bool)(resources.GetObject("checkBox2.ShowHelp"))));
            this.checkBox2.UseVisualStyleBackColor = true;
            // 
            // checkBox1
            // 
            resources.ApplyResources(this.checkBox1, "checkBox1");
            this.checkBox1.Checked = true;
            this.checkBox1.CheckState = System.Windows.Forms.CheckState.Checked;
            this.helpProvider.SetHelpKeyword(this.checkBox1, resources.GetString("checkBox1.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.checkBox1, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("checkBox1.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.checkBox1, resources.GetString("checkBox1.HelpString"));
            this.checkBox1.Name = "checkBox1";
            this.helpProvider.SetShowHelp(this.checkBox1, ((bool)(resources.GetObject("checkBox1.ShowHelp"))));
            this.checkBox1.UseVisualStyleBackColor = true;
            // 
            // labelWebAddress
            // 
            resources.ApplyResources(this.labelWebAddress, "labelWebAddress");
            this.helpProvider.SetHelpKeyword(this.labelWebAddress, resources.GetString("labelWebAddress.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.labelWebAddress, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("labelWebAddress.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.labelWebAddress, resources.GetString("labelWebAddress.HelpString"));
            this.labelWebAddress.Name = "labelWebAddress";
            this.helpProvider.SetShowHelp(this.labelWebAddress, ((bool)(resources.GetObject("labelWebAddress.ShowHelp"))));
            // 
            // buttonGotoWebAddress
            // 
            resources.ApplyResources(this.buttonGotoWebAddress, "buttonGotoWebAddress");
            this.helpProvider.SetHelpKeyword(this.buttonGotoWebAddress, resources.GetString("buttonGotoWebAddress.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.buttonGotoWebAddress, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("buttonGotoWebAddress.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.buttonGotoWebAddress, resources.GetString("buttonGotoWebAddress.HelpString"));
            this.buttonGotoWebAddress.Name = "buttonGotoWebAddress";
            this.helpProvider.SetShowHelp(this.buttonGotoWebAddress, ((bool)(resources.GetObject("buttonGotoWebAddress.ShowHelp"))));
            this.buttonGotoWebAddress.UseVisualStyleBackColor = true;
            this.buttonGotoWebAddress.Click += new System.EventHandler(this.buttonGotoWebAddress_Click);
            // 
            // textBoxWebAddress
            // 
            resources.ApplyResources(this.textBoxWebAddress, "textBoxWebAddress");
            this.helpProvider.SetHelpKeyword(this.textBoxWebAddress, resources.GetString("textBoxWebAddress.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.textBoxWebAddress, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("textBoxWebAddress.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.textBoxWebAddress, resources.GetString("textBoxWebAddress.HelpString"));
            this.textBoxWebAddress.Name = "textBoxWebAddress";
            this.helpProvider.SetShowHelp(this.textBoxWebAddress, ((bool)(resources.GetObject("textBoxWebAddress.ShowHelp"))));
            this.textBoxWebAddress.TextChanged += new System.EventHandler(this.textBoxWebAddress_TextChanged);
            this.textBoxWebAddress.Leave += new System.EventHandler(this.textBoxWebAddress_Leave);
            // 
            // lblRepository
            // 
            resources.ApplyResources(this.lblRepository, "lblRepository");
            this.lblRepository.AutoEllipsis = true;
            this.lblRepository.ForeColor = System.Drawing.SystemColors.ControlText;
            this.helpProvider.SetHelpKeyword(this.lblRepository, resources.GetString("lblRepository.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.lblRepository, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("lblRepository.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.lblRepository, resources.GetString("lblRepository.HelpString"));
            this.lblRepository.Name = "lblRepository";
            this.helpProvider.SetShowHelp(this.lblRepository, ((bool)(resources.GetObject("lblRepository.ShowHelp"))));
            // 
            // comboBoxSourceTitle
            // 
            resources.ApplyResources(this.comboBoxSourceTitle, "comboBoxSourceTitle");
            this.comboBoxSourceTitle.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxSourceTitle.FormattingEnabled = true;
            this.helpProvider.SetHelpKeyword(this.comboBoxSourceTitle, resources.GetString("comboBoxSourceTitle.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this.comboBoxSourceTitle, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("comboBoxSourceTitle.HelpNavigator"))));
            this.helpProvider.SetHelpString(this.comboBoxSourceTitle, resources.GetString("comboBoxSourceTitle.HelpString"));
            this.comboBoxSourceTitle.Name = "comboBoxSourceTitle";
            this.helpProvider.SetShowHelp(this.comboBoxSourceTitle, ((bool)(resources.GetObject("comboBoxSourceTitle.ShowHelp"))));
            this.comboBoxSourceTitle.SelectedIndexChanged += new System.EventHandler(this.comboBoxSourceTitle_SelectedIndexChanged);
            // 
            // EditSourceInfo
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.buttonCancel;
            this.Controls.Add(this.labelWebAddress);
            this.Controls.Add(this.buttonGotoWebAddress);
            this.Controls.Add(this.textBoxWebAddress);
            this.Controls.Add(this.groupBoxIncludeInRef);
            this.Controls.Add(this.comboBoxSourceTitle);
            this.Controls.Add(this.lblRepository);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.textBoxWithLabelInside1);
            this.Controls.Add(this.textBoxWithLabelInside2);
            this.Controls.Add(this.buttonHelp);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.buttonOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
            this.helpProvider.SetHelpNavigator(this, ((System.Windows.Forms.HelpNavigator)(resources.GetObject("$this.HelpNavigator"))));
            this.helpProvider.SetHelpString(this, resources.GetString("$this.HelpString"));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EditSourceInfo";
            this.helpProvider.SetShowHelp(this, ((bool)(resources.GetObject("$this.ShowHelp"))));
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCitationText)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxCitationDetail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxWithLabelInside1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.textBoxWithLabelInside2)).EndInit();
            this.groupBoxIncludeInRef.ResumeLayout(false);
            this.groupBoxIncludeInRef.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button buttonHelp;
        private System.Windows.Forms.Button buttonCancel;
        private System.Windows.Forms.Label labelRepositoryTitle;
        private System.Windows.Forms.Label labelRepository;
        private System.Windows.Forms.Button buttonEditMasterSource;
        private System.Windows.Forms.Button buttonNewMasterSource;
        private System.Windows.Forms.CheckBox checkBoxIncludeInFootnote;
        private System.Windows.Forms.Label labelCitationText;
        private System.Windows.Forms.Label labelPage;
        private System.Windows.Forms.Label labelMaster;
        private FTM.Shared.Controls.HintTextBox textBoxCitationText;
        private FTM.Shared.Controls.HintTextBox textBoxCitationDetail;
        private System.Windows.Forms.Button buttonOK;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private FTM.Shared.Controls.HintTextBox textBoxWithLabelInside1;
        private FTM.Shared.Controls.HintTextBox textBoxWithLabelInside2;
        private System.Windows.Forms.HelpProvider helpProvider;
        private System.Windows.Forms.Label lblRepository;
        private System.Windows.Forms.ComboBox comboBoxSourceTitle;
        private System.Windows.Forms.GroupBox groupBoxIncludeInRef;
        private System.Windows.Forms.CheckBox checkBox2;
        private System.Windows.Forms.CheckBox checkBox1;
        private System.Windows.Forms.Label labelWebAddress;
        private System.Windows.Forms.Button buttonGotoWebAddress;
        private System.Windows.Forms.TextBox textBoxWebAddress;
    }
}
