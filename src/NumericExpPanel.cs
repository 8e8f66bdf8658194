/*
 * Edits a numeric right-hand-side expression as one leading operand combo (_cbField) followed by
 * rows that each pair an operator combo with an operand combo. LoadExpression fills these controls
 * from a NumericRHSExpression, and GetExpression reads them back into a new one. Each operand
 * becomes the selected Field if there is one, or otherwise the typed text as a literal. Operator
 * choices map onto NumericOpEnum by list position. Operand combos offer only numeric-safe fields,
 * and typed text is limited to digits, minus signs and dots.
 */
namespace ExpBuilder
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Data;
  using System.Windows.Forms;

  internal class NumericExpPanel : RHSExpPanel
  {
    private System.ComponentModel.Container components = null;

    internal NumericExpPanel()
    {
      // This call is required by the Windows.Forms Form Designer.
      InitializeComponent();

    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing ) {
      if( disposing && components != null) {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    #region Component Designer generated code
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
      // NumericExpPanel
      // 
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Name = "NumericExpPanel";
      this.MouseEnter += new System.EventHandler(this.RHSExpPanel_MouseEnter);
      this.ResumeLayout(false);

    }
    #endregion

    /// <summary>
    /// The four items must stay in NumericOpEnum order, because the selected index and Op are cast
    /// to each other. For example, an Op of 2 selects the third item, Multiply. A non-null xot must
    /// be a NumericOpTuple or the cast throws.
    /// </summary>
    protected override void SetupOperatorCombo(ComboBox xcb, TalroVel.MiForms.Validation.OpTuple xot)
    {
      xcb.BeginUpdate();
      xcb.Items.Add(StringTable.Get("NumericOp_Add"));
      xcb.Items.Add(StringTable.Get("NumericOp_Subtract"));
      xcb.Items.Add(StringTable.Get("NumericOp_Multiply"));
      xcb.Items.Add(StringTable.Get("NumericOp_Divide"));
      xcb.EndUpdate();
      if (xot != null)
      {
        TalroVel.MiForms.Validation.NumericOpTuple xnot = (TalroVel.MiForms.Validation.NumericOpTuple) xot;
        xcb.SelectedIndex = (int)xnot.Op;
      }
    }

    protected override void SetupFieldCombo(ComboBox xcb)
    {
      bool aboutToLoadHash = false;

      // _xFieldHash maps each listed field's ToString() to its position in the combo. It is filled
      // only while empty, so the first combo builds it and later combos reuse it.
      if (_xFieldHash.Count < 1)
      {
        // this means that we're just about to create the fields, and need to fill 
        // the hash table, not clear it, which is the route we've gone before...  	 
        aboutToLoadHash = true;
        _xFieldHash.Clear();
      }

      xcb.BeginUpdate();
      int count = 0;
      foreach (TalroVel.MiForms.Validation.Field xf in ExpBuilder.FieldList)
      {
        if (xf.IsNumericSafe)
          {
            xcb.Items.Add(xf);
            if (aboutToLoadHash)
            {
              _xFieldHash.Add(xf.ToString(), count);
            }
            // count rises only for fields that were added. With fields A (numeric), B (not) and C
            // (numeric), the map holds A→0 and C→1, matching their combo positions.
            count++;

          }
      }
      xcb.EndUpdate();

      // Each combo set up here gets its own subscription.
      xcb.TextChanged += new EventHandler(FieldCombo_TextChanged);
    }

    /// <summary>
    /// A selected field always passes. Otherwise non-empty text passes only if it parses as a
    /// double, so "2.5" passes while "" and "abc" fail.
    /// </summary>
    public override bool  FieldValueOK(ComboBox xcb)
    {
      if (xcb.SelectedItem != null)
      {
        return true;
      }

      if (xcb.Text != "")
      {
        try
        {
          // A fixed culture makes the dot the decimal separator whatever the machine's locale.
          System.Globalization.CultureInfo ci = new System.Globalization.CultureInfo("en-US");
          double.Parse(xcb.Text, ci);
          return true;
        }
        catch
        {
          //don't do nuthin'
        } 
      }

      return false;
    }

    /// <summary>
    /// Does nothing for a null expression or one with no operands. The first operand is shown in
    /// _cbField as text, not as a selection. Each later tuple is handed to AddRow.
    /// </summary>
    public void LoadExpression(TalroVel.MiForms.Validation.NumericRHSExpression xexp)
    {
      if (xexp == null)
      {
        return;
      }

      if (xexp.Operands.Count < 1)
        return;

      //prime the pump
      TalroVel.MiForms.Validation.NumericOpTuple xnot = (TalroVel.MiForms.Validation.NumericOpTuple) xexp.Operands[0];
      if (xnot.IsField)
        {
          _cbField.Text = xnot.Field.Display;
        }
      else
        {
          _cbField.Text = xnot.Literal;
        }

      for (int count = 1; count < xexp.Operands.Count; count ++)
      {
        xnot = (TalroVel.MiForms.Validation.NumericOpTuple) xexp.Operands[count];
        AddRow(xnot);
      }

    }

    /// <summary>
    /// Operator and operand combos are paired by index, so _xOperatorCombos and _xFieldCombos must
    /// have matching order and count. The first tuple gets no Op.
    /// </summary>
    public TalroVel.MiForms.Validation.NumericRHSExpression GetExpression()
    {
      TalroVel.MiForms.Validation.NumericRHSExpression xexp = new TalroVel.MiForms.Validation.NumericRHSExpression();
      TalroVel.MiForms.Validation.NumericOpTuple xnot = new TalroVel.MiForms.Validation.NumericOpTuple();

      // CheckFieldMatch runs before SelectedItem is read, both here and for each row.
      CheckFieldMatch(_cbField);

      if (_cbField.SelectedItem != null)
        {
          xnot.Field = (TalroVel.MiForms.Validation.Field)_cbField.SelectedItem;
        }
      else
        {
          xnot.Literal = _cbField.Text;
        }

      xexp.Operands.Add(xnot);

      for (int i = 0; i < _xOperatorCombos.Count; i++)
        {
          ComboBox xop = (ComboBox)_xOperatorCombos[i];
          ComboBox xfield = (ComboBox)_xFieldCombos[i];

          xnot = new TalroVel.MiForms.Validation.NumericOpTuple();

          CheckFieldMatch(xfield);

          if (xfield.SelectedItem != null)
            {
              xnot.Field = (TalroVel.MiForms.Validation.Field)xfield.SelectedItem;
            }
          else
            {
              xnot.Literal = xfield.Text;
            }

          xnot.Op = (TalroVel.MiForms.Validation.NumericOpEnum)xop.SelectedIndex;

          xexp.Operands.Add(xnot);
        }

      return xexp;
    }

    protected override void ValidateFieldValue(ComboBox xcb)
    {
      if (xcb.SelectedItem == null)
        {
          // Only typed text is filtered. For example, "12a.5" becomes "12.5". The result can still
          // fail to parse, as with "1-2..", which FieldValueOK then rejects.
          string newVal = System.Text.RegularExpressions.Regex.Replace(xcb.Text, @"[^-.\d]", "");
          // Text is assigned only when it actually changed, because setting it raises TextChanged
          // again.
          if (newVal != xcb.Text)
            {
              xcb.Text = newVal;
            }
        }
    }
  }

}
