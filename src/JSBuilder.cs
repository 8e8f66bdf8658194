/*
 * Turns an Expression into one line of script text by walking its sub-expressions in order and
 * joining them with && or ||. BuildJSForExpression owns a single StringBuilder and passes it down.
 * BuildJSForSubExp writes each condition or assignment: the field accessor, then the operator,
 * then a right-hand side from one of the numeric, string or date builders. Nothing is kept on the
 * instance, so each call builds its text from scratch.
 */
using System;
using System.Text;
using TalroVel.MiForms.Validation;

namespace ExpBuilder
{
    public class JSBuilder
    {

        public JSBuilder()
        {
        }

        /// <summary>
        /// The first sub-expression's BooleanOp is never read, because nothing comes before it. For
        /// example, A, B(And), C(Or) give "(A) &amp;&amp; (B) || (C)". No outer grouping is added,
        /// so the script's own precedence decides how mixed &amp;&amp; and || combine. An empty
        /// SubExps list returns "".
        /// </summary>
        public string BuildJSForExpression(Expression xexp)
        {

			StringBuilder jsString = new StringBuilder();
			for(int i = 0; i < xexp.SubExps.Count; i++)
			{

                // Each SubExps item must be a SubExp; any other item makes the cast throw.
                SubExp se = (SubExp)xexp.SubExps[i];
                if (i > 0)
                {
                    if (se.BooleanOp == BooleanOpEnum.And)
                    {
                        jsString.Append(" && ");
                    }
                    else
                    {
                        jsString.Append(" || ");
                    }
                }

                // Comparisons are wrapped in brackets so that chained && and || keep each
                // condition whole; an assignment is written without brackets.
                if (se.CompOp.Comparison != ComparisonEnum.Assignment)
                {
                    jsString.Append("(");
                }
				BuildJSForSubExp(se, jsString);
                if (se.CompOp.Comparison != ComparisonEnum.Assignment)
                {
                    jsString.Append(")");
                }

			}

			return jsString.ToString();
		}

		/// <summary>
		/// Assignment is checked first, whatever the context. After that the branch is picked by
		/// ComparisonContext. A context that no branch matches appends nothing.
		/// </summary>
		private void BuildJSForSubExp(SubExp xse, StringBuilder xsb)
		{

            if (xse.CompOp.Comparison == ComparisonEnum.Assignment)
			{
				// An assignment whose context is not String, Numeric or Date writes nothing.
				switch(xse.CompOp.ComparisonContext)
				{
					case ComparisonContextEnum.String:
						xsb.Append(xse.Field.StringAccessorJS);
						xsb.Append(" = ");
						BuildJSForStringRHSExpression(xse.StringRHSExpression, xsb);
						break;
					case ComparisonContextEnum.Numeric:
						// The numeric target is used only when it is non-empty and
						// WriteNumericAccessor is true. Otherwise the value is assigned through
						// the string accessor.
						if(xse.Field.NumericAccessorJS != null && xse.Field.NumericAccessorJS != "" && xse.Field.WriteNumericAccessor == true)
						{
							xsb.Append(xse.Field.NumericAccessorJS);
						}
						else
						{
							xsb.Append(xse.Field.StringAccessorJS);
						}
						xsb.Append(" = ");
						BuildJSForNumericRHSExpression(xse.NumericRHSExpression, xsb);
						break;
					case ComparisonContextEnum.Date:
						// Records which target was chosen so that a string target gets
						// ".ToString()" after the date right-hand side.
						bool usingDateAccessor = false;
						if(xse.Field.DateAccessorJS != null && xse.Field.DateAccessorJS != "" && xse.Field.WriteDateAccessor == true)
						{
							usingDateAccessor = true;
							xsb.Append(xse.Field.DateAccessorJS);
						}
						else
						{
							xsb.Append(xse.Field.StringAccessorJS);
						}
						xsb.Append(" = ");
						BuildJSForDateRHSExpression(xse.DateRHSExpression, xsb);
						if(usingDateAccessor)
						{
						}
						else
						{
							xsb.Append(".ToString()");
						}
						break;

				}
			}
            else if (xse.CompOp.ComparisonContext == ComparisonContextEnum.Numeric)
			{
				// Falls back to parsing the string accessor. For example, accessor "f.value"
				// becomes "parseFloat(f.value)".
				if(xse.Field.NumericAccessorJS != null && xse.Field.NumericAccessorJS != "")
				{
					xsb.Append(xse.Field.NumericAccessorJS);
				}
				else
				{
					xsb.Append("parseFloat("+xse.Field.StringAccessorJS+")");
				}
				// Not is read only in the Equals case. A comparison kind not listed appends no
				// operator.
				switch(xse.CompOp.Comparison)
				{
					case ComparisonEnum.Equals:
						if(xse.CompOp.Not == true)
						{
							xsb.Append(" != ");
						}
						else
						{
							xsb.Append(" == ");
						}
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
				}
				// With HasRHS false, no right-hand side follows the operator.
				if(xse.CompOp.HasRHS)
				{
					BuildJSForNumericRHSExpression(xse.NumericRHSExpression, xsb);
				}
			}
			else if(xse.CompOp.ComparisonContext == ComparisonContextEnum.Date)
			{
				// Falls back to parsing the string accessor with en-US culture.
				if(xse.Field.DateAccessorJS != null && xse.Field.DateAccessorJS != "")
				{
					xsb.Append(xse.Field.DateAccessorJS);
				}
				else
				{
					xsb.Append("DateTime.Parse("+xse.Field.StringAccessorJS+", new System.Globalization.CultureInfo(\"en-US\"))");
				}
				switch(xse.CompOp.Comparison)
				{
					case ComparisonEnum.Equals:
						if(xse.CompOp.Not == true)
						{
							xsb.Append(" != ");
						}
						else
						{
							xsb.Append(" == ");
						}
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
				}
				if(xse.CompOp.HasRHS)
				{
					BuildJSForDateRHSExpression(xse.DateRHSExpression, xsb);
				}
			}

			else if(xse.CompOp.ComparisonContext == ComparisonContextEnum.String)
			{

				xsb.Append(xse.Field.StringAccessorJS);
				// When case-insensitive, the left side is lowercased here and the right side is
				// bracketed and lowercased below.
				if(xse.CaseInsensitive)
				{
					xsb.Append(".toLowerCase()");
				}

				// This switch opens the call for Contains, BeginsWith and EndsWith. The switch
				// after the right-hand side closes it and adds the test. For example, Contains on
				// accessor "a" with literal x gives "a.indexOf('x') != -1". With CaseInsensitive
				// it gives "a.toLowerCase().indexOf(('x').toLowerCase()) != -1".
				switch(xse.CompOp.Comparison)
				{
					case ComparisonEnum.Equals:
						if(xse.CompOp.Not == true)
						{
							xsb.Append(" != ");
						}
						else
						{
							xsb.Append(" == ");
						}
						break;
					case ComparisonEnum.Contains:
						xsb.Append(".indexOf(");
						break;
					case ComparisonEnum.BeginsWith:
						// BeginsWith reuses indexOf and is finished below by comparing the
						// position with 0.
						xsb.Append(".indexOf(");
						break;
					case ComparisonEnum.EndsWith:
						xsb.Append(".endsWith(");
						break;
				}

				if(xse.CompOp.HasRHS)
				{
					if(xse.CaseInsensitive)
					{
						xsb.Append("(");
					}
					this.BuildJSForStringRHSExpression(xse.StringRHSExpression, xsb);
					if(xse.CaseInsensitive)
					{
						xsb.Append(").toLowerCase()");
					}
				}
				else if(xse.CompOp.Comparison == ComparisonEnum.IsEmpty)
				{
					if(xse.CompOp.Not == true)
					{
						xsb.Append(" != ''");
					}
					else
					{
						xsb.Append(" == ''");
					}
				}

				// Closes the bracket opened above and turns the call result into a true/false
				// test, with Not flipping it.
				switch(xse.CompOp.Comparison)
				{
					case ComparisonEnum.Contains:
						if(xse.CompOp.Not == true)
						{
							xsb.Append(") == -1");
						}
						else
						{
							xsb.Append(") != -1");
						}
						break;
					case ComparisonEnum.BeginsWith:
						if(xse.CompOp.Not == true)
						{
							xsb.Append(") != 0");
						}
						else
						{
							xsb.Append(") == 0");
						}
						break;
					case ComparisonEnum.EndsWith:
						if(xse.CompOp.Not == true)
						{
							xsb.Append(") == false");
						}
						else
						{
							xsb.Append(")");
						}
						break;
				}
			}
            else if (xse.CompOp.ComparisonContext == ComparisonContextEnum.Ink)
			{
				// The ink, image, attachment and recording branches write only the accessor,
				// prefixed with "! " when Not is set, and add no operator or right-hand side.
				if(xse.CompOp.Not == true)
				{
					xsb.Append("! ");
				}
				xsb.Append(xse.Field.InkAccessorJS);
			}
			else if(xse.CompOp.ComparisonContext == ComparisonContextEnum.Image)
			{
				if(xse.CompOp.Not == true)
				{
					xsb.Append("! ");
				}
				xsb.Append(xse.Field.ImageAccessorJS);
			}
			else if(xse.CompOp.ComparisonContext == ComparisonContextEnum.FileAttachment)
			{
				if(xse.CompOp.Not == true)
				{
					xsb.Append("! ");
				}
				xsb.Append(xse.Field.FileAttachmentAccessorJS);
			}
            else if (xse.CompOp.ComparisonContext == ComparisonContextEnum.Recording)
            {
                if (xse.CompOp.Not == true)
                {
                    xsb.Append("! ");
                }
                xsb.Append(xse.Field.RecordingAccessorJS);
            }
		}

		/// <summary>
		/// Opens Count-1 brackets up front and closes one after every operand past the first, so
		/// operators apply strictly left to right whatever their precedence. For example, a + b * c
		/// traces to "((a + b) * c)". An empty Operands list writes nothing.
		/// </summary>
		private void BuildJSForNumericRHSExpression(NumericRHSExpression xre, StringBuilder xsb)
		{

			for(int i = 0; i < xre.Operands.Count-1; i++)
			{
				xsb.Append("(");
			}
			for(int i = 0; i < xre.Operands.Count; i++)
			{
				// The first operand's Op is never read, since no operator comes before it.
				NumericOpTuple ot = (NumericOpTuple)xre.Operands[i];
				if(i != 0)
				{
					switch(ot.Op)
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
					}
				}

				// A non-empty literal is written verbatim. An empty one counts as absent and the
				// field is used instead.
				if(ot.Literal != null && ot.Literal != "")
				{
					xsb.Append(ot.Literal);
				}
				else if(ot.Field.NumericAccessorJS != null && ot.Field.NumericAccessorJS != "")
				{
					xsb.Append(ot.Field.NumericAccessorJS);
				}
				else
				{
					xsb.Append("parseFloat("+ot.Field.StringAccessorJS+")");
				}

				if(i != 0)
				{
					xsb.Append(")");
				}
			}
		}

		private void BuildJSForStringRHSExpression(StringRHSExpression xre, StringBuilder xsb)
		{
			
			// Only Concatenate writes a separator, so any other Op leaves the two operands
			// directly next to each other.
			for(int i = 0; i < xre.Operands.Count; i++)
			{
				StringOpTuple ot = (StringOpTuple)xre.Operands[i];
				if(i != 0)
				{
					switch(ot.Op)
					{
						case StringOpEnum.Concatenate:
							// Later string operands are joined with " + ".
							xsb.Append(" + ");
							break;
					}
				}

				// An empty literal counts as absent, so the field's string accessor is written
				// instead.
				if(ot.Literal != null && ot.Literal != "")
				{
					// Literals are wrapped in single quotes; a backslash or quote inside is escaped.
					xsb.Append("'" + ot.Literal.Replace("\\", "\\\\").Replace("'", "\\'") + "'");
				}
				else
				{
					xsb.Append(ot.Field.StringAccessorJS);
				}
			}
		}

		/// <summary>
		/// The first operand is the base date, and each later operand becomes the argument of a
		/// method call chained onto it. The call is opened in the switch and closed after the
		/// operand. For example, base accessor "d" with PlusDays 3 and MinusHours 2 gives
		/// "d.AddDays(3).AddHours(0 - 2)".
		/// </summary>
		private void BuildJSForDateRHSExpression(DateRHSExpression xre, StringBuilder xsb)
		{
			for(int i = 0; i < xre.Operands.Count; i++)
			{
				DateOpTuple ot = (DateOpTuple)xre.Operands[i];
				if(i != 0)
				{
					switch(ot.Op)
					{
						case DateOpEnum.PlusSecond:
							xsb.Append(".AddSeconds(");
							break;
						case DateOpEnum.MinusSecond:
							// Subtraction is written as "0 - amount". Weeks use 7 times the
							// amount, or -7.0 times it for MinusWeeks.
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
					}
				}

				if(i == 0)
				{
					if(ot.Literal != null && ot.Literal != "")
					{
						// A literal base date is placed between double quotes as it stands and
						// parsed with en-US culture.
						xsb.Append("DateTime.Parse(\"" + ot.Literal + "\", new System.Globalization.CultureInfo(\"en-US\"))");
					}
					else if(ot.Field.DateAccessorJS != null && ot.Field.DateAccessorJS != "")
					{
						xsb.Append(ot.Field.DateAccessorJS);
					}
					else
					{
						xsb.Append("DateTime.Parse("+ot.Field.StringAccessorJS+", new System.Globalization.CultureInfo(\"en-US\"))");
					}
				}
				else
				{
					// Later operands are amounts, so they resolve like numeric operands: literal,
					// then numeric accessor, then parseFloat of the string accessor.
					if(ot.Literal != null && ot.Literal != "")
					{
						xsb.Append(ot.Literal);
					}
					else if(ot.Field.NumericAccessorJS != null && ot.Field.NumericAccessorJS != "")
					{
						xsb.Append(ot.Field.NumericAccessorJS);
					}
					else
					{
						xsb.Append("parseFloat("+ot.Field.StringAccessorJS+")");
					}
				}

				// Closes the method call opened for this operand.
				if(i != 0)
				{
					xsb.Append(")");
				}
			}
		}

	}
}
