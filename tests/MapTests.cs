using Xunit;

public class MapTests
{
	[Fact]
	public void ContinueOpensTheMapWhereOpenLevelsAreSelectedAndPlayedAndStarsShowTheirHints()
	{
		using var run = new PlayerRun();
		StoryTests.prepare(run, 2, "mahjong", "background=\"03\"", "<layout><tile layer=\"0\" x=\"16\" y=\"9\"/><tile layer=\"0\" x=\"18\" y=\"9\"/></layout>", false);
		string output = run.Play("wait 2", "click newgame_button", "wait 2", "show",
			"click close_button", "tap 04", "tap 04", "tap 01", "hover stella0", "wait 0.5", "show", "hover 05", "wait 1",
			"click difficulty_button", "click hard_button", "wait 1", "show",
			"click menu_button", "wait 2", "click newgame_button", "wait 2", "show", "tap 01", "tap 01", "wait 2", "show");
		string[] shows = output.Split("scene: ");
		// The first visit: instructions, the current level selected, the levels past the reached one locked.
		Assert.StartsWith("map", shows[1]);
		Assert.Contains("dialog_instructions_pref(Clone)/comment: Pick an open level", shows[1]);
		Assert.Contains("object 02 level-on", shows[1]);
		Assert.Contains("object 03 level-sel", shows[1]);
		Assert.Contains("object 04 level-off", shows[1]);
		// A locked level ignores taps; an open one is selected; a star's hint shows while hovered.
		Assert.Contains("object 01 level-sel", shows[2]);
		Assert.Contains("object 03 level-on", shows[2]);
		Assert.Contains("object 04 level-off", shows[2]);
		Assert.Contains("achievement_hint/title: Brave", shows[2]);
		Assert.DoesNotContain("achievement_hint", shows[3]);
		Assert.Contains("difficulty_button/button/text: Hard", shows[3]);
		// Back to the menu and again to the map, without the instructions; tapping the selected level plays it.
		Assert.StartsWith("map", shows[4]);
		Assert.DoesNotContain("dialog_instructions_pref", shows[4]);
		Assert.StartsWith("mahjong", shows[5]);
		Assert.Contains("dialog_pref(Clone)/comment: The tiles hold the way to her.", shows[5]);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
