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
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using FTM.Research.Views;
using FTM.Shared;
using TaldaTor.Shared;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    [ToolboxItem(false)]
    public class IndividualMerge : Form
    {
        private static readonly (string Label, MergeFlag Flag)[] Choices =
        {
            ("Preferred", MergeFlag.Preferred | MergeFlag.KeepAll),
            ("Alternate", MergeFlag.Alternate | MergeFlag.KeepAll),
            ("Replace", MergeFlag.ReplaceButKeepAll),
            ("Discard", MergeFlag.DiscardButKeepAll),
        };

        private readonly IPerson _sourcePerson;
        private readonly IPerson _destPerson;
        private readonly MergeManager _mergeManager;
        private readonly List<IFact> _sourceFacts = new List<IFact>();
        private readonly List<MergeNote> _notes;
        private readonly DataGridView _grid;
        private readonly List<MergeNoteControl> _noteControls = new List<MergeNoteControl>();

        /// <summary>
        /// sourcePerson is merged into destPerson, which is kept.
        /// </summary>
        public IndividualMerge(IPerson sourcePerson, IPerson destPerson, MergeManager mergeManager)
        {
            _sourcePerson = sourcePerson;
            _destPerson = destPerson;
            _mergeManager = mergeManager;

            Text = GlobalStrings.Merge;
            Size = new Size(720, 520);
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = false;
            ShowInTaskbar = false;

            var header = new Label
            {
                Dock = DockStyle.Top,
                Height = 40,
                Text = string.Format("{0}: {1}\r\n{2}: {3}", GlobalStrings.PersonFromMyTree, destPerson, GlobalStrings.Merge, sourcePerson),
            };

            _grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
            };
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = GlobalStrings.FactTypeDesc, ReadOnly = true });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = destPerson?.ToString(), ReadOnly = true });
            _grid.Columns.Add(new DataGridViewTextBoxColumn { HeaderText = sourcePerson?.ToString(), ReadOnly = true });
            var choiceColumn = new DataGridViewComboBoxColumn { HeaderText = GlobalStrings.Merge };
            choiceColumn.Items.AddRange(Choices.Select(c => (object)c.Label).ToArray());
            _grid.Columns.Add(choiceColumn);

            bool defaultAlternates = FTM.Shared.Settings.Default.MergeDefault != 0;
            foreach (var fact in sourcePerson.Facts.GetPreferred())
            {
                var hostFact = destPerson.Facts.GetPreferred(fact.Type.ID);
                bool conflicts;
                var flag = MergeFact.SetMergeFlag(fact, hostFact, defaultAlternates, out conflicts);
                _sourceFacts.Add(fact);
                _grid.Rows.Add(fact.Type.Label, hostFact?.ToString() ?? string.Empty, fact.ToString(), LabelOf(flag));
            }

            _notes = _mergeManager.GetMergeNotes(destPerson, sourcePerson);
            var notesPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 0, AutoScroll = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            foreach (var note in _notes.Where(n => n.HostNote != null && n.ImportNote != null))
            {
                var control = new MergeNoteControl(note) { Width = 660 };
                _noteControls.Add(control);
                notesPanel.Controls.Add(control);
            }
            if (_noteControls.Count > 0)
                notesPanel.Height = 140;

            var ok = new Button { Text = GlobalStrings.Merge, AutoSize = true };
            ok.Click += (s, e) => Accept();
            var cancel = new Button { Text = GlobalStrings.Cancel, AutoSize = true, DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);

            Controls.Add(_grid);
            Controls.Add(notesPanel);
            Controls.Add(buttons);
            Controls.Add(header);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// The row label of a flag is the choice with the same action.
        /// </summary>
        private static string LabelOf(MergeFlag flag)
        {
            var action = MergeFact.GetMergeAction(flag);
            foreach (var choice in Choices)
            {
                if (MergeFact.GetMergeAction(choice.Flag) == action)
                    return choice.Label;
            }
            return Choices[0].Label;
        }

        private void Accept()
        {
            var facts = new List<MergeFact>();
            for (int i = 0; i < _sourceFacts.Count; i++)
            {
                var label = _grid.Rows[i].Cells[3].Value as string;
                var choice = Choices.FirstOrDefault(c => c.Label == label);
                facts.Add(new MergeFact { fact = _sourceFacts[i], flag = choice.Label != null ? choice.Flag : Choices[0].Flag });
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
