/*
 * Shows a small family chart of five split buttons: the chosen person in the middle, one child on
 * the left, a spouse in the row beneath and two parents on the right, joined by drawn lines. A
 * caller passes SelectedPersonInfo the person and any relationship, child or parents to show. That
 * method fills the private person fields and button tags, enables or disables each button, writes
 * the labels and then rebuilds the drop-down menus of other relatives. Clicking a button or a menu
 * item raises OnPersonSelected with that relative, leaving the caller to decide what to show next.
 * Resize recomputes positions and labels, and Paint draws the connecting lines from the buttons'
 * current bounds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using FTM.Data;
using FTM.Shared;
using FTM.Shared.Controls;
using FTM.UI.Common;
using TaldaTor.Shared.Interfaces;

namespace FTM.Research
{
	/// <summary>
	/// Kept out of the designer toolbox and built in code by its host, which has to call
	/// SelectedPersonInfo before any button carries a person.
	/// </summary>
	[ToolboxItem(false)]
	public class ExDuplicateWizardMiniNav : UserControl
	{

		#region Delegates
		/// <summary>
		/// Signature of OnPersonSelected: receives the relative picked from a button or from a
		/// drop-down menu item.
		/// </summary>
		public delegate void PersonSelected(IPerson p);
		#endregion

		#region Events
		/// <summary>
		/// Raised only when a handler is subscribed; each raise passes the person taken from the
		/// clicked button's Tag or from the clicked menu item's Tag.
		/// </summary>
		public event PersonSelected OnPersonSelected;
		#endregion

		#region Properties
		#endregion

		#region Private

		#region Variables
		/// <summary>
		/// Used only as FindButtonWidth / 3 in the size math, which integer division turns into 3
		/// pixels taken from each button's width.
		/// </summary>
		private int FindButtonWidth = 10;
		/// <summary>
		/// The five buttons are created in AddNodes, not in InitializeComponent, so they are null
		/// until the constructor finishes; the resize handler checks for that.
		/// </summary>
		private ExDuplicateMiniNavSplitButton childNode;
		private ExDuplicateMiniNavSplitButton selectedPersonNode;
		private ExDuplicateMiniNavSplitButton spouseNode;
		private ExDuplicateMiniNavSplitButton parent1Node;
		private ExDuplicateMiniNavSplitButton parent2Node;
		/// <summary>
		/// Display state set by SelectedPersonInfo; each person field mirrors the Tag of its
		/// button, and the menu builders leave out whoever these fields hold.
		/// </summary>
		private IPerson _selectedPerson;
		/// <summary>
		/// The couple relationship used to pick the spouse; the parent buttons' click handlers also
		/// overwrite it with the relationship that joins the two parents.
		/// </summary>
		private IRelationship _relationship;
		private IPerson _child;
		private IPerson _spouse;
		private IPerson _parent1;
		private IPerson _parent2;
		/// <summary>
		/// Owns the four context menus and the tool tip, so Dispose releases all of them through
		/// this one container.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolTip toolTip;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripChildren;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripSpouses;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripFathers;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripMothers;
		private ToolStripSeparator _seperator = new ToolStripSeparator();

		#endregion

		#region Methods
		/// <summary>
		/// Creates the five buttons and wires each clickable one to its handler and context menu.
		/// The menus must already exist, which is why the constructor runs InitializeComponent
		/// first. The middle button gets no click handler and no menu, and is marked Selected.
		/// </summary>
		private void AddNodes()
		{
			childNode = new ExDuplicateMiniNavSplitButton();
			childNode.Click += new System.EventHandler(childNode_Click);
			childNode.ContextMenuStrip = contextMenuStripChildren;
			selectedPersonNode = new ExDuplicateMiniNavSplitButton();
			selectedPersonNode.ShowSplitLine = false;
			selectedPersonNode.Selected = true;
			spouseNode = new ExDuplicateMiniNavSplitButton();
			// The spouse split starts on, but CreateSpousesMenu resets it from the relationship
			// count on every SelectedPersonInfo call.
			spouseNode.ShowSplit = true;
			spouseNode.ShowSplitLine = true;
			spouseNode.Click += new System.EventHandler(spouseNode_Click);
			spouseNode.ContextMenuStrip = contextMenuStripSpouses;
			parent1Node = new ExDuplicateMiniNavSplitButton();
			parent1Node.Click += new System.EventHandler(parent1Node_Click);
			parent1Node.ContextMenuStrip = contextMenuStripFathers;
			parent2Node = new ExDuplicateMiniNavSplitButton();
			parent2Node.Click += new System.EventHandler(parent2Node_Click);
			parent2Node.ContextMenuStrip = contextMenuStripMothers;

			this.Controls.Add(childNode);
			this.Controls.Add(selectedPersonNode);
			this.Controls.Add(spouseNode);
			this.Controls.Add(parent1Node);
			this.Controls.Add(parent2Node);
		}

		/// <summary>
		/// Reports the clicked second parent. Before that it searches the first parent's
		/// relationships for one that includes the clicked person and stores it in _relationship.
		/// With several matches the last one wins; with no first parent shown, _relationship keeps
		/// its old value.
		/// </summary>
		private void parent2Node_Click(object sender, EventArgs e)
		{
			ExDuplicateMiniNavSplitButton btn = (ExDuplicateMiniNavSplitButton)sender;
			// Tag is null when no parent fills this slot, so clicking an empty slot does nothing.
			if (btn.Tag != null)
			{
				SubSelectPersonInfo info = new SubSelectPersonInfo();
				info.DisplayedChild = _selectedPerson;
				info.Person = (IPerson)btn.Tag;
				if (_parent1 != null)
				{
					IList<IRelationship> rels = _parent1.GetRelationships(false);
					foreach (IRelationship rel in rels)
					{
						if (info.Person.Equals(rel.Primary) || info.Person.Equals(rel.Secondary))
						{
							_relationship = rel;
							info.DisplayedRelationship = rel;
						}
					}
				}

				if (OnPersonSelected != null)
				{
					OnPersonSelected((IPerson)btn.Tag);  /// Event!!
				}
			}
		}

		/// <summary>
		/// Counterpart of the second-parent handler: it searches the second parent's relationships
		/// for one that includes the clicked first parent, stores it in _relationship, then reports
		/// the clicked person.
		/// </summary>
		private void parent1Node_Click(object sender, EventArgs e)
		{
			ExDuplicateMiniNavSplitButton btn = (ExDuplicateMiniNavSplitButton)sender;
			if (btn.Tag != null)
			{
				SubSelectPersonInfo info = new SubSelectPersonInfo();
				info.DisplayedChild = _selectedPerson;
				info.Person = (IPerson)btn.Tag;
				if (_parent2 != null)
				{
					IList<IRelationship> rels = _parent2.GetRelationships(false);
					foreach (IRelationship rel in rels)
					{
						if (info.Person.Equals(rel.Primary) || info.Person.Equals(rel.Secondary))
						{
							_relationship = rel;
							info.DisplayedRelationship = rel;
						}
					}
				}

				if (OnPersonSelected != null)
				{
					OnPersonSelected((IPerson)btn.Tag);  /// Event!!
				}
			}
		}

		/// <summary>
		/// Reports the spouse shown on the button. No field of the control changes here, so the
		/// chart only moves when SelectedPersonInfo runs again.
		/// </summary>
		private void spouseNode_Click(object sender, EventArgs e)
		{
			IPerson spouse = null;
			ExDuplicateMiniNavSplitButton btn = (ExDuplicateMiniNavSplitButton)sender;
			if (btn.Tag != null)
			{
				SubSelectPersonInfo info = new SubSelectPersonInfo();
				spouse = ((IPerson)btn.Tag);
				if (spouse.Equals(spouseNode.Tag) == true)
				{
					info.Person = spouse;
					info.DisplayedRelationship = _relationship;
					info.DisplayedChild = _child;
				}
				else
				{
					IList<IRelationship> rels = _selectedPerson.GetRelationships(false);
					foreach (IRelationship rel in rels)
					{
						if (spouse.Equals(rel.Primary) || spouse.Equals(rel.Secondary))
						{
							bool bDone = true;
							IPerson firstPerson = null;
							info.Person = spouse;
							info.DisplayedRelationship = rel;
							IList<IChild> people = rel.GetChildren(true);
							if (people.Count > 0)
							{
								foreach (IChild c in people)
								{
									//Get first child just in case we don't have visible children (ex. filter)
									if (bDone)
									{
										firstPerson = c.Person;
										bDone = false;
									}
									if (_child.Equals(c.Person))
									{
										info.DisplayedChild = c.Person;
									}
									else
									{
										info.DisplayedChild = firstPerson;
									}
								}
							}
							else
							{
								info.DisplayedChild = null;
							}
						}
					}
				}

				if (OnPersonSelected != null)
				{
					OnPersonSelected((IPerson)btn.Tag);  /// Event!!
				}
			}
		}

		/// <summary>
		/// Reports the shown child without changing the control's fields. The Tag is null while
		/// NoChildrenLabel is displayed, so a click on an empty child slot does nothing.
		/// </summary>
		private void childNode_Click(object sender, EventArgs e)
		{
			ExDuplicateMiniNavSplitButton btn = (ExDuplicateMiniNavSplitButton)sender;
			if (btn.Tag != null)
			{
				SubSelectPersonInfo info = new SubSelectPersonInfo();
				info.Person = (IPerson)btn.Tag;
				//Set the father and mother.
				if (_relationship != null)
				{
					info.DisplayedRelationship = _relationship;
					if (_relationship.Primary != null)
					{
						//primary person is the male
						if (_selectedPerson.ID == _relationship.Primary.ID)
						{
							//Selected person is the male
							info.DisplayedFather = _selectedPerson;
							if (_spouse != null)
							{
								info.DisplayedMother = _spouse;
							}
						}
						else if ((_relationship.Secondary != null) && (_selectedPerson.ID == _relationship.Secondary.ID))
						{
							info.DisplayedMother = _selectedPerson;
						}
					}
					else if ((_relationship.Secondary != null) && (_selectedPerson.ID == _relationship.Secondary.ID))
					{
						//Selected person is the female
						info.DisplayedMother = _selectedPerson;
						if (_spouse != null)
						{
							info.DisplayedFather = _spouse;
						}
					}
				}

				info.DisplayedRelationship = ((IPerson)btn.Tag).GetPreferredRelationship();
				if (OnPersonSelected != null)
				{
					OnPersonSelected((IPerson)btn.Tag);  /// Event!!
				}
			}
		}

		/// <summary>
		/// Lays the buttons out in three columns. Each standard button is (Width - 17) / 3 - 3
		/// pixels wide and 19 high; the spouse is 21 pixels narrower and 18 high. For Width 317
		/// that gives 300 / 3 - 3 = 97 for most buttons and 76 for the spouse. The child starts at
		/// x = 2, the person 5 pixels right of the child, the spouse 15 pixels right of the child's
		/// edge one row lower, and both parents 7 pixels right of the person at y = 2 and y = 24.
		/// </summary>
		private void PeopleDetailsMiniNav_OnResize(object sender, EventArgs e)
		{
			// Resize is hooked in InitializeComponent, before AddNodes creates the buttons, so a
			// resize raised during construction finds them null.
			if (childNode != null)
			{
				childNode.Location = new Point(2, 10);
				childNode.Size = new Size((int)((this.Width - 17) / 3) - (FindButtonWidth / 3), 19);
			}
			if (selectedPersonNode != null)
			{
				// The positions from here on read childNode and selectedPersonNode bounds that
				// were set just above, so this order has to stay.
				selectedPersonNode.Location = new Point(childNode.Right + 5, 10);
				selectedPersonNode.Size = new Size((int)((this.Width - 17) / 3) - (FindButtonWidth / 3), 19);
			}
			if (spouseNode != null)
			{
				spouseNode.Location = new Point(childNode.Right + 15, 29);
				spouseNode.Size = new Size((int)((this.Width - 17) / 3) - 21 - (FindButtonWidth / 3), 18);
			}
			if (parent1Node != null)
			{
				parent1Node.Location = new Point(selectedPersonNode.Right + 7, 2);
				parent1Node.Size = new Size((int)((this.Width - 17) / 3) - (FindButtonWidth / 3), 19);
			}
			if (parent2Node != null)
			{
				parent2Node.Location = new Point(selectedPersonNode.Right + 7, 24);
				parent2Node.Size = new Size((int)((this.Width - 17) / 3) - (FindButtonWidth / 3), 19);
			}

			// Labels are formatted again because their fitted width follows the new button sizes;
			// Invalidate then repaints the lines at the new positions.
			if (childNode != null)
			{
				SetNodeText();
			}

			this.Invalidate();
		}

		private void PeopleDetailsMiniNav_OnPaint(object sender, PaintEventArgs e)
		{
			DrawLines(e.Graphics);
		}

		/// <summary>
		/// Draws the tree lines from the buttons' current bounds, so it relies on the resize
		/// layout. A straight line joins child and person at mid-height. A bracket then runs 5
		/// pixels right from the person's right edge, up and down to each parent's mid-height, and
		/// across to each parent. With the layout above, the person's middle is y = 19 (10 + 19 /
		/// 2), the first parent's is y = 11 and the second's is y = 33.
		/// </summary>
		private void DrawLines(Graphics g)
		{
			Pen p = new Pen(FTM.Shared.Settings.Default.WindowTextColor, 1);

			Point p1 = new Point();
			Point p2 = new Point();
			Point p3 = new Point();

			//Child to person
			p1.X = (childNode.Right) - 2;
			p1.Y = (childNode.Top + (childNode.Height / 2));
			p2.X = (selectedPersonNode.Left) + 2;
			p2.Y = (selectedPersonNode.Top + (selectedPersonNode.Height / 2));
			g.DrawLine(p, p1.X, p1.Y, p2.X, p2.Y);

			//person to both parents
			p1.X = (selectedPersonNode.Right) - 2;
			p1.Y = (selectedPersonNode.Top + (selectedPersonNode.Height / 2));
			p2.X = (parent1Node.Left) + 2;
			p2.Y = (parent1Node.Top + (parent1Node.Height / 2));
			p3.X = (parent2Node.Left) + 2;
			p3.Y = (parent2Node.Top + (parent2Node.Height / 2));

			g.DrawLine(p, p1.X, p1.Y, p1.X + 5, p1.Y);
			g.DrawLine(p, p1.X + 5, p1.Y, p1.X + 5, p2.Y);
			g.DrawLine(p, p1.X + 5, p1.Y, p1.X + 5, p3.Y);
			g.DrawLine(p, p1.X + 5, p2.Y, p2.X, p2.Y);
			g.DrawLine(p, p1.X + 5, p3.Y, p3.X, p3.Y);
			p.Dispose();
		}

		/// <summary>
		/// Main entry point: takes the person to centre plus an optional relationship, child,
		/// father and mother and a DisabledPeople list. It sets each button's person field, Tag,
		/// enabled state and label, then its menu. info.Person must be non-null, and DisabledPeople
		/// is read whenever a shown relative has a valid ID.
		/// </summary>
		public void SelectedPersonInfo(SubSelectPersonInfo info)
		{
			selectedPersonNode.Tag = _selectedPerson = info.Person;
			// Spouse rule: with a relationship given, the spouse is its other side. When the
			// person is Primary with no Secondary, or on neither side, the person's own Spouse is
			// used, otherwise none. Example: Primary A, Secondary B, selected B gives spouse A.
			bool bDone = false;
			//Set the spouse if we can
			if (info.DisplayedRelationship != null)
			{
				_relationship = info.DisplayedRelationship;
				if ((_relationship.Primary != null) && (_selectedPerson.ID == _relationship.Primary.ID))
				{
					// bDone keeps the second-side check below from replacing the spouse just
					// chosen.
					bDone = true;
					if (_relationship.Secondary != null)
					{   //Secondary relationship exists      
						spouseNode.Tag = _spouse = _relationship.Secondary;
					}
					else if (_selectedPerson.Spouse != null)
					{
						spouseNode.Tag = _spouse = _selectedPerson.Spouse;
					}
					else
					{
						spouseNode.Tag = _spouse = null;
					}
				}

				if (!bDone)
				{
					if ((_relationship.Secondary != null) && (_selectedPerson.ID == _relationship.Secondary.ID))
					{
						spouseNode.Tag = _spouse = _relationship.Primary;
					}
					else if (_selectedPerson.Spouse != null)
					{
						spouseNode.Tag = _spouse = _selectedPerson.Spouse;
					}
					else
					{
						spouseNode.Tag = _spouse = null;
					}
				}
			}
			else if (_selectedPerson.Spouse != null)
			{
				spouseNode.Tag = _spouse = _selectedPerson.Spouse;
			}
			else
			{
				spouseNode.Tag = _spouse = null;
			}

			// A button is enabled only for a person with a valid ID who is not in DisabledPeople.
			// A listed spouse still shows its name but cannot be clicked; the same test follows
			// for child and parents.
			if (_spouse != null)
			{
				if (_spouse.ID.IsValid)
				{
					spouseNode.Enabled = !info.DisabledPeople.Contains(_spouse.ID);
				}
				else
				{
					spouseNode.Enabled = false;
				}
			}
			else
			{
				spouseNode.Enabled = false;
			}

			// Child rule: an explicit DisplayedChild wins. Otherwise a child of the person's
			// preferred relationship is taken, with the list's first entry as the fallback. With
			// no preferred relationship or no children the slot is empty.
			if (info.DisplayedChild != null)
			{
				childNode.Tag = _child = info.DisplayedChild;
			}
			else if (_selectedPerson.GetPreferredRelationship() != null)
			{
				//Set the first child, they will appear alphabetical (careful sorting changes)
				IList<IChild> children = _selectedPerson.GetChildren(_selectedPerson.GetPreferredRelationship());
				if (children.Count > 0)
				{
					bool bAssigned = false;
					foreach (IChild c in children)
					{
						if (CheckIfHomePersonAncestor(_selectedPerson, c.Person))
						{
							bAssigned = true;
							childNode.Tag = _child = c.Person;
						}
						else
						{
							if (bAssigned == false)
							{
								childNode.Tag = _child = children[0].Person;
							}
						}
					}
				}
				else
				{
					childNode.Tag = _child = null;
				}
			}
			else
			{
				childNode.Tag = _child = null;
			}

			if (_child != null)
			{
				if (_child.ID.IsValid)
				{
					childNode.Enabled = !info.DisabledPeople.Contains(_child.ID);
				}
				else
				{
					childNode.Enabled = false;
				}
			}
			else
			{
				childNode.Enabled = false;
			}

			// Parent rule: a given father or mother is used as is, and the person's own Father and
			// Mother fill in only when neither was given. Example: DisplayedMother M with no
			// DisplayedFather shows M and an empty father slot, even if the person has a Father.
			if (info.DisplayedFather != null)
			{
				parent1Node.Tag = _parent1 = info.DisplayedFather;
			}
			else if ((info.DisplayedMother == null) && (_selectedPerson.Father != null))
			{
				parent1Node.Tag = _parent1 = _selectedPerson.Father;
			}
			else
			{
				parent1Node.Tag = _parent1 = null;
			}

			if (info.DisplayedMother != null)
			{
				parent2Node.Tag = _parent2 = info.DisplayedMother;
			}
			else if ((info.DisplayedFather == null) && (_selectedPerson.Mother != null))
			{
				parent2Node.Tag = _parent2 = _selectedPerson.Mother;
			}
			else
			{
				parent2Node.Tag = _parent2 = null;
			}

			if (_parent1 != null)
			{
				if (_parent1.ID.IsValid)
				{
					parent1Node.Enabled = !info.DisabledPeople.Contains(_parent1.ID);
				}
				else
				{
					parent1Node.Enabled = false;
				}
			}
			else
			{
				parent1Node.Enabled = false;
			}

			if (_parent2 != null)
			{
				if (_parent2.ID.IsValid)
				{
					parent2Node.Enabled = !info.DisabledPeople.Contains(_parent2.ID);
				}
				else
				{
					parent2Node.Enabled = false;
				}
			}
			else
			{
				parent2Node.Enabled = false;
			}

			// Labels are written from the fields just set. The menus come after because they leave
			// out whoever these fields now hold.
			SetNodeText();

			//Add Dropdowns last or they will get overwritten
			CreateContextMenus();
		}

		/// <summary>
		/// Writes each button's label, formatting names for the button's font and a width 15 pixels
		/// under the button's, so a 97-pixel button formats for 82. Empty slots get fixed labels,
		/// and the middle button keeps its old text when no person is set.
		/// </summary>
		private void SetNodeText()
		{
			if (_selectedPerson != null)
			{
				selectedPersonNode.Text = _selectedPerson.Name.ToString(new CompressedPersonNameFormatInfo(selectedPersonNode.Font, selectedPersonNode.Width - 15));
			}

			if (_child != null)
			{
				childNode.Text = _child.Name.ToString(new CompressedPersonNameFormatInfo(childNode.Font, childNode.Width - 15));
			}
			else
			{
				childNode.Text = GlobalStrings.NoChildrenLabel;
			}

			if (_spouse != null)
			{
				spouseNode.Text = _spouse.Name.ToString(new CompressedPersonNameFormatInfo(spouseNode.Font, spouseNode.Width - 15));
			}
			else
			{
				spouseNode.Text = GlobalStrings.UnknownSpouseLabel;
			}

			if (_parent1 != null)
			{
				parent1Node.Text = _parent1.Name.ToString(new CompressedPersonNameFormatInfo(parent1Node.Font, parent1Node.Width - 15));
			}
			else
			{
				parent1Node.Text = GlobalStrings.NoFatherLabel;
			}

			if (_parent2 != null)
			{
				parent2Node.Text = _parent2.Name.ToString(new CompressedPersonNameFormatInfo(parent2Node.Font, parent2Node.Width - 15));
			}
			else
			{
				parent2Node.Text = GlobalStrings.NoMotherLabel;
			}
		}
		/// <summary>
		/// Rebuilds the spouse, parent and child menus from the selected person's relationships and
		/// parent relationships. Before a person is set it does nothing, and the menus stay as they
		/// were.
		/// </summary>
		private void CreateContextMenus()
		{
			if (_selectedPerson != null)
			{
				IList<IRelationship> parents = _selectedPerson.GetParents();
				IList<IRelationship> marriages = _selectedPerson.GetRelationships(false);
				CreateSpousesMenu(marriages);
				CreateParentsMenus(parents);
				CreateChildrensMenu(marriages);
			}
		}

		/// <summary>
		/// Gathers children from every relationship of the person, drops repeats by PersonID and
		/// sorts them by birth through ChildDateComparer. It lists every child except the one
		/// already shown. Items carry the IChild, which item_Click unwraps.
		/// </summary>
		private void CreateChildrensMenu(IList<IRelationship> marriages)
		{
			contextMenuStripChildren.Items.Clear();
			int count = 0;
			ToolStripItem tsi = null;
			List<PersonID> usedPeopleIds = new List<PersonID>();
			List<IChild> childrens = new List<IChild>();

			if (marriages != null)
			{
				foreach (IRelationship rel in marriages)
				{
					foreach (IChild c in rel.GetChildren(true))
					{
						// count rises for every child entry, repeats included, and it alone
						// decides whether the split arrow shows.
						count++;
						if (!usedPeopleIds.Contains(c.Person.ID))
						{
							usedPeopleIds.Add(c.Person.ID);
							childrens.Add(c);
						}
					}
				}
			}

			//Sort children
			if (childrens.Count > 0)
			{
				ChildDateComparer cac = new ChildDateComparer(FactTypeID.Birth);
				childrens.Sort(cac);

				foreach (IChild c in childrens)
				{
					if (_child == null || c.Person.ID != _child.ID)
					{
						tsi = new System.Windows.Forms.ToolStripMenuItem();
						tsi.Text = c.Person.Name.ToString();
						tsi.Tag = c;
						tsi.Click += new EventHandler(item_Click);
						contextMenuStripChildren.Items.Add(tsi);
					}
				}
			}
			childNode.ShowSplit = childNode.ShowSplitLine = (count > 1);
		}

		/// <summary>
		/// Items in the children menu hold an IChild, so the person is taken from it before the
		/// event is raised.
		/// </summary>
		private void item_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			if (OnPersonSelected != null)
			{
				OnPersonSelected(((IChild)tsmi.Tag).Person);
			}
		}

		/// <summary>
		/// Shared by the parent and spouse menus, whose items hold the IPerson directly.
		/// </summary>
		private void parentMenu_Click(object sender, EventArgs e)
		{
			ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
			if (OnPersonSelected != null)
			{
				OnPersonSelected((IPerson)tsmi.Tag);
			}
		}

		private bool CheckIfHomePerson(IPerson iPerson)
		{
			return false;
		}

		private bool CheckIfHomePersonAncestor(IPerson _selectedPerson, IPerson iPerson)
		{
			return false;
		}

		/// <summary>
		/// Fills the father and mother menus only when the person has more than one parent
		/// relationship. Each Primary counts toward the first parent and each Secondary toward the
		/// second, and the one already shown is left out. Example: two parent relationships with
		/// different Primaries give p1Count 2, a visible split and one entry for the other father.
		/// </summary>
		private void CreateParentsMenus(IList<IRelationship> parents)
		{
			contextMenuStripFathers.Items.Clear();
			contextMenuStripMothers.Items.Clear();
			int p1Count = 0;
			int p2Count = 0;
			ToolStripItem tsi = null;

			if (parents != null && parents.Count > 1)
			{
				foreach (IRelationship rel in parents)
				{
					if (rel.Primary != null)
					{
						p1Count++;
						// The default comparer also accepts a null _parent1, in which case every
						// Primary is listed.
						if (!EqualityComparer<IPerson>.Default.Equals(_parent1, rel.Primary))
						{
							tsi = new System.Windows.Forms.ToolStripMenuItem();
							tsi.Text = rel.Primary.Name.ToString();
							tsi.Tag = rel.Primary;
							tsi.Click += new EventHandler(parentMenu_Click);
							contextMenuStripFathers.Items.Add(tsi);
						}
					}

					if (rel.Secondary != null)
					{
						p2Count++;
						if (!EqualityComparer<IPerson>.Default.Equals(_parent2, rel.Secondary))
						{
							tsi = new System.Windows.Forms.ToolStripMenuItem();
							tsi.Text = rel.Secondary.Name.ToString();
							tsi.Tag = rel.Secondary;
							tsi.Click += new EventHandler(parentMenu_Click);
							contextMenuStripMothers.Items.Add(tsi);
						}
					}
				}
			}

			parent1Node.ShowSplit = parent1Node.ShowSplitLine = (p1Count > 1);
			parent2Node.ShowSplit = parent2Node.ShowSplitLine = (p2Count > 1);
		}

		/// <summary>
		/// When the person has more than one relationship, lists the partner from each: Secondary
		/// when the person is Primary, otherwise Primary. The spouse already shown is skipped, and
		/// items reuse parentMenu_Click because they hold an IPerson.
		/// </summary>
		private void CreateSpousesMenu(IList<IRelationship> marriages)
		{
			contextMenuStripSpouses.Items.Clear();
			int count = 0;
			ToolStripMenuItem tsi = null;
			if (marriages != null && marriages.Count > 1)
			{
				foreach (IRelationship rel in marriages)
				{
					if (_selectedPerson.Equals(rel.Primary))
					{
						if (rel.Secondary != null)
						{
							count++;
							if (!EqualityComparer<IPerson>.Default.Equals(_spouse, rel.Secondary))
							{
								tsi = new System.Windows.Forms.ToolStripMenuItem();
								tsi.Text = rel.Secondary.Name.ToString();
								tsi.Tag = rel.Secondary;
								tsi.Click += new EventHandler(parentMenu_Click);
								contextMenuStripSpouses.Items.Add(tsi);
							}
						}
					}
					else if (rel.Primary != null)
					{
						count++;
						if (!EqualityComparer<IPerson>.Default.Equals(_spouse, rel.Primary))
						{
							tsi = new System.Windows.Forms.ToolStripMenuItem();
							tsi.Text = rel.Primary.Name.ToString();
							tsi.Tag = rel.Primary;
							tsi.Click += new EventHandler(parentMenu_Click);
							contextMenuStripSpouses.Items.Add(tsi);
						}
					}
				}
			}
			// With a single relationship count stays 0, so the split is hidden even though
			// AddNodes switched it on.
			spouseNode.ShowSplit = spouseNode.ShowSplitLine = (count > 1);
		}
		#endregion
		#endregion

		#region Constructors
		/// <summary>
		/// InitializeComponent must run first: it creates the container and the context menus that
		/// both the tool tip and AddNodes use.
		/// </summary>
		public ExDuplicateWizardMiniNav()
		{
			InitializeComponent();

			//Init Tool Tip
			this.toolTip = new ToolTip(this.components)
			{
				Active = true,
				AutoPopDelay = 5000,
				AutomaticDelay = 1000,
				ReshowDelay = 500,
				ShowAlways = true
			};
			AddNodes();
		}
		#endregion

		#region ObjDestructors
		/// <summary>
		/// Disposing the container releases the context menus and tool tip placed in it; the
		/// buttons go as child controls through the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// Creates the four context menus inside the components container, applies stored resources
		/// to them and to the control, and hooks the resize and paint handlers that place the
		/// buttons and draw the lines.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExDuplicateWizardMiniNav));
			this.contextMenuStripChildren = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.contextMenuStripSpouses = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.contextMenuStripFathers = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.contextMenuStripMothers = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.SuspendLayout();
			// 
			// contextMenuStripChildren
			// 
			this.contextMenuStripChildren.Name = "contextMenuStripChildren";
			this.contextMenuStripChildren.ShowImageMargin = false;
			resources.ApplyResources(this.contextMenuStripChildren, "contextMenuStripChildren");
			// 
			// contextMenuStripSpouses
			// 
			this.contextMenuStripSpouses.Name = "contextMenuStripChildren";
			this.contextMenuStripSpouses.ShowImageMargin = false;
			resources.ApplyResources(this.contextMenuStripSpouses, "contextMenuStripSpouses");
			// 
			// contextMenuStripFathers
			// 
			this.contextMenuStripFathers.Name = "contextMenuStripChildren";
			this.contextMenuStripFathers.ShowImageMargin = false;
			resources.ApplyResources(this.contextMenuStripFathers, "contextMenuStripFathers");
			// 
			// contextMenuStripMothers
			// 
			this.contextMenuStripMothers.Name = "contextMenuStripChildren";
			this.contextMenuStripMothers.ShowImageMargin = false;
			resources.ApplyResources(this.contextMenuStripMothers, "contextMenuStripMothers");
			// 
			// ExDuplicateWizardMiniNav
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Name = "ExDuplicateWizardMiniNav";
			resources.ApplyResources(this, "$this");
			this.Resize += new System.EventHandler(this.PeopleDetailsMiniNav_OnResize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.PeopleDetailsMiniNav_OnPaint);
			this.ResumeLayout(false);

		}
	}
}
