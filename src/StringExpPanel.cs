/*
 * Edits a string right-hand-side expression as one leading operand combo followed by rows, each an
 * operator combo plus an operand combo. The only operator is Concatenate. LoadExpression fills the
 * controls from a StringRHSExpression, and GetExpression rebuilds one from them. Each operand
 * becomes the selected Field when one is chosen, or otherwise the typed text as a literal. Operand
 * combos list an internal empty-string pseudo-field first, then every field from
 * ExpBuilder.FieldList unfiltered. Any non-empty typed text is accepted.
 */
namespace ExpBuilder
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Data;
  using System.Windows.Forms;

  internal class StringExpPanel : RHSExpPanel
  {
    private System.ComponentModel.Container components = null;

    internal StringExpPanel()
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
      // StringExpPanel
      // 
      this.BackColor = System.Drawing.SystemColors.Control;
      this.Name = "StringExpPanel";
      this.ResumeLayout(false);

    }
    #endregion

    private void btnAddSubExp_Click(object sender, System.EventArgs e)
    {
      // A null tuple asks AddRow for a blank row rather than one built from an existing operand.
      AddRow(null);
    }

    protected override void SetupFieldCombo(ComboBox xcb)
    {
      bool aboutToLoadHash = false;

      // _xFieldHash is filled only while empty, so the first combo set up builds the
      // name-to-position map and later combos reuse it.
      if (_xFieldHash.Count < 1)
      {
        // this means that we're just about to create the fields, and need to fill 
        // the hash table, not clear it, which is the route we've gone before...  	 
        aboutToLoadHash = true;
        _xFieldHash.Clear();
      }

      xcb.BeginUpdate();
      int count = 0;

      {
        // The empty-string choice is built fresh for each combo and always sits at position 0.
        TalroVel.MiForms.Validation.Field newField = new TalroVel.MiForms.Validation.Field(StringTable.Get("EmptyString"),
          "\"\"",  
          "''",
          "", "", false, 
            "", "", false, 
            "", "", "", "", "", "", "", "", StringTable.Get("EmptyString"));
        // Flags this entry as one not taken from FieldList.
        newField.IsInternalField = true;
        xcb.Items.Add(newField);
        if (aboutToLoadHash)
        {
          // The postfix increment stores 0 for this entry, then leaves count at 1. Every real
          // field is therefore shifted by one: the first FieldList entry maps to 1.
          _xFieldHash.Add(StringTable.Get("EmptyString"), count++);
        }
      }


      foreach (TalroVel.MiForms.Validation.Field xf in ExpBuilder.FieldList)
      {
        // Unlike the numeric panel, no field is filtered out here.
        xcb.Items.Add(xf);
        if (aboutToLoadHash)
        {
          _xFieldHash.Add(xf.ToString(), count);
        }
        count++;
      }
      xcb.EndUpdate();

      xcb.TextChanged += new EventHandler(FieldCombo_TextChanged);
    }

    /// <summary>
    /// There is a single item, so only an Op that casts to 0 has an item to select.
    /// </summary>
    protected override void SetupOperatorCombo(ComboBox xcb, TalroVel.MiForms.Validation.OpTuple xot)
    {
      xcb.BeginUpdate();
      xcb.Items.Add(StringTable.Get("StringOp_Concatenate"));
      xcb.EndUpdate();
      if (xot != null)
      {
        TalroVel.MiForms.Validation.StringOpTuple xsot = (TalroVel.MiForms.Validation.StringOpTuple) xot;
        xcb.SelectedIndex = (int)xsot.Op;
      }
    }

    /// <summary>
    /// Any selection or non-empty text passes with no parsing. An empty value must therefore come
    /// from the empty-string pseudo-field.
    /// </summary>
    public override bool  FieldValueOK(ComboBox xcb)
    {
      if (xcb.SelectedItem != null)
      {
        return true;
      }

      if (xcb.Text != "")
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Does nothing for null or empty input. The first operand is written to _cbField as text (the
    /// field's Display or the literal). Later tuples go to AddRow.
    /// </summary>
    public void LoadExpression(TalroVel.MiForms.Validation.StringRHSExpression xexp)
    {
      if (xexp == null)
      {
        return;
      }

      if (xexp.Operands.Count < 1)
      {
        return;
      }

      //prime the pump
      TalroVel.MiForms.Validation.StringOpTuple xsot = (TalroVel.MiForms.Validation.StringOpTuple) xexp.Operands[0];
      if (xsot.IsField)
      {
        _cbField.Text = xsot.Field.Display;
      }
      else
      {
        _cbField.Text = xsot.Literal;
      }

      for (int count = 1; count < xexp.Operands.Count; count ++)
      {
        xsot = (TalroVel.MiForms.Validation.StringOpTuple) xexp.Operands[count];
        AddRow(xsot);
      }

    }

    /// <summary>
    /// Rows are read by shared index from _xOperatorCombos and _xFieldCombos, which must stay
    /// aligned. CheckFieldMatch runs on each combo before SelectedItem decides between Field and
    /// Literal.
    /// </summary>
    public TalroVel.MiForms.Validation.StringRHSExpression GetExpression()
    {
      TalroVel.MiForms.Validation.StringRHSExpression xexp = new TalroVel.MiForms.Validation.StringRHSExpression();
      TalroVel.MiForms.Validation.StringOpTuple xsot = new TalroVel.MiForms.Validation.StringOpTuple();

      CheckFieldMatch(_cbField);

      if (_cbField.SelectedItem != null)
      {
        xsot.Field = (TalroVel.MiForms.Validation.Field)_cbField.SelectedItem;
      }
      else
      {
        xsot.Literal = _cbField.Text;
      }

      xexp.Operands.Add(xsot);

      for (int i = 0; i < _xOperatorCombos.Count; i++)
      {
        ComboBox xop = (ComboBox)_xOperatorCombos[i];
        ComboBox xfield = (ComboBox)_xFieldCombos[i];

        xsot = new TalroVel.MiForms.Validation.StringOpTuple();

        CheckFieldMatch(xfield);

        if (xfield.SelectedItem != null)
        {
          xsot.Field = (TalroVel.MiForms.Validation.Field)xfield.SelectedItem;
        }
        else
        {
          xsot.Literal = xfield.Text;
        }

        // The operator's selected index is stored as the StringOpEnum value.
        xsot.Op = (TalroVel.MiForms.Validation.StringOpEnum)xop.SelectedIndex;

        xexp.Operands.Add(xsot);
      }

      return xexp;
    }
  }
}
