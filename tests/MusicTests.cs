using Xunit;

public class MusicTests
{
	[Fact]
	public void MusicGoesOnToTheNextTrackWhenOneEndsAndFadesOutOnLeaving()
	{
		using var run = new PlayerRun();
		string output = run.Play("wait 2", "type InputField Ann", "click ok_button", "click newgame_button", "wait 31",
			"click easy_button", "wait 0.8", "show", "wait 1", "show", "wait 30");
		string[] shows = output.Split("scene: ");
		// The menu group has one 30-second track, which starts again when it ends.
		Assert.Equal(2, shows[0].Split("play 21_keys_to_the_mysteries 0.75").Length - 1);
		Assert.StartsWith("mainmenu", shows[1]);
		Assert.Contains("playing 21_keys_to_the_mysteries 0\n", shows[1]);
		// The intro starts the game group at its own track, then goes on to the group's next one.
		Assert.StartsWith("intro", shows[2]);
		Assert.Contains("playing 19_dark_cemetery 0.75", shows[2]);
		Assert.Contains("play 20_house_on_the_island 0.75", shows[2]);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
