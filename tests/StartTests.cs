/*
 * Starts the player on an empty data folder and checks that it reaches the main menu through init
 * and splash, with music playing.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void StartGoesThroughSplashToTheMainMenuWithItsMusic()
	{
		using var run = new PlayerRun();
		string output = run.Play("wait 2", "show");
		Assert.Contains("scene init", output);
		Assert.Contains("scene splash", output);
		Assert.Contains("scene: mainmenu", output);
		Assert.Contains("playing 21_keys_to_the_mysteries", output);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
