/*
 * Defines the base for achievement requirements. Subclasses decide whether a condition holds, and
 * Check passes a fulfilled condition on to every still-locked achievement in requiresThis.
 * CreateVariableRequirement builds a typed VariableRequirement from a loosely typed wrapper value.
 * It infers the type tag when none is given and picks a default comparison operator.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Achievements
{
	public abstract class Requirement
	{
		/// <summary>
		/// Achievements that depend on this requirement; Check notifies only those not yet
		/// unlocked.
		/// </summary>
		public List<Achievement> requiresThis = new List<Achievement>();

		public abstract bool isFulfilled
		{
			get;
		}

		public string type
		{
			get;
			protected set;
		}

		/// <summary>
		/// Reads isFulfilled twice, once for the log and once for the test. Nothing happens while
		/// the requirement is unfulfilled.
		/// </summary>
		public void Check(DisplayMode displayMode)
		{
			UnityEngine.Debug.Log(" ____________________ Check isFulfilled=" + this.isFulfilled);
			if (this.isFulfilled)
			{
				for (int i = 0; i < this.requiresThis.Count; i++)
				{
					Achievement achievement = this.requiresThis[i];
					if (!achievement.unlocked)
					{
						achievement.RequirementFulfilled(this, displayMode);
					}
				}
			}
		}

		public static Requirement CreateVariableRequirement(string name, MutableDictionary.Wrapper_DoNotUseDirectly requiredValue, bool persistant, Operator op, string type)
		{
			Requirement requirement = null;
			// With no explicit type, the tag comes from the wrapper: Int and Long both become
			// "int", and Double and Float become "float". An unhandled kind is logged and leaves
			// type null, which then falls to the default case below and yields null.
			if (type == null)
			{
				switch (requiredValue.type)
				{
				case MutableDictionary.Wrapper_DoNotUseDirectly.InternalType.Bool:
					type = "bool";
					break;
				case MutableDictionary.Wrapper_DoNotUseDirectly.InternalType.String:
					type = "string";
					break;
				case MutableDictionary.Wrapper_DoNotUseDirectly.InternalType.Int:
				case MutableDictionary.Wrapper_DoNotUseDirectly.InternalType.Long:
					type = "int";
					break;
				case MutableDictionary.Wrapper_DoNotUseDirectly.InternalType.Double:
				case MutableDictionary.Wrapper_DoNotUseDirectly.InternalType.Float:
					type = "float";
					break;
				default:
					UnityEngine.Debug.LogError("Cannot handle type: " + requiredValue.type);
					break;
				}
			}
			switch (type)
			{
			case "bool":
				// Invalid means no operator was given. Bool and string default to Equals; the
				// numeric types default to GreaterOrEquals.
				if (op == Operator.Invalid)
				{
					op = Operator.Equals;
				}
				requirement = new VariableRequirement<bool>(name, (bool)requiredValue, persistant, op);
				requirement.type = type;
				break;
			case "int":
				if (op == Operator.Invalid)
				{
					op = Operator.GreaterOrEquals;
				}
				requirement = new VariableRequirement<int>(name, (int)requiredValue, persistant, op);
				requirement.type = type;
				break;
			case "float":
				if (op == Operator.Invalid)
				{
					op = Operator.GreaterOrEquals;
				}
				requirement = new VariableRequirement<float>(name, (float)requiredValue, persistant, op);
				requirement.type = type;
				break;
			case "string":
				if (op == Operator.Invalid)
				{
					op = Operator.Equals;
				}
				requirement = new VariableRequirement<string>(name, (string)requiredValue, persistant, op);
				requirement.type = type;
				break;
			default:
				UnityEngine.Debug.LogError("Unable to parse achievement requirement type: " + type);
				break;
			}
			// Null when the type tag is unknown, so callers must handle a null result.
			return requirement;
		}
	}
}
