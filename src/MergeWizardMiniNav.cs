/*
 * Draws a compact family view of five split buttons: the focus person in the centre, a child to
 * the left, a spouse on the row below and two parents stacked on the right, linked by painted
 * lines. SelectedPersonInfo is the single way in. It stores the person, spouse, child and parents
 * in fields and button tags, enables each button, writes labels and rebuilds the drop-down lists
 * of other relatives. Button and menu clicks only raise OnPersonSelected with the picked relative.
 * Resizing recomputes the layout and labels, and painting draws lines from the current button
 * bounds.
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
	/// Hidden from the designer toolbox; the host creates it in code and must feed it through
	/// SelectedPersonInfo before its buttons show anyone.
	/// </summary>
	[ToolboxItem(false)]
	public class MergeWizardMiniNav : UserControl
	{
		#region Delegates
		/// <summary>
		/// Handler shape for OnPersonSelected: gets the relative chosen from a button or a
		/// drop-down item.
		/// </summary>
		public delegate void PersonSelected(IPerson p);
		#endregion

		#region Events
		/// <summary>
		/// Raised only when subscribed, with the person held in the clicked button's Tag or the
		/// clicked menu item's Tag.
		/// </summary>
		public event PersonSelected OnPersonSelected;
		#endregion

		#region Properties
		#endregion

		#region Private
		#region Variables
		/// <summary>
		/// Enters the layout only as FindButtonWidth / 3, which integer division makes 3 pixels off
		/// each button's width.
		/// </summary>
		private int FindButtonWidth = 10;
		/// <summary>
		/// These buttons come from AddNodes after InitializeComponent, so they are still null
		/// during construction; the resize handler allows for that.
		/// </summary>
		MiniNavSplitButton childNode;
		MiniNavSplitButton selectedPersonNode;
		MiniNavSplitButton spouseNode;
		MiniNavSplitButton parent1Node;
		MiniNavSplitButton parent2Node;
		/// <summary>
		/// State written by SelectedPersonInfo; each person field matches its button's Tag, and the
		/// menu builders omit whoever these fields currently hold.
		/// </summary>
		private IPerson _selectedPerson;
		/// <summary>
		/// Relationship used to choose the spouse; the parent buttons' click handlers replace it
		/// with the relationship joining the two parents.
		/// </summary>
		private IRelationship _relationship;
		private IPerson _child;
		private IPerson _spouse;
		private IPerson _parent1;
		private IPerson _parent2;
		private System.Windows.Forms.ToolTip toolTip;
		/// <summary>
		/// Container holding the four context menus and the tool tip; Dispose frees them through
		/// it.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private ToolStripSeparator _seperator = new ToolStripSeparator();
		private System.Windows.Forms.ContextMenuStrip contextMenuStripChildren;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripSpouses;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripFathers;
		private System.Windows.Forms.ContextMenuStrip contextMenuStripMothers;

		#endregion

		#region Methods
		/// <summary>
		/// Builds the five buttons and connects each clickable one to its handler and context menu.
		/// The menus are read here, so InitializeComponent has to have run. The centre button has
		/// no click handler or menu and is flagged Selected.
		/// </summary>
		private void AddNodes()
		{
			childNode = new MiniNavSplitButton();
			childNode.Click += new System.EventHandler(childNode_Click);
			childNode.ContextMenuStrip = contextMenuStripChildren;
			selectedPersonNode = new MiniNavSplitButton();
			selectedPersonNode.ShowSplitLine = false;
			selectedPersonNode.Selected = true;
			spouseNode = new MiniNavSplitButton();
			// Switched on here, but CreateSpousesMenu sets the spouse split again from the
			// relationship count on every SelectedPersonInfo call.
			spouseNode.ShowSplit = true;
			spouseNode.ShowSplitLine = true;
			spouseNode.Click += new System.EventHandler(spouseNode_Click);
			spouseNode.ContextMenuStrip = contextMenuStripSpouses;
			parent1Node = new MiniNavSplitButton();
			parent1Node.Click += new System.EventHandler(parent1Node_Click);
			parent1Node.ContextMenuStrip = contextMenuStripFathers;
			parent2Node = new MiniNavSplitButton();
			parent2Node.Click += new System.EventHandler(parent2Node_Click);
			parent2Node.ContextMenuStrip = contextMenuStripMothers;

			this.Controls.Add(childNode);
			this.Controls.Add(selectedPersonNode);
			this.Controls.Add(spouseNode);
			this.Controls.Add(parent1Node);
			this.Controls.Add(parent2Node);
		}

		/// <summary>
		/// Raises the event for the clicked second parent. First it looks through the first
		/// parent's relationships for one including the clicked person and keeps it in
		/// _relationship. The last match wins, and without a first parent _relationship is
		/// unchanged.
		/// </summary>
		private void parent2Node_Click(object sender, EventArgs e)
		{
			MiniNavSplitButton btn = (MiniNavSplitButton)sender;
			// An empty parent slot has a null Tag, so a click on it does nothing.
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
		/// Same steps as the second-parent handler with the roles swapped: the second parent's
		/// relationships are searched for one including the clicked first parent, which becomes
		/// _relationship.
		/// </summary>
		private void parent1Node_Click(object sender, System.EventArgs e)
		{
			MiniNavSplitButton btn = (MiniNavSplitButton)sender;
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
		/// Raises the event for the spouse on the button; none of the control's fields change, so
		/// the chart only moves on the next SelectedPersonInfo call.
		/// </summary>
		private void spouseNode_Click(object sender, System.EventArgs e)
		{
			IPerson spouse = null;
			MiniNavSplitButton btn = (MiniNavSplitButton)sender;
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
		/// Raises the event for the shown child and changes no field. While NoChildrenLabel is
		/// displayed the Tag is null and the click is ignored.
		/// </summary>
		private void childNode_Click(object sender, System.EventArgs e)
		{
			MiniNavSplitButton btn = (MiniNavSplitButton)sender;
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
		/// Places the buttons in three columns. Standard buttons are (Width - 17) / 3 - 3 wide and
		/// 19 high; the spouse is 21 narrower and 18 high. For Width 290 that gives 273 / 3 - 3 =
		/// 88 and 67. Child at x = 2, person 5 pixels past the child, spouse one row lower 15
		/// pixels past the child's edge, and parents 7 pixels past the person at y = 2 and y = 24.
		/// </summary>
		private void PeopleDetailsMiniNav_OnResize(object sender, EventArgs e)
		{
			// The Resize handler is attached in InitializeComponent before AddNodes runs, so a
			// resize raised then finds the buttons null.
			if (childNode != null)
			{
				childNode.Location = new Point(2, 10);
				childNode.Size = new Size((int)((this.Width - 17) / 3) - (FindButtonWidth / 3), 19);
			}
			if (selectedPersonNode != null)
			{
				// Later positions read the child's and person's new bounds, so these assignments
				// must stay in this order.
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

			// The new widths change how much of each name fits, so labels are formatted again;
			// Invalidate repaints the lines to match.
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
		/// Uses the buttons' current bounds, so it depends on the resize layout. One straight line
		/// joins child and person at mid-height. From the person's right edge a 5-pixel stub leads
		/// to a vertical that reaches each parent's mid-height, and horizontals then run to each
		/// parent. With tops at y = 10, y = 2 and y = 24 and heights of 19, the midpoints are y =
		/// 19, y = 11 and y = 33.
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
		/// Single entry point: receives the focus person plus an optional relationship, child,
		/// father and mother and a DisabledPeople list. It sets fields, tags, enabled states,
		/// labels and menus. info.Person must be non-null, and DisabledPeople is consulted for
		/// every shown relative with a valid ID.
		/// </summary>
		public void SelectedPersonInfo(SubSelectPersonInfo info)
		{
			selectedPersonNode.Tag = _selectedPerson = info.Person;
			// Spouse choice: when the person is the relationship's Primary, the spouse is
			// Secondary, else the person's own Spouse, else none. When a Secondary exists and the
			// person is not Primary, the spouse is Primary if the person is that Secondary, else
			// the own Spouse, else none. Example: Primary A, Secondary B, focus B gives A.
			bool bDone = false;
			//Set the spouse if we can
			if (info.DisplayedRelationship != null)
			{
				_relationship = info.DisplayedRelationship;
				if ((_relationship.Primary != null) && (_selectedPerson.ID == _relationship.Primary.ID))
				{
					// Set so the second-side check below cannot overwrite the spouse chosen here.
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

				if (!bDone && (_relationship.Secondary != null))
				{
					if (_selectedPerson.ID == _relationship.Secondary.ID)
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

			// Enabled only for a present person whose ID is valid and not in DisabledPeople. A
			// disabled spouse still shows its name; child and parents follow the same test.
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

			// Child choice: a given DisplayedChild wins. Otherwise a child of the preferred
			// relationship is used, with the first listed child as fallback. No preferred
			// relationship or no children leaves the slot empty.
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

			// Parent choice: explicit DisplayedFather and DisplayedMother are used directly, and
			// the person's recorded Father and Mother are used only when neither was passed.
			// Example: passing only a father F shows F and leaves the mother slot empty, even if
			// the person has a Mother.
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

			// Labels first, from the fields just set. The menus are built after them because they
			// exclude whoever those fields now hold.
			SetNodeText();

			//Add Dropdowns last or they will get overwritten
			CreateContextMenus();
		}

		/// <summary>
		/// Sets each label by formatting the name for the button's font and its width less 15, so
		/// an 88-pixel button formats for 73. Missing relatives get fixed labels, and the centre
		/// label is left alone when no person is set.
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
		/// Rebuilds all three kinds of menu from the focus person's parent relationships and own
		/// relationships. With no person set nothing is rebuilt.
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
		/// Collects children across all of the person's relationships, keeps each PersonID once,
		/// orders them by birth via ChildDateComparer and adds every child but the one displayed.
		/// Each item's Tag is the IChild, which item_Click unwraps.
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
						// Counts every child entry before repeats are dropped; this count alone
						// switches the split arrow.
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
		/// Children menu items keep an IChild, so its Person is what gets reported.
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
		/// Serves both parent and spouse menus, whose items keep the IPerson itself.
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
		/// Builds father and mother lists only when there is more than one parent relationship.
		/// Non-null Primaries count for the first parent and non-null Secondaries for the second,
		/// and the parent already shown is omitted. Example: three parent relationships sharing one
		/// Secondary give p2Count 3 and a visible split, but no mother entries when that Secondary
		/// is the one shown.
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
						// A null _parent1 compares unequal to every Primary here, so all of them
						// are listed.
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
		/// With more than one relationship, adds the partner from each: the Secondary when the
		/// focus person is Primary, otherwise the Primary. The shown spouse is skipped, and
		/// parentMenu_Click handles the items since they hold an IPerson.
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
			// A single relationship leaves count at 0 and hides the split that AddNodes turned on.
			spouseNode.ShowSplit = spouseNode.ShowSplitLine = (count > 1);
		}
		#endregion
		#endregion

		#region Constructors
		/// <summary>
		/// InitializeComponent runs first because it creates the container for the tool tip and the
		/// menus that AddNodes attaches.
		/// </summary>
		public MergeWizardMiniNav()
		{
			InitializeComponent();

			//Init Tool Tip
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.toolTip.Active = true;
			this.toolTip.AutoPopDelay = 5000;
			this.toolTip.AutomaticDelay = 1000;
			this.toolTip.ReshowDelay = 500;
			this.toolTip.ShowAlways = true; 
			AddNodes();
		}
		#endregion

		#region ObjDestructors
		/// <summary>
		/// Disposing the container frees the menus and tool tip inside it; the buttons are child
		/// controls and go with the base class.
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
		/// Puts the four context menus in the components container, applies stored resources to
		/// them and to the control, and attaches the resize and paint handlers that place the
		/// buttons and draw the lines.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MergeWizardMiniNav));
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
			// MergeWizardMiniNav
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.Name = "MergeWizardMiniNav";
			resources.ApplyResources(this, "$this");
			this.Resize += new System.EventHandler(this.PeopleDetailsMiniNav_OnResize);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.PeopleDetailsMiniNav_OnPaint);
			this.ResumeLayout(false);

		}
	}
}
