/*
 * Drives the player process through the options dialog and checks both what it prints and what it
 * stores in the profile data file. Each test gets a PlayerRun with its own data folder and plays
 * typed commands. The output is then split on "> show", so each slice holds what happened after
 * one snapshot command up to the next. The stored-volume test writes the data file before the
 * player starts, so those volumes are read at launch.
 */
using System.IO;
using Xunit;

public class OptionsTests
{
	[Fact]
	public void TheSoundSliderPreviewsAtItsValueTheMusicSliderSetsTheMusicAndBothAreSaved()
	{
		using var run = new PlayerRun();
		string output = run.Play("wait 2", "type InputField Ann", "click ok_button", "wait 1",
			"click options_button", "wait 1", "slide sfx_slider 0.4", "show", "slide music_slider 0.3", "show",
			"click close_button", "wait 1", "show", "click options_button", "wait 1", "click ui_fader", "wait 1", "show");
		// shows[0] runs up to the first show, so it holds the slide echo followed directly by the
		// preview it started.
		string[] shows = output.Split("> show");
		// The looping preview plays while the slider is held, at its value, and stops on release.
		Assert.Contains("> slide sfx_slider 0.4\nplay magicloop1 0.4\n", shows[0]);
		Assert.DoesNotContain("magicloop1", shows[1]);
		// The options dialog opened from the main menu has no main-menu button; the last test
		// shows it only inside a level.
		Assert.DoesNotContain("mainmenu_button", shows[1]);
		Assert.Contains("playing 21_keys_to_the_mysteries 0.3", shows[2]);
		// After close_button the dialog is gone, and the next click sounds at the sound slider's
		// value of 0.4.
		Assert.DoesNotContain("dialog_options_pref", shows[3]);
		Assert.Contains("play click 0.4", shows[3]);
		// Clicking the fader behind the dialog closes the dialog too.
		Assert.DoesNotContain("dialog_options_pref", shows[4]);
		string data = File.ReadAllText(Path.Combine(run.DataPath, "data"));
		// Volumes are stored as whole percentages: 0.4 becomes 40, and 0.3 becomes 30.
		Assert.Contains("<param name=\"sound\" value=\"40\" />", data);
		Assert.Contains("<param name=\"music\" value=\"30\" />", data);
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void TheStoredVolumesHoldFromTheStart()
	{
		using var run = new PlayerRun();
		// The profile's stored 20 and 30 must come out as volumes 0.2 and 0.3.
		File.WriteAllText(Path.Combine(run.DataPath, "data"), "<data language=\"\" counter=\"1\" current=\"1\">"
			+ "<profile name=\"Ann\" filename=\"1\"><param name=\"sound\" value=\"20\" /><param name=\"music\" value=\"30\" /></profile></data>");
		string output = run.Play("wait 2", "click profile_button");
		Assert.Contains("play 21_keys_to_the_mysteries 0.3", output);
		Assert.Contains("> click profile_button\nplay click 0.2\n", output);
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void OptionsInALevelOfferTheMainMenuWhichSavesAndLeaves()
	{
		using var run = new PlayerRun();
		string output = run.Play("wait 2", "type InputField Ann", "click ok_button", "wait 1", "click newgame_button", "wait 1",
			"click easy_button", "wait 130", "tap camera", "wait 1", "tap camera", "wait 6", "click close_button", "wait 1",
			"click menu_button", "wait 1", "show", "click mainmenu_button", "wait 3", "show");
		string[] shows = output.Split("> show");
		Assert.Contains("scene: mahjong", shows[1]);
		Assert.Contains("dialog_options_pref(Clone)/mainmenu_button/button/text: Main menu", shows[1]);
		// Only the output after the main-menu click is searched, so the save must follow that
		// click.
		Assert.Contains("SAVING GAME...", shows[1].Substring(shows[1].IndexOf("> click mainmenu_button")));
		Assert.Contains("scene: mainmenu", shows[2]);
		Assert.Contains("newgame_button/button/text: Continue", shows[2]);
		// The profile's save file records the mahjong state, which is why the main menu offers
		// Continue.
		Assert.Contains("<game state=\"mahjong\">", File.ReadAllText(Path.Combine(run.DataPath, "0000102")));
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
