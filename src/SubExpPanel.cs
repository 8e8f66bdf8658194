/*
 * A Windows Forms row for building one condition. The row has an optional AND/OR combo, a field
 * combo, a comparison operator combo, and a right-hand-side panel picked by the operator's context
 * (numeric, date or string). Choosing a field rebuilds the operator list to match what that field
 * supports. Choosing an operator creates or shows the matching right-hand-side panel and sizes the
 * row to it. Changes in the combos and panels go through FireExpressionChanged, while
 * LoadExpression and GetExpression move a SubExp into and out of the controls. The owning
 * ExpBuilder supplies the field list, images, hover colour and ThenMode, and carries out delete,
 * move and highlighting.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using TalroVel.MiForms.Validation;


namespace ExpBuilder
{
	/// <summary> UserControl for building subexpressions. </summary>
	public class SubExpPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Owning builder, used for ThenMode, row highlighting, delete and move requests; it is
		/// fixed at construction.
		/// </summary>
		ExpBuilder _xExpBuilder;
		
		//----------------------------------------------------------------
		// Events.
		//----------------------------------------------------------------
		
		public event EventHandler ExpressionChanged;
		/// <summary>
		/// Keeps the copy button's enabled state in step with IsValid, so an incomplete row cannot
		/// be copied, then notifies listeners such as the builder.
		/// </summary>
		protected void FireExpressionChanged() 
		{
			if (_btnCopy != null)
				_btnCopy.Enabled = IsValid();
			if (ExpressionChanged != null) ExpressionChanged(this, new EventArgs());
		}

				
		/// <summary>
		/// Setting ShowBooleanOperator only stores the flag; the combo's visibility changes on the
		/// next ResetCombos call.
		/// </summary>
		bool _bShowBooleanOperator = false;
		public bool ShowBooleanOperator
		{
			get
			{
				return _bShowBooleanOperator;
			}
			set
			{
				_bShowBooleanOperator = value;
			}
		}

		/// <summary>
		/// Assignment operators are listed only while both AllowAssignment and ShowAssignment are
		/// true, and a change takes effect at the next ResetCombos.
		/// </summary>
		bool _bAllowAssignment = true;
		public bool AllowAssignment
		{
			get
			{
				return _bAllowAssignment;
			}
			set
			{
				_bAllowAssignment = value;
			}
		}

		/// <summary>
		/// Second half of the assignment gate; ResetCombos overwrites this from its argument each
		/// time it runs.
		/// </summary>
		bool _bShowAssignment = true;
		public bool ShowAssignment
		{
			get
			{
				return _bShowAssignment;
			}
			set
			{
				_bShowAssignment = value;
			}
		}

		/// <summary>
		/// Convenience constructor for a row without the AND/OR combo.
		/// </summary>
		public SubExpPanel(ExpBuilder xbuilder) : this(xbuilder, false) {}
		
		//----------------------------------------------------------------
		// Constructor and adding controls
		//----------------------------------------------------------------
		public SubExpPanel(ExpBuilder xbuilder, bool bShowBoolean)
		{
			_xExpBuilder = xbuilder;
			_bShowBooleanOperator = bShowBoolean;

			// Must run before SetupControls, which assigns images to the buttons created here.
			InitializeComponent();

			SetupControls();
		}

		/// <summary>
		/// Moves focus to the field combo and asks the builder to treat this row as the active one.
		/// </summary>
		public void SetFocus() 
		{
			_cbField.Focus();
			_xExpBuilder.ToggleDynamicButtons(this);
		}

		/// <summary>
		/// Applies the boolean visibility first, then rebuilds the operator list for the selected
		/// field; with no field selected it returns and leaves the operator list as it was.
		/// </summary>
		public void ResetCombos(bool bShowBooleanOperator, bool bShowAssignment)
		{
			
			_bShowBooleanOperator = bShowBooleanOperator;
			_cbBooleanOperator.Visible = _bShowBooleanOperator;

			_bShowAssignment = bShowAssignment;			

			TalroVel.MiForms.Validation.Field xfield = (TalroVel.MiForms.Validation.Field) _cbField.SelectedItem;
			if (xfield == null) return;
			
			// Remembered so the user's operator can be restored if it is still allowed after the
			// rebuild.
			TalroVel.MiForms.Validation.ComparisonOperator xcompOp = (TalroVel.MiForms.Validation.ComparisonOperator) _cbOperator.SelectedItem;
			_cbOperator.BeginUpdate();
			_cbOperator.Items.Clear();
			ArrayList operatorList = null;
			// ThenMode selects a different master list of operators to filter.
			if (_xExpBuilder.ThenMode)
			{
				operatorList = TalroVel.MiForms.Validation.ComparisonOperator.AllThenOperators;
			}
			else
			{
				operatorList = TalroVel.MiForms.Validation.ComparisonOperator.AllOperators;
			}
			// An operator is kept when the field supports its context, and an assignment operator
			// also needs both assignment flags; for a numeric-safe field with ShowAssignment
			// false, numeric comparisons are listed but numeric assignment is not.
			foreach (TalroVel.MiForms.Validation.ComparisonOperator xop in operatorList)
			{
				switch (xop.ComparisonContext) 
				{
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Numeric:
						if (xfield.IsNumericSafe) 
						{
							if (xop.Comparison == TalroVel.MiForms.Validation.ComparisonEnum.Assignment )
							{
								if (_bAllowAssignment && _bShowAssignment)
									_cbOperator.Items.Add(xop);
							}
							else
							{
								_cbOperator.Items.Add(xop);
							}
						}
						break;
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Date:
						if (xfield.IsDateSafe) 
						{
							if (xop.Comparison == TalroVel.MiForms.Validation.ComparisonEnum.Assignment )
							{
								if (_bAllowAssignment && _bShowAssignment)
									_cbOperator.Items.Add(xop);
							}
							else
							{
								_cbOperator.Items.Add(xop);
							}
						}
						break;
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Ink:
						if (xfield.IsInkSafe) 
						{
							if (xop.Comparison == TalroVel.MiForms.Validation.ComparisonEnum.Assignment )
							{
								if (_bAllowAssignment && _bShowAssignment)
									_cbOperator.Items.Add(xop);
							}
							else
							{
								_cbOperator.Items.Add(xop);
							}
						}
						break;
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Image:
						if (xfield.IsImageSafe)
						{
							if (xop.Comparison == TalroVel.MiForms.Validation.ComparisonEnum.Assignment )
							{
								if (_bAllowAssignment && _bShowAssignment)
									_cbOperator.Items.Add(xop);
							}
							else
							{
								_cbOperator.Items.Add(xop);
							}
						}
						break;
					case TalroVel.MiForms.Validation.ComparisonContextEnum.FileAttachment:
						if (xfield.IsFileAttachmentSafe)
						{
							if (xop.Comparison == TalroVel.MiForms.Validation.ComparisonEnum.Assignment )
							{
								if (_bAllowAssignment && _bShowAssignment)
									_cbOperator.Items.Add(xop);
							}
							else
							{
								_cbOperator.Items.Add(xop);
							}
						}
						break;
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Recording:
						if (xfield.IsRecordingSafe)
						{
							if (xop.Comparison == TalroVel.MiForms.Validation.ComparisonEnum.Assignment )
							{
								if (_bAllowAssignment && _bShowAssignment)													
									_cbOperator.Items.Add(xop);
							}
							else
							{
								_cbOperator.Items.Add(xop);
							}
						}
						break;
					// String operators are offered for every field, without a field capability
					// check.
					case TalroVel.MiForms.Validation.ComparisonContextEnum.String:
						if (xop.Comparison == TalroVel.MiForms.Validation.ComparisonEnum.Assignment )
						{
							if (_bAllowAssignment && _bShowAssignment)
								_cbOperator.Items.Add(xop);
						}
						else
						{
							_cbOperator.Items.Add(xop);
						}
						break;
					// Any context not handled above trips the debug assertion and adds nothing.
					default: 
						System.Diagnostics.Debug.Assert(false);
						break;
				}					
			} 
			
			// After switching from a numeric field to a string-only field, a previously chosen
			// numeric operator is absent from the new list, so it stays unselected.
			if (xcompOp != null)
			{
				if (_cbOperator.Items.Contains(xcompOp))
					_cbOperator.SelectedItem = xcompOp;
			}
			_cbOperator.EndUpdate(); 
		}
		
		/// <summary>
		/// The three combos are built in code, in this order, because each is positioned from the
		/// previous one's Right: boolean at x 4, width 48, so Right 52, field at 58, Right 253,
		/// operator at 259.
		/// </summary>
		private void SetupControls()
		{	
			_btnUp.Image = ExpBuilder._xUpImage;
			_btnDown.Image = ExpBuilder._xDownImage;
			_btnCopy.Image = ExpBuilder._xCopyImage;
			_btnDelete.Image = ExpBuilder._xDeleteImage;

			
			// Created even when the row hides it, so later code can read its selection;
			// ResetCombos applies its visibility.
			_cbBooleanOperator = new ComboBox();
			_cbBooleanOperator.BeginUpdate();
			_cbBooleanOperator.Items.Add(StringTable.Get("AND"));
			_cbBooleanOperator.Items.Add(StringTable.Get("OR"));			
			_cbBooleanOperator.EndUpdate();
			_cbBooleanOperator.Width = 48;
			_cbBooleanOperator.Location = new Point(4, 8);
			// Selected before the handler is attached, so this default raises no event.
			_cbBooleanOperator.SelectedIndex = 0;
			_cbBooleanOperator.SelectedIndexChanged += new EventHandler(_cbBooleanOperator_SelectedIndexChanged);
			_cbBooleanOperator.DropDownStyle = ComboBoxStyle.DropDownList;
			this.Controls.Add(_cbBooleanOperator);

			_cbField = new ComboBox();
			_cbField.BeginUpdate();
			foreach (TalroVel.MiForms.Validation.Field xfield in ExpBuilder.FieldList)
			{
				_cbField.Items.Add(xfield);
			}
			_cbField.EndUpdate();
			_cbField.MaxDropDownItems = 20;
			_cbField.Width = 195;
			// The drop-down list opens at twice the box width, 390 pixels, so long field names
			// fit.
			_cbField.DropDownWidth = _cbField.Width * 2;
			_cbField.DropDownStyle = ComboBoxStyle.DropDownList;
			_cbField.Location = new Point(_cbBooleanOperator.Right + 6, 8);
			_cbField.SelectedIndexChanged += new EventHandler(_cbField_SelectedIndexChanged);
			this.Controls.Add(_cbField);

			// Must exist before ResetCombos, which clears and fills its items.
			_cbOperator = new ComboBox();
			// No field is selected yet, so this call only sets the boolean combo's visibility.
			ResetCombos(_bShowBooleanOperator, _bShowAssignment);
			
			_cbOperator.MaxDropDownItems = 40;
			_cbOperator.DropDownStyle = ComboBoxStyle.DropDownList;
			_cbOperator.SelectedIndexChanged += new EventHandler(_cbOperator_SelectedIndexChanged);
			_cbOperator.Width = 160;
			_cbOperator.Location = new Point(_cbField.Right + 6, 8);
			// Stays disabled until EnableCombos sees a selected field.
			_cbOperator.Enabled = false;
			this.Controls.Add(_cbOperator);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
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
		/// 
		private System.ComponentModel.IContainer components;
		private ComboBox _cbBooleanOperator;
		private ComboBox _cbField;
		private ComboBox _cbOperator;
		/// <summary>
		/// The three right-hand-side panels are created lazily by the operator handler and stay
		/// null until their context is first chosen.
		/// </summary>
		private NumericExpPanel _xNumericPanel;
		private DateExpPanel _xDatePanel;
		private StringExpPanel _xStringPanel;
		private System.Windows.Forms.Button _btnDelete;
		private System.Windows.Forms.CheckBox _cbCaseInsensitive;
		private System.Windows.Forms.Button _btnCopy;
		private System.Windows.Forms.Button _btnUp;
		private System.Windows.Forms.Button _btnDown;
		private System.Windows.Forms.ToolTip toolTip1;
		private System.Windows.Forms.Panel _pnSeparator;
		

		/// <summary>
		/// Designer layout for the move, copy and delete buttons and their separator, all hidden
		/// until ShowDynamicButtons shows them.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this._btnDelete = new System.Windows.Forms.Button();
			this._cbCaseInsensitive = new System.Windows.Forms.CheckBox();
			this._btnCopy = new System.Windows.Forms.Button();
			this._btnUp = new System.Windows.Forms.Button();
			this._btnDown = new System.Windows.Forms.Button();
			this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
			this._pnSeparator = new System.Windows.Forms.Panel();
			this.SuspendLayout();
			// 
			// _btnDelete
			// 
			this._btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._btnDelete.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnDelete.ForeColor = System.Drawing.SystemColors.ControlDark;
			this._btnDelete.Location = new System.Drawing.Point(92, 36);
			this._btnDelete.Name = "_btnDelete";
			this._btnDelete.Size = new System.Drawing.Size(24, 24);
			this._btnDelete.TabIndex = 0;
			this.toolTip1.SetToolTip(this._btnDelete, "Delete subexpression");
			this._btnDelete.Visible = false;
			this._btnDelete.Click += new System.EventHandler(this._btnDelete_Click);
			// 
			// _cbCaseInsensitive
			// 
			this._cbCaseInsensitive.Location = new System.Drawing.Point(216, 32);
			this._cbCaseInsensitive.Name = "_cbCaseInsensitive";
			this._cbCaseInsensitive.Size = new System.Drawing.Size(128, 24);
			this._cbCaseInsensitive.TabIndex = 1;
			this._cbCaseInsensitive.Text = "Case Insensitive";
			this._cbCaseInsensitive.Visible = false;
			// 
			// _btnCopy
			// 
			this._btnCopy.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._btnCopy.Enabled = false;
			this._btnCopy.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnCopy.ForeColor = System.Drawing.SystemColors.ControlDark;
			this._btnCopy.Location = new System.Drawing.Point(68, 36);
			this._btnCopy.Name = "_btnCopy";
			this._btnCopy.Size = new System.Drawing.Size(24, 24);
			this._btnCopy.TabIndex = 2;
			this.toolTip1.SetToolTip(this._btnCopy, "Copy subexpression to clipboard");
			this._btnCopy.Visible = false;
			this._btnCopy.Click += new System.EventHandler(this._btnCopy_Click);
			// 
			// _btnUp
			// 
			this._btnUp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._btnUp.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnUp.ForeColor = System.Drawing.SystemColors.ControlDark;
			this._btnUp.Location = new System.Drawing.Point(8, 36);
			this._btnUp.Name = "_btnUp";
			this._btnUp.Size = new System.Drawing.Size(24, 24);
			this._btnUp.TabIndex = 3;
			this.toolTip1.SetToolTip(this._btnUp, "Move subexpression up");
			this._btnUp.Visible = false;
			this._btnUp.Click += new System.EventHandler(this._btnUp_Click);
			// 
			// _btnDown
			// 
			this._btnDown.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._btnDown.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._btnDown.ForeColor = System.Drawing.SystemColors.ControlDark;
			this._btnDown.Location = new System.Drawing.Point(32, 36);
			this._btnDown.Name = "_btnDown";
			this._btnDown.Size = new System.Drawing.Size(24, 24);
			this._btnDown.TabIndex = 4;
			this.toolTip1.SetToolTip(this._btnDown, "Move subexpression down");
			this._btnDown.Visible = false;
			this._btnDown.Click += new System.EventHandler(this._btnDown_Click);
			// 
			// _pnSeparator
			// 
			this._pnSeparator.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._pnSeparator.BackColor = System.Drawing.SystemColors.ControlDark;
			this._pnSeparator.Location = new System.Drawing.Point(60, 36);
			this._pnSeparator.Name = "_pnSeparator";
			this._pnSeparator.Size = new System.Drawing.Size(2, 24);
			this._pnSeparator.TabIndex = 5;
			this._pnSeparator.Visible = false;
			// 
			// SubExpPanel
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this._pnSeparator);
			this.Controls.Add(this._btnDown);
			this.Controls.Add(this._btnUp);
			this.Controls.Add(this._btnCopy);
			this.Controls.Add(this._cbCaseInsensitive);
			this.Controls.Add(this._btnDelete);
			this.Name = "SubExpPanel";
			this.Size = new System.Drawing.Size(632, 60);
			this.MouseEnter += new System.EventHandler(this.SubExpPanel_MouseEnter);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Keeps the row as tall as a right-hand-side panel whenever that panel resizes.
		/// </summary>
		private void _xPanel_SizeChanged(object sender, EventArgs e)
		{
			this.Height = ((Control)sender).Height;
		}

		/// <summary>
		/// A row counts as empty only when neither field nor operator is selected; the AND/OR
		/// choice is ignored.
		/// </summary>
		internal bool IsEmpty()
		{
			if (_cbField.SelectedItem != null) return false;
			if (_cbOperator.SelectedItem != null) return false;
			return true;
		}

		/// <summary>
		/// No operator means invalid, and an operator without a right-hand side is always valid.
		/// Otherwise Ink is accepted as is, numeric, date and string defer to their panel, and any
		/// other context returns false.
		/// </summary>
		internal bool IsValid()
		{
			TalroVel.MiForms.Validation.ComparisonOperator xcompOp = (TalroVel.MiForms.Validation.ComparisonOperator) _cbOperator.SelectedItem;
			if (xcompOp == null) return false;

			if (xcompOp.HasRHS)
			{
				switch (xcompOp.ComparisonContext)
				{
					case TalroVel.MiForms.Validation.ComparisonContextEnum.String:
						return _xStringPanel.IsValid();
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Ink:
						return true;
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Numeric:
						return _xNumericPanel.IsValid();
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Date:
						return _xDatePanel.IsValid();
					default:
						System.Diagnostics.Debug.Assert(false);
						return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Hides every other right-hand-side panel, creates the one for the operator's context on
		/// first use beside the operator combo, wires its size and change events, and sizes the row
		/// to it.
		/// </summary>
		private void _cbOperator_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			TalroVel.MiForms.Validation.ComparisonOperator xOper = (TalroVel.MiForms.Validation.ComparisonOperator) _cbOperator.SelectedItem;
			if (xOper.HasRHS) 
			{
				switch (xOper.ComparisonContext) 
				{
					case TalroVel.MiForms.Validation.ComparisonContextEnum.String:
						// The case-insensitive option is offered only for string comparisons, not
						// string assignment.
						if (xOper.Comparison == TalroVel.MiForms.Validation.ComparisonEnum.Assignment) 
						{
							_cbCaseInsensitive.Visible = false;
						} 
						else 
						{
							_cbCaseInsensitive.Visible = true;
						}
						if (_xNumericPanel != null) _xNumericPanel.Visible = false;
						if (_xDatePanel != null) _xDatePanel.Visible = false;						
						if (_xStringPanel == null) 
						{
							_xStringPanel = new StringExpPanel();
							_xStringPanel.Location = new Point(_cbOperator.Right + 6, 0);
							this.Controls.Add(_xStringPanel);
							_xStringPanel.SizeChanged += new System.EventHandler(this._xPanel_SizeChanged);		
							_xStringPanel.ExpressionChanged += new System.EventHandler(this.RHSPanel_ExpressionChanged);

						}
						_xStringPanel.Visible = true;
						// The new panel's buttons follow whether this row's own buttons are
						// currently shown.
						_xStringPanel.ShowDynamicButtons(_btnUp.Visible);
						this.Height = _xStringPanel.Height;
						break;
					// Ink hides all panels but leaves the row height unchanged.
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Ink:
						_cbCaseInsensitive.Visible = false;
						if (_xNumericPanel != null) _xNumericPanel.Visible = false;
						if (_xDatePanel != null) _xDatePanel.Visible = false;						
						if (_xStringPanel != null) _xStringPanel.Visible = false;
						break;
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Numeric:
						_cbCaseInsensitive.Visible = false;
						if (_xDatePanel != null) _xDatePanel.Visible = false;						
						if (_xStringPanel != null) _xStringPanel.Visible = false;

						if (_xNumericPanel == null) 
						{
							_xNumericPanel = new NumericExpPanel();
							_xNumericPanel.Location = new Point(_cbOperator.Right + 6, 0);
							this.Controls.Add(_xNumericPanel);
							_xNumericPanel.SizeChanged += new System.EventHandler(this._xPanel_SizeChanged);
							_xNumericPanel.ExpressionChanged += new System.EventHandler(this.RHSPanel_ExpressionChanged);

						}
						_xNumericPanel.Visible = true;
						_xNumericPanel.ShowDynamicButtons(_btnUp.Visible);
						this.Height = _xNumericPanel.Height;
						break;
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Date:
						_cbCaseInsensitive.Visible = false;
						if (_xNumericPanel != null) _xNumericPanel.Visible = false;
						if (_xStringPanel != null) _xStringPanel.Visible = false;

						if (_xDatePanel == null) 
						{
							_xDatePanel = new DateExpPanel();
							_xDatePanel.Location = new Point(_cbOperator.Right + 6, 0);
							this.Controls.Add(_xDatePanel);
							_xDatePanel.SizeChanged += new System.EventHandler(this._xPanel_SizeChanged);
							_xDatePanel.ExpressionChanged += new System.EventHandler(this.RHSPanel_ExpressionChanged);

						}
						_xDatePanel.Visible = true;
						_xDatePanel.ShowDynamicButtons(_btnUp.Visible);
						this.Height = _xDatePanel.Height;
						break;
					default: 
						System.Diagnostics.Debug.Assert(false);
						break;
				}
			} 
			else 
			{
				_cbCaseInsensitive.Visible = false;
				if (_xNumericPanel != null) _xNumericPanel.Visible = false;
				if (_xDatePanel != null) _xDatePanel.Visible = false;
				if (_xStringPanel != null) _xStringPanel.Visible = false;
				// Without a right-hand side the row returns to the designer height of 60.
				this.Height = 60;
			}
			FireExpressionChanged();
		}

		/// <summary>
		/// Order matters here: selecting the field runs the field handler, which rebuilds the
		/// operator list, and only then can the stored operator be matched. Selecting the operator
		/// creates its panel, which the right-hand-side load below needs.
		/// </summary>
		internal void LoadExpression(TalroVel.MiForms.Validation.SubExp xexp)
		{
			if (xexp == null) return;

			_cbCaseInsensitive.Checked = xexp.CaseInsensitive;

			foreach (TalroVel.MiForms.Validation.Field xfield in _cbField.Items) 
			{
				// Fields are matched by Name, not by reference, so a SubExp from another field
				// list still finds its field.
				if (xfield.Name == xexp.Field.Name) 
				{
					_cbField.SelectedItem = xfield;
					break;
				}
			}
			if (_cbBooleanOperator != null)
			{
				// Relies on BooleanOp's numeric values lining up with the item order added in
				// SetupControls, AND then OR.
				_cbBooleanOperator.SelectedIndex = (int) xexp.BooleanOp;
			}
			foreach (object obj in _cbOperator.Items) 
			{
				TalroVel.MiForms.Validation.ComparisonOperator xOper = (TalroVel.MiForms.Validation.ComparisonOperator) obj;
				if (xOper.Equals(xexp.CompOp)) 
				{
					_cbOperator.SelectedItem = obj;
					break;
				}
			}

			if (xexp.CompOp.HasRHS)
			{
				switch (xexp.CompOp.ComparisonContext)
				{
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Numeric:
						if (_xNumericPanel != null) _xNumericPanel.LoadExpression(xexp.NumericRHSExpression);
						break;
					case TalroVel.MiForms.Validation.ComparisonContextEnum.Date:
						if (_xDatePanel != null) _xDatePanel.LoadExpression(xexp.DateRHSExpression);
						break;
					case TalroVel.MiForms.Validation.ComparisonContextEnum.String:
						if (_xStringPanel != null) _xStringPanel.LoadExpression(xexp.StringRHSExpression);
						break;
					default:
						System.Diagnostics.Debug.Assert(false);
						break;
				}
			}
			// Set directly because loading may leave the copy button out of step with the loaded
			// state.
			_btnCopy.Enabled = IsValid();
		}



		/// <summary>
		/// Assumes an operator is selected, since its context is read at once; callers should check
		/// IsValid first.
		/// </summary>
		internal TalroVel.MiForms.Validation.SubExp GetExpression()
		{
			TalroVel.MiForms.Validation.SubExp xsubExp = new TalroVel.MiForms.Validation.SubExp();
			xsubExp.Field = (TalroVel.MiForms.Validation.Field) _cbField.SelectedItem;
			xsubExp.CaseInsensitive = _cbCaseInsensitive.Checked;
			
			TalroVel.MiForms.Validation.ComparisonOperator xCompOp = (TalroVel.MiForms.Validation.ComparisonOperator) _cbOperator.SelectedItem;
			xsubExp.CompOp = xCompOp;
			// Only the right-hand-side slot for the current context is filled, so a hidden panel
			// left from an earlier operator is not read; other contexts leave every slot unset.
			switch (xCompOp.ComparisonContext)
			{
				case TalroVel.MiForms.Validation.ComparisonContextEnum.Numeric:
					if (_xNumericPanel == null)
						xsubExp.NumericRHSExpression = null;
					else
						xsubExp.NumericRHSExpression = _xNumericPanel.GetExpression();
					break;
				case TalroVel.MiForms.Validation.ComparisonContextEnum.Date:
					if (_xDatePanel == null)
						xsubExp.DateRHSExpression = null;
					else
						xsubExp.DateRHSExpression = _xDatePanel.GetExpression();
					break;
				case TalroVel.MiForms.Validation.ComparisonContextEnum.String:
					if (_xStringPanel == null)
						xsubExp.StringRHSExpression = null;
					else
						xsubExp.StringRHSExpression = _xStringPanel.GetExpression();
					break;
			}

			if (_cbBooleanOperator != null)
				xsubExp.BooleanOp = (TalroVel.MiForms.Validation.BooleanOpEnum) _cbBooleanOperator.SelectedIndex;

			return xsubExp;
		}

		/// <summary>
		/// Only ever enables. When the boolean combo is hidden, the field combo keeps its default
		/// enabled state; the operator combo opens once a field is chosen.
		/// </summary>
		private void EnableCombos()
		{
			if (_bShowBooleanOperator) 
			{
				if (_cbBooleanOperator.SelectedItem != null)
					_cbField.Enabled = true;
			}
			if (_cbField.Enabled) 
			{
				if (_cbField.SelectedItem != null)
					_cbOperator.Enabled = true;
			}
		}

		private void _cbBooleanOperator_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			EnableCombos();
			FireExpressionChanged();
		}

		private void _cbField_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Rebuilds the operators for the new field before enabling the operator combo.
			ResetCombos(_bShowBooleanOperator, _bShowAssignment);
			EnableCombos();
			FireExpressionChanged();
		}

		/// <summary>
		/// Removal happens only after the user confirms; the builder takes the row out.
		/// </summary>
		private void _btnDelete_Click(object sender, System.EventArgs e)
		{
			if (MessageBox.Show(StringTable.Get("Confirm_del_subexpression"), "", 
				MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				_xExpBuilder.DeleteSubExpPanel(this);
			}
		}
	
		/// <summary>
		/// Called by the builder to style this row. All four buttons share hover colours and
		/// visibility but get separate enabled flags; benablecopy overrides the IsValid-based state
		/// until the next change. bshowsub is passed to every panel created so far.
		/// </summary>
		internal void ShowDynamicButtons(bool bhighlight, bool bshowbuttons, bool benabledel, bool benablecopy, bool benableup, 
			bool benabledown, bool bshowsub) 
		{
			_btnDelete.BackColor = ExpBuilder.HoverColor;
			_btnDelete.ForeColor = ExpBuilder.HoverColor;
			_btnDelete.Enabled  = benabledel;

			_btnCopy.BackColor = ExpBuilder.HoverColor;
			_btnCopy.ForeColor = ExpBuilder.HoverColor;
			_btnCopy.Enabled = benablecopy;

			_btnUp.BackColor = ExpBuilder.HoverColor;
			_btnUp.ForeColor = ExpBuilder.HoverColor;
			_btnUp.Enabled = benableup;
			

			_btnDown.BackColor = ExpBuilder.HoverColor;
			_btnDown.ForeColor = ExpBuilder.HoverColor;
			_btnDown.Enabled = benabledown;
			
			_btnUp.Visible = bshowbuttons;
			_btnDown.Visible = bshowbuttons;
			_pnSeparator.Visible = bshowbuttons;
			_btnCopy.Visible = bshowbuttons;
			_btnDelete.Visible  = bshowbuttons;

			if (bhighlight) 
			{
				this.BackColor = ExpBuilder.HoverColor;
			} 
			else 
			{
				this.BackColor = System.Drawing.SystemColors.Control;
			}
			if (_xNumericPanel != null) _xNumericPanel.ShowDynamicButtons(bshowsub);
			if (_xDatePanel != null) _xDatePanel.ShowDynamicButtons(bshowsub);
			if (_xStringPanel != null) _xStringPanel.ShowDynamicButtons(bshowsub);
		}

		/// <summary>
		/// Hovering a row lets the builder move highlighting and buttons to it.
		/// </summary>
		internal void SubExpPanel_MouseEnter(object sender, System.EventArgs e)
		{
			_xExpBuilder.ToggleDynamicButtons(this);
		}

		private void RHSPanel_ExpressionChanged(object sender, System.EventArgs e)
		{
			FireExpressionChanged();
		}

		/// <summary>
		/// Wraps the single SubExp in a temporary Expression so VBBuilder can produce text. The
		/// clipboard receives both the object under a custom format and that text as Unicode.
		/// </summary>
		private void _btnCopy_Click(object sender, System.EventArgs e)
		{
			if (IsValid()) 
			{
				VBBuilder xvb = new VBBuilder();
				TalroVel.MiForms.Validation.SubExp xExp = GetExpression();
				TalroVel.MiForms.Validation.Expression xTempExp = new TalroVel.MiForms.Validation.Expression();
				xTempExp.SubExps.Add(xExp);
				string uniText = xvb.BuildVBForExpression(xTempExp);
				
				DataObject dtobj = new DataObject();
				dtobj.SetData("ExpBuilder.SubExp", xExp);
				dtobj.SetData(DataFormats.UnicodeText, uniText);
				Globals.SafeSetClipboardObject(dtobj);
			} 
			else 
			{
				// Invalid rows are not copied; the user gets an error message instead.
				MessageBox.Show(StringTable.Get("Error_in_subexpression"));
			}
		}

		private void _btnUp_Click(object sender, System.EventArgs e)
		{
			// The builder reorders the rows; this row only passes itself.
			_xExpBuilder.MoveUp(this);
		}

		private void _btnDown_Click(object sender, System.EventArgs e)
		{
			_xExpBuilder.MoveDown(this);
		}
	}
}
