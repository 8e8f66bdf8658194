/*
 * Defines the kinds of value a row can compare, the comparisons, and a fixed table of operator
 * objects with their display texts. AllThenOperators picks its entries out of AllOperators by
 * index, so the table's order matters. Operators compare equal by context, comparison and Not
 * only, and GetHashCode is built from the same three values so that equal operators hash alike.
 */
using System;
using System.Collections;

namespace TalroVel.MiForms.Validation
{
	/// <summary>
	/// In the operator table, String, Numeric and Date have entries that take a right-hand side.
	/// Ink, Image, FileAttachment and Recording have only has/has-no tests without one.
	/// </summary>
	public enum ComparisonContextEnum { String, Numeric, Date, Ink, Image, FileAttachment, Recording }

	/// <summary>
	/// Assignment sets the field to the right-hand side instead of testing it.
	/// </summary>
	public enum ComparisonEnum
	{
		/// <summary>
		/// There are ten values here, so every comparison is below 16. That keeps the hash in
		/// GetHashCode distinct for each triple.
		/// </summary>
		Assignment, Equals, GreaterThan, GreaterThanOrEquals, LessThan, LessThanOrEquals,
		Contains, BeginsWith, EndsWith, IsEmpty
	}

	/// <summary>
	/// An operator a row can use: what it compares, how, whether it is negated, and whether it
	/// takes a right-hand side.
	/// </summary>
	[Serializable]
	public class ComparisonOperator
	{
		public ComparisonContextEnum ComparisonContext;
		public ComparisonEnum Comparison;
		/// <summary>
		/// Negation is a flag rather than a separate comparison. For example, "does not equal" is
		/// Equals with Not true.
		/// </summary>
		public bool Not;
		/// <summary>
		/// False for IsEmpty and for every has/has-no entry, so rows using those operators take no
		/// right-hand side.
		/// </summary>
		public bool HasRHS;
		/// <summary>
		/// The display text plays no part in Equals or GetHashCode.
		/// </summary>
		private string _strDisplay;

		/// <summary>
		/// Index ranges: String 0–10, Numeric 11–17, Date 18–24, then two each for Ink (25–26),
		/// Image, FileAttachment and Recording (31–32), for 33 in all. Greater/less comparisons
		/// have no Not entry. This is one static list shared by every user.
		/// </summary>
		public static ArrayList AllOperators = new ArrayList(new ComparisonOperator[] {
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.Equals, false, true, "equals"),
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.Equals, true, true, "does not equal"),
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.Contains, false, true, "contains"),
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.Contains, true, true, "does not contain"),
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.BeginsWith, false, true, "begins with"),
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.BeginsWith, true, true, "does not begin with"),
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.EndsWith, false, true, "ends with"),
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.EndsWith, true, true, "does not end with"),
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.IsEmpty, false, false, "is empty"),
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.IsEmpty, true, false, "is not empty"),
			new ComparisonOperator(ComparisonContextEnum.String, ComparisonEnum.Assignment, false, true, "set text to"),
			new ComparisonOperator(ComparisonContextEnum.Numeric, ComparisonEnum.Equals, false, true, "="),
			new ComparisonOperator(ComparisonContextEnum.Numeric, ComparisonEnum.Equals, true, true, "<>"),
			new ComparisonOperator(ComparisonContextEnum.Numeric, ComparisonEnum.GreaterThan, false, true, ">"),
			new ComparisonOperator(ComparisonContextEnum.Numeric, ComparisonEnum.GreaterThanOrEquals, false, true, ">="),
			new ComparisonOperator(ComparisonContextEnum.Numeric, ComparisonEnum.LessThan, false, true, "<"),
			new ComparisonOperator(ComparisonContextEnum.Numeric, ComparisonEnum.LessThanOrEquals, false, true, "<="),
			new ComparisonOperator(ComparisonContextEnum.Numeric, ComparisonEnum.Assignment, false, true, "set number to"),
			new ComparisonOperator(ComparisonContextEnum.Date, ComparisonEnum.Equals, false, true, "is on"),
			new ComparisonOperator(ComparisonContextEnum.Date, ComparisonEnum.Equals, true, true, "is not on"),
			new ComparisonOperator(ComparisonContextEnum.Date, ComparisonEnum.GreaterThan, false, true, "is after"),
			new ComparisonOperator(ComparisonContextEnum.Date, ComparisonEnum.GreaterThanOrEquals, false, true, "is on or after"),
			new ComparisonOperator(ComparisonContextEnum.Date, ComparisonEnum.LessThan, false, true, "is before"),
			new ComparisonOperator(ComparisonContextEnum.Date, ComparisonEnum.LessThanOrEquals, false, true, "is on or before"),
			new ComparisonOperator(ComparisonContextEnum.Date, ComparisonEnum.Assignment, false, true, "set date to"),
			new ComparisonOperator(ComparisonContextEnum.Ink, ComparisonEnum.Contains, false, false, "has ink"),
			new ComparisonOperator(ComparisonContextEnum.Ink, ComparisonEnum.Contains, true, false, "has no ink"),
			new ComparisonOperator(ComparisonContextEnum.Image, ComparisonEnum.Contains, false, false, "has an image"),
			new ComparisonOperator(ComparisonContextEnum.Image, ComparisonEnum.Contains, true, false, "has no image"),
			new ComparisonOperator(ComparisonContextEnum.FileAttachment, ComparisonEnum.Contains, false, false, "has an attachment"),
			new ComparisonOperator(ComparisonContextEnum.FileAttachment, ComparisonEnum.Contains, true, false, "has no attachment"),
			new ComparisonOperator(ComparisonContextEnum.Recording, ComparisonEnum.Contains, false, false, "has a recording"),
			new ComparisonOperator(ComparisonContextEnum.Recording, ComparisonEnum.Contains, true, false, "has no recording")});

		/// <summary>
		/// Indexes 10, 17 and 24 are "set text to", "set number to" and "set date to", and the same
		/// objects are shared. Inserting an entry before them in AllOperators changes what this
		/// list holds. The list depends on AllOperators being initialized first, which holds
		/// because static initializers run in textual order.
		/// </summary>
		public static ArrayList AllThenOperators = new ArrayList(new ComparisonOperator[] {
			(ComparisonOperator) AllOperators[10], (ComparisonOperator) AllOperators[17], (ComparisonOperator) AllOperators[24]});

		/// <summary>
		/// Arguments are stored as given, with no check that HasRHS fits the comparison.
		/// </summary>
		public ComparisonOperator(ComparisonContextEnum xcontext, ComparisonEnum xcomparison, bool bNot, bool bHasRHS, string strDisplay)
		{
			ComparisonContext = xcontext;
			Comparison = xcomparison;
			Not = bNot;
			HasRHS = bHasRHS;
			_strDisplay = strDisplay;
		}

		public override string ToString()
		{
			return _strDisplay;
		}

		/// <summary>
		/// Operators are equal by context, comparison and Not, so a saved or copied operator
		/// matches its twin in a rebuilt list.
		/// </summary>
		public override bool Equals(object obj)
		{
			// Null or any other type compares unequal.
			ComparisonOperator xop = obj as ComparisonOperator;
			if (xop == null) return false;
			// HasRHS is ignored here. So an operator built with empty display text, as Sample.Row
			// does, still matches its table entry.
			return xop.ComparisonContext == ComparisonContext && xop.Comparison == Comparison && xop.Not == Not;
		}

		public override int GetHashCode()
		{
			// Example: Numeric (1), Equals (1), Not gives (1 × 16 + 1) × 2 + 1 = 35. Because
			// comparisons are below 16, each triple gets its own value.
			return ((int) ComparisonContext * 16 + (int) Comparison) * 2 + (Not ? 1 : 0);
		}
	}
}
