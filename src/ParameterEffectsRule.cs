/*
 * Groups under one primary parameter id the effects its value has on each affected parameter;
 * rules are keyed by that id.
 */
using System.Collections.ObjectModel;

namespace VersaPLC.VersaPLCParameterInfo
{
	public class ParameterEffectsRule
	{
		public ParameterEffectsRule() { }

		public string PrimaryParameterId { get; set; }
		
		private readonly Collection<AffectedParameterEffects> affectedParameters = new Collection<AffectedParameterEffects>();
		public Collection<AffectedParameterEffects> AffectedParameters => affectedParameters;
	}
}
