using System;
using System.Linq;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;
using VersaPLC.VersaPLCParameterInfo;
using Xunit;

// SystemInstances is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VersaPLC.VersaPLCParameterInfo.Tests
{
	//---------------------------------------------------------------
	// Plays the host's part: a backplane carrying the system units
	// in a fresh stand-in, and I/O modules under it.
	//---------------------------------------------------------------
	internal sealed class Host
	{
		private const int ProjectHandle = 1;
		private readonly Guid backplaneGuid = Guid.NewGuid();

		public Host(string units = "°C")
		{
			Units = new Parameter(DeviceDescriptorIds.SystemTemperatureUnitsParameterId, "0") { EnumerationValue = new EnumerationValue(units) };
			Objects.Add(ProjectHandle, backplaneGuid, Guid.Empty, new Device(new Connector(DeviceDescriptorIds.BackplaneModuleType, Units)));
			SystemInstances.ObjectMgr = Objects;
			SystemInstances.Engine = new Engine { Projects = { PrimaryProject = new Project { Handle = ProjectHandle } } };
		}

		public ObjectManager Objects { get; } = new ObjectManager();
		public Parameter Units { get; }

		// A module under the backplane, with a manager whose rules are loaded from its grammar.
		public ParameterEffectsMgr Module(params Parameter[] parameters)
		{
			var guid = Guid.NewGuid();
			Objects.Add(ProjectHandle, guid, backplaneGuid, new Device(new Connector(DeviceDescriptorIds.IOModuleModuleType, parameters)));
			var manager = new ParameterEffectsMgr { DeviceGuid = guid };
			manager.LoadRules(manager.Grammar);
			return manager;
		}

		public static Parameter P(long id, string value = "0") => new Parameter(id, value);

		public static Parameter Rule(string kind, params string[] values) => new Parameter(0, "", "localTypes:" + kind, values);

		// "id:access/unit" for each parameter; the unit only once one was set.
		public static string State(params Parameter[] parameters) =>
			string.Join(" ", parameters.Select(p => $"{p.Id}:{p.AccessRight}" + (p.UnitText == null ? "" : "/" + p.UnitText)));

		public static string Row(ParameterGrammarItem i) =>
			$"{i.PrimaryParameterId}>{i.AffectedParameterId} hide={i.ValueForHiding} rw={i.ReadWriteAccess} unit={i.ValueForUnitText}:{i.UnitText} sys={i.UseSysUnitText}";

		public static string Effects(ParameterEffectsRule rule) =>
			string.Join("; ", rule.AffectedParameters.Select(e => $"{e.AffectedParameterId} hide={string.Join(",", e.ValuesForParameterHiding)} rw={e.ReadWriteAccess} units={string.Join(",", e.ValuesForUnitText.Select(u => u.ParameterValue + ":" + u.UnitText))}"));
	}
}
