/*
 * Shows one existing fact beside one incoming fact and lets the user choose how the incoming fact
 * is merged: as the preferred fact, as an alternate, as sources only, or discarded. The four radio
 * buttons set the flag on the held MergeFact, fill the two result boxes with the outcome, and
 * raise mergeOptionChangedEvent so the owner can read the new choice through GetMergeFact. When
 * there is no existing fact, the options that need one are hidden or disabled. Name facts with no
 * given, family or suffix text are forced to discard.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Gedcomx;
using TaldaTor.Shared.Interfaces;
using InLib;
using Sync.ATM.Event;
using TaldaTor.Shared.Data.Date;
using TaldaTor.Shared.Gedcomx.PlaceFormatting;

namespace FTM.Research
{
	[ToolboxItem(false)]
	public partial class MergeFactControl : UserControl
	{
        /// <summary>
        /// The existing fact. Null when the incoming fact has no counterpart, and every handler
        /// renders null as an empty string.
        /// </summary>
        private IFact _hostFact;
        /// <summary>
        /// Carries the incoming fact and the flag that the radio handlers rewrite. The owner reads
        /// it back through GetMergeFact.
        /// </summary>
        private MergeFact _resultFact;

        public delegate void mergeOptionChanged(MergeFactControl mergeFact);
        public event mergeOptionChanged mergeOptionChangedEvent;

        public MergeFactControl(IFact hostFact, MergeFact mFact, PersonID focusPersonID, bool showCounts)
		{
            _hostFact = hostFact;
            _resultFact = mFact;
			InitializeComponent();
            string tail = "";
            // A window colour with brightness under 0.1 means a very dark theme, so the designer's
            // Control and ControlLight backgrounds are replaced with the window colour.
            if (System.Drawing.SystemColors.Window.GetBrightness() < 0.1)
            {
                flowLayoutPanel1.BackColor = System.Drawing.SystemColors.Window;
                flowLayoutPanel2.BackColor = System.Drawing.SystemColors.Window;
                panel3.BackColor = System.Drawing.SystemColors.Window;
                tbPrefResult.BackColor = System.Drawing.SystemColors.Window;
                tbAltResult.BackColor = System.Drawing.SystemColors.Window;
            }
            // Facts owned by a relationship get " - " and the other partner's name. If the focus
            // person is Primary, Secondary's name is shown, and Primary's otherwise. A missing
            // partner shows the unknown-spouse label.
            if (_resultFact.fact is IOwned && ((_resultFact.fact as IOwned).Owner is IRelationship))
            {
                tail = " - ";
                IRelationship rel = (_resultFact.fact as IOwned).Owner as IRelationship;
                if (rel.Primary != null && rel.Primary.ID == focusPersonID)
                {
                    tail = tail + (rel.Secondary == null ? FTM.Shared.GlobalStrings.UnknownSpouseLabel : rel.Secondary.Name.ToString());
                }
                else
                {
                    tail = tail + (rel.Primary == null ? FTM.Shared.GlobalStrings.UnknownSpouseLabel : rel.Primary.Name.ToString());
                }
            }
			lblFactName.Text = _resultFact.fact.Type.Label + tail;

            // With no existing fact, Alternate and SourceOnly have nothing to act against, so they
            // are hidden and only Preferred and Discard remain.
            if (_hostFact != null)
            {
                lblHostFactText.Text = _hostFact.ToString();
            }
            else
            {
                lblHostFactText.Text = "";
                rbAlternate.Visible = false;
                rbSouceOnly.Visible = false;
            }
			lblSourceFactText.Text = _resultFact.fact.ToString();

            // Removing the count labels, rather than leaving them blank, lets the flow panels
            // close up the space they would take.
            if (showCounts)
            {
                lblHostFactStuff.Text = getFactAttachmentString(hostFact);
                lblSourceFactStuff.Text = getFactAttachmentString(_resultFact.fact);
            }
            else
            {
                flowLayoutPanel1.Controls.Remove(lblSourceFactStuff);
                flowLayoutPanel2.Controls.Remove(lblHostFactStuff);
            }

            // Only these exact flag combinations pre-check a button, and any other value leaves
            // none checked. Setting Checked runs the matching handler, which fills the result
            // boxes. No one can have subscribed to the event yet, so it raises nothing here.
            switch (_resultFact.flag)
            {
                case MergeFlag.Alternate | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes:
                    rbAlternate.Checked = true;
                    break;
                case MergeFlag.Discard:
                    rbDoNothing.Checked = true;
                    break;
                case MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes:
                    rbPreferred.Checked = true;
                    break;
                case MergeFlag.DiscardButKeepAll:
                    rbSouceOnly.Checked = true;
                    break;
            }
            // A name whose given, family and suffix parts concatenate to empty is locked to
            // Discard with every option disabled. A Name fact that is not an IPersonName is set to
            // Discard but left editable.
            if (_resultFact.fact.Type.ID == FactTypeID.Name) //we don't test for mergefact.fact != null since we wouldn't be here is it didn't exist
            {
                IPersonName name = _resultFact.fact as IPersonName;
                if (name != null)
                {
                    if (string.IsNullOrEmpty(name.GivenName + name.FamilyName + name.NameSuffix))
                    {
                        rbDoNothing.Checked = true;
                        rbDoNothing.Enabled = false;
                        rbPreferred.Enabled = false;
                        rbAlternate.Enabled = false;
                        rbSouceOnly.Enabled = false;
                        return;
                    }
                }
                else
                {
                    rbDoNothing.Checked = true;
                    rbDoNothing.Enabled = true;
                    rbPreferred.Enabled = true;
                    rbAlternate.Enabled = true;
                    rbSouceOnly.Enabled = true;
                }
            }
		}

        /// <summary>
        /// Builds the control from two bare facts. It defaults to Alternate when an existing fact
        /// is present and to Preferred when it is not, and the checked handler sets the flag. Here
        /// the unusable options are disabled rather than hidden.
        /// </summary>
        public MergeFactControl(IFact hostFact, IFact sourceFact, bool showCounts)
        {
            _resultFact.fact = sourceFact;
            _hostFact = hostFact;
            InitializeComponent();
            lblFactName.Text = _resultFact.fact.Type.Label;

            if (_hostFact != null)
            {
                lblHostFactText.Text = _hostFact.ToString();
                rbAlternate.Checked = true;
            }
            else
            {
                lblHostFactText.Text = "";
                rbPreferred.Checked = true;
                rbAlternate.Enabled = false;
                rbSouceOnly.Enabled = false;
            }
            lblSourceFactText.Text = _resultFact.fact.ToString();

            if (showCounts)
            {
                lblHostFactStuff.Text = getFactAttachmentString(hostFact);
                lblSourceFactStuff.Text = getFactAttachmentString(_resultFact.fact);
            }
            else
            {
                flowLayoutPanel1.Controls.Remove(lblSourceFactStuff);
                flowLayoutPanel2.Controls.Remove(lblHostFactStuff);
            }

            if (sourceFact.Type.ID == FactTypeID.Name)
            {
                NameFact name = sourceFact as NameFact;
                if (name != null && string.IsNullOrEmpty(name.GivenName + name.FamilyName + name.NameSuffix))
                {
                    rbDoNothing.Checked = true;
                    rbDoNothing.Enabled = false;
                    rbPreferred.Enabled = false;
                    rbAlternate.Enabled = false;
                    rbSouceOnly.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Counts notes, citations and media through the optional container interfaces, with a null
        /// fact or a missing interface counting 0. The arguments go in the order notes, sources,
        /// media, so 2 notes, 1 citation and no media pass (2, 1, 0).
        /// </summary>
        private string getFactAttachmentString(IFact fact)
        {
            int notes = 0;
            int sourceRefs = 0;
            int media = 0;
            if (fact != null)
            {
                INoteContainer nc = fact as INoteContainer;
                notes = (nc == null ? 0 : nc.Notes.Count);
                IMediaContainer mc = fact as IMediaContainer;
                media = (mc == null ? 0 : mc.Media.Count);
                ICitationContainer cc = fact as ICitationContainer;
                sourceRefs = (cc == null ? 0 : cc.Citations.Count);
            }
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(FTM.Shared.GlobalStrings.NotesSourcesMedia, notes, sourceRefs, media);
            return sb.ToString();
        }

        /// <summary>
        /// Preferred puts the incoming fact in the preferred box and moves the existing fact into
        /// the alternate box.
        /// </summary>
        private void rbPreferred_CheckedChanged(object sender, EventArgs e)
        {
            if (rbPreferred.Checked)
            {
                tbPrefResult.Text = _resultFact.fact.ToString();
                tbAltResult.Text = _hostFact == null ? "" : _hostFact.ToString();
                _resultFact.flag = MergeFlag.Preferred | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
                optionChanged();
            }
        }

        /// <summary>
        /// Alternate is the reverse: the existing fact stays preferred and the incoming fact is
        /// listed as an alternate.
        /// </summary>
        private void rbAlternate_CheckedChanged(object sender, EventArgs e)
        {
            if (rbAlternate.Checked)
            {
                tbAltResult.Text = _resultFact.fact.ToString();
                tbPrefResult.Text = _hostFact == null ? "" : _hostFact.ToString();
                _resultFact.flag = MergeFlag.Alternate | MergeFlag.KeepSources | MergeFlag.KeepMedia | MergeFlag.KeepNotes;
                optionChanged();
            }
        }

        /// <summary>
        /// Returns the held MergeFact, whose flag reflects the last radio choice.
        /// </summary>
        public MergeFact GetMergeFact()
        {
            return _resultFact;
        }

        private void optionChanged()
        {
            if (mergeOptionChangedEvent != null)
            {
                mergeOptionChangedEvent(this);
            }
        }

        /// <summary>
        /// Discard leaves only the existing fact as the result, with the alternate box empty.
        /// </summary>
        private void rbDoNothing_CheckedChanged(object sender, EventArgs e)
        {
            if (rbDoNothing.Checked)
            {
                tbAltResult.Text = String.Empty;
                tbPrefResult.Text = _hostFact == null ? "" : _hostFact.ToString();
                _resultFact.flag = MergeFlag.Discard;
                optionChanged();
            }
        }

        /// <summary>
        /// Each child is set to the panel width less 5 pixels, so that at a panel width of 300 each
        /// becomes 295. AutoEllipsis labels then truncate at the panel edge instead of overflowing.
        /// </summary>
        private void tableLayoutPanel1_Resize(object sender, EventArgs e)
        {
            foreach (var t in flowLayoutPanel1.Controls)
            {
                ((Control)t).Width = flowLayoutPanel1.Width - 5;
            }
            foreach (var t in flowLayoutPanel2.Controls)
            {
                ((Control)t).Width = flowLayoutPanel2.Width - 5;
            }
        }

        /// <summary>
        /// Shows the same result as Discard, but the DiscardButKeepAll flag marks the incoming
        /// fact's attachments to be kept.
        /// </summary>
        private void rbSouceOnly_CheckedChanged(object sender, EventArgs e)
        {
            if (rbSouceOnly.Checked)
            {
                tbAltResult.Text = String.Empty;
                tbPrefResult.Text = _hostFact == null ? "" : _hostFact.ToString();
                _resultFact.flag = MergeFlag.DiscardButKeepAll;
                optionChanged();
            }
        }
	}
}
