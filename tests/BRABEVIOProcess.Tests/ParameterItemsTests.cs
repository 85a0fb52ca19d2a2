/*
 * These tests exercise ParameterItems directly, without running JobRunner: case-insensitive names,
 * the rule that the last added set wins, boolean reading, and GetMatching.
 */
using BRABEVIO.Process.Interfaces;
using Xunit;

namespace BRABEVIO.Process.Tests
{
	/// <summary>The rules the step runners read their parameters by</summary>
	public class ParameterItemsTests
	{
		[Fact]
		public void NamesIgnoreCaseAndTheLastAddedWins()
		{
			ParameterItems items = new ParameterItems();
			items.Add(new ParameterItem("ProcessFolder", "first"));
			items.Add(new ParameterItem("LogDate", "20240101"));
			// This set repeats LogDate in other case, and GetSingleValue scans the sets from the
			// last one back, so StdParamLogDate yields 20240202.
			items.Add(new ParameterItem("logdate", "20240202"));

			Assert.Equal("first", items.GetSingleValue("processFolder"));
			Assert.Equal("20240202", items.StdParamLogDate);
			Assert.True(items.Exists("PROCESSFOLDER"));
			Assert.False(items.Exists("Missing"));
			Assert.Null(items.GetSingleValue("Missing"));
			Assert.Equal("dflt", items.GetSingleValue("Missing", "dflt"));
		}

		[Fact]
		public void BooleansAreTrueOrYesInAnyCase()
		{
			ParameterItems items = new ParameterItems();
			ParameterItem set = new ParameterItem();
			set.Add("A", "TRUE");
			set.Add("B", "Yes");
			// "1" is neither true nor yes, so C reads false even with true as the default, which
			// applies only to an absent name.
			set.Add("C", "1");
			items.Add(set);

			Assert.True(items.GetSingleValueBoolean("a"));
			Assert.True(items.GetSingleValueBoolean("b"));
			Assert.False(items.GetSingleValueBoolean("c", true));
			Assert.True(items.GetSingleValueBoolean("missing", true));
			Assert.False(items.GetSingleValueBoolean("missing"));
		}

		[Fact]
		public void GetMatchingKeepsTheSetsThatHoldTheNameInOrder()
		{
			ParameterItems items = new ParameterItems();
			items.Add(new ParameterItem("type", "windows"));
			ParameterItem first = new ParameterItem("from", "a.txt");
			first.Add("to", "b.txt");
			// The childSet flag changes nothing about storage: GetMatching keeps both sets in
			// added order, and the first keeps its keys in insert order.
			items.Add(first, true);
			items.Add(new ParameterItem("From", "c.txt"), true);

			ParameterItems matching = items.GetMatching("FROM");
			Assert.Equal(2, matching.Count);
			Assert.Equal("a.txt", matching.Item(0)["from"]);
			Assert.Equal(new object[] { "from", "to" }, new System.Collections.ArrayList(matching.Item(0).Keys).ToArray());
			Assert.Equal("c.txt", matching.Item(1)["from"]);
		}
	}
}
