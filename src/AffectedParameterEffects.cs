using System.Collections.ObjectModel;

namespace VersaPLC.VersaPLCParameterInfo
{
	//---------------------------------------------------------------
	// If the primary parameter's value matches a string in the 
	// ValuesForParameterHiding collection, then the secondary 
	// parameter should be hidden from the 'Other' parameter editor
	// else if the primary parameter does not match then the 
	// parameter is visible, and the read/write access of the 
	// parameter is defined by the ReadWriteAccess setting.
	// No access = 0, Read only = 1, ReadWrite two levels 2 and 3
	// therefore ReadWrite setting is boolean ReadWriteAccess. 
	// if ReadWriteAccess is true use ReadWrite otherwise ReadOnly
	//
	// If the primary parameter has a value contained in 
	// ValueForUnitText then associate it with this secondary or
	// target parameter & set the unit text to the UnitText setting
	//---------------------------------------------------------------
	public class AffectedParameterEffects
	{
		public AffectedParameterEffects()
		{
		}

		/// <summary>
		/// Numeric id kept as text; callers parse it with int.Parse or TryParse, so non-numeric ids
		/// are skipped or throw.
		/// </summary>
		public string AffectedParameterId { get; set; }
		public bool ReadWriteAccess { get; set; }

		/// <summary>
		/// Values are compared with ordinal string equality against the primary parameter's value;
		/// an empty collection means this effect never touches access rights.
		/// </summary>
		private readonly Collection<string> valuesForParameterHiding = new Collection<string>();
		public Collection<string> ValuesForParameterHiding => valuesForParameterHiding;

		private readonly Collection<AffectedParameterUnitTextItem> valuesForUnitText = new Collection<AffectedParameterUnitTextItem>();
		public Collection<AffectedParameterUnitTextItem> ValuesForUnitText => valuesForUnitText;
	}
}
