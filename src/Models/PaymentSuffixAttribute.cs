/*
 * Field attribute carrying one string Value, set only through its constructor.
 */
using System;

namespace RecoverySetup.Models
{
	[AttributeUsage(AttributeTargets.Field)]
	public class PaymentSuffixAttribute : Attribute
	{
		public string Value
		{
			get;
			set;
		}

		public PaymentSuffixAttribute(string value)
		{
			this.Value = value;
		}
	}
}
