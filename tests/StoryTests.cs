/*
 * Tests the story flow around a level: its dialogs, the level-complete step, cut scenes, the map
 * and the final scene. Each test first calls prepare to write a profile and a save, so the player
 * resumes straight at the state under test instead of playing up to it. The output is then split
 * on "scene: ", so after shows[0] each slice starts with the scene named by one snapshot.
 */
using System.IO;
using Xunit;

public class StoryTests
{
	/// <summary>
	/// A profile Ann that has opened levels up to maxLevel (0-based) and whose save, in the form
	/// GameScript.saveGame writes, stands in the given state of a level's one layout.
	/// </summary>
	internal static void prepare(PlayerRun run, int maxLevel, string state, string level, string layout, bool mapShown = true)
	{
		// The data file names p1 as the current profile and file, and holds its maxlevel and
		// mapshown values.
		File.WriteAllText(Path.Combine(run.DataPath, "data"), "<data language=\"\" counter=\"1\" current=\"p1\"><profile name=\"Ann\" filename=\"p1\">"
			+ $"<param name=\"maxlevel\" value=\"{maxLevel}\"/><param name=\"mapshown\" value=\"{(mapShown ? 1 : 0)}\"/></profile></data>");
		// The level attributes and the layout are spliced into the save text as given, with layout
		// 0 current.
		File.WriteAllText(Path.Combine(run.DataPath, "p1"), $"<game state=\"{state}\"><level currentlayout=\"0\" {level}>{layout}</level>"
			+ "<achievements><achievement name=\"brave\" reached=\"true\"/></achievements></game>");
	}

	[Fact]
	public void ADialogShowsOneSpeechPerClickThenTheRoundBegins()
	{
		using var run = new PlayerRun();
		prepare(run, 3, "dialogbefore", "background=\"04\"", "<layout dialog_before=\"d04_before\"><tile layer=\"0\" x=\"16\" y=\"9\"/><tile layer=\"0\" x=\"18\" y=\"9\"/></layout>");
		// Each tap on the character asks for the next speech; the 1.5-second wait lets a change
		// finish before the next tap.
		string output = run.Play("wait 2", "click newgame_button", "wait 2", "click play_button", "wait 3", "show",
			"tap character_pref(Clone)", "tap character_pref(Clone)", "wait 1.5", "show", "tap character_pref(Clone)", "wait 3", "show");
		string[] shows = output.Split("scene: ");
		Assert.Contains("play voice_death", output);
		Assert.Contains("dialog_pref(Clone)/comment: You follow me still, mortal?", shows[1]);
		// The second click came while the speech changed, so it was not counted.
		Assert.Contains("dialog_pref(Clone)/comment: Then play my game.", shows[2]);
		Assert.DoesNotContain("dialog_pref", shows[3]);
		Assert.Contains("text Canvas/skip_button/button/text: Skip", shows[3]);
		Assert.Contains("object tile_", shows[3]);
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void ALevelEndUnlocksTheNextLevelAndPlaysItsCutSceneThenTheMap()
	{
		using var run = new PlayerRun();
		// With maxLevel 7, ending this level raises the stored maxlevel to 8.
		prepare(run, 7, "dialogafter", "background=\"08\" cutscene=\"MariaCutScene\"", "<layout dialog_after=\"d08_after\"/>");
		string output = run.Play("wait 2", "click newgame_button", "wait 2", "click play_button", "wait 3",
			"tap character_pref(Clone)", "wait 1.5", "tap character_pref(Clone)", "wait 1.5", "show", "click ok_button", "wait 3", "show", "wait 30", "show");
		string[] shows = output.Split("scene: ");
		Assert.Contains("dialog_levelcomplete_pref(Clone)/comment: Level complete!", shows[1]);
		Assert.StartsWith("MariaCutScene", shows[2]);
		Assert.StartsWith("map", shows[3]);
		// maxlevel 8 counts from 0, so the ninth level, shown as 09, is selectable and the tenth
		// stays off.
		Assert.Contains("object 09 level-sel", shows[3]);
		Assert.Contains("object 10 level-off", shows[3]);
		Assert.Contains("<param name=\"maxlevel\" value=\"8\" />", File.ReadAllText(Path.Combine(run.DataPath, "data")));
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void TheLastLevelEndsInTheFinalSceneThenTheMainMenuOfANewGame()
	{
		using var run = new PlayerRun();
		// maxLevel 12 and background 13 put the profile on the level this test treats as the last
		// one.
		prepare(run, 12, "dialogafter", "background=\"13\"", "<layout dialog_after=\"d13_after\"/>");
		string output = run.Play("wait 2", "click newgame_button", "wait 2", "click play_button", "wait 3",
			"tap character_pref(Clone)", "wait 1.5", "tap character_pref(Clone)", "wait 3", "show", "wait 10", "show", "wait 12", "show");
		string[] shows = output.Split("scene: ");
		// The last level skips the level-complete dialog and goes straight to the final scene.
		Assert.DoesNotContain("Level complete!", output);
		Assert.StartsWith("final", shows[1]);
		Assert.Contains("play final", output);
		// The second snapshot, ten seconds on, shows the game title.
		Assert.Contains("text Canvas/game_title1: Mahjong", shows[2]);
		Assert.StartsWith("mainmenu", shows[3]);
		// After the final scene the game starts over, so the main menu offers New game instead of
		// Continue.
		Assert.Contains("newgame_button/button/text: New game", shows[3]);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
