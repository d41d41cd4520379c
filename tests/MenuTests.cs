/*
 * Drives the main menu through PlayerRun commands and checks what the shows print and what the
 * data file holds: naming the first profile, making, choosing and removing profiles, picking a
 * language, and quitting. The last three tests split the output on "> show", so shows[n] holds
 * what followed the nth show up to the next one, commands included.
 */
using System.IO;
using Xunit;

public class MenuTests
{
	[Fact]
	public void FirstStartAsksANameTrimsItAndRefusesAnEmptyOne()
	{
		using var run = new PlayerRun();
		// The first name is only spaces and is refused; the second is trimmed at both ends to Ann
		// Lee.
		string output = run.Play("wait 2", "click ui_fader", "wait 1", "type InputField    ", "click ok_button", "wait 1", "show",
			"type InputField   Ann Lee  ", "click ok_button", "wait 1", "show");
		// Everything before the second name is typed, so the error can only come from the blank
		// name or the fader click.
		string refused = output.Substring(0, output.IndexOf("> type InputField   Ann"));
		string accepted = output.Substring(output.IndexOf("> type InputField   Ann"));
		// Neither a click beside the window nor OK with a name of spaces closes it.
		Assert.Contains("dialog_namerequest_pref(Clone)/error: The name must not be empty.", refused);
		// The newline right after Ann Lee shows that the trailing spaces were trimmed.
		Assert.Contains("text Canvas/buttons/profile_title_button/text: Ann Lee\n", accepted);
		Assert.DoesNotContain("dialog_namerequest_pref", accepted);
		Assert.Contains("<profile name=\"Ann Lee\"", File.ReadAllText(Path.Combine(run.DataPath, "data")));
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void ProfilesAreCreatedUpToFourSelectedAndRemovedAfterAYesNoAlert()
	{
		using var run = new PlayerRun();
		string output = run.Play("wait 2", "type InputField Ann", "click ok_button", "wait 1",
			"click profile_button", "wait 1", "click create_button", "wait 1", "type InputField Ann", "click ok_button", "wait 1", "show",
			"type InputField Bob", "click ok_button", "wait 1", "show",
			"click profile_button_1", "click remove_button", "wait 1", "show", "click no_button", "wait 1", "show",
			"click remove_button", "wait 1", "click yes_button", "wait 1", "show",
			"click create_button", "wait 1", "click ui_fader", "wait 1", "show",
			"click create_button", "wait 1", "type InputField Cid", "click ok_button", "wait 1",
			"click create_button", "wait 1", "type InputField Dan", "click ok_button", "wait 1",
			"click create_button", "wait 1", "type InputField Eve", "click ok_button", "wait 1", "show",
			"click create_button", "click ui_fader", "wait 1", "show", "click profile_button", "wait 1", "click options_button", "wait 1", "show");
		// shows[1] follows the duplicate Ann, shows[3] the remove alert, shows[6] the fader click
		// beside the name window, and shows[9] the options window.
		string[] shows = output.Split("> show");
		// A taken name is refused.
		Assert.Contains("error: A profile with this name already exists.", shows[1]);
		// After its name window the profile window comes back with the new profile.
		Assert.Contains("profile_button_2/button/text: Bob", shows[2]);
		Assert.Contains("dialog_alertquit_pref(Clone)/text: Remove this profile?", shows[3]);
		// Behind the alert the profile window is closed, so no profile button prints.
		Assert.DoesNotContain("profile_button_", shows[3]);
		// No keeps both; yes removes the selected Ann; each time the profile window comes back.
		Assert.Contains("profile_button_1/button/text: Ann", shows[4]);
		Assert.Contains("profile_button_1/button/text: Bob", shows[5]);
		Assert.DoesNotContain("/button/text: Ann", shows[5]);
		// A click beside the name window closes it alone, creating nothing.
		Assert.Contains("dialog_profileselect_pref", shows[6]);
		Assert.DoesNotContain("profile_button_2", shows[6]);
		// Four at most: Bob, Cid, Dan; then Eve makes four and Create is off.
		Assert.Contains("profile_button_4/button/text: Eve", shows[7]);
		Assert.Contains("> click create_button\ncannot click create_button", shows[7]);
		// The fifth create is refused, so the fader click closes the profile window, and Eve, made
		// last, is the current profile.
		Assert.Contains("profile_title_button/text: Eve\n", shows[8]);
		Assert.DoesNotContain("dialog_profileselect_pref", shows[8]);
		// A window opened over another takes its place, dimmed behind.
		Assert.Contains("button Canvas/ui_fader\n", shows[9]);
		Assert.DoesNotContain("dialog_profileselect_pref", shows[9]);
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void ALanguageIsChosenByItsFlagSavedAndTheMenuReloadsInIt()
	{
		using var run = new PlayerRun();
		string output = run.Play("wait 2", "type InputField Ann", "click ok_button", "wait 1",
			"click language_button", "wait 1", "click ui_fader", "wait 1", "show",
			"click language_button", "wait 1", "click close_button", "wait 1", "show",
			"click language_button", "wait 1", "show", "click de", "wait 1", "show");
		string[] shows = output.Split("> show");
		Assert.DoesNotContain("dialog_language_pref", shows[1]);
		Assert.DoesNotContain("dialog_language_pref", shows[2]);
		Assert.Contains("button Canvas/dialog_language_pref(Clone)/buttons/en", shows[3]);
		Assert.Contains("button Canvas/dialog_language_pref(Clone)/buttons/de", shows[3]);
		// shows[3] runs past the click on de up to the next show, so it also holds the line
		// printed as the menu scene reloads.
		Assert.Contains("scene mainmenu", shows[3]);
		Assert.Contains("newgame_button/button/text: Neues Spiel", shows[4]);
		// A second Play on the same run starts again over the same DataPath, so the German text
		// must come from the saved choice.
		string restarted = run.Play("wait 2", "show");
		Assert.Contains("newgame_button/button/text: Neues Spiel", restarted);
		Assert.DoesNotContain("EXCEPTION", output + restarted);
	}

	[Fact]
	public void QuitAsksYesOrNoAndYesEndsTheProgram()
	{
		using var run = new PlayerRun();
		string output = run.Play("wait 2", "type InputField Ann", "click ok_button", "wait 1",
			"click quit_button", "wait 1", "show", "click no_button", "wait 1", "show",
			"click quit_button", "wait 1", "click ui_fader", "wait 1", "show",
			"click quit_button", "wait 1", "click yes_button", "wait 1", "show");
		string[] shows = output.Split("> show");
		Assert.Contains("dialog_alertquit_pref(Clone)/text: Do you really want to quit?", shows[1]);
		Assert.DoesNotContain("dialog_alertquit_pref", shows[2]);
		Assert.DoesNotContain("dialog_alertquit_pref", shows[3]);
		// After yes nothing else prints: the last wait and show add nothing once quit appears.
		Assert.EndsWith("> click yes_button\nquit\n", output);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
