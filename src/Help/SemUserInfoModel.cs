/*
 * Plain mutable holder of ten string properties, each null until set, with no logic, validation or
 * defaults of its own beyond the empty constructor.
 */
namespace RecoverySetup.Help
{
	public class SemUserInfoModel
	{
		public string Groupid
		{
			get;
			set;
		}

		public string Y_adid
		{
			get;
			set;
		}

		public string FName
		{
			get;
			set;
		}

		public string Planid
		{
			get;
			set;
		}

		public string ID
		{
			get;
			set;
		}

		public string keywordid
		{
			get;
			set;
		}

		public string ad_id
		{
			get;
			set;
		}

		public string cid
		{
			get;
			set;
		}

		public string yclid
		{
			get;
			set;
		}

		public string gclid
		{
			get;
			set;
		}

		public SemUserInfoModel()
		{
		}
	}
}
