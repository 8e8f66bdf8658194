using System;
using System.Collections;
using TalroVel.MiForms.Validation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExpBuilder.Tests
{
	/// <summary>
	/// The host's fields, one of each kind, and expressions built from them.
	/// </summary>
	public static class Sample
	{
		// A host may leave the number and date accessors null.
		public static Field Text = new Field("Name", "Form.Name.Text", "form.name.value", null, null, false,
			null, null, false, "", "", "", "", "", "", "", "", "Full name");
		public static Field Number = Kind("Age", "IsNumericSafe", 3);
		public static Field Date = Kind("Birthday", "IsDateSafe", 6);
		public static Field Ink = Kind("Signature", "IsInkSafe", 9);
		public static Field Image = Kind("Photo", "IsImageSafe", 11);
		public static Field Attachment = Kind("Contract", "IsFileAttachmentSafe", 13);
		public static Field Recording = Kind("Memo", "IsRecordingSafe", 15);

		// A field of one kind: its accessor for that kind (and the one after, its JS) is named
		// after the field, and the flag strFlag is set.
		static Field Kind(string strName, string strFlag, int nAccessor)
		{
			string[] xargs = new string[17];
			for (int ii = 0; ii < 17; ii++) xargs[ii] = "";
			xargs[1] = "Form." + strName + ".Text";
			xargs[2] = "form." + strName + ".value";
			xargs[nAccessor] = "Form." + strName + ".Value";
			xargs[nAccessor + 1] = "form." + strName + ".js";
			Field xfield = new Field(strName, xargs[1], xargs[2], xargs[3], xargs[4], false, xargs[6], xargs[7], false,
				xargs[9], xargs[10], xargs[11], xargs[12], xargs[13], xargs[14], xargs[15], xargs[16], strName);
			typeof(Field).GetField(strFlag).SetValue(xfield, true);
			return xfield;
		}

		public static ArrayList Fields()
		{
			return new ArrayList(new Field[] { Text, Number, Date, Ink, Image, Attachment, Recording });
		}

		public static SubExp Row(BooleanOpEnum xjoin, Field xfield, ComparisonContextEnum xcontext, ComparisonEnum xcomparison, bool bNot)
		{
			SubExp xsub = new SubExp();
			xsub.BooleanOp = xjoin;
			xsub.Field = xfield;
			// A fresh operator, equal to the one in AllOperators but not the same object.
			xsub.CompOp = new ComparisonOperator(xcontext, xcomparison, bNot, xcomparison != ComparisonEnum.IsEmpty && xcontext <= ComparisonContextEnum.Date, "");
			return xsub;
		}

		// Operands of a right-hand side: the first value, then pairs of operator and value; a value
		// is a Field or literal text.
		public static ArrayList Operands<T>(object xfirst, params object[] xrest) where T : OpTuple, new()
		{
			ArrayList xoperands = new ArrayList();
			for (int ii = -2; ii < xrest.Length; ii += 2)
			{
				T xtuple = new T();
				object xvalue = ii < 0 ? xfirst : xrest[ii + 1];
				if (xvalue is Field) xtuple.Field = (Field) xvalue; else xtuple.Literal = (string) xvalue;
				if (ii >= 0) typeof(T).GetField("Op").SetValue(xtuple, xrest[ii]);
				xoperands.Add(xtuple);
			}
			return xoperands;
		}

		/// <summary>
		/// One condition of every context, with Not, case folding and each kind of right-hand side.
		/// </summary>
		public static Expression Conditions()
		{
			Expression xexp = new Expression();
			SubExp xsub = Row(BooleanOpEnum.And, Text, ComparisonContextEnum.String, ComparisonEnum.Contains, false);
			xsub.CaseInsensitive = true;
			xsub.StringRHSExpression = new StringRHSExpression();
			xsub.StringRHSExpression.Operands = Operands<StringOpTuple>("Mr \"O'Neil\"", StringOpEnum.Concatenate, Text);
			xexp.SubExps.Add(xsub);
			xsub = Row(BooleanOpEnum.And, Number, ComparisonContextEnum.Numeric, ComparisonEnum.Equals, true);
			xsub.NumericRHSExpression = new NumericRHSExpression();
			xsub.NumericRHSExpression.Operands = Operands<NumericOpTuple>("1", NumericOpEnum.Plus, Number, NumericOpEnum.Multiple, "2");
			xexp.SubExps.Add(xsub);
			xsub = Row(BooleanOpEnum.Or, Date, ComparisonContextEnum.Date, ComparisonEnum.GreaterThan, false);
			xsub.DateRHSExpression = new DateRHSExpression();
			xsub.DateRHSExpression.Operands = Operands<DateOpTuple>("12/31/2026", DateOpEnum.PlusWeeks, "2", DateOpEnum.MinusDays, Number);
			xexp.SubExps.Add(xsub);
			xexp.SubExps.Add(Row(BooleanOpEnum.And, Text, ComparisonContextEnum.String, ComparisonEnum.IsEmpty, true));
			xexp.SubExps.Add(Row(BooleanOpEnum.And, Ink, ComparisonContextEnum.Ink, ComparisonEnum.Contains, true));
			xexp.SubExps.Add(Row(BooleanOpEnum.Or, Image, ComparisonContextEnum.Image, ComparisonEnum.Contains, false));
			xexp.SubExps.Add(Row(BooleanOpEnum.Or, Attachment, ComparisonContextEnum.FileAttachment, ComparisonEnum.Contains, false));
			xexp.SubExps.Add(Row(BooleanOpEnum.Or, Recording, ComparisonContextEnum.Recording, ComparisonEnum.Contains, true));
			return xexp;
		}
	}
}
