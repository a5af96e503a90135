using System;
using _3S.CoDeSys.DeviceObject;
using Xunit;
using static VersaPLC.VersaPLCParameterInfo.Tests.Host;

namespace VersaPLC.VersaPLCParameterInfo.Tests
{
	//---------------------------------------------------------------
	// The rules, branches and error paths that the jobs rest on.
	//---------------------------------------------------------------
	public class RuleTests
	{
		[Fact]
		public void Grammar_SkipsRowsOfTheWrongSizeAndUnknownKinds()
		{
			var manager = new Host().Module(Rule("ParamHidingRule", "1", "3", "0", "0"), Rule("ParamHidingRule", "1", "2"),
				Rule("ConditionalUnitRule", "1", "3", "1"), Rule("SystemUnitRule", "4", "5"), Rule("OtherRule", "1", "2", "0"));

			Assert.Equal("1>3 hide=0 rw=0 unit=: sys=False", Row(Assert.Single(manager.Grammar)));
		}

		[Fact]
		public void Grammar_IsNullWithoutADeviceTheObjectManagerHolds()
		{
			new Host();

			Assert.Null(new ParameterEffectsMgr().Grammar);
			Assert.Null(new ParameterEffectsMgr { DeviceGuid = Guid.NewGuid() }.Grammar);
		}

		[Fact]
		public void LoadRules_MergesRowsByPrimaryAndAffectedParameter()
		{
			var manager = new ParameterEffectsMgr();
			manager.LoadRules(new[]
			{
				new ParameterGrammarItem("1", "2", "0", "0", "", "", false),
				new ParameterGrammarItem("1", "3", "0", "0", "", "", false),
				new ParameterGrammarItem("1", "2", "5", "1", "1", "mA", false),
				new ParameterGrammarItem("1", "2", "", "", "2", "", false),
				new ParameterGrammarItem("4", "", "", "", "", "", true),
				new ParameterGrammarItem("", "9", "0", "", "", "", false)
			});

			Assert.Equal("1", Assert.Single(manager.Rules.Keys));
			Assert.Equal("2 hide=0,5 rw=True units=1:mA; 3 hide=0 rw=False units=", Effects(manager.Rules["1"]));
			Assert.Equal("4", Assert.Single(manager.SysTempUnitParameters));
		}

		[Fact]
		public void LoadRules_ReplacesTheRulesOnEachLoad()
		{
			var manager = new ParameterEffectsMgr();
			manager.LoadRules(new[] { new ParameterGrammarItem("1", "2", "0", "", "", "", false), new ParameterGrammarItem("4", "", "", "", "", "", true) });

			manager.LoadRules(new[] { new ParameterGrammarItem("2", "3", "0", "", "", "", false) });
			Assert.Equal("2", Assert.Single(manager.Rules.Keys));
			Assert.Empty(manager.SysTempUnitParameters);

			manager.LoadRules(null);
			Assert.Empty(manager.Rules);
		}

		[Fact]
		public void ApplyForValue_SetsAccessRightsAndUnitTextByValue()
		{
			Parameter two = P(2), three = P(3), four = P(4);
			var manager = new Host().Module(two, three, four,
				Rule("ParamHidingRule", "1", "2", "0"), Rule("ParamHidingRule", "1", "3", "0", "0"), Rule("ConditionalUnitRule", "1", "4", "1", "mA"));

			manager.ApplyAllRulesForParameterValue("1", "0");
			Assert.Equal("2:None 3:None 4:ReadWrite/", State(two, three, four));

			manager.ApplyAllRulesForParameterValue("1", "1");
			Assert.Equal("2:ReadWrite 3:Read 4:ReadWrite/mA", State(two, three, four));

			manager.ApplyAllRulesForParameterValue("7", "0");
			Assert.Equal("2:ReadWrite 3:Read 4:ReadWrite/mA", State(two, three, four));
		}

		[Fact]
		public void ApplyForValue_CommitsTheEditOnlyWhenTheRunSucceeds()
		{
			var host = new Host();
			var manager = host.Module(P(2), Rule("ParamHidingRule", "1", "2", "0"), Rule("ParamHidingRule", "5", "x", "0"));

			manager.ApplyAllRulesForParameterValue("1", "0");
			Assert.True(host.Objects.LastEditCommitted);

			Assert.Throws<FormatException>(() => manager.ApplyAllRulesForParameterValue("5", "0"));
			Assert.False(host.Objects.LastEditCommitted);
		}

		[Fact]
		public void UpdateSystemUnits_ReappliesOnlyWhenChangedOrForced()
		{
			Assert.False(new ParameterEffectsMgr().UpdateSystemUnitsTextForAllParameters(true));

			Parameter four = P(4);
			var manager = new Host().Module(four, Rule("SystemUnitRule", "4"));
			Assert.True(manager.UpdateSystemUnitsTextForAllParameters(false));
			four.SetUnit(new StringRef("K"));

			Assert.False(manager.UpdateSystemUnitsTextForAllParameters(false));
			Assert.Equal("K", four.UnitText);

			Assert.True(manager.UpdateSystemUnitsTextForAllParameters(true));
			Assert.Equal("°C", four.UnitText);
		}
	}
}
