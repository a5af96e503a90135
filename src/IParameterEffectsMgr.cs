/*
 * Declares how rules are loaded from grammar items and applied to the parameters of the device
 * named by DeviceGuid.
 */
using System;
using System.Collections.Generic;

namespace VersaPLC.VersaPLCParameterInfo
{
	public interface IParameterEffectsMgr
	{
		Dictionary<string, ParameterEffectsRule> Rules { get; }
		System.Collections.ObjectModel.Collection<string> SysTempUnitParameters { get; }
		Guid DeviceGuid { get; set; }
		IEnumerable<ParameterGrammarItem> Grammar { get; }
		void LoadRules(IEnumerable<ParameterGrammarItem> grammar);
		void ApplyAllRulesForParameterValue(string primaryParameterId, string parameterValue);
		void ApplyAllRulesAtLoadTime();
		/// <summary>
		/// Forcing applies units even when unchanged; false means nothing was applied.
		/// </summary>
		bool UpdateSystemUnitsTextForAllParameters(bool forceUpdate);
	}
}
