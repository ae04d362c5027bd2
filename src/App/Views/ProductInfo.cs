namespace App.Views
{
	/// <summary>
	/// Product details of the available editions.
	/// </summary>
	public sealed class ProductInfo : ProductInfoBase
	{
		static readonly ProductInfo current;
		static readonly ProductInfo standardEdition;
		static readonly ProductInfo proEdition;
		static readonly ProductInfo trialEdition;
		static readonly ProductInfo enterpriseEdition;

		static ProductInfo()
		{
			standardEdition = new ProductInfo();
			// Each load step runs only after its instance is stored, because it is reached through
			// the getter that reads that field.
			GetStandardEdition().LoadPrimaryValues();
			proEdition = new ProductInfo();
			GetProEdition().LoadSecondaryValues();
			trialEdition = new ProductInfo();
			GetTrialEdition().LoadExtendedValues();
			enterpriseEdition = new ProductInfo();
			GetEnterpriseEdition().LoadBaseValues();
			current = GetEnterpriseEdition();
		}

		protected override void LoadPrimaryValues()
		{
			// Each override runs the base step first, so its own assignments come after whatever
			// the base step does.
			base.LoadPrimaryValues();
			ProductName = StringTable.Resolve(1922822941);
			SetVersion(StringTable.Resolve(1922823034));
		}

		protected override void LoadSecondaryValues()
		{
			base.LoadSecondaryValues();
			ProductName = StringTable.Resolve(1922823009);
			SetVersion(StringTable.Resolve(1922823101));
			SetCopyright(StringTable.Resolve(1922823075));
			SetTrademark(StringTable.Resolve(1922823119));
		}

		protected override void LoadExtendedValues()
		{
			base.LoadExtendedValues();
			ProductName = StringTable.Resolve(1922822659);
			SetVersion(StringTable.Resolve(1922822750));
			SetCopyright(StringTable.Resolve(1922822731));
			SetTrademark(StringTable.Resolve(1922822901));
		}

		protected override void LoadBaseValues()
		{
			base.LoadBaseValues();
			ProductName = StringTable.Resolve(1922823463);
			// Uses the same version string table entry as the trial edition's load step.
			SetVersion(StringTable.Resolve(1922822750));
			SetCopyright(StringTable.Resolve(1922823434));
			SetTrademark(StringTable.Resolve(1922823488));
		}

		public static ProductInfo Current => current;

		public static ProductInfo GetStandardEdition() => standardEdition;

		public static ProductInfo GetProEdition() => proEdition;

		public static ProductInfo GetTrialEdition() => trialEdition;

		public static ProductInfo GetEnterpriseEdition() => enterpriseEdition;
	}
}
//EoF
