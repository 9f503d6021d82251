// Stand-in for the host's TaldaTor.Shared fact row control: one fact (label, text, edit and delete buttons) in a table of facts.
using System;
using System.Drawing;
using System.Windows.Forms;
using TaldaTor.Shared.Interfaces;

namespace TaldaTor.Shared {
	public delegate void SingleFactEventHandler(SingleFact fact);

	/// <summary>A row showing one fact: its label (Name), its text, and edit/delete buttons unless read-only.</summary>
	public class SingleFact : UserControl {
		private readonly Label _label = new Label { AutoSize = true, Font = new Font(SystemFonts.DefaultFont, FontStyle.Bold), Dock = DockStyle.Left };
		private readonly Label _text = new Label { AutoSize = true, Dock = DockStyle.Fill };
		private readonly Button _edit = new Button { Text = "Edit", AutoSize = true, Dock = DockStyle.Right };
		private readonly Button _delete = new Button { Text = "Delete", AutoSize = true, Dock = DockStyle.Right };
		private bool _readOnly;
		private IFact _fact;

		public SingleFact(FactTypeID? factTypeID) {
			FactTypeID = factTypeID ?? FactTypeID.None;
			Height = 24;
			Controls.AddRange(new Control[] { _text, _edit, _delete, _label });
			_edit.Click += (s, e) => EditButtonClickedEvent?.Invoke(this);
			_delete.Click += (s, e) => DeleteButtonClickedEvent?.Invoke(this);
		}

		public event SingleFactEventHandler EditButtonClickedEvent;
		public event SingleFactEventHandler DeleteButtonClickedEvent;

		public FactTypeID FactTypeID { get; }
		public IFactType FactType => _fact?.Type;

		/// <summary>The fact shown; its text becomes the row's text.</summary>
		public IFact Fact { get => _fact; set { _fact = value; if (value != null) Text = value.ToString(); } }

		/// <summary>The row's label.</summary>
		public new string Name { get => _label.Text; set => _label.Text = value; }
		public override string Text { get => _text.Text; set => _text.Text = value; }
		public bool ReadOnly { get => _readOnly; set { _readOnly = value; _edit.Visible = _delete.Visible = !value; } }
	}
}
