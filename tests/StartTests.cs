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
		Assert.Matches(@"playing (17_foggy_park|18_mansion_has_a_memory|19_dark_cemetery|20_house_on_the_island|21_keys_to_the_mysteries)", output);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
