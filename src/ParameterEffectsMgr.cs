using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Globalization;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.Core;
namespace VersaPLC.VersaPLCParameterInfo
{
	public class ParameterEffectsMgr : IParameterEffectsMgr
	{
		// To map the first set of DFFB input parameters to the second (real time vs stopwatch mode) set
		private const int ParameterRepeatOffset = 100;
		private string systemTemperatureUnits;

		private readonly Dictionary<string, ParameterEffectsRule> rules = new Dictionary<string, ParameterEffectsRule>();

		private readonly Collection<string> sysTempUnitParameters = new Collection<string>();

		public ParameterEffectsMgr() { }

		public Dictionary<string, ParameterEffectsRule> Rules => rules;

		public Collection<string> SysTempUnitParameters => sysTempUnitParameters;

		public Guid DeviceGuid { get; set; }

		public IEnumerable<ParameterGrammarItem> Grammar => GetGrammar();

		public void LoadRules(IEnumerable<ParameterGrammarItem> grammar)
		{
			// Loading replaces everything; a null grammar leaves the manager with no rules at all.
			rules.Clear();
			sysTempUnitParameters.Clear();
			if (grammar == null)
			{
				return;
			}
			// process each grammar item
			foreach (var item in grammar.Where(item => item.PrimaryParameterId.Length != 0))
			{
				if (item.UseSysUnitText)
				{
					//-----------------------------------------------------------------------------
					// There is only one sys temp units rule, so there is no need to create a rule.
					//-----------------------------------------------------------------------------
					sysTempUnitParameters.Add(item.PrimaryParameterId);
				}
				else if (!rules.ContainsKey(item.PrimaryParameterId))
				{
					CreateNewRule(item);
				}
				else
				{
					UpdateExistingRule(item);
				}
			}
		}

		/// <summary>
		/// Applies the rule for one primary parameter with its new value and follows chains to
		/// rules whose primary is an affected parameter.
		/// </summary>
		public void ApplyAllRulesForParameterValue(string primaryParameterId, string parameterValue)
		{
			if ((primaryParameterId == null) || (parameterValue == null))
			{
				return;
			}
			if (!rules.ContainsKey(primaryParameterId))
			{
				return;
			}
			IMetaObjectStub stub;

			try
			{
				stub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, DeviceGuid);
				if (!typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
				{
					return;
				}
			}
			catch (InvalidObjectGuidException)
			{
				return;
			}
			// Opened for modification, so every exit path must call SetObject to end the edit,
			// committing only on success.
			IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToModify(stub.ProjectHandle, stub.ObjectGuid);
			if (!(metaObject.Object is IDeviceObject device))
			{
				if (metaObject.IsToModify)
				{
					SystemInstances.ObjectMgr.SetObject(metaObject, false, null);
				}
				return;
			}
			bool updateSucceeded = false;
			try
			{
				ParameterEffectsRule rule = rules[primaryParameterId];
				IConnector connector = GetIoModuleConnector(device);

				// apply the rule for the incoming parameter value.
				// then, if there is another rule applicable to the 
				// parameter indicated by the first rule, apply this second rule.
				// do this recursively until there are no more 
				// parameters affected, or the chain comes back to a rule already applied.
				var appliedRules = new HashSet<ParameterEffectsRule>();
				while ((rule != null) && appliedRules.Add(rule))
				{
					ParameterEffectsRule nextRule = null;
					foreach (AffectedParameterEffects affectedParameter in rule.AffectedParameters)
					{
						bool chainedHidingApplied = ApplyChainedParameterHiding(connector, parameterValue, affectedParameter);
						// Only the first chained rule found in this pass is followed; later ones
						// are ignored.
						nextRule = chainedHidingApplied && (nextRule == null) ? rules[affectedParameter.AffectedParameterId] : nextRule;
						ApplyConditionalUnitText(connector, parameterValue, affectedParameter);
					}
					ApplyRuleToNextPointIfApplicable(rule.PrimaryParameterId, parameterValue, rule, connector);
					if (nextRule != null)
					{
						// The chained rule is evaluated with the stored value of its own primary
						// parameter, not the incoming value.
						parameterValue = GetParameterValue(connector, nextRule.PrimaryParameterId);
					}
					rule = nextRule;
				}
				updateSucceeded = true;
			}
			catch
			{
				updateSucceeded = false;
				// Rethrows after setting the flag so the finally block discards the edit.
				throw;
			}
			finally
			{
				if (metaObject.IsToModify)
				{
					SystemInstances.ObjectMgr.SetObject(metaObject, updateSucceeded, null);
				}
			}
		}

		/// <summary>
		/// Returns true only when the units were reapplied; a forced update still requires at least
		/// one system-unit parameter.
		/// </summary>
		public bool UpdateSystemUnitsTextForAllParameters(bool forceUpdate)
		{
			if (sysTempUnitParameters.Count == 0)
			{
				return false;
			}
			string sysTempUnits = GetSystemTemperatureUnits();
			bool unitsHaveChanged = (sysTempUnits != systemTemperatureUnits);
			if (!forceUpdate && !unitsHaveChanged)
			{
				return false;
			}
			IMetaObjectStub stub;
			try
			{
				stub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, DeviceGuid);
				if (!typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
				{
					return false;
				}
			}
			catch (InvalidObjectGuidException)
			{
				return false;
			}
			IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToModify(stub.ProjectHandle, stub.ObjectGuid);
			if (!(metaObject.Object is IDeviceObject device))
			{
				if (metaObject.IsToModify)
				{
					SystemInstances.ObjectMgr.SetObject(metaObject, false, null);
				}
				return false;
			}
			bool updateSucceeded = false;
			try
			{
				IConnector connector = GetIoModuleConnector(device);
				foreach (string sysTempParam in sysTempUnitParameters)
				{
					ApplySystemUnitsTextToParameter(connector, sysTempParam, sysTempUnits);
				}
				systemTemperatureUnits = sysTempUnits;
				updateSucceeded = true;
			}
			catch
			{
				updateSucceeded = false;
				throw;
			}
			finally
			{
				if (metaObject.IsToModify)
				{
					SystemInstances.ObjectMgr.SetObject(metaObject, updateSucceeded, null);
				}
			}
			return true;
		}

		//------------------------------------------------------------------------------
		// Applies every loaded rule using the current values of the primary parameters,
		// then applies the system temperature units to the parameters that use them.
		//------------------------------------------------------------------------------
		public void ApplyAllRulesAtLoadTime()
		{
			IMetaObjectStub stub;
			try
			{
				stub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, DeviceGuid);
				if (!typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
				{
					return;
				}
			}
			catch (InvalidObjectGuidException)
			{
				return;
			}
			IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
			if (!(metaObject.Object is IDeviceObject device))
			{
				return;
			}
			IConnector connector = GetIoModuleConnector(device);
			foreach (ParameterEffectsRule rule in rules.Values)
			{
				if (!int.TryParse(rule.PrimaryParameterId, out int id))
				{
					continue;
				}
				if (!(connector.HostParameterSet.GetParameter(id) is IParameter12 primaryParameter))
				{
					continue;
				}
				foreach (AffectedParameterEffects affectedParameter in rule.AffectedParameters)
				{
					// Chains and the +100 repeat set are not followed here; every rule is applied
					// once using its own primary value.
					ApplyParameterHiding(connector, primaryParameter.Value, affectedParameter);
					ApplyConditionalUnitText(connector, primaryParameter.Value, affectedParameter);
				}
			}
			string sysTempUnits = GetSystemTemperatureUnits();
			foreach (string sysTempParam in sysTempUnitParameters)
			{
				ApplySystemUnitsTextToParameter(connector, sysTempParam, sysTempUnits);
			}
		}

		//--------------------------------------------------------------------------------
		// retrieves/returns parameter value of the specified param id from the connector.
		// returns an empty string if the parameter id doesn't exist in the connector.
		//--------------------------------------------------------------------------------
		private static string GetParameterValue(IConnector connector, string parameterId)
		{
			// Unlike the other lookups, this parses as long; non-numeric ids yield an empty
			// string.
			if (!long.TryParse(parameterId, out long id))
			{
				return string.Empty;
			}
			var parameter = connector.HostParameterSet.GetParameter(id);
			return parameter == null ? string.Empty : parameter.Value;
		}

		private static void ApplySystemUnitsTextToParameter(IConnector connector, string parameterId, string sysTempUnits)
		{
			IParameterSet parameterSet = connector.HostParameterSet;
			if (!int.TryParse(parameterId, out int id))
			{
				return;
			}
			if (!(connector.GetDeviceObject() is IDeviceObject6 device))
			{
				return;
			}
			IStringTable2 stringTable = device.StringTable;
			if (stringTable == null)
			{
				return;
			}
			if (parameterSet.GetParameter(id) is IParameter12 param)
			{
				// The unit is set as a literal string with an empty namespace and identifier.
				param.SetUnit(stringTable.CreateStringRef(string.Empty, string.Empty, sysTempUnits));
			}
		}


		//--------------------------------------------------------------------
		// Find the affected parameter for the specified primary param/value, 
		// then set temperature units for the affected parameter using the 
		// unit text that corresponds to the specified value.  
		//--------------------------------------------------------------------
		private static void ApplyConditionalUnitText(IConnector connector, string value, AffectedParameterEffects affectedParameter)
		{
			if (affectedParameter.ValuesForUnitText.Count <= 0)
			{
				return;
			}
			if (!int.TryParse(affectedParameter.AffectedParameterId, out int id))
			{
				return;
			}

			// determine unit text 
			string unitText = string.Empty;
			// The first matching entry wins when several list the same value.
			foreach (var unitTextRec in affectedParameter.ValuesForUnitText.Where(unitTextRec => unitTextRec.ParameterValue == value))
			{
				unitText = unitTextRec.UnitText;
				break;
			}

			var device = connector.GetDeviceObject() as IDeviceObject6;
			if (device == null)
			{
				return;
			}
			IParameterSet parameterSet = connector.HostParameterSet;
			IStringTable2 stringTable = device.StringTable;
			if (stringTable == null)
			{
				return;
			}

			// apply unit text (or lack thereof) to parameter
			if (parameterSet.GetParameter(id) is IParameter12 param)
			{
				param.SetUnit(stringTable.CreateStringRef(string.Empty, string.Empty, unitText));
			}
		}

		//------------------------------------------------------------------------------
		// Finds the IO module connector in the specified device
		//------------------------------------------------------------------------------
		private static IConnector GetIoModuleConnector(IDeviceObject device)
		{
			// Returns null when the device has no IO module connector; callers dereference the
			// result without checking.
			return device.Connectors.Cast<IConnector>().FirstOrDefault(connector => connector.ModuleType == DeviceDescriptorIds.IOModuleModuleType);
		}

		//------------------------------------------------------------------------------
		// If the primary parameter for the currently-in-context rule has a value that
		//   is one of that specified by a field, then
		//     - Set the read/write access of the secondary parameter to no access (hidden).
		//   Otherwise (it does not match, or it's not even configured in the grammar spec);
		//     - Set the read/write access of the secondary parameter to read/write (or just read as the rule dictates).
		// Returns true if secondary param hiding is requested.
		//------------------------------------------------------------------------------
		private static bool ApplyParameterHiding(IConnector connector, string value, AffectedParameterEffects affectedParameter)
		{
			// No hiding values means access rights are left unchanged and the chain is not
			// followed.
			if (affectedParameter.ValuesForParameterHiding.Count <= 0)
			{
				return false;
			}
			IParameterSet parameterSet = connector.HostParameterSet;
			if (!int.TryParse(affectedParameter.AffectedParameterId, out int id))
			{
				return false;
			}
			if (!(parameterSet.GetParameter(id) is IParameter12 param))
			{
				return false;
			}
			bool hideParameter = affectedParameter.ValuesForParameterHiding.Any(str => str == value);
			// When the value does not hide the parameter, it is shown again as read/write or read
			// only.
			param.SetAccessRight(false, hideParameter ? AccessRight.None : (affectedParameter.ReadWriteAccess ? AccessRight.ReadWrite : AccessRight.Read));
			return hideParameter;
		}

		//------------------------------------------------------------------------------
		// after applying the rule for the primary param, apply the rule for the 
		// secondary param's use as a primary param (affecting a tertiary param)
		// unless it would be hidden by the primary rule (and its affect on the 
		// secondary parameter), returns:
		// true if another rule exists for the affected parameter & it should be 
		//   applied after the return of this function.
		// false if no other rule exists for the parameter or if the other rule
		//   does not need to be applied because it would be hidden anyway.
		//------------------------------------------------------------------------------
		private bool ApplyChainedParameterHiding(IConnector connector, string value, AffectedParameterEffects affectedParameter)
		{
			// Ordering matters: hiding is applied first, and the chain is followed only when the
			// affected parameter stays visible and is itself a primary.
			return !ApplyParameterHiding(connector, value, affectedParameter) && rules.ContainsKey(affectedParameter.AffectedParameterId);
		}

		private void ApplyRuleToNextPointIfApplicable(string primaryParamId, string parameterValue, ParameterEffectsRule rule, IConnector connector)
		{
			var doApplyRuleToNextPoint = false;
			// Throws on a non-numeric id, although the rules were keyed without validation.
			var id = int.Parse(primaryParamId, CultureInfo.InvariantCulture);
			foreach (AffectedParameterEffects affectedParameter in rule.AffectedParameters)
			{
				var affectedId = int.Parse(affectedParameter.AffectedParameterId, CultureInfo.InvariantCulture);
				// Applies only when this rule affects its own repeat at id + 100; for example,
				// primary 7 affecting 107.
				if (affectedId == id + ParameterRepeatOffset)
				{
					doApplyRuleToNextPoint = !affectedParameter.ValuesForParameterHiding.Contains(parameterValue);
					break;
				}
			}
			if (!doApplyRuleToNextPoint)
			{
				return;
			}
			var primaryParameterNext = connector.HostParameterSet.GetParameter(id + ParameterRepeatOffset);
			// Nothing to apply when the repeat parameter is absent or is not the primary of a rule.
			if ((primaryParameterNext == null) || !rules.TryGetValue((id + ParameterRepeatOffset).ToString(CultureInfo.InvariantCulture), out rule))
			{
				return;
			}
			foreach (var affectedParameter in rule.AffectedParameters)
			{
				ApplyParameterHiding(connector, primaryParameterNext.Value, affectedParameter);
				ApplyConditionalUnitText(connector, primaryParameterNext.Value, affectedParameter);
			}
		}

		private IEnumerable<ParameterGrammarItem> GetGrammar()
		{
			// Returns null rather than an empty list when no device is set; LoadRules treats null
			// as no rules.
			if (DeviceGuid == Guid.Empty)
			{
				return null;
			}
			IMetaObjectStub stub;
			try
			{
				stub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, DeviceGuid);
				if (!typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
				{
					return null;
				}
			}
			catch (InvalidObjectGuidException)
			{
				return null;
			}
			IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
			if (!(metaObject.Object is IDeviceObject device))
			{
				return null;
			}

			// Load the DFFB Parameter Relationships
			var items = new Collection<ParameterGrammarItem>();
			IConnector connector = GetIoModuleConnector(device);
			IParameterSet parameterSet = connector.HostParameterSet;

			foreach (IParameter10 item in parameterSet)
			{
				switch (item.ParamType)
				{
					case "localTypes:ParamHidingRule":
						if (item.SubElements.Count < 3)
						{
							break;
						}
						var paramHidingRule = new ParameterGrammarItem
						{
							PrimaryParameterId = item.SubElements[0].Value,
							AffectedParameterId = item.SubElements[1].Value,
							ValueForHiding = item.SubElements[2].Value,
							ReadWriteAccess = (item.SubElements.Count == 3) ? "1" : item.SubElements[3].Value
						};
						items.Add(paramHidingRule);
						break;

					case "localTypes:ConditionalUnitRule":
						if (item.SubElements.Count != 4)
						{
							break;
						}
						var conditionalUnitRule = new ParameterGrammarItem
						{
							PrimaryParameterId = item.SubElements[0].Value,
							AffectedParameterId = item.SubElements[1].Value,
							ValueForUnitText = item.SubElements[2].Value,
							UnitText = item.SubElements[3].Value
						};
						items.Add(conditionalUnitRule);
						break;

					case "localTypes:SystemUnitRule":
						if (item.SubElements.Count != 1)
						{
							break;
						}
						// Only the first sub-element is used; the units come from the backplane at
						// apply time.
						var useCurrentSysTempUnits = new ParameterGrammarItem
						{
							PrimaryParameterId = item.SubElements[0].Value,
							UseSysUnitText = true
						};
						items.Add(useCurrentSysTempUnits);
						break;

					default:
						break;
						// unknown rule.
				}
			}

			return items;
		}

		//------------------------------------------------------------------------------
		// retrieves/returns the parameter for system temperature units
		//-------------------------------------------------------------------------------
		private string GetSystemTemperatureUnits()
		{

			IMetaObjectStub stub;

			try
			{
				stub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, DeviceGuid);
				if (!typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
				{
					return string.Empty;
				}
			}
			catch (InvalidObjectGuidException)
			{
				return string.Empty;
			}
			var sysTempUnits = string.Empty;
			IMetaObject metaObject = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
			// The system units live on the parent device's backplane connector, not on this
			// device.
			stub = SystemInstances.ObjectMgr.GetMetaObjectStub(SystemInstances.Engine.Projects.PrimaryProject.Handle, metaObject.ParentObjectGuid);
			if (!typeof(IDeviceObject).IsAssignableFrom(stub.ObjectType))
			{
				return sysTempUnits;
			}
			metaObject = SystemInstances.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid);
			if (!(metaObject.Object is IDeviceObject parentDevice))
			{
				return sysTempUnits;
			}

			var parameter = parentDevice.Connectors
				.Cast<IConnector>()
				.Where(conn => conn.ModuleType == DeviceDescriptorIds.BackplaneModuleType)
				.Select(backplaneConnector => backplaneConnector.HostParameterSet)
				.Select(parameterSet => parameterSet.GetParameter(DeviceDescriptorIds.SystemTemperatureUnitsParameterId))
				.FirstOrDefault();
			if (parameter != null)
			{
				// The visible name of the enumeration value is the text applied as the unit.
				sysTempUnits = parameter.EnumerationValue.VisibleName;
			}
			return sysTempUnits;
		}


		//------------------------------------------------------------------------------
		// Adds a new rule to the internal storage rules for the parameter
		// Input: Grammar spec grammar item
		//------------------------------------------------------------------------------
		private void CreateNewRule(ParameterGrammarItem item)
		{
			var rule = new ParameterEffectsRule { PrimaryParameterId = item.PrimaryParameterId };
			if (item.AffectedParameterId.Length > 0)
			{
				var effects = new AffectedParameterEffects { AffectedParameterId = item.AffectedParameterId };
				if (item.ValueForHiding.Length > 0)
				{
					effects.ValuesForParameterHiding.Add(item.ValueForHiding);
				}
				// Each later row for the same affected parameter that carries a flag overwrites this
				// one, so the last such row wins.
				effects.ReadWriteAccess = string.IsNullOrEmpty(item.ReadWriteAccess) || item.ReadWriteAccess != "0";
				// A unit entry is recorded only when both the value and the text are non-empty.
				if (item.ValueForUnitText.Length > 0 && item.UnitText.Length > 0)
				{
					var unitTextItem = new AffectedParameterUnitTextItem { ParameterValue = item.ValueForUnitText, UnitText = item.UnitText };
					effects.ValuesForUnitText.Add(unitTextItem);
				}
				rule.AffectedParameters.Add(effects);
			}
			rules.Add(rule.PrimaryParameterId, rule);
		}

		private void UpdateExistingRule(ParameterGrammarItem item)
		{
			var found = false;
			// Merges into the first effect for the same affected parameter, so hiding values and
			// unit entries accumulate.
			foreach (var effects in rules[item.PrimaryParameterId].AffectedParameters.Where(effects => effects.AffectedParameterId == item.AffectedParameterId))
			{
				if (item.ValueForHiding.Length > 0)
				{
					effects.ValuesForParameterHiding.Add(item.ValueForHiding);
				}
				effects.ReadWriteAccess = string.IsNullOrEmpty(item.ReadWriteAccess) ? effects.ReadWriteAccess : item.ReadWriteAccess != "0";
				if (item.ValueForUnitText.Length > 0 && item.UnitText.Length > 0)
				{
					var unitTextItem = new AffectedParameterUnitTextItem { ParameterValue = item.ValueForUnitText, UnitText = item.UnitText };
					effects.ValuesForUnitText.Add(unitTextItem);
				}
				found = true;
				break;
			}
			if (found)
			{
				return;
			}
			// A row with no affected id that matches no existing effect is dropped.
			if (item.AffectedParameterId.Length <= 0)
			{
				return;
			}
			{
				var effects = new AffectedParameterEffects { AffectedParameterId = item.AffectedParameterId };
				if (item.ValueForHiding.Length > 0)
				{
					effects.ValuesForParameterHiding.Add(item.ValueForHiding);
				}
				effects.ReadWriteAccess = string.IsNullOrEmpty(item.ReadWriteAccess) || item.ReadWriteAccess != "0";
				if (item.ValueForUnitText.Length > 0 && item.UnitText.Length > 0)
				{
					var unitTextItem = new AffectedParameterUnitTextItem { ParameterValue = item.ValueForUnitText, UnitText = item.UnitText };
					effects.ValuesForUnitText.Add(unitTextItem);
				}
				rules[item.PrimaryParameterId].AffectedParameters.Add(effects);
			}
		}
	}
}
