/*
 * Attribute that attaches a fixed string to an enum or an enum field; Value and GetStringValue
 * both return the constructor's text.
 */
using System;

namespace NORNEZA.PinPad.Helper
{
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Enum)]
	public class EnumStringValue : Attribute
	{

		private readonly string _value;

		public EnumStringValue(string description)
		{
			_value = description;
		}

		public string Value
		{
			get
			{
				return this._value;
			}
		}

		public string GetStringValue()
		{
			return this._value;
		}
	}
}
