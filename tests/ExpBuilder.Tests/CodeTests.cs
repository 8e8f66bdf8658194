/*
 * Unit tests for the VB and JavaScript converters. They feed in expressions built by hand with
 * Sample and compare the entire generated string. A new converter is made for each call, and One
 * wraps a single row in an Expression. Together the tests pin down: how rows are joined and
 * negated, case folding, quoting of literals, how right-hand operands chain, which accessor an
 * assignment writes, and how text is parsed when a field lacks a number or date accessor.
 */
using System;
using TalroVel.MiForms.Validation;
using Xunit;

namespace ExpBuilder.Tests
{
	public class CodeTests
	{
		static string VB(Expression xexp) { return new VBBuilder().BuildVBForExpression(xexp); }
		static string JS(Expression xexp) { return new JSBuilder().BuildJSForExpression(xexp); }

		/// <summary>
		/// Lets a converter be tested on a single condition.
		/// </summary>
		static Expression One(SubExp xsub)
		{
			Expression xexp = new Expression();
			xexp.SubExps.Add(xsub);
			return xexp;
		}

		[Fact]
		public void VBWritesEveryContext()
		{
			// Each row's BooleanOp joins it to the row before, so the first row's And is never
			// written. Case-insensitive contains lowers both sides and tests IndexOf against -1.
			// Doubled quotes escape a literal. Operands group strictly left to right, as in ((1 +
			// x) * 2). A date literal is parsed with en-US culture. MinusDays becomes AddDays(0 -
			// value).
			Assert.Equal("(Form.Name.Text.ToLower().IndexOf((\"Mr \"\"O'Neil\"\"\" & Form.Name.Text).ToLower()) <> -1) _\r\n" +
				"\t\tAndAlso (Not Form.Age.Value = ((1 + Form.Age.Value) * 2)) _\r\n" +
				"\t\tOrElse (Form.Birthday.Value > DateTime.Parse(\"12/31/2026\", new System.Globalization.CultureInfo(\"en-US\")).AddDays(7 * 2).AddDays(0 - Form.Age.Value)) _\r\n" +
				"\t\tAndAlso (Not Form.Name.Text = \"\") _\r\n" +
				"\t\tAndAlso (Not Form.Signature.Value) _\r\n" +
				"\t\tOrElse (Form.Photo.Value) _\r\n" +
				"\t\tOrElse (Form.Contract.Value) _\r\n" +
				"\t\tOrElse (Not Form.Memo.Value)", VB(Sample.Conditions()));
		}

		[Fact]
		public void JSWritesEveryContext()
		{
			// JavaScript uses single-quoted literals, escaping the apostrophe with a backslash and
			// leaving double quotes as they are. Typed kinds read their JS accessor, and the date
			// right-hand side comes out in the same text as in VB.
			Assert.Equal("(form.name.value.toLowerCase().indexOf(('Mr \"O\\'Neil\"' + form.name.value).toLowerCase()) != -1)" +
				" && (form.Age.js != ((1 + form.Age.js) * 2))" +
				" || (form.Birthday.js > DateTime.Parse(\"12/31/2026\", new System.Globalization.CultureInfo(\"en-US\")).AddDays(7 * 2).AddDays(0 - form.Age.js))" +
				" && (form.name.value != '') && (! form.Signature.js) || (form.Photo.js) || (form.Contract.js) || (! form.Memo.js)",
				JS(Sample.Conditions()));
		}

		[Fact]
		public void JSJoinsTextWithPlus()
		{
			// A JavaScript text assignment writes the text JS accessor and joins its operands with
			// +.
			SubExp xsub = Sample.Row(BooleanOpEnum.And, Sample.Text, ComparisonContextEnum.String, ComparisonEnum.Assignment, false);
			xsub.StringRHSExpression = new StringRHSExpression();
			xsub.StringRHSExpression.Operands = Sample.Operands<StringOpTuple>("Mr ", StringOpEnum.Concatenate, Sample.Text);
			Assert.Equal("form.name.value = 'Mr ' + form.name.value", JS(One(xsub)));
		}

		[Fact]
		public void AssignmentsWriteTheWritableAccessorElseTheText()
		{
			// Sample fields pass false for the number write flag. So VB assigns the text accessor
			// with ToString(), and JavaScript assigns the text JS accessor.
			SubExp xsub = Sample.Row(BooleanOpEnum.And, Sample.Number, ComparisonContextEnum.Numeric, ComparisonEnum.Assignment, false);
			xsub.NumericRHSExpression = new NumericRHSExpression();
			xsub.NumericRHSExpression.Operands = Sample.Operands<NumericOpTuple>(Sample.Number, NumericOpEnum.Minus, "1");
			Assert.Equal("Form.Age.Text = (Form.Age.Value - 1).ToString()", VB(One(xsub)));
			Assert.Equal("form.Age.value = (form.Age.js - 1)", JS(One(xsub)));

			// This date field's write flag is true, so both languages assign the date accessor
			// itself, and PlusMonths 1 becomes AddMonths(1).
			Field xwritable = new Field("Due", "Form.Due.Text", "form.due.value", "", "", false,
				"Form.Due.Value", "form.due.date", true, "", "", "", "", "", "", "", "", "Due");
			xsub = Sample.Row(BooleanOpEnum.And, xwritable, ComparisonContextEnum.Date, ComparisonEnum.Assignment, false);
			xsub.DateRHSExpression = new DateRHSExpression();
			xsub.DateRHSExpression.Operands = Sample.Operands<DateOpTuple>(Sample.Date, DateOpEnum.PlusMonths, "1");
			Assert.Equal("Form.Due.Value = Form.Birthday.Value.AddMonths(1)", VB(One(xsub)));
			Assert.Equal("form.due.date = form.Birthday.js.AddMonths(1)", JS(One(xsub)));
		}

		[Fact]
		public void FieldsWithoutNumberOrDateAccessorAreParsedFromTheirText()
		{
			// Sample.Text has null number and date accessors. Its reads therefore fall back to
			// Double.Parse or parseFloat of the text, and to DateTime.Parse with en-US culture;
			// MinusYears becomes AddYears(0 - n).
			SubExp xsub = Sample.Row(BooleanOpEnum.And, Sample.Text, ComparisonContextEnum.Numeric, ComparisonEnum.LessThanOrEquals, false);
			xsub.NumericRHSExpression = new NumericRHSExpression();
			xsub.NumericRHSExpression.Operands = Sample.Operands<NumericOpTuple>(Sample.Text);
			Expression xexp = One(xsub);
			xsub = Sample.Row(BooleanOpEnum.Or, Sample.Text, ComparisonContextEnum.Date, ComparisonEnum.GreaterThanOrEquals, false);
			xsub.DateRHSExpression = new DateRHSExpression();
			xsub.DateRHSExpression.Operands = Sample.Operands<DateOpTuple>(Sample.Text, DateOpEnum.MinusYears, Sample.Text);
			xexp.SubExps.Add(xsub);
			string strDate = "DateTime.Parse({0}, new System.Globalization.CultureInfo(\"en-US\"))";
			Assert.Equal("(Double.Parse(Form.Name.Text) <= Double.Parse(Form.Name.Text)) _\r\n\t\tOrElse (" +
				string.Format(strDate, "Form.Name.Text") + " >= " + string.Format(strDate, "Form.Name.Text") +
				".AddYears(0 - Double.Parse(Form.Name.Text)))", VB(xexp));
			Assert.Equal("(parseFloat(form.name.value) <= parseFloat(form.name.value)) || (" +
				string.Format(strDate, "form.name.value") + " >= " + string.Format(strDate, "form.name.value") +
				".AddYears(0 - parseFloat(form.name.value)))", JS(xexp));
		}

		[Fact]
		public void StringTableHoldsTheTexts()
		{
			// A known key returns its text, and an unknown key returns null without throwing.
			Assert.Equal("minus weeks", StringTable.Get("DateOp_SubtractWeeks"));
			Assert.Null(StringTable.Get("NoSuchLabel"));
		}
	}
}
