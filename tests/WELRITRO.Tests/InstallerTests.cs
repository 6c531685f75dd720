/*
 * Checks the update step list that SQLUpdater builds: four fixed opening steps, one fixed closing
 * step, and between them steps whose type names must each resolve to a class in the program that
 * derives from SqlDbMgmt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TalmeVel;
using Xunit;

namespace WELRITRO.Tests
{
	public class InstallerTests
	{
		[Fact]
		public void StepListNamesAnInstallerClassForEveryStep()
		{
			SQLUpdater.PrepStaticItems(false);
			// workItems is private and static, so it is read through reflection after
			// PrepStaticItems has filled it.
			var steps = (List<SqlWorkItems>)typeof(SQLUpdater).GetField("workItems", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

			Assert.Equal(new[] { "Open Database", "Retry Open Database", "Validate WELRITRO Database", "Compare Version" },
				steps.Take(4).Select(s => s.ItemDescription));
			Assert.Equal("Update Version Information", steps.Last().ItemDescription);

			Assembly program = typeof(SQLUpdater).Assembly;
			Type stepBase = program.GetType("TalmeVel.SQL_Database_Management.SqlDbMgmt");
			// Skipping the four opening steps and taking Count - 5 drops the closing step as well.
			var resourceSteps = steps.Skip(4).Take(steps.Count - 5).ToList();
			Assert.True(resourceSteps.Count > 250);
			// GetType returns null for an unknown name and IsAssignableFrom(null) is false, so a
			// misspelled step fails, with its type name as the message.
			Assert.All(resourceSteps, s => Assert.True(stepBase.IsAssignableFrom(program.GetType("TalmeVel." + s.ItemTypeString)), s.ItemTypeString));
		}
	}
}
