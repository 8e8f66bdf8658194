/*
 * Turns a parsed Expression into one Visual Basic source string, either a Boolean test or an
 * assignment. BuildVBForExpression walks the terms in order, joins them and hands each to
 * BuildVBForSubExp, which picks the field accessor for the term's context and writes the operator.
 * Right-hand sides go to the numeric, string or date builders. All of them append into the one
 * StringBuilder passed down from the top, so text is written strictly left to right. A field
 * offers a string accessor and may offer typed numeric or date accessors; when the typed one is
 * empty, the string value is parsed instead.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using System.IO;

using TalroVel.MiForms.Validation;

namespace ExpBuilder
{
	/// <summary>
	/// Holds no fields, so one instance can build any number of expressions.
	/// </summary>
	public class VBBuilder
	{
		public VBBuilder()
		{
		}

		/// <summary>
		/// The first term's BooleanOp is never read, because a joiner is written only before later
		/// terms. Each joiner begins with " _" and a line break, which is VB line continuation, so
		/// the result spans several lines but stays one statement. An expression with no terms
		/// yields an empty string.
		/// </summary>
		public string BuildVBForExpression(Expression xexp)
		{
			StringBuilder sb = new StringBuilder();
			for(int i=0;i<xexp.SubExps.Count;i++)
			{
				SubExp sub = (SubExp) xexp.SubExps[i];
				if(i>0)
				{
					if(sub.BooleanOp == BooleanOpEnum.And)
					{
						sb.Append(" _\r\n\t\tAndAlso ");
					}
					else
					{
						sb.Append(" _\r\n\t\tOrElse ");
					}
				}
				// Only comparisons are wrapped in parentheses, which keeps a Not together with its
				// own term when the terms are joined by AndAlso or OrElse. Assignments stay
				// bare.
				if(sub.CompOp.Comparison != ComparisonEnum.Assignment)
				{
					sb.Append("(");
				}
				BuildVBForSubExp(sub,sb);
				if(sub.CompOp.Comparison != ComparisonEnum.Assignment)
				{
					sb.Append(")");
				}
			}
			return sb.ToString();

		}

		/// <summary>
		/// Writes one term into xsb. Accessor strings are pasted verbatim, so they must already be
		/// valid VB.
		/// </summary>
		private void BuildVBForSubExp(SubExp xse, StringBuilder xsb)
		{
			// An Assignment term becomes Field = RHS, not a test.
			if(xse.CompOp.Comparison == ComparisonEnum.Assignment)
			{
				switch(xse.CompOp.ComparisonContext)
				{
					case ComparisonContextEnum.String:
						xsb.Append(xse.Field.StringAccessor);
						xsb.Append(" = ");
						BuildVBForStringRHSExpression(xse.StringRHSExpression,xsb);
						break;
					case ComparisonContextEnum.Numeric:
						// A typed accessor is assigned only when it is non-empty and its Write
						// flag is set. Otherwise the string accessor takes the value, converted by
						// .ToString(). For example, with string accessor Total and RHS [Qty with
						// no numeric accessor, Multiple 2], this writes Total = (Double.Parse(Qty)
						// * 2).ToString().
						bool numeric = false;
						if(xse.Field.NumericAccessor != null && 
							xse.Field.NumericAccessor != "" &&
							xse.Field.WriteNumericAccessor)
						{
							numeric = true;
							xsb.Append(xse.Field.NumericAccessor);
						}
						else
						{
							xsb.Append(xse.Field.StringAccessor);
						}
						xsb.Append(" = ");
						BuildVBForNumericRHSExpression(xse.NumericRHSExpression,xsb);
						if(!numeric)
						{
							xsb.Append(".ToString()");
						}
						break;
					case ComparisonContextEnum.Date:
						// Same choice as the numeric case, using the date accessor and its Write
						// flag.
						bool date = false;
						if(xse.Field.DateAccessor != null && 
							xse.Field.DateAccessor != "" &&
							xse.Field.WriteDateAccessor)
						{
							date = true;
							xsb.Append(xse.Field.DateAccessor);
						}
						else
						{
							xsb.Append(xse.Field.StringAccessor);
						}
						xsb.Append(" = ");
						BuildVBForDateRHSExpression(xse.DateRHSExpression,xsb);
						if(!date)
						{
							xsb.Append(".ToString()");
						}
						break;
					default:
						break;
				}

			}
			else
			{
				// Comparisons put Not before the whole comparison. VB's Not binds looser than =, >
				// or <, so Not a > b means Not (a > b).
				if(xse.CompOp.ComparisonContext == ComparisonContextEnum.Numeric)
				{
					if(xse.CompOp.Not)
					{
						xsb.Append("Not ");
					}
					if(xse.Field.NumericAccessor != null &&
						xse.Field.NumericAccessor != "")
					{
						xsb.Append(xse.Field.NumericAccessor);
					}
					else
					{
						// Without a numeric accessor, the field's text is parsed as a Double when
						// the generated code runs.
						xsb.Append("Double.Parse(" + xse.Field.StringAccessor + ")");
					}
					switch(xse.CompOp.Comparison)
					{
						case ComparisonEnum.Equals:
							xsb.Append(" = ");
							break;
						case ComparisonEnum.GreaterThan:
							xsb.Append(" > ");
							break;
						case ComparisonEnum.GreaterThanOrEquals:
							xsb.Append(" >= ");
							break;
						case ComparisonEnum.LessThan:
							xsb.Append(" < ");
							break;
						case ComparisonEnum.LessThanOrEquals:
							xsb.Append(" <= ");
							break;
						default:
							break;
					}

					// When HasRHS is false, nothing follows the operator.
					if(xse.CompOp.HasRHS)
					{
						this.BuildVBForNumericRHSExpression(xse.NumericRHSExpression,xsb);
					}
				}
				else if (xse.CompOp.ComparisonContext == ComparisonContextEnum.Date)
				{
					if(xse.CompOp.Not)
					{
						xsb.Append("Not ");
					}
					if(xse.Field.DateAccessor != null &&
						xse.Field.DateAccessor != "")
					{
						xsb.Append(xse.Field.DateAccessor);
					}
					else
					{
						// Parsing with the en-US culture reads the field's text in US month/day
						// order, whatever the machine culture is.
						xsb.Append("DateTime.Parse(" + xse.Field.StringAccessor + 
							", new System.Globalization.CultureInfo(\"en-US\"))");
					}
					switch(xse.CompOp.Comparison)
					{
						case ComparisonEnum.Equals:
							xsb.Append(" = ");
							break;
						case ComparisonEnum.GreaterThan:
							xsb.Append(" > ");
							break;
						case ComparisonEnum.GreaterThanOrEquals:
							xsb.Append(" >= ");
							break;
						case ComparisonEnum.LessThan:
							xsb.Append(" < ");
							break;
						case ComparisonEnum.LessThanOrEquals:
							xsb.Append(" <= ");
							break;
						default:
							break;
					}

					if(xse.CompOp.HasRHS)
					{
						this.BuildVBForDateRHSExpression(xse.DateRHSExpression,xsb);
					}
				}
				else if(xse.CompOp.ComparisonContext == ComparisonContextEnum.String)
				{	
					if(xse.CompOp.Not)
					{
						xsb.Append("Not ");
					}
					xsb.Append(xse.Field.StringAccessor);
					// Case-insensitive terms lowercase both sides. The right side is wrapped in
					// parentheses so that .ToLower() applies to the whole concatenation and not
					// only its last operand.
					if(xse.CaseInsensitive)
					{
						xsb.Append(".ToLower()");
					}
						
					switch(xse.CompOp.Comparison)
					{
						case ComparisonEnum.Equals:
							xsb.Append(" = ");
							break;
						case ComparisonEnum.Contains:
							xsb.Append(".IndexOf(");
							break;
						case ComparisonEnum.BeginsWith:
							xsb.Append(".StartsWith(");
							break;
						case ComparisonEnum.EndsWith:
							xsb.Append(".EndsWith(");
							break;
						default:
							break;
					}
					if(xse.CompOp.HasRHS)
					{
						if(xse.CaseInsensitive)
						{
							xsb.Append("(");
						}
						this.BuildVBForStringRHSExpression(xse.StringRHSExpression,xsb);
						if(xse.CaseInsensitive)
						{
							xsb.Append(").ToLower()");
						}
					}
					else if(xse.CompOp.Comparison == ComparisonEnum.IsEmpty)
					{
						xsb.Append(" = \"\"");
					}
					// Closes the call opened by the first switch. For example, a case-insensitive
					// Contains on Name with literal ab becomes
					// Name.ToLower().IndexOf(("ab").ToLower()) <> -1.
					switch(xse.CompOp.Comparison)
					{
						case ComparisonEnum.Contains:
							xsb.Append(") <> -1");
							break;
						case ComparisonEnum.BeginsWith:
						case ComparisonEnum.EndsWith:
							xsb.Append(")");
							break;
						default:
							break;
					}
				}
				else if (xse.CompOp.ComparisonContext == ComparisonContextEnum.Ink)
				{	
					// Ink, image, file attachment and recording terms are written as the accessor
					// alone, so each accessor must produce a Boolean for Not and AndAlso to be
					// valid.
					if(xse.CompOp.Not)
					{
						xsb.Append("Not ");
					}
					xsb.Append(xse.Field.InkAccessor);
				}
				else if (xse.CompOp.ComparisonContext == ComparisonContextEnum.Image)
				{	
					if(xse.CompOp.Not)
					{
						xsb.Append("Not ");
					}
					xsb.Append(xse.Field.ImageAccessor);
				}
				
				else if (xse.CompOp.ComparisonContext == ComparisonContextEnum.FileAttachment)
				{	
					if(xse.CompOp.Not)
					{
						xsb.Append("Not ");
					}
					xsb.Append(xse.Field.FileAttachmentAccessor);
				}
				else if (xse.CompOp.ComparisonContext == ComparisonContextEnum.Recording)
				{	
					if(xse.CompOp.Not)
					{
						xsb.Append("Not ");
					}
					xsb.Append(xse.Field.RecordingAccessor);
				}
			}
		}

		/// <summary>
		/// Writes the operands left to right, nested so they evaluate left to right regardless of
		/// VB precedence. It opens Count - 1 parentheses up front and closes one after each later
		/// operand, so [a, Plus b, Multiple c] becomes ((a + b) * c). The first operand's Op is
		/// never read.
		/// </summary>
		private void BuildVBForNumericRHSExpression(NumericRHSExpression xre, StringBuilder xsb)
		{
			// With an empty operand list, Count - 1 is -1, neither loop runs and nothing is
			// written.
			for(int i=0;i< xre.Operands.Count - 1; i++)
			{
				xsb.Append("(");
			}
			for(int i=0;i<xre.Operands.Count;i++)
			{
				NumericOpTuple opt = (NumericOpTuple) xre.Operands[i];
				if(i!=0)
				{
					switch(opt.Op)
					{
						case NumericOpEnum.Plus:
							xsb.Append(" + ");
							break;
						case NumericOpEnum.Minus:
							xsb.Append(" - ");
							break;
						case NumericOpEnum.Multiple:
							xsb.Append(" * ");
							break;
						case NumericOpEnum.Divide:
							xsb.Append(" / ");
							break;
						default:
							break;
					}
				}
				// A non-empty literal wins over the field and is pasted as written. A field falls
				// back to Double.Parse of its string accessor.
				if(opt.Literal != null && opt.Literal != "")
				{
					xsb.Append(opt.Literal);
				}		
				else if(opt.Field.NumericAccessor != null && opt.Field.NumericAccessor != "")
				{
					xsb.Append(opt.Field.NumericAccessor);
				}
				else
				{
					xsb.Append("Double.Parse(" + opt.Field.StringAccessor + ")");
				}
				if(i!=0)
				{
					xsb.Append(")");
				}
			}
		}

		/// <summary>
		/// Operands are joined with VB's &amp; operator, and the first operand's Op is ignored.
		/// </summary>
		private void BuildVBForStringRHSExpression(StringRHSExpression xre, StringBuilder xsb)
		{
			for(int i=0;i<xre.Operands.Count;i++)
			{
				StringOpTuple opt = (StringOpTuple) xre.Operands[i];
				if(i!=0)
				{
					switch(opt.Op)
					{
						case StringOpEnum.Concatenate:
							xsb.Append(" & ");
							break;
						default:
							break;
					}
				}
				// A null or empty Literal counts as absent, so the operand's field is used
				// instead.
				if(opt.Literal != null && opt.Literal != "")
				{
					// Literals are wrapped in double quotes; a quote inside is doubled, as VB
					// reads it.
					xsb.Append("\"" + opt.Literal.Replace("\"", "\"\"") + "\"");
				}		
				else
				{
					xsb.Append(opt.Field.StringAccessor);
				}
			}
		}

		/// <summary>
		/// The first operand is the base date. Each later operand is a number applied by a chained
		/// Add call, so [d, PlusDays 3, MinusHours 2] becomes d.AddDays(3).AddHours(0 - 2).
		/// </summary>
		private void BuildVBForDateRHSExpression(DateRHSExpression xre, StringBuilder xsb)
		{
			for(int i=0;i<xre.Operands.Count;i++)
			{
				DateOpTuple opt = (DateOpTuple) xre.Operands[i];
				if(i!=0)
				{
					switch(opt.Op)
					{
						case DateOpEnum.PlusSecond:
							xsb.Append(".AddSeconds(");
							break;
						case DateOpEnum.MinusSecond:
							// Minus operations write "0 - amount" inside the call, which negates
							// the amount; AddSeconds(0 - 5) moves back five seconds.
							xsb.Append(".AddSeconds(0 - ");
							break;
						case DateOpEnum.PlusMinutes:
							xsb.Append(".AddMinutes(");
							break;
						case DateOpEnum.MinusMinutes:
							xsb.Append(".AddMinutes(0 - ");
							break;
						case DateOpEnum.PlusHours:
							xsb.Append(".AddHours(");
							break;
						case DateOpEnum.MinusHours:
							xsb.Append(".AddHours(0 - ");
							break;
						case DateOpEnum.PlusDays:
							xsb.Append(".AddDays(");
							break;
						case DateOpEnum.MinusDays:
							xsb.Append(".AddDays(0 - ");
							break;
						case DateOpEnum.PlusWeeks:
							// Weeks are written as days times seven. MinusWeeks multiplies by
							// -7.0.
							xsb.Append(".AddDays(7 * ");
							break;
						case DateOpEnum.MinusWeeks:
							xsb.Append(".AddDays(-7.0 * ");
							break;
						case DateOpEnum.PlusMonths:
							xsb.Append(".AddMonths(");
							break;
						case DateOpEnum.MinusMonths:
							xsb.Append(".AddMonths(0 - ");
							break;
						case DateOpEnum.PlusYears:
							xsb.Append(".AddYears(");
							break;
						case DateOpEnum.MinusYears:
							xsb.Append(".AddYears(0 - ");
							break;
						default:
							break;
					}
				}
				if(i==0)
				{
					// The base is a date literal parsed in en-US, a date accessor, or the parsed
					// string accessor, in that order.
					if(opt.Literal != null && opt.Literal != "")
					{
						xsb.Append("DateTime.Parse(\"" + opt.Literal + 
							"\", new System.Globalization.CultureInfo(\"en-US\"))");
					}		
					else if(opt.Field.DateAccessor != null && opt.Field.DateAccessor != "")
					{
						xsb.Append(opt.Field.DateAccessor);
					}
					else
					{
						xsb.Append("DateTime.Parse(" + opt.Field.StringAccessor + 
							", new System.Globalization.CultureInfo(\"en-US\"))");
					}
				}
				else 
				{
					// Later operands are amounts, resolved like numeric operands: literal, then
					// numeric accessor, then Double.Parse of the string accessor.
					if(opt.Literal != null && opt.Literal != "")
					{
						xsb.Append(opt.Literal);
					}		
					else if(opt.Field.NumericAccessor != null && opt.Field.NumericAccessor != "")
					{
						xsb.Append(opt.Field.NumericAccessor);
					}
					else
					{
						xsb.Append("Double.Parse(" + opt.Field.StringAccessor + ")");
					}
				}
				// Closes the Add call opened for this operand.
				if(i!=0)
				{
					xsb.Append(")");
				}
			}
		}
	}
}
