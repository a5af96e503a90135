/*
 * Covers the edge cases under the jobs: which rule parameters the grammar drops, how LoadRules
 * merges and replaces rows, how applying a value follows chains, skips gaps, stops on cycles and
 * commits or abandons the edit, and when system units are applied again.
 */
using System;
using System.Threading.Tasks;
using _3S.CoDeSys.Core.Objects;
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

			// Only the four-value hiding row stays. A hiding row with two values, a unit row with
			// three, a system unit row with two and an unknown kind are all dropped.
			Assert.Equal("1>3 hide=0 rw=0 unit=: sys=False", Row(Assert.Single(manager.Grammar)));
		}

		[Fact]
		public void Grammar_IsNullWithoutADeviceTheObjectManagerHolds()
		{
			// Host sets the static object manager and engine. A manager with no DeviceGuid, or
			// with one the object manager does not hold, then gets a null grammar.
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
			// The 1>2 rows merge into one effect. Hide values 0 and 5 gather, and the later
			// read-write 1 gives rw=True. The unit value 2 with no text adds no unit, and the row
			// with an empty primary gives no rule.
			Assert.Equal("2 hide=0,5 rw=True units=1:mA; 3 hide=0 rw=False units=", Effects(manager.Rules["1"]));
			Assert.Equal("4", Assert.Single(manager.SysTempUnitParameters));
		}

		[Fact]
		public void LoadRules_ReplacesTheRulesOnEachLoad()
		{
			var manager = new ParameterEffectsMgr();
			manager.LoadRules(new[] { new ParameterGrammarItem("1", "2", "0", "", "", "", false), new ParameterGrammarItem("4", "", "", "", "", "", true) });

			// The second load keeps nothing of the first, not even its system unit parameter.
			manager.LoadRules(new[] { new ParameterGrammarItem("2", "3", "0", "", "", "", false) });
			Assert.Equal("2", Assert.Single(manager.Rules.Keys));
			Assert.Empty(manager.SysTempUnitParameters);

			manager.LoadRules(null);
			Assert.Empty(manager.Rules);
		}

		[Fact]
		public void LoadRules_AUnitRowKeepsTheReadOnlyFlagOfAnEarlierRow()
		{
			var manager = new Host().Module(Rule("ParamHidingRule", "1", "3", "0", "0"), Rule("ConditionalUnitRule", "1", "3", "1", "mV"));

			// The unit row has no read-write value, so 3 keeps rw=False from the hiding row.
			Assert.Equal("3 hide=0 rw=False units=1:mV", Effects(manager.Rules["1"]));
		}

		[Fact]
		public void ApplyForValue_SetsAccessRightsAndUnitTextByValue()
		{
			Parameter two = P(2), three = P(3), four = P(4);
			var manager = new Host().Module(two, three, four,
				Rule("ParamHidingRule", "1", "2", "0"), Rule("ParamHidingRule", "1", "3", "0", "0"), Rule("ConditionalUnitRule", "1", "4", "1", "mA"));

			manager.ApplyAllRulesForParameterValue("1", "0");
			// With 1 = 0, 3 is hidden even though it is marked read only. 4's unit value 1 does
			// not match, so its unit text becomes an empty string, shown as a bare slash.
			Assert.Equal("2:None 3:None 4:ReadWrite/", State(two, three, four));

			manager.ApplyAllRulesForParameterValue("1", "1");
			// With 1 = 1, 2 becomes writable, 3 falls back to Read because of its read-write 0,
			// and 4 gets mA.
			Assert.Equal("2:ReadWrite 3:Read 4:ReadWrite/mA", State(two, three, four));

			// A primary with no rule changes nothing.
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

			// The affected id x cannot be read as a number, so the run throws and the edit stays
			// uncommitted.
			Assert.Throws<FormatException>(() => manager.ApplyAllRulesForParameterValue("5", "0"));
			Assert.False(host.Objects.LastEditCommitted);
		}

		[Fact]
		public void ApplyForValue_AppliesAChainedRulesOwnRepeatSet()
		{
			Parameter hidden = P(103);
			var manager = new Host().Module(P(2, "1"), P(3), P(4), P(102), hidden,
				Rule("ParamHidingRule", "1", "2", "0"), Rule("ParamHidingRule", "2", "3", "0"), Rule("ParamHidingRule", "2", "102", "0"),
				Rule("ParamHidingRule", "3", "4", "0"), Rule("ParamHidingRule", "102", "103", "0"));

			// 2 holds 1, so 3 and 102 stay visible. The chain goes on to 102's own rule, whose
			// stored value 0 hides 103.
			manager.ApplyAllRulesForParameterValue("1", "1");

			Assert.Equal(AccessRight.None, hidden.AccessRight);
		}

		[Fact]
		public void ApplyForValue_SkipsARepeatSetWithNoRuleOrNoParameter()
		{
			var host = new Host();
			Parameter repeat = P(101);
			// 101 is affected but has no rule of its own; its unit is still set and the edit
			// commits.
			host.Module(repeat, Rule("ConditionalUnitRule", "1", "101", "1", "mA")).ApplyAllRulesForParameterValue("1", "1");
			Assert.Equal("mA", repeat.UnitText);
			Assert.True(host.Objects.LastEditCommitted);

			host = new Host();
			// 101 has a rule but no parameter in the module, so it is skipped and the edit still
			// commits.
			host.Module(P(102), Rule("ParamHidingRule", "1", "101", "0"), Rule("ParamHidingRule", "101", "102", "0")).ApplyAllRulesForParameterValue("1", "1");
			Assert.True(host.Objects.LastEditCommitted);
		}

		[Fact]
		public void ApplyForValue_EndsAChainThatComesBackToARuleAlreadyApplied()
		{
			Parameter one = P(1), two = P(2);
			var manager = new Host().Module(one, two, Rule("ParamHidingRule", "1", "2", "1"), Rule("ParamHidingRule", "2", "1", "1"));

			// 1 = 0 leaves 2 visible, and 2's value 0 leaves 1 visible, so the chain must stop
			// when it reaches rule 1 again. The five-second wait fails the test instead of letting
			// it hang.
			Assert.True(Task.Run(() => manager.ApplyAllRulesForParameterValue("1", "0")).Wait(TimeSpan.FromSeconds(5)));
			Assert.Equal("1:ReadWrite 2:ReadWrite", State(one, two));
		}

		[Fact]
		public void UpdateSystemUnits_ReappliesOnlyWhenChangedOrForced()
		{
			Assert.False(new ParameterEffectsMgr().UpdateSystemUnitsTextForAllParameters(true));

			Parameter four = P(4);
			var manager = new Host().Module(four, Rule("SystemUnitRule", "4"));
			// Nothing has been applied yet, so the first unforced call counts as a change.
			Assert.True(manager.UpdateSystemUnitsTextForAllParameters(false));
			four.SetUnit(new StringRef("K"));

			// The backplane still says °C, so an unforced call leaves the hand-set K in place;
			// forcing writes °C back.
			Assert.False(manager.UpdateSystemUnitsTextForAllParameters(false));
			Assert.Equal("K", four.UnitText);

			Assert.True(manager.UpdateSystemUnitsTextForAllParameters(true));
			Assert.Equal("°C", four.UnitText);
		}

		[Fact]
		public void UpdateSystemUnits_EachManagerComparesWithTheUnitsItApplied()
		{
			var host = new Host();
			Parameter first = P(4), second = P(4);
			var firstManager = host.Module(first, Rule("SystemUnitRule", "4"));
			var secondManager = host.Module(second, Rule("SystemUnitRule", "4"));
			firstManager.UpdateSystemUnitsTextForAllParameters(false);
			secondManager.UpdateSystemUnitsTextForAllParameters(false);

			host.Units.EnumerationValue = new EnumerationValue("°F");

			// Each manager compares with the units it applied itself, so both see the change to
			// °F.
			Assert.True(firstManager.UpdateSystemUnitsTextForAllParameters(false));
			Assert.True(secondManager.UpdateSystemUnitsTextForAllParameters(false));
			Assert.Equal("°F °F", first.UnitText + " " + second.UnitText);
		}

		[Fact]
		public void UpdateSystemUnits_AFailedUpdateIsTriedAgain()
		{
			var host = new Host();
			Parameter four = P(4);
			var manager = host.Module(four, Rule("SystemUnitRule", "4"));
			IMetaObject module = host.Objects.GetObjectToRead(1, manager.DeviceGuid);

			// Without its I/O connector the update fails; once it is back, the units are applied.
			host.Objects.Add(1, manager.DeviceGuid, module.ParentObjectGuid, new Device());
			Assert.ThrowsAny<Exception>(() => manager.UpdateSystemUnitsTextForAllParameters(false));
			host.Objects.Add(1, manager.DeviceGuid, module.ParentObjectGuid, module.Object);

			// The failed attempt was not counted as applied, so the unforced call still finds a
			// change.
			Assert.True(manager.UpdateSystemUnitsTextForAllParameters(false));
			Assert.Equal("°C", four.UnitText);
		}
	}
}
