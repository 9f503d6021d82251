/*
 * Notes pane of the research details. The left box shows the tree person's note of the chosen
 * type, read only; the right box edits the note of the same type on the record's focus person,
 * which the web merge later carries into the tree. While text clipping is on, text selected in
 * the web page can be inserted into the record note with one click.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using FTM.Shared;
using Microsoft.Practices.CompositeUI.EventBroker;
using Microsoft.Practices.CompositeUI.SmartParts;
using TaldaTor.Shared;
using TaldaTor.Shared.Data;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
    [ToolboxItem(false)]
    [SmartPart]
    public partial class ResearchNotesView : UserControl, IResearchNotesView
    {
        private Record _record;
        private IPerson _person;
        private NoteType _noteType;
        private string _selectedText;
        private bool _textInsertEnabled;
        /// <summary>
        /// Set while the boxes are filled from the data, so those changes are not written back.
        /// </summary>
        private bool _loading;

        [EventPublication("MergeItemAdded", PublicationScope.WorkItem)]
        public event EventHandler<EventArgs> MergeItemAdded;

        public ResearchNotesView()
        {
            InitializeComponent();
            lblPersonFromMyTree.Text = GlobalStrings.PersonFromMyTree;
        }

        /// <summary>
        /// The record whose focus person receives the edited note; the boxes are reloaded from it.
        /// </summary>
        public Record Record
        {
            set
            {
                _record = value;
                LoadNotes();
            }
        }

        public bool EnableTextInsert
        {
            set
            {
                _textInsertEnabled = value;
                _insertButton.Enabled = value && !string.IsNullOrEmpty(_selectedText);
            }
        }

        public void FocusPersonChanged(IPerson p)
        {
            _person = p;
            LoadNotes();
        }

        public void InitNotesEditor()
        {
            _recordNote.ReadOnly = false;
            LoadNotes();
        }

        public void UpdateNote(NoteType noteType)
        {
            _noteType = noteType;
            LoadNotes();
        }

        /// <summary>
        /// Empties the record note; the emptied text is written back to the record.
        /// </summary>
        public void ClearNotes()
        {
            _recordNote.Clear();
        }

        /// <summary>
        /// The notes do not depend on the page shown in the browser.
        /// </summary>
        public void OnCurrentPageChanged()
        {
        }

        [EventSubscription("PersonSelected", ThreadOption.UserInterface)]
        public void OnPersonSelected(object sender, EventArgs<Tuple<IPerson, bool>> e)
        {
            FocusPersonChanged(e.Data?.Item1);
        }

        [EventSubscription("TextScrapeEnabled", ThreadOption.UserInterface)]
        public void OnTextScrapeEnabled(object sender, EventArgs<bool> e)
        {
            EnableTextInsert = e.Data;
        }

        [EventSubscription("WebPageTextSelected", ThreadOption.UserInterface)]
        public void OnWebPageTextSelected(object sender, EventArgs<IFact> e)
        {
            _selectedText = e.Data?.Text;
            EnableTextInsert = _textInsertEnabled;
        }

        [EventSubscription("WebPageTextDeselected", ThreadOption.UserInterface)]
        public void OnWebPageTextDeselected(object sender, EventArgs e)
        {
            _selectedText = null;
            EnableTextInsert = _textInsertEnabled;
        }

        private void _insertButton_Click(object sender, EventArgs e)
        {
            InsertSelectedText();
        }

        private void _recordNote_TextChanged(object sender, EventArgs e)
        {
            WriteRecordNote();
        }

        private void InsertSelectedText()
        {
            if (string.IsNullOrEmpty(_selectedText))
                return;

            if (_recordNote.TextLength > 0)
                _recordNote.AppendText(Environment.NewLine);
            _recordNote.AppendText(_selectedText);
        }

        private void LoadNotes()
        {
            _loading = true;
            try
            {
                SetText(_personNote, (_person as INoteContainer)?.Notes.Find(_noteType)?.Text);
                SetText(_recordNote, (_record?.FocusPerson as INoteContainer)?.Notes.Find(_noteType)?.Text);
            }
            finally
            {
                _loading = false;
            }
        }

        /// <summary>
        /// Creates the record note on the first text typed or inserted, and updates it afterwards.
        /// </summary>
        private void WriteRecordNote()
        {
            if (_loading || !(_record?.FocusPerson is INoteContainer container))
                return;

            var note = container.Notes.Find(_noteType);
            if (note != null)
            {
                note.Text = _recordNote.Rtf;
            }
            else if (_recordNote.TextLength > 0)
            {
                container.Notes.Create(new NoteData(_noteType, _recordNote.Rtf, false));
                MergeItemAdded?.Invoke(this, EventArgs.Empty);
            }
        }

        private static void SetText(RichTextBox box, string text)
        {
            if (!string.IsNullOrEmpty(text) && text.StartsWith(@"{\rtf", StringComparison.Ordinal))
            {
                try
                {
                    box.Rtf = text;
                    return;
                }
                catch (ArgumentException)
                {
                }
            }
            box.Text = text ?? string.Empty;
        }
    }
}
