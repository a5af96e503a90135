/*
 * Maps one primary parameter value to the unit text it selects.
 */
namespace VersaPLC.VersaPLCParameterInfo
{
	public class AffectedParameterUnitTextItem
	{
		public string ParameterValue { get; set; }
		public string UnitText { get; set; }
	}
}
