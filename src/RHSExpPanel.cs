/*
 * Base control for the right-hand side of an expression: a top field combo followed by any number
 * of rows. Each row is a small panel holding a delete button, an operator combo and an operand
 * combo. Rows live in parallel lists indexed alike, plus a table from row panel to delete button
 * and a table from field text to item position. Every edit goes through FireExpressionChanged,
 * which re-validates, enables the add button only for a valid expression, and raises
 * ExpressionChanged. Mouse entry is forwarded to the parent SubExpPanel, and ShowDynamicButtons
 * tints the control and shows or hides the buttons.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using TalroVel.MiForms.Validation;

namespace ExpBuilder
{
	/// <summary>
	/// Summary description for RHSExpPanel.
	/// </summary>
	public class RHSExpPanel : System.Windows.Forms.UserControl
	{
		#region Designer code
		protected System.Windows.Forms.ComboBox _cbField;
		private System.Windows.Forms.ToolTip toolTip1;
		protected System.Windows.Forms.Button _btnAddSubExp;
		protected System.Windows.Forms.Button _btnDelete;
		private System.ComponentModel.IContainer components;
		#endregion

		#region Events
		public event System.EventHandler ExpressionChanged;

		protected void FireExpressionChanged()
		{
			// A new row cannot be added until every existing row is complete, because the add
			// button is enabled only while IsValid holds.
			_btnAddSubExp.Enabled = IsValid();
			if (ExpressionChanged != null)
				ExpressionChanged(this, new EventArgs());
		}
		#endregion

		/// <summary>
		/// _xSubExpPanels, _xOperatorCombos and _xFieldCombos hold one entry per row at the same
		/// index and must be added to and removed from together; _xPanelButtons maps a row panel to
		/// its delete button.
		/// </summary>
		protected ArrayList				_xSubExpPanels = new ArrayList();
		protected Hashtable				_xPanelButtons = new Hashtable();
		protected ArrayList				_xFieldCombos = new ArrayList();
		protected ArrayList				_xOperatorCombos = new ArrayList();
		/// <summary>
		/// Maps field text to its position among the combo items; filled only on the first
		/// SetupFieldCombo call and used by CheckFieldMatch.
		/// </summary>
		protected Hashtable				_xFieldHash = new Hashtable();
 
		public RHSExpPanel()
		{
			InitializeComponent();
			_btnDelete.Image = ExpBuilder._xDeleteImage;
			_btnAddSubExp.Image = ExpBuilder._xAddImage;
			// SetupControls calls the virtual SetupFieldCombo, so a derived override runs here,
			// before the derived constructor body.
			SetupControls();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._btnDelete = new System.Windows.Forms.Button();
			this._btnAddSubExp = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// _btnDelete
			// 
			this._btnDelete.Anchor = (System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this._btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnDelete.ForeColor = System.Drawing.SystemColors.ControlDark;
			this._btnDelete.Location = new System.Drawing.Point(40, 32);
			this._btnDelete.Name = "_btnDelete";
			this._btnDelete.Size = new System.Drawing.Size(24, 24);
			this._btnDelete.TabIndex = 4;
			this.toolTip1.SetToolTip(this._btnDelete, "Delete operator");
			this._btnDelete.Visible = false;
			// 
			// _btnAddSubExp
			// 
			this._btnAddSubExp.BackColor = System.Drawing.SystemColors.Control;
			this._btnAddSubExp.Enabled = false;
			this._btnAddSubExp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnAddSubExp.ForeColor = System.Drawing.SystemColors.Control;
			this._btnAddSubExp.Location = new System.Drawing.Point(4, 32);
			this._btnAddSubExp.Name = "_btnAddSubExp";
			this._btnAddSubExp.Size = new System.Drawing.Size(24, 24);
			this._btnAddSubExp.TabIndex = 3;
			this._btnAddSubExp.Text = "...";
			this.toolTip1.SetToolTip(this._btnAddSubExp, "Add operator");
			this._btnAddSubExp.Visible = false;
			this._btnAddSubExp.Click += new System.EventHandler(this.btnAddSubExp_Click);
			// 
			// RHSExpPanel
			// 
			this.Controls.Add(this._btnDelete);
			this.Controls.Add(this._btnAddSubExp);
			this.Name = "RHSExpPanel";
			this.Size = new System.Drawing.Size(344, 60);
			this.MouseEnter += new System.EventHandler(this.RHSExpPanel_MouseEnter);
			this.ResumeLayout(false);

		}
		#endregion

		#region Protected routines
		protected void SetupControls()
		{
			// _cbField is assigned before SetupFieldCombo runs so that an override can recognise
			// it by reference.
			this._cbField = new System.Windows.Forms.ComboBox();
			SetupFieldCombo(_cbField);
			_cbField.MaxDropDownItems = 20;
			_cbField.DropDownWidth = _cbField.Width * 2;
			_cbField.Location = new Point(0,8);
			this.Controls.Add(_cbField);
		}

		internal bool IsValid()
		{
			// With the base FieldValueOK always returning true, only an empty operator makes the
			// base class invalid; derived classes tighten the field checks.
			if (!FieldValueOK(_cbField))
				return false;	// field val
			foreach (ComboBox xcb in _xOperatorCombos)
			{
				if (xcb.Text == "")
					return false;	// op val
			}
			foreach (ComboBox xcb in _xFieldCombos)
			{
				if (!FieldValueOK(xcb))
					return false;	// field val
			}
			return true;
		}

		public virtual bool FieldValueOK(System.Windows.Forms.ComboBox xcb)
		{
			return true;
		}

		protected void ShowDynamicButtons(Panel xpanel, bool bshow)
		{
			if (bshow)
			{
				xpanel.BackColor = ExpBuilder.HoverColor;
				Button xbtn = (Button)_xPanelButtons[xpanel];
				// The button colours are set to the panel background so the flat button blends
				// into the hover tint.
				xbtn.BackColor = xpanel.BackColor;
				xbtn.ForeColor = xpanel.BackColor;
				xbtn.Visible = true;
			}
			else
			{
				xpanel.BackColor = this.BackColor;
				Button xbtn = (Button)_xPanelButtons[xpanel];
				xbtn.Visible = false;
			}
		}
		internal void ShowDynamicButtons(bool bshow)
		{
			if (bshow)
			{
				this.BackColor = ExpBuilder.HoverColor;
				foreach (Panel xpanel in _xSubExpPanels)
				{
					xpanel.BackColor = this.BackColor;
					Button xbtn = (Button)_xPanelButtons[xpanel];
					xbtn.BackColor = this.BackColor;
					xbtn.ForeColor = this.BackColor;
					xbtn.Visible = true;
				}
				_btnAddSubExp.BackColor = this.BackColor;
				_btnAddSubExp.ForeColor = this.BackColor;
				_btnAddSubExp.Visible = true;
			}
			else
			{
				this.BackColor = System.Drawing.SystemColors.Control;
				foreach (Panel xpanel in _xSubExpPanels)
				{
					xpanel.BackColor = this.BackColor;
					Button xbtn = (Button)_xPanelButtons[xpanel];
					xbtn.Visible = false;
				}
				_btnAddSubExp.Visible = false;
			}
		}

		protected void xPanel_MouseEnter(object sender, System.EventArgs e)
		{
			RHSExpPanel_MouseEnter(sender,null);
		}
		/// <summary>
		/// The control must sit directly inside a SubExpPanel, since the cast on Parent fails
		/// otherwise.
		/// </summary>
		protected void RHSExpPanel_MouseEnter(object sender, System.EventArgs e)
		{
			((SubExpPanel)this.Parent).SubExpPanel_MouseEnter(this, null);
		}

		private void ClearRows()
		{
			// Panels are removed from Controls before disposal; disposing a panel also disposes
			// its button and combos.
			foreach (Panel xpanel in _xSubExpPanels)
			{
				this.Controls.Remove(xpanel);
				xpanel.Dispose();
			}
			_xSubExpPanels.Clear();
			_xPanelButtons.Clear();
			_xOperatorCombos.Clear();
			_xFieldCombos.Clear();
		}

		protected void DeleteSubExpPanel(Panel xdelpanel)
		{
			if (MessageBox.Show(StringTable.Get("Confirm_del_operator"),"",MessageBoxButtons.YesNo,MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			bool bfound = false;
			// Every row below the deleted one moves up by its height. For example, deleting the
			// first of three 28-pixel rows moves the other two up 28 and shrinks the control by
			// 28.
			foreach (Panel xpanel in _xSubExpPanels)
			{
				if (bfound)
					xpanel.Top -= xdelpanel.Height;
				if (xpanel == xdelpanel)
					bfound = true;
			}
			if (bfound)
			{
				// The index is read before the panel leaves _xSubExpPanels, so the same position
				// is removed from the operator and field lists and all three stay aligned.
				int ii = _xSubExpPanels.IndexOf(xdelpanel);
				_xOperatorCombos.RemoveAt(ii);
				_xFieldCombos.RemoveAt(ii);
				this.Controls.Remove(xdelpanel);
				xdelpanel.Dispose();
				_xSubExpPanels.Remove(xdelpanel);
				_xPanelButtons.Remove(xdelpanel);
				_btnAddSubExp.Top -= xdelpanel.Height;
				this.Height -= xdelpanel.Height;
				this.FireExpressionChanged();
			}
		}
		protected void xButton_Click(object sender, System.EventArgs e)
		{
			Button xbtn = (Button)sender;
			foreach (Panel xpanel in _xSubExpPanels)
			{
				// The row is found by comparing the clicked button with each panel's stored delete
				// button.
				if (_xPanelButtons[xpanel] == xbtn)
				{
					DeleteSubExpPanel(xpanel);
					break;
				}
			}
		}

		protected Button CloneDeleteButton()
		{
			Button xbtn = new Button();
			xbtn.Size = _btnDelete.Size;
			xbtn.FlatStyle = _btnDelete.FlatStyle;
			xbtn.Image = _btnDelete.Image;
			xbtn.ForeColor = _btnDelete.ForeColor;
			// Visible is copied from the template, which InitializeComponent hides, so new delete
			// buttons start hidden until hover.
			xbtn.Visible = _btnDelete.Visible;
			toolTip1.SetToolTip(xbtn,toolTip1.GetToolTip(_btnDelete));
			return xbtn;
		}
		#endregion

		#region Virtual methods
		protected virtual void SetupOperatorCombo(ComboBox xcb, OpTuple xot)
		{
		}

		protected virtual void SetupFieldCombo(System.Windows.Forms.ComboBox xcb)
		{
			bool bHashIt = false;
			// Field texts must be distinct, since Hashtable.Add throws on a repeated key.
			if (_xFieldHash.Count < 1)	// first time
			{
				bHashIt = true;
				_xFieldHash.Clear();
			}
			xcb.BeginUpdate();
			int ii = 0;
			foreach (Field xfield in ExpBuilder.FieldList)
			{
				xcb.Items.Add(xfield);
				if (bHashIt)
					_xFieldHash.Add(xfield.ToString(), ii);
				ii++;
			}
			xcb.EndUpdate();
			xcb.TextChanged += new System.EventHandler(this.FieldCombo_TextChanged);
			xcb.SelectedIndexChanged += new System.EventHandler(this.FieldCombo_SelectedIndexChanged);
		}
		
		protected void AddRow(OpTuple xot)
		{
			Panel xpanel = new Panel();
			xpanel.Width = 344;
			xpanel.Height = 28;
			// A new row takes the bottom 28-pixel strip where the add button sits and pushes the
			// button down. With the initial height of 60, the first row goes to y 32, the control
			// grows to 88 and the button moves from 32 to 60.
			xpanel.Location = new Point(0,this.Height - 28);
			xpanel.MouseEnter += new EventHandler(this.xPanel_MouseEnter);
			// give it to RHSExpPanel_MouseEnter
			_xSubExpPanels.Add(xpanel);

			Button xbtn = this.CloneDeleteButton();
			xbtn.Location = new Point(4, 2);
			xbtn.Click += new EventHandler(this.xButton_Click);
			_xPanelButtons.Add(xpanel, xbtn);
			xpanel.Controls.Add(xbtn);

			ComboBox xocb = new System.Windows.Forms.ComboBox();
			SetupOperatorCombo(xocb,xot);
			// A single operator is selected automatically. Otherwise the row starts with no
			// operator, which keeps IsValid false and the add button disabled until one is chosen.
			if (xocb.Items.Count == 1)
				xocb.SelectedIndex = 0;
			xocb.SelectedIndexChanged += new System.EventHandler(this.xOperatorCB_SelectedIndexChanged);
			xocb.Width = 120;
			xocb.DropDownWidth = xocb.Width;
			xocb.Location = new Point(32,2);
			xocb.MaxDropDownItems = xocb.Items.Count;
			xocb.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			xpanel.Controls.Add(xocb);
			_xOperatorCombos.Add(xocb);

			ComboBox xcb = new ComboBox();
			SetupFieldCombo(xcb);
			xcb.Width = 104;
			xcb.DropDownWidth = xcb.Width * 2;
			xcb.Location = new Point(xocb.Right + 10, xocb.Top);
			xcb.MaxDropDownItems = 20;
			xpanel.Controls.Add(xcb);
			_xFieldCombos.Add(xcb);

			this.Controls.Add(xpanel);
			this.Height += 28;
			_btnAddSubExp.Top += 28;
			// Operand text is set after the combo is on the panel. When the text changes this
			// raises TextChanged, with its validation and change notice. GetExpression later
			// resolves matching text to a field through CheckFieldMatch.
			if (xot != null)
				if (xot.IsField)
					xcb.Text = xot.Field.Display;
				else
					xcb.Text = xot.Literal;
			FireExpressionChanged();
		}

		#endregion
		// event handlers
		private void btnAddSubExp_Click(object sender, System.EventArgs e)
		{
			AddRow(null);
		}
		private void xOperatorCB_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			FireExpressionChanged();
		}
		protected virtual void ValidateFieldValue(ComboBox xcb)
		{
		}
	
		protected void FieldCombo_TextChanged(object sender, System.EventArgs e)
		{
			ComboBox xcb = (ComboBox)sender;
			// Clearing the text also clears the selection, so validation sees no chosen item.
			if (xcb.Text == "")
				xcb.SelectedItem = null;
			ValidateFieldValue(xcb);
			FireExpressionChanged();
		}
		private void FieldCombo_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			Console.WriteLine("sel index for " + ((ComboBox)sender).Name + " changed...");
		}
		protected void CheckFieldMatch(ComboBox xcb)
		{
			// if they typed in an exact match but did not choose it on the dropdown
			// we want to match it; otherwise they can get a failed match
			if (xcb.SelectedItem == null && _xFieldHash.Contains(xcb.Text))
				xcb.SelectedItem = xcb.Items[(int)_xFieldHash[xcb.Text]];
		}

	}
}
