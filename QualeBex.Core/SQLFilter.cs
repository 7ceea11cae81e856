using System;
using System.Collections.Generic;
using System.Text;

namespace QualeBex.Core
{
	/// <summary>
	/// Describes SQL filter in WHERE expressions
	/// </summary>
	public class SQLFilter
	{
		/// <summary>
		/// Initializes a filter expression
		/// </summary>
		/// <param name="column">Restriction discriminant</param>
		/// <param name="op">Comparison Operator</param>
		/// <param name="condition">Comparison Condition with former filter</param>
		/// <param name="comparisonValue">Comparison value</param>
		/// <param name="comparisonValue2">Comparison value 2, used for BETWEENDATE Operators</param>
		public SQLFilter(string column, SQLOPERATORS op, SQLFILTERCONDITIONS condition = SQLFILTERCONDITIONS.NULL, List<string> comparisonValue = null, List<string> comparisonValue2 = null)
		{
			this.Condition = condition;
			this.Column = column;
			this.Operator = op;
			this.ComparisonValue = comparisonValue;
			this.ComparisonValue2 = comparisonValue2;
		}

		/// <summary>
		/// Initializes a nested filter expression
		/// </summary>
		/// <param name="condition">Comparison Condition with former filter group</param>
		/// <param name="nested">List of nested filter </param>
		public SQLFilter(SQLFILTERCONDITIONS condition = SQLFILTERCONDITIONS.NULL, List<SQLFilter> nested = null)
		{
			this.Condition = condition;
			this.NestedConditions = nested;
		}

		/// <summary>
		/// The comparison condition linking to the expression
		/// </summary>
		public SQLFILTERCONDITIONS Condition { get; set; }

		/// <summary>
		/// The restriction discriminant 
		/// </summary>
		public string Column { get; set; }

		/// <summary>
		/// The comparison value
		/// </summary>
		public List<string> ComparisonValue { get; set; }

		/// <summary>
		/// The comparison value 2, used for BETWEENDATE Operators
		/// </summary>
		public List<string> ComparisonValue2 { get; set; }

		/// <summary>
		/// The List of nested filter
		/// </summary>
		public List<SQLFilter> NestedConditions { get; set; }

		/// <summary>
		/// The comparison operator
		/// </summary>
		public SQLOPERATORS Operator { get; set; }

		public SQLFilter() { }
		
		/// <summary>
		/// Gets SQL Expression
		/// </summary>
		/// <param name="first">Checks if this is the first expression, which means it doesn't have a condition</param>
		public string GetExpression(bool first = false)
		{
			StringBuilder expr = new StringBuilder();
			SqlOperators sqlOperators = new SqlOperators();
			

			if (first)
			{
				expr.Append(" WHERE (");
			}
			else
			{
				switch (this.Condition)
				{
					case SQLFILTERCONDITIONS.MANDATORY:
						expr.Append(" AND (");
						break;
					case SQLFILTERCONDITIONS.OPTIONAL:
						expr.Append(" OR (");
						break;
					case SQLFILTERCONDITIONS.NULL:
						expr.Append(" (");
						break;
					case SQLFILTERCONDITIONS.NESTED:
						expr.Append(" ");
						break;
				}
				
			}

			if(this.NestedConditions != null)
			{
				foreach (SQLFilter e in this.NestedConditions)
				{
					expr.Append(e.GetExpression());
				}
				return expr.Append(") \r\n").ToString();
			}

			switch (this.Operator)
			{
				case SQLOPERATORS.GREATER:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.GREATER] + " " + this.ComparisonValue[0]);
					break;
				case SQLOPERATORS.GREATEREQUAL:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.GREATEREQUAL] + " " + this.ComparisonValue[0]);
					break;
				case SQLOPERATORS.EQUAL:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.EQUAL] + " " + this.ComparisonValue[0]);
					break;
				case SQLOPERATORS.NOTEQUAL:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.NOTEQUAL] + " " + this.ComparisonValue[0]);
					break;
				case SQLOPERATORS.LOWER:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.LOWER] + " " + this.ComparisonValue[0]);
					break;
				case SQLOPERATORS.LOWEREQUAL:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.LOWEREQUAL] + " " + this.ComparisonValue[0]);
					break;
				case SQLOPERATORS.LIKE:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.LIKE] + " " + this.ComparisonValue[0]);
					break;
				case SQLOPERATORS.NOTLIKE:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.NOTLIKE] + " " + this.ComparisonValue[0]);
					break;
				case SQLOPERATORS.IN:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.IN] + " (" + String.Join(",", this.ComparisonValue) + ")");
					break;
				case SQLOPERATORS.NOTIN:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.NOTIN] + " (" + String.Join(",", this.ComparisonValue) + ")");
					break;
				case SQLOPERATORS.ISNOTNULL:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.ISNOTNULL] + " ");
					break;
				case SQLOPERATORS.ISNULL:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.ISNULL] + " ");
					break;
				case SQLOPERATORS.BETWEENDATE:
					expr.Append(this.Column + " " + sqlOperators.Expressions[SQLOPERATORS.BETWEENDATE] + " CONVERT(DATETIME," + this.ComparisonValue[0] + ") AND CONVERT(DATETIME," + this.ComparisonValue2[0] + ")");
					break;
			}
			expr.Append(") \r\n");
			return expr.ToString();
		}

		/// <summary>
		/// True when the filter, or one of its nested filters, names the given table.
		/// </summary>
		public bool Names(string table)
		{
			return NestedConditions != null
				? NestedConditions.Exists(f => f.Names(table))
				: Column != null && Column.Contains(table);
		}

		/// <summary>
		/// True when the filter, and every nested filter, is on a tArtikel or tliefartikel column.
		/// </summary>
		public bool IsProductFilter()
		{
			return NestedConditions != null
				? NestedConditions.TrueForAll(f => f.IsProductFilter())
				: Column != null && (Column.StartsWith("tArtikel.") || Column.StartsWith("tliefartikel."));
		}

		/// <summary>
		/// The filter as a condition of its own: a filter without a condition is its bracketed
		/// expression, any other is anchored on "1 = 1" so that its leading AND/OR has a left side.
		/// </summary>
		public string StandAloneCondition()
		{
			return (Condition == SQLFILTERCONDITIONS.NULL ? "" : "1 = 1") + GetExpression(false);
		}
	}

	/// <summary>
	/// Container Class for Condition Types
	/// </summary>
	public class SqlFilterConditions
	{
		public SqlFilterConditions()
		{
			Expressions = new Dictionary<SQLFILTERCONDITIONS, string>();
			Expressions.Add(SQLFILTERCONDITIONS.NULL, "");
			Expressions.Add(SQLFILTERCONDITIONS.MANDATORY, "AND");
			Expressions.Add(SQLFILTERCONDITIONS.OPTIONAL, "OR");
		}

		public Dictionary<SQLFILTERCONDITIONS, string> Expressions { get; set; }
	}

	/// <summary>
	/// Container Class for Comparison Operators 
	/// </summary>
	public class SqlOperators
	{
		public SqlOperators()
		{
			Expressions = new Dictionary<SQLOPERATORS, string>();
			Expressions.Add(SQLOPERATORS.GREATER, ">");
			Expressions.Add(SQLOPERATORS.GREATEREQUAL, ">=");
			Expressions.Add(SQLOPERATORS.EQUAL, "=");
			Expressions.Add(SQLOPERATORS.NOTEQUAL, "!=");
			Expressions.Add(SQLOPERATORS.LOWER, "<");
			Expressions.Add(SQLOPERATORS.LOWEREQUAL, "<=");
			Expressions.Add(SQLOPERATORS.LIKE, "LIKE");
			Expressions.Add(SQLOPERATORS.NOTLIKE, "NOT LIKE");
			Expressions.Add(SQLOPERATORS.IN, "IN");
			Expressions.Add(SQLOPERATORS.NOTIN, "NOT IN");
			Expressions.Add(SQLOPERATORS.ISNOTNULL, "IS NOT NULL");
			Expressions.Add(SQLOPERATORS.ISNULL, "IS NULL");
			Expressions.Add(SQLOPERATORS.BETWEENDATE, "BETWEEN");
		}

		public Dictionary<SQLOPERATORS, string> Expressions { get; set; }
	}
}
