/*
 * Specializes the expression panel for date arithmetic. The top combo takes a date source: the Now
 * and Today entries, a date-safe field or a typed date. Each added row pairs one of fourteen add
 * or subtract time-unit operators with a numeric-safe field or a typed number. LoadExpression
 * fills the controls from a DateRHSExpression and GetExpression rebuilds one. In both directions a
 * position in the operator list stands for the DateOpEnum value.
 */
using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Drawing;
using System.Windows.Forms;

using TalroVel.MiForms.Validation;

namespace ExpBuilder
{
	internal class DateExpPanel : RHSExpPanel
	{
		// Component designer code
		private System.ComponentModel.Container components = null;
				

		internal DateExpPanel()
		{
			// The base constructor has already created _cbField and filled it through the
			// SetupFieldCombo override below, which is why InitializeComponent can resize it here.
			InitializeComponent();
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
			this.SuspendLayout();
			// 
			// _cbField
			// 
			this._cbField.DropDownWidth = 254;
			this._cbField.Name = "_cbField";
			this._cbField.Size = new System.Drawing.Size(266, 21);
			// 
			// _btnDelete
			// 
			this._btnDelete.Name = "_btnDelete";
			// 
			// _btnAddSubExp
			// 
			this._btnAddSubExp.Name = "_btnAddSubExp";
			// 
			// DateExpPanel
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Name = "DateExpPanel";
			this.ResumeLayout(false);

		}
		#endregion

		protected override void SetupFieldCombo(System.Windows.Forms.ComboBox xcb)
		{
			bool bHashIt = false;
			// The name-to-index table is built only while it is empty, on the first call, which
			// comes from the base constructor for _cbField. It therefore records positions in
			// _cbField: Now at 0, Today at 1 and the first date-safe field at 2.
			if (_xFieldHash.Count < 1)	// first time
			{
				bHashIt = true;
				_xFieldHash.Clear();
			}
			xcb.BeginUpdate();
			int ii = 0;
			// The top combo is told apart from row combos by reference; _cbField is assigned
			// before SetupControls calls this, so the test already holds on the first call.
			if (xcb == this._cbField)
			{
				// add 'now' 'today' pseudofields
				Field xfield = new Field(StringTable.Get("Now"),"DateTime.Now.ToString()","RulesEngine.currentDateString()","","",false,
					"DateTime.Now","new Date().getTime()",false,"","","","","","","","",StringTable.Get("Now"));
				xfield.IsInternalField = true;
				xcb.Items.Add(xfield);
				if (bHashIt)
					_xFieldHash.Add(StringTable.Get("Now"), ii++);
				
				xfield = new Field(StringTable.Get("Today"),"DateTime.Today.ToString()","RulesEngine.currentDayString()","","",false,
					"DateTime.Today","new Date().setHours(0,0,0,0)", false,"","","","","","","","",StringTable.Get("Today"));
				xfield.IsInternalField = true;
				xcb.Items.Add(xfield);
				if (bHashIt)
					_xFieldHash.Add(StringTable.Get("Today"), ii++);
				
				foreach (Field xfield2 in ExpBuilder.FieldList)
				{
					if (xfield2.IsDateSafe)
					{
						xcb.Items.Add(xfield2);
						if (bHashIt)
							_xFieldHash.Add(xfield2.ToString(), ii);
						// ii counts only the fields that were added, so skipped non-date fields
						// leave no gaps in the stored positions.
						ii++;
					}
				}
			}
			else
			{
				// Row combos hold the amount to add or subtract, so only numeric-safe fields are
				// offered and nothing is hashed.
				foreach (Field xfield in ExpBuilder.FieldList)
				{
					if (xfield.IsNumericSafe)
						xcb.Items.Add(xfield);
				}
			}
			xcb.EndUpdate();
			xcb.TextChanged += new System.EventHandler(this.FieldCombo_TextChanged);
		}
		
		protected override void SetupOperatorCombo(ComboBox xcb, OpTuple xot)
		{
			xcb.BeginUpdate();
			// The order of these fourteen entries is the mapping to DateOpEnum: loading casts the
			// enum to an index and GetExpression casts the index back, so any reordering must
			// follow the enum.
			xcb.Items.Add(StringTable.Get("DateOp_AddYears"));
			xcb.Items.Add(StringTable.Get("DateOp_SubtractYears"));
			xcb.Items.Add(StringTable.Get("DateOp_AddMonths"));
			xcb.Items.Add(StringTable.Get("DateOp_SubtractMonths"));
			xcb.Items.Add(StringTable.Get("DateOp_AddWeeks"));
			xcb.Items.Add(StringTable.Get("DateOp_SubtractWeeks"));
			xcb.Items.Add(StringTable.Get("DateOp_AddDays"));
			xcb.Items.Add(StringTable.Get("DateOp_SubtractDays"));
			xcb.Items.Add(StringTable.Get("DateOp_AddHours"));
			xcb.Items.Add(StringTable.Get("DateOp_SubtractHours"));
			xcb.Items.Add(StringTable.Get("DateOp_AddMinutes"));
			xcb.Items.Add(StringTable.Get("DateOp_SubtractMinutes"));
			xcb.Items.Add(StringTable.Get("DateOp_AddSeconds"));
			xcb.Items.Add(StringTable.Get("DateOp_SubtractSeconds"));
			xcb.EndUpdate();
			if (xot != null)
			{
				DateOpTuple xdot = (DateOpTuple)xot;
				xcb.SelectedIndex = (int)xdot.Op;
			}
		}

		public override bool FieldValueOK(System.Windows.Forms.ComboBox xcb)
		{
			// A chosen list entry is always acceptable; otherwise the typed text is judged
			// according to which combo holds it.
			if (xcb.SelectedItem != null)
				return true;

			// check field
			if (xcb == this._cbField)
			{
				// a literal date is OK too
				if (xcb.Text != "")
				{
					try 
					{
						// The top combo accepts text that DateTime.Parse reads under en-US rules
						// (month before day); any parse failure is swallowed and falls through to
						// false.
						System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
						DateTime.Parse(xcb.Text, ci);
						return true;
					}
					catch
						{}
				}
			}
			else
			{
				// Row amounts may hold only digits, '-' and '/'. Stripping every other character
				// must leave the text unchanged, so "12" passes and "1.5" fails. Empty text passes
				// because nothing is removed.
				string test = Regex.Replace(xcb.Text, "[^-/\\d]", "");
				if (test == xcb.Text)
					return true;
			}
			return false;
		}

		public void LoadExpression(DateRHSExpression xexp)
		{
			if (xexp == null)
				return;
			if (xexp.Operands.Count < 1)
				return;
			// Operand 0 is the date source shown in the top combo; each later operand becomes one
			// appended row.
			DateOpTuple xDOT0 = (DateOpTuple)xexp.Operands[0];
			if (xDOT0.IsField)
			{
				foreach (Field xfield in _cbField.Items)
				{
					// Fields are matched by Name against the combo items; if none matches, the
					// field's display text is shown as typed text instead.
					if (xfield.Name == xDOT0.Field.Name)
					{
						_cbField.SelectedItem = xfield;
						break;
					}
				}
				if (_cbField.SelectedItem == null)
					_cbField.Text = xDOT0.Field.Display;
			}
			else
				_cbField.Text = xDOT0.Literal;

			for (int ii=1; ii<xexp.Operands.Count; ii++)
			{
				AddRow((DateOpTuple)xexp.Operands[ii]);
			}
		}

		public  DateRHSExpression GetExpression()
		{
			DateRHSExpression xexp = new DateRHSExpression();
			DateOpTuple xDOT = new DateOpTuple();
			// Typed text that exactly matches a list entry is first turned into a selection, so it
			// is saved as a field rather than as a literal.
			CheckFieldMatch(_cbField);
			if (_cbField.SelectedItem != null)
				xDOT.Field = (Field)_cbField.SelectedItem;
			else
				xDOT.Literal = _cbField.Text;
			xexp.Operands.Add(xDOT);
			// _xOperatorCombos and _xFieldCombos are parallel, so index ii gives one row's
			// operator and operand.
			for (int ii=0; ii<_xOperatorCombos.Count; ii++)
			{
				ComboBox cbOp = (ComboBox)_xOperatorCombos[ii];
				ComboBox cbField = (ComboBox)_xFieldCombos[ii];
				xDOT = new DateOpTuple();
				CheckFieldMatch(cbField);
				if (cbField.SelectedItem != null)
					xDOT.Field = (Field)cbField.SelectedItem;
				else
					xDOT.Literal = cbField.Text;
				xDOT.Op = (DateOpEnum)cbOp.SelectedIndex;
				xexp.Operands.Add(xDOT);
			}
			return xexp;
		}

		protected override void ValidateFieldValue(ComboBox xcb)
		{
			// Only typed row amounts are cleaned. Assigning the stripped text raises TextChanged
			// again, and on that second pass the text is already clean, so the cycle stops after
			// one repeat.
			if (xcb.SelectedItem == null && xcb != this._cbField)
			{
				string test = Regex.Replace(xcb.Text, "[^-/\\d]", "");
				if (test != xcb.Text)
					xcb.Text = test;
			}
		}
	}
	
}
