/*
 * UI tests that put the builder on a real, shown form and drive it through its child controls.
 * Controls are found by type, order, screen position or text, and protected event methods are
 * raised through reflection. Each test gets its own form, which Dispose releases. A test that
 * calls Show more than once puts several builders on that one form. The helpers depend on the
 * control's layout: the builder's first child holds the rows and one plain strip panel, the
 * strip's first control is the add button, and row buttons sit at fixed Left offsets.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using TalroVel.MiForms.Validation;
using Xunit;

namespace ExpBuilder.Tests
{
	/// <summary>
	/// The control on a shown form, driven through its combos, buttons and menu.
	/// </summary>
	public class ControlTests : IDisposable
	{
		/// <summary>
		/// xUnit creates a new instance for every test, so each test has a fresh form.
		/// </summary>
		Form _xForm = new Form();

		ExpBuilder Show(bool bThenMode)
		{
			ExpBuilder xbuilder = new ExpBuilder(Sample.Fields());
			xbuilder.ThenMode = bThenMode;
			_xForm.Controls.Add(xbuilder);
			_xForm.Show();
			return xbuilder;
		}

		public void Dispose()
		{
			_xForm.Dispose();
		}

		static SubExpPanel[] Rows(ExpBuilder xbuilder)
		{
			// Rows are sorted by Top, the order on screen, so after a move index 0 is still the
			// upper row.
			return xbuilder.Controls[0].Controls.OfType<SubExpPanel>().OrderBy(x => x.Top).ToArray();
		}

		static Panel AddStrip(ExpBuilder xbuilder)
		{
			// Single throws unless exactly one Panel is found among the children.
			return xbuilder.Controls[0].Controls.OfType<Panel>().Single();
		}

		// For a row: AND/OR, field, operator. For a right-hand panel: its first value.
		static ComboBox[] Combos(Control xcontrol)
		{
			return xcontrol.Controls.OfType<ComboBox>().ToArray();
		}

		static RHSExpPanel RightHandSide(SubExpPanel xrow)
		{
			// A row holds one right-hand panel per context and shows the one for its operator.
			// Single fails if none is visible or if more than one is.
			return xrow.Controls.OfType<RHSExpPanel>().Single(x => x.Visible);
		}

		// A row's buttons by their place: up 8, down 32, copy 68, delete 92.
		static Button RowButton(SubExpPanel xrow, int nLeft)
		{
			return xrow.Controls.OfType<Button>().Single(x => x.Left == nLeft);
		}

		static ComboBox[] AddOperand(SubExpPanel xrow)
		{
			// Hovers the row before clicking "...", as the row-button test does. The new operand
			// is the last Panel inside the right-hand panel, and its combos are the operator and
			// then the value.
			RHSExpPanel xrhs = RightHandSide(xrow);
			Hover(xrow);
			xrhs.Controls.OfType<Button>().Single(x => x.Text == "...").PerformClick();
			return Combos(xrhs.Controls.OfType<Panel>().Last());
		}

		static void Choose(SubExpPanel xrow, Field xfield, string strOperator)
		{
			ComboBox[] xcombos = Combos(xrow);
			xcombos[1].SelectedItem = xfield;
			// Picks the operator by its display text. Single throws if that text is not offered
			// for the field.
			xcombos[2].SelectedItem = xcombos[2].Items.Cast<object>().Single(x => x.ToString() == strOperator);
		}

		static string Operators(SubExpPanel xrow)
		{
			return string.Join(",", Combos(xrow)[2].Items.Cast<object>());
		}

		static void Raise(object xtarget, Type xtype, string strMethod)
		{
			// Invokes a protected On... method with empty arguments, raising the event as though
			// Windows had sent it.
			xtype.GetMethod(strMethod, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(xtarget, new object[] { EventArgs.Empty });
		}

		static void Hover(Control xcontrol)
		{
			Raise(xcontrol, typeof(Control), "OnMouseEnter");
		}

		static string VB(ExpBuilder xbuilder)
		{
			return new VBBuilder().BuildVBForExpression(xbuilder.GetExpression());
		}

		[Fact]
		public void FieldsNeedANameAndText()
		{
			Field xnoname = new Field("", "Form.A.Text", "", "", "", false, "", "", false, "", "", "", "", "", "", "", "", "A");
			Field xnotext = new Field("B", "", "", "", "", false, "", "", false, "", "", "", "", "", "", "", "", "B");
			// One bad field fails construction even after a good one. Both an empty name and an
			// empty text accessor are rejected.
			Assert.Throws<InvalidFieldException>(() => new ExpBuilder(new ArrayList(new Field[] { Sample.Text, xnoname })));
			Assert.Throws<InvalidFieldException>(() => new ExpBuilder(new ArrayList(new Field[] { xnotext })));
		}

		[Fact]
		public void RowOffersTheOperatorsThatFitTheField()
		{
			ExpBuilder xbuilder = Show(false);
			xbuilder.AddSubExpPanel(null);
			SubExpPanel xrow = Rows(xbuilder)[0];
			ComboBox[] xcombos = Combos(xrow);
			// The field combo shows Display texts in the order the fields were given.
			Assert.Equal("Full name,Age,Birthday,Signature,Photo,Contract,Memo", string.Join(",", xcombos[1].Items.Cast<object>()));
			string strText = "equals,does not equal,contains,does not contain,begins with,does not begin with,ends with,does not end with,is empty,is not empty,set text to";
			xcombos[1].SelectedItem = Sample.Text;
			Assert.Equal(strText, Operators(xrow));
			xcombos[1].SelectedItem = Sample.Number;
			// A field's own kind adds its operators after the text ones, so text operators stay on
			// offer for every field.
			Assert.Equal(strText + ",=,<>,>,>=,<,<=,set number to", Operators(xrow));
			xcombos[1].SelectedItem = Sample.Date;
			Assert.Equal(strText + ",is on,is not on,is after,is on or after,is before,is on or before,set date to", Operators(xrow));
			xcombos[1].SelectedItem = Sample.Recording;
			Assert.Equal(strText + ",has a recording,has no recording", Operators(xrow));

			// The case box shows for a text comparison and hides for recording and number
			// operators. An operator without a right-hand side leaves every right-hand panel
			// hidden.
			CheckBox xcase = xrow.Controls.OfType<CheckBox>().Single();
			Choose(xrow, Sample.Recording, "contains");
			Assert.True(xcase.Visible);
			Assert.Equal("StringExpPanel", RightHandSide(xrow).Name);
			Choose(xrow, Sample.Recording, "has no recording");
			Assert.False(xcase.Visible);
			Assert.DoesNotContain(xrow.Controls.OfType<RHSExpPanel>(), x => x.Visible);
			Choose(xrow, Sample.Number, "<");
			Assert.False(xcase.Visible);
			Assert.Equal("NumericExpPanel", RightHandSide(xrow).Name);
		}

		[Fact]
		public void AssignmentsOnlyInARowThatStandsAlone()
		{
			ExpBuilder xbuilder = Show(false);
			xbuilder.AddSubExpPanel(null);
			xbuilder.AddSubExpPanel(null);
			Combos(Rows(xbuilder)[0])[1].SelectedItem = Sample.Ink;
			// With a second row present, the first row offers no assignment, and ink has no
			// assignment operator of its own.
			Assert.Equal("equals,does not equal,contains,does not contain,begins with,does not begin with,ends with,does not end with,is empty,is not empty,has ink,has no ink",
				Operators(Rows(xbuilder)[0]));

			ExpBuilder xthen = Show(true);
			xthen.AddSubExpPanel(null);
			Combos(Rows(xthen)[0])[1].SelectedItem = Sample.Date;
			// In then mode, only assignments are offered: the text one plus the date field's own.
			Assert.Equal("set text to,set date to", Operators(Rows(xthen)[0]));

			ExpBuilder xnone = Show(false);
			xnone.AllowAssignment = false;
			xnone.AddSubExpPanel(null);
			Combos(Rows(xnone)[0])[1].SelectedItem = Sample.Text;
			// With AllowAssignment off, even a lone row offers no assignment.
			Assert.DoesNotContain("set text to", Operators(Rows(xnone)[0]));
		}

		[Fact]
		public void TextRightHandSideJoinsValues()
		{
			ExpBuilder xbuilder = Show(false);
			xbuilder.AddSubExpPanel(null);
			SubExpPanel xrow = Rows(xbuilder)[0];
			Choose(xrow, Sample.Text, "set text to");
			ComboBox xfirst = Combos(RightHandSide(xrow))[0];
			// The first value can be "(empty string)", which is written as "".
			Assert.Equal("(empty string)", xfirst.Items[0].ToString());
			xfirst.SelectedIndex = 0;
			ComboBox[] xnext = AddOperand(xrow);
			Assert.Equal("followed by", xnext[0].Text);
			// The added operand is joined with "followed by", and the row stays invalid until that
			// operand has a value.
			Assert.False(xbuilder.IsValid());
			xnext[1].Text = "Mr";
			Assert.Equal("Form.Name.Text = \"\" & \"Mr\"", VB(xbuilder));
			// The last row is an assignment, so no row may follow it.
			Assert.False(AddStrip(xbuilder).Controls[0].Enabled);
		}

		[Fact]
		public void NumberRightHandSideKeepsOnlyNumberCharacters()
		{
			ExpBuilder xbuilder = Show(false);
			xbuilder.AddSubExpPanel(null);
			SubExpPanel xrow = Rows(xbuilder)[0];
			Choose(xrow, Sample.Number, ">=");
			ComboBox xfirst = Combos(RightHandSide(xrow))[0];
			xfirst.Text = "1a2.5x";
			// Typed text keeps only digits and the dot, so "1a2.5x" becomes "12.5".
			Assert.Equal("12.5", xfirst.Text);
			ComboBox[] xnext = AddOperand(xrow);
			// Index 3 is Divide, following the order of NumericOpEnum.
			xnext[0].SelectedIndex = 3;
			xnext[1].SelectedItem = Sample.Number;
			Assert.Equal("(Form.Age.Value >= (12.5 / Form.Age.Value))", VB(xbuilder));
		}

		[Fact]
		public void DateRightHandSideAddsTimeToADate()
		{
			ExpBuilder xbuilder = Show(false);
			xbuilder.AddSubExpPanel(null);
			SubExpPanel xrow = Rows(xbuilder)[0];
			Choose(xrow, Sample.Date, "is before");
			ComboBox xfirst = Combos(RightHandSide(xrow))[0];
			// The first date value offers Now, Today and then the date fields.
			Assert.Equal("Now,Today,Birthday", string.Join(",", xfirst.Items.Cast<object>()));
			xfirst.Text = "31/12/2026";
			// Dates are read month first: 31/12/2026 is rejected and 12/31/2026 is accepted.
			Assert.False(xbuilder.IsValid());
			xfirst.Text = "12/31/2026";
			Assert.True(xbuilder.IsValid());
			xfirst.SelectedIndex = 1;
			ComboBox[] xnext = AddOperand(xrow);
			// Index 5 is MinusWeeks. The typed "2x" comes out as 2, giving AddDays(-7.0 * 2) on
			// Today.
			xnext[0].SelectedIndex = 5;
			xnext[1].Text = "2x";
			Assert.Equal("(Form.Birthday.Value < DateTime.Today.AddDays(-7.0 * 2))", VB(xbuilder));
		}

		[Fact]
		public void RowsJoinMoveAndShowTheirButtons()
		{
			ExpBuilder xbuilder = Show(false);
			xbuilder.AddSubExpPanel(null);
			Control xadd = AddStrip(xbuilder).Controls[0];
			// The add button stays disabled until the last row is complete.
			Assert.False(xadd.Enabled);
			Choose(Rows(xbuilder)[0], Sample.Ink, "has ink");
			Assert.True(xadd.Enabled);
			((Button) xadd).PerformClick();
			Assert.False(xadd.Enabled);
			SubExpPanel xsecond = Rows(xbuilder)[1];
			// Index 1 of the join combo is Or, so this row is written with OrElse.
			Combos(xsecond)[0].SelectedIndex = 1;
			Choose(xsecond, Sample.Image, "has no image");
			Assert.True(xadd.Enabled);
			Assert.Equal("(Form.Signature.Value) _\r\n\t\tOrElse (Not Form.Photo.Value)", VB(xbuilder));

			Hover(xsecond);
			Button xup = RowButton(xsecond, 8);
			// On the hovered last row, up and delete are usable but down is not. The first row,
			// not hovered, shows no up button.
			Assert.True(xup.Visible && RowButton(xsecond, 92).Enabled);
			Assert.False(RowButton(xsecond, 32).Enabled);
			Assert.False(RowButton(Rows(xbuilder)[0], 8).Visible);
			xup.PerformClick();
			// Each row keeps its own join after the move. Signature's And now joins it, while
			// Photo's Or, now on the first row, is not written.
			Assert.Equal("(Not Form.Photo.Value) _\r\n\t\tAndAlso (Form.Signature.Value)", VB(xbuilder));
			Hover(xsecond);
			Hover(AddStrip(xbuilder));
			// Hovering elsewhere hides the previous row's buttons.
			Assert.False(RowButton(xsecond, 92).Visible);
		}

		[Fact]
		public void CopiedRowIsPastedAsANewRow()
		{
			ExpBuilder xbuilder = Show(false);
			xbuilder.AddSubExpPanel(null);
			SubExpPanel xrow = Rows(xbuilder)[0];
			Choose(xrow, Sample.Text, "is empty");
			ContextMenu xmenu = AddStrip(xbuilder).ContextMenu;
			Globals.SafeSetClipboardObject("text only");
			Raise(xmenu, typeof(ContextMenu), "OnPopup");
			// With only plain text on the clipboard, the strip menu's first item is disabled when
			// the menu opens.
			Assert.False(xmenu.MenuItems[0].Enabled);

			Hover(xrow);
			RowButton(xrow, 68).PerformClick();
			IDataObject xdata = Globals.SafeGetClipboardObject();
			// Copy puts the row's VB text and the SubExp object on the clipboard together, under
			// separate formats.
			Assert.Equal("(Form.Name.Text = \"\")", xdata.GetData(DataFormats.UnicodeText));
			Assert.IsType<SubExp>(xdata.GetData("ExpBuilder.SubExp"));
			Raise(xmenu, typeof(ContextMenu), "OnPopup");
			Assert.True(xmenu.MenuItems[0].Enabled);
			xmenu.MenuItems[0].PerformClick();
			// The pasted row is added below the first one and joined with And.
			Assert.Equal("(Form.Name.Text = \"\") _\r\n\t\tAndAlso (Form.Name.Text = \"\")", VB(xbuilder));
		}

		[Fact]
		public void SavedExpressionLoadsForEditingAndComesBack()
		{
			ExpBuilder xbuilder = Show(false);
			Control xadd = AddStrip(xbuilder).Controls[0];
			// An empty builder has add enabled, reports itself empty, and is invalid.
			Assert.True(xadd.Enabled);
			Assert.True(xbuilder.IsEmpty());
			Assert.False(xbuilder.IsValid());
			xbuilder.LoadExpression(Sample.Conditions());
			Assert.True(xbuilder.IsValid());
			Assert.False(xbuilder.IsEmpty());
			// Loading an expression and reading it back gives identical VB and JavaScript.
			Assert.Equal(new VBBuilder().BuildVBForExpression(Sample.Conditions()), VB(xbuilder));
			Assert.Equal(new JSBuilder().BuildJSForExpression(Sample.Conditions()), new JSBuilder().BuildJSForExpression(xbuilder.GetExpression()));
			xbuilder.ClearExpression();
			Assert.True(xadd.Enabled);
			Assert.True(xbuilder.IsEmpty());
			// Clearing returns the builder to no rows.
			Assert.Empty(xbuilder.GetExpression().SubExps);
		}

		[Fact]
		public void ClipboardHelpersSetAndRead()
		{
			Globals.SafeSetClipboardObject("abc");
			Assert.Equal("abc", Globals.SafeGetClipboardObject().GetData(DataFormats.Text));
			// Given 0, the getter returns null even though text was just set.
			Assert.Null(Globals.SafeGetClipboardObject(0));
		}
	}
}
