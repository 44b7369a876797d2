/*
 * Requirement comparing a named variable held by the achievement system against a required value,
 * using one fixed operator. The threshold can be replaced later through UpdateRequiredValue. A
 * persistent variable is registered for keeping, with a Max merge, when the requirement is built.
 */
using System;

namespace Achievements
{
	public class VariableRequirement<T> : Requirement where T : IComparable<T>
	{
		public readonly string variable;

		private T requiredValue;

		private readonly Operator op;

		public VariableRequirement(string variable, T requiredValue, bool persistant, Operator op)
		{
			this.variable = variable;
			this.requiredValue = requiredValue;
			this.op = op;
			if (persistant)
			{
				MonoSingleton<AchievementSystem>.instance.MarkVariableAsPersisting(variable, MergeOperator.Max);
			}
		}

		public void UpdateRequiredValue(T value)
		{
			this.requiredValue = value;
		}

		protected virtual bool CompareOperator(T storedValue, T requiredValue)
		{
			// Only reference types such as string can be null here, so a missing string variable
			// never fulfils.
			if (storedValue == null)
			{
				return false;
			}
			// The sign of CompareTo picks the result. For example, stored 7, required 5 and
			// GreaterOrEquals give 7.CompareTo(5) > 0, so the requirement is fulfilled. An unknown
			// operator is never fulfilled.
			int num = storedValue.CompareTo(requiredValue);
			switch (this.op)
			{
			case Operator.Greater:
				return num > 0;
			case Operator.GreaterOrEquals:
				return num >= 0;
			case Operator.Equals:
				return num == 0;
			case Operator.LessOrEquals:
				return num <= 0;
			case Operator.Less:
				return num < 0;
			default:
				return false;
			}
		}

		public override bool isFulfilled
		{
			get
			{
				// A variable not yet set reads as default(T), for example 0 for int, so a count
				// starts from zero.
				T variable = MonoSingleton<AchievementSystem>.instance.GetVariable<T>(this.variable, default(T));
				return this.CompareOperator(variable, this.requiredValue);
			}
		}

		public override string ToString()
		{
			// Builds text such as "laps >=5 is not fulfilled"; no space separates the operator and
			// the value.
			string text = this.variable + " ";
			switch (this.op)
			{
			case Operator.Greater:
				text += ">";
				break;
			case Operator.GreaterOrEquals:
				text += ">=";
				break;
			case Operator.Equals:
				text += "==";
				break;
			case Operator.LessOrEquals:
				text += "<=";
				break;
			case Operator.Less:
				text += "<";
				break;
			default:
				text += "(unknown op)";
				break;
			}
			return string.Concat(new string[]
			{
				text,
				this.requiredValue.ToString(),
				" is ",
				(!this.isFulfilled) ? "not fulfilled" : string.Empty
			});
		}
	}
}
