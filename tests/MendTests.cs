using _3S.CoDeSys.DeviceObject;
using Xunit;
using static VersaPLC.VersaPLCParameterInfo.Tests.Host;

namespace VersaPLC.VersaPLCParameterInfo.Tests
{
	public class MendTests
	{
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

			Assert.True(firstManager.UpdateSystemUnitsTextForAllParameters(false));
			Assert.True(secondManager.UpdateSystemUnitsTextForAllParameters(false));
			Assert.Equal("°F °F", first.UnitText + " " + second.UnitText);
		}

		[Fact]
		public void ApplyForValue_AppliesAChainedRulesOwnRepeatSet()
		{
			Parameter hidden = P(103);
			var manager = new Host().Module(P(2, "1"), P(3), P(4), P(102), hidden,
				Rule("ParamHidingRule", "1", "2", "0"), Rule("ParamHidingRule", "2", "3", "0"), Rule("ParamHidingRule", "2", "102", "0"),
				Rule("ParamHidingRule", "3", "4", "0"), Rule("ParamHidingRule", "102", "103", "0"));

			manager.ApplyAllRulesForParameterValue("1", "1");

			Assert.Equal(AccessRight.None, hidden.AccessRight);
		}
	}
}
