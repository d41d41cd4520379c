using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class ProgressTests
{
	[Fact]
	public void ARoundIsSavedWhenTenTilesRemainAndARestartResumesIt()
	{
		using var run = new PlayerRun();
		// A row of twelve: only its two ends are free, so they share a face.
		StoryTests.prepare(run, 8, "mahjong", "background=\"09\"", "<layout dialog_before=\"d01_before\">"
			+ string.Concat(Enumerable.Range(0, 12).Select(i => $"<tile layer=\"0\" x=\"{8 + 2 * i}\" y=\"9\"/>")) + "</layout>");
		string[] resume = { "wait 2", "click newgame_button", "wait 2", "click play_button", "wait 4", "click close_button" };
		string first = run.Play(resume.Concat(new[] { "tap tile_1024", "tap tile_1035", "wait 2" }).ToArray());
		Assert.Contains("SAVING GAME...", MahjongTests.part(first, "tap tile_1035"));
		string save = File.ReadAllText(Path.Combine(run.DataPath, "p1"));
		Assert.Equal(Enumerable.Range(1, 10).Select(i => (8 + 2 * i).ToString()), Regex.Matches(save, "<tile layer=\"0\" x=\"(\\d+)\" y=\"9\"").Select(m => m.Groups[1].Value));

		string second = run.Play(resume.Concat(new[] { "show" }).ToArray());
		string shown = MahjongTests.part(second, "show");
		// The round goes on where it was left, without its dialog before.
		Assert.Equal(10, Regex.Matches(shown, "object tile_").Count);
		Assert.DoesNotContain("dialog_pref", shown);
		Assert.DoesNotContain("EXCEPTION", first + second);

		// A save cut short is no save: a new game starts and is saved.
		File.WriteAllText(Path.Combine(run.DataPath, "p1"), save.Substring(0, save.Length / 2));
		string third = run.Play("wait 2");
		Assert.Contains("STARTING NEW GAME...", third);
		Assert.DoesNotContain("EXCEPTION", third);
		Assert.Contains("<game state=\"dialogbefore\">", File.ReadAllText(Path.Combine(run.DataPath, "p1")));
	}
}
