/*
 * Dialog that merges one person of the tree into another. Each preferred fact of the person
 * merged away is shown beside the kept person's preferred fact of the same type, with a choice of
 * what to do with it (suggested by MergeFact.SetMergeFlag); notes of a type both people have get a
 * text merge control. On OK the choices are handed to the merge manager through AddMergePerson,
 * so the caller's PerformMerge(source, destination) carries them out.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using FTM.Research.Views;
using FTM.Shared;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public partial class IndividualMerge : Form
    {
        /// <summary>
        /// The merge flag of each choice, in the order of the choice column's items.
        /// </summary>
        private static readonly MergeFlag[] ChoiceFlags =
        {
            MergeFlag.Preferred | MergeFlag.KeepAll,
            MergeFlag.Alternate | MergeFlag.KeepAll,
            MergeFlag.ReplaceButKeepAll,
            MergeFlag.DiscardButKeepAll,
        };

        private readonly IPerson _sourcePerson;
        private readonly IPerson _destPerson;
        private readonly MergeManager _mergeManager;
        private readonly List<IFact> _sourceFacts = new List<IFact>();
        private readonly List<MergeNote> _notes;
        private readonly List<MergeNoteControl> _noteControls = new List<MergeNoteControl>();

        /// <summary>
        /// sourcePerson is merged into destPerson, which is kept.
        /// </summary>
        public IndividualMerge(IPerson sourcePerson, IPerson destPerson, MergeManager mergeManager)
        {
            InitializeComponent();
            _sourcePerson = sourcePerson;
            _destPerson = destPerson;
            _mergeManager = mergeManager;

            Text = GlobalStrings.Merge;
            labelHeader.Text = string.Format("{0}: {1}\r\n{2}: {3}", GlobalStrings.PersonFromMyTree, destPerson, GlobalStrings.Merge, sourcePerson);
            columnFactType.HeaderText = GlobalStrings.FactTypeDesc;
            columnDestination.HeaderText = destPerson?.ToString();
            columnSource.HeaderText = sourcePerson?.ToString();
            columnChoice.HeaderText = GlobalStrings.Merge;
            buttonMerge.Text = GlobalStrings.Merge;
            buttonCancel.Text = GlobalStrings.Cancel;

            bool defaultAlternates = FTM.Shared.Settings.Default.MergeDefault != 0;
            foreach (var fact in sourcePerson.Facts.GetPreferred())
            {
                var hostFact = destPerson.Facts.GetPreferred(fact.Type.ID);
                bool conflicts;
                var flag = MergeFact.SetMergeFlag(fact, hostFact, defaultAlternates, out conflicts);
                _sourceFacts.Add(fact);
                dataGridViewFacts.Rows.Add(fact.Type.Label, hostFact?.ToString() ?? string.Empty, fact.ToString(), LabelOf(flag));
            }

            _notes = _mergeManager.GetMergeNotes(destPerson, sourcePerson);
            foreach (var note in _notes.Where(n => n.HostNote != null && n.ImportNote != null))
            {
                var control = new MergeNoteControl(note) { Width = 660 };
                _noteControls.Add(control);
                flowLayoutPanelNotes.Controls.Add(control);
            }
            if (_noteControls.Count > 0)
                flowLayoutPanelNotes.Height = 140;
        }

        /// <summary>
        /// The row label of a flag is the choice with the same action.
        /// </summary>
        private string LabelOf(MergeFlag flag)
        {
            var action = MergeFact.GetMergeAction(flag);
            for (int i = 0; i < ChoiceFlags.Length; i++)
            {
                if (MergeFact.GetMergeAction(ChoiceFlags[i]) == action)
                    return (string)columnChoice.Items[i];
            }
            return (string)columnChoice.Items[0];
        }

        private void buttonMerge_Click(object sender, EventArgs e)
        {
            Accept();
        }

        private void Accept()
        {
            var facts = new List<MergeFact>();
            for (int i = 0; i < _sourceFacts.Count; i++)
            {
                var label = dataGridViewFacts.Rows[i].Cells[3].Value as string;
                int choice = label != null ? columnChoice.Items.IndexOf(label) : -1;
                facts.Add(new MergeFact { fact = _sourceFacts[i], flag = ChoiceFlags[Math.Max(choice, 0)] });
            }

            var notes = new List<MergeNote>();
            foreach (var note in _notes)
            {
                var control = _noteControls.FirstOrDefault(c => ReferenceEquals(c.ResultNote.ImportNote, note.ImportNote));
                notes.Add(control != null ? control.ResultNote : note);
            }

            _mergeManager.AddMergePerson(_sourcePerson, _destPerson, facts, notes);
            DialogResult = DialogResult.OK;
        }
    }
}
