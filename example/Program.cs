//---------------------------------------------------------------
// Does the caller's part that the host IDE plays: puts a backplane
// and an I/O module with its rule parameters into the stand-in,
// then runs each job of the rule manager and prints the affected
// parameters after each step.
//---------------------------------------------------------------
using System;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.DeviceObject;
using VersaPLC.VersaPLCParameterInfo;

const int ProjectHandle = 1;
var backplaneGuid = Guid.NewGuid();
var moduleGuid = Guid.NewGuid();

var units = new Parameter(DeviceDescriptorIds.SystemTemperatureUnitsParameterId, "0") { EnumerationValue = new EnumerationValue("°C") };
var inputType = new Parameter(1, "0");
var affected = new[] { new Parameter(2, "0"), new Parameter(3, "0"), new Parameter(4, "0"), new Parameter(5, "0") };

var objects = new ObjectManager();
objects.Add(ProjectHandle, backplaneGuid, Guid.Empty, new Device(new Connector(DeviceDescriptorIds.BackplaneModuleType, units)));
objects.Add(ProjectHandle, moduleGuid, backplaneGuid, new Device(new Connector(DeviceDescriptorIds.IOModuleModuleType,
	inputType, affected[0], affected[1], affected[2], affected[3],
	// 3 shows mV or V by the input type
	new Parameter(1001, "", "localTypes:ConditionalUnitRule", "1", "3", "1", "mV"),
	new Parameter(1002, "", "localTypes:ConditionalUnitRule", "1", "3", "2", "V"),
	// 1 = "0" hides 2; 3 is read only (the last row for it says so) unless 1 = "0" hides it
	new Parameter(1003, "", "localTypes:ParamHidingRule", "1", "2", "0"),
	new Parameter(1004, "", "localTypes:ParamHidingRule", "1", "3", "0", "0"),
	// 2 = "1" hides 5, followed as a chain while 2 stays visible
	new Parameter(1005, "", "localTypes:ParamHidingRule", "2", "5", "1"),
	// 4 carries the system temperature units
	new Parameter(1006, "", "localTypes:SystemUnitRule", "4"))));

SystemInstances.ObjectMgr = objects;
SystemInstances.Engine = new Engine { Projects = { PrimaryProject = new Project { Handle = ProjectHandle } } };

var manager = new ParameterEffectsMgr { DeviceGuid = moduleGuid };
manager.LoadRules(manager.Grammar);
Console.WriteLine($"Loaded rules for primaries {string.Join(", ", manager.Rules.Keys)}; system units on {string.Join(", ", manager.SysTempUnitParameters)}");

manager.ApplyAllRulesAtLoadTime();
Print("At load time (1 = 0, units °C):");

inputType.Value = "1";
affected[0].Value = "1";
manager.ApplyAllRulesForParameterValue("1", "1");
Print("After 1 = 1 (2 = 1):");

units.EnumerationValue = new EnumerationValue("°F");
bool updated = manager.UpdateSystemUnitsTextForAllParameters(false);
Print($"After the backplane units change to °F (updated: {updated}):");

void Print(string step)
{
	Console.WriteLine(step);
	foreach (Parameter parameter in affected)
	{
		Console.WriteLine($"  {parameter.Id}: {parameter.AccessRight,-9} unit '{parameter.UnitText}'");
	}
}
