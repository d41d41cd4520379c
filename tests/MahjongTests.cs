using System.IO;
using System.Linq;
using Xunit;

public class MahjongTests
{
	/// <summary>What was printed from the given command up to the next one of the given ones, or to the end.</summary>
	internal static string part(string output, string from, string to = null)
	{
		int start = output.IndexOf("> " + from);
		int end = to == null ? -1 : output.IndexOf("> " + to, start + 1);
		return end < 0 ? output.Substring(start) : output.Substring(start, end - start);
	}

	[Fact]
	public void ARoundOfTheFirstLevelIsPlayedToItsEndAndShuffleHintAndSkipWork()
	{
		using var run = new PlayerRun();
		string output = run.Play("wait 2", "type InputField Ann", "click ok_button", "click newgame_button", "wait 1",
			"click easy_button", "wait 130", "tap camera", "wait 1", "tap camera", "wait 6", "click close_button",
			"click shuffle_button", "wait 3", "click hint_button", "wait 30", "click hint_button", "click hint_button",
			"tap tile_1024", "tap tile_1027", "wait 1", "tap tile_1025", "tap tile_1026", "wait 6", "show",
			"click ok_button", "wait 3", "click close_button", "click play_button", "wait 125", "click skip_button", "wait 8", "show");
		Assert.Contains("play mahjongappear", part(output, "click shuffle_button", "click hint_button"));
		// The hint is ready after its 30 seconds and then cools down again.
		Assert.Contains("cannot click hint_button", part(output, "click hint_button", "wait 30"));
		string hints = part(output, "wait 30", "tap tile_1024");
		Assert.Contains("play mahjonghint", hints);
		Assert.EndsWith("cannot click hint_button\n", hints);
		Assert.Contains("play mahjongdouble", part(output, "tap tile_1027", "wait 1"));
		Assert.Contains("dialog_levelcomplete_pref(Clone)/comment: Level complete!", part(output, "show", "click ok_button"));
		Assert.Contains("scene map", part(output, "show", "wait 125"));
		// Skipping the second level's round leads on to the dialog after it.
		Assert.Contains("dialog_pref(Clone)/comment: I can hear you, brother!", part(output, "click skip_button"));
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void AchievementsOfARoundAreReachedByItsRulesAndSaved()
	{
		using var run = new PlayerRun();
		StoryTests.prepare(run, 2, "dialogbefore", "background=\"03\"", "<layout dialog_before=\"d01_before\">"
			+ string.Concat(Enumerable.Range(0, 4).Select(i => $"<tile layer=\"0\" x=\"{16 + 2 * i}\" y=\"9\"/>")) + "</layout>");
		string output = run.Play("wait 2", "click newgame_button", "wait 2", "click play_button", "wait 3",
			"tap camera", "wait 1.5", "tap camera", "wait 6", "click close_button", "click shuffle_button", "wait 3",
			"tap tile_1024", "tap tile_1027", "wait 1", "tap tile_1025", "tap tile_1026", "wait 6", "click ok_button", "wait 3", "show");
		string save = File.ReadAllText(Path.Combine(run.DataPath, "p1"));
		// Reaching level 04 and a quick round without a hint count; the shuffle costs "intuitive".
		foreach (string name in new[] { "savior", "detective", "professional" })
			Assert.Contains($"<achievement name=\"{name}\" reached=\"true\" />", save);
		foreach (string name in new[] { "intuitive", "explorer", "independent" })
			Assert.Contains($"<achievement name=\"{name}\" reached=\"false\" />", save);
		// On the map the stars of the reached ones (brave, savior, detective, professional) are shown, the others hidden.
		string map = part(output, "show");
		Assert.Contains("scene: map", map);
		for (int i = 0; i < 10; i++)
			Assert.Matches($@"(?m)^  object stella{i} .*\){(new[] { 0, 1, 3, 6 }.Contains(i) ? "" : " hidden")}$", map);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
