/*
 * Field attribute tagging each field with a PublishPlatformTypes main type and
 * PublishPlatformSubTypes subtype, both fixed at construction.
 */
using System;

namespace RecoverySetup.Models
{
	[AttributeUsage(AttributeTargets.Field)]
	public class PublishPlatformTypeAttribute : Attribute
	{
		public PublishPlatformTypes MainType
		{
			get;
		}

		public PublishPlatformSubTypes SubType
		{
			get;
		}

		public PublishPlatformTypeAttribute(PublishPlatformTypes mainType, PublishPlatformSubTypes subType)
		{
			this.MainType = mainType;
			this.SubType = subType;
		}
	}
}
