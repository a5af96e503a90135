namespace VersaPLC.VersaPLCParameterInfo
{
	/// <summary>
	/// One flat rule row read from the device parameters; several rows with the same primary id are
	/// merged into one ParameterEffectsRule.
	/// </summary>
	public class ParameterGrammarItem
	{
		/// <summary>
		/// Empty strings rather than null, because the loader reads .Length on these fields without
		/// null checks.
		/// </summary>
		public ParameterGrammarItem()
		{
			PrimaryParameterId = string.Empty;
			AffectedParameterId = string.Empty;
			ValueForHiding = string.Empty;
			ReadWriteAccess = string.Empty;
			ValueForUnitText = string.Empty;
			UnitText = string.Empty;
			UseSysUnitText = false;
		}


		public ParameterGrammarItem(string primaryId, string affectedParameterId, string valueForHiding, string readWriteAccess, string valueForUnitText, string unitText, bool useSysUnitTxt)
		{
			PrimaryParameterId = primaryId;
			AffectedParameterId = affectedParameterId;
			ValueForHiding = valueForHiding;
			ReadWriteAccess = readWriteAccess;
			ValueForUnitText = valueForUnitText;
			UnitText = unitText;
			UseSysUnitText = useSysUnitTxt;
		}

		public string PrimaryParameterId { get; set; }
		public string AffectedParameterId { get; set; }
		public string ValueForHiding { get; set; }
		/// <summary>
		/// Kept as text: "0" means read only, and any other value, including empty, means
		/// read/write; an empty one, as on a unit row, keeps the flag of an earlier row for the same
		/// affected parameter.
		/// </summary>
		public string ReadWriteAccess { get; set; }
		public string ValueForUnitText{ get; set; }
		public string UnitText { get; set; }
		/// <summary>
		/// When true, only PrimaryParameterId is used; it names a parameter that receives the
		/// system temperature unit.
		/// </summary>
		public bool UseSysUnitText { get; set; }
	}
}
