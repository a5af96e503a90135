/*
 * Each test builds a small module through Host, runs one manager job on it and compares the
 * outcome as text from Host's formatting helpers. The grammar and rule tests check what is read
 * from the rule parameters. The apply and update tests check the access rights and unit texts left
 * on plain parameters, which start as ReadWrite with no unit.
 */
using System.Linq;
using _3S.CoDeSys.DeviceObject;
using Xunit;
using static VersaPLC.VersaPLCParameterInfo.Tests.Host;

namespace VersaPLC.VersaPLCParameterInfo.Tests
{
	//---------------------------------------------------------------
	// One test a job, each through the manager on a module in the
	// stand-in.
	//---------------------------------------------------------------
	public class JobTests
	{
		[Fact]
		public void Grammar_ReadsTheRuleParametersOfTheModule()
		{
			// P(1) has no rule type, so it gives no row. The three-value hiding row comes back
			// with rw=1, and the system unit row carries only its primary id.
			var manager = new Host().Module(P(1), Rule("ParamHidingRule", "1", "2", "0"), Rule("ConditionalUnitRule", "1", "3", "1", "mA"), Rule("SystemUnitRule", "4"));

			Assert.Equal(new[]
			{
				"1>2 hide=0 rw=1 unit=: sys=False",
				"1>3 hide= rw= unit=1:mA sys=False",
				"4> hide= rw= unit=: sys=True"
			}, manager.Grammar.Select(Row));
		}

		[Fact]
		public void LoadRules_MergesTheGrammarIntoOneRuleAPrimary()
		{
			var manager = new Host().Module(Rule("ParamHidingRule", "1", "2", "0", "0"), Rule("ConditionalUnitRule", "1", "3", "1", "mA"), Rule("SystemUnitRule", "4"));

			// The system unit row goes to SysTempUnitParameters, not to Rules. The hiding row's
			// read-write value 0 becomes rw=False, and 3, given no read-write value by its unit
			// row, comes out rw=True.
			Assert.Equal("1", Assert.Single(manager.Rules.Keys));
			Assert.Equal("2 hide=0 rw=False units=; 3 hide= rw=True units=1:mA", Effects(manager.Rules["1"]));
			Assert.Equal("4", Assert.Single(manager.SysTempUnitParameters));
		}

		[Fact]
		public void ApplyForValue_FollowsVisibleChainsAndTheRepeatSet()
		{
			Parameter two = P(2), three = P(3), repeat = P(101), nextRepeat = P(102);
			var manager = new Host().Module(P(1), two, three, repeat, nextRepeat,
				Rule("ParamHidingRule", "1", "2", "0"), Rule("ParamHidingRule", "1", "101", "0"),
				Rule("ParamHidingRule", "2", "3", "0"), Rule("ParamHidingRule", "101", "102", "0"));

			// 2 and 101 hidden: neither the chain nor the repeat set is followed.
			manager.ApplyAllRulesForParameterValue("1", "0");
			Assert.Equal("2:None 3:ReadWrite 101:None 102:ReadWrite", State(two, three, repeat, nextRepeat));

			// Visible: the chain and the repeat set each apply with their own stored value "0".
			manager.ApplyAllRulesForParameterValue("1", "1");
			Assert.Equal("2:ReadWrite 3:None 101:ReadWrite 102:None", State(two, three, repeat, nextRepeat));
		}

		[Fact]
		public void ApplyAtLoadTime_AppliesEveryRuleWithItsPrimarysValueAndTheSystemUnits()
		{
			Parameter two = P(2), three = P(3), four = P(4), five = P(5);
			var manager = new Host().Module(P(1), two, three, four, five, P(6, "1"),
				Rule("ParamHidingRule", "1", "2", "0"), Rule("ConditionalUnitRule", "1", "3", "0", "mA"),
				Rule("ParamHidingRule", "6", "5", "1"), Rule("SystemUnitRule", "4"));

			manager.ApplyAllRulesAtLoadTime();

			// 1 holds 0, which hides 2 and picks mA for 3; 6 holds 1, which hides 5; 4 takes °C
			// from the backplane that Host made.
			Assert.Equal("2:None 3:ReadWrite/mA 4:ReadWrite/°C 5:None", State(two, three, four, five));
		}

		[Fact]
		public void UpdateSystemUnits_AppliesTheBackplanesNewUnits()
		{
			var host = new Host();
			Parameter four = P(4);
			var manager = host.Module(four, Rule("SystemUnitRule", "4"));
			manager.ApplyAllRulesAtLoadTime();

			host.Units.EnumerationValue = new EnumerationValue("°F");

			// The units applied at load time differ from the new °F, so the update reports a
			// change.
			Assert.True(manager.UpdateSystemUnitsTextForAllParameters(false));
			Assert.Equal("°F", four.UnitText);
		}
	}
}
