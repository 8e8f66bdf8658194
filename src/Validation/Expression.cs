using System;
using System.Collections;

namespace TalroVel.MiForms.Validation
{
	public enum BooleanOpEnum { And = 0, Or = 1 }

	// The operator values follow the item order of the right-hand panels' operator combos.
	public enum NumericOpEnum { Plus, Minus, Multiple, Divide }

	public enum StringOpEnum { Concatenate }

	public enum DateOpEnum
	{
		PlusYears, MinusYears, PlusMonths, MinusMonths, PlusWeeks, MinusWeeks, PlusDays, MinusDays,
		PlusHours, MinusHours, PlusMinutes, MinusMinutes, PlusSecond, MinusSecond
	}

	/// <summary>
	/// A whole condition: subexpressions joined by each one's BooleanOp.
	/// </summary>
	[Serializable]
	public class Expression
	{
		public ArrayList SubExps = new ArrayList();
	}

	/// <summary>
	/// One row: a field, an operator and, where the operator has one, a right-hand side of the
	/// operator's context.
	/// </summary>
	[Serializable]
	public class SubExp
	{
		public Field Field;
		public ComparisonOperator CompOp;
		public BooleanOpEnum BooleanOp;
		public bool CaseInsensitive;
		public NumericRHSExpression NumericRHSExpression;
		public DateRHSExpression DateRHSExpression;
		public StringRHSExpression StringRHSExpression;
	}

	/// <summary>
	/// One operand of a right-hand side: a field, or else literal text.
	/// </summary>
	[Serializable]
	public class OpTuple
	{
		public Field Field;
		public string Literal;

		public bool IsField
		{
			get { return Field != null; }
		}
	}

	[Serializable]
	public class NumericOpTuple : OpTuple
	{
		public NumericOpEnum Op;
	}

	[Serializable]
	public class DateOpTuple : OpTuple
	{
		public DateOpEnum Op;
	}

	[Serializable]
	public class StringOpTuple : OpTuple
	{
		public StringOpEnum Op;
	}

	// Each right-hand side is its operands in order; the first operand's Op is not used.
	[Serializable]
	public class NumericRHSExpression
	{
		public ArrayList Operands = new ArrayList();
	}

	[Serializable]
	public class DateRHSExpression
	{
		public ArrayList Operands = new ArrayList();
	}

	[Serializable]
	public class StringRHSExpression
	{
		public ArrayList Operands = new ArrayList();
	}
}
