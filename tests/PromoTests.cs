/*
 * Checks the more-games button and dialog against a local HTTP server serving the promo feed and
 * its pictures. The first test plays once against the full stub folder. It then plays against a
 * server holding only the feed, so banners can come only from the .promocache folder the first run
 * filled. A changed date attribute in the feed then empties that cache. The second test keeps
 * PlayerRun's default promo address, where no server is started, and the button stays hidden.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class PromoTests
{
	[Fact]
	public void MoreGamesShowsTheOtherGamesOpensTheirLinksAndKeepsThePicturesUntilANewDate()
	{
		using var run = new PlayerRun();
		string cache = Path.Combine(run.DataPath, ".promocache");
		using (var server = new PromoServer())
		{
			// This must be set before Play, which hands the address to the process through its
			// environment.
			run.PromoAddress = server.Address;
			string output = run.Play("wait 1", "type InputField Ann", "click ok_button", "wait 8",
				"click moregames_button", "wait 1", "show", "click banner1", "click banner2", "click banner3");
			Assert.Contains("button Canvas/buttons/moregames_button/button", output);
			Assert.Contains("grid/banner3", output);
			Assert.DoesNotContain("grid/banner4", output);
			Assert.Contains("open http://promo.example/games/solitaire\n", output);
			Assert.Contains("open http://promo.example/games/matchthree\n", output);
			Assert.Contains("open http://promo.example/games/hiddenobjects\n", output);
			Assert.DoesNotContain("EXCEPTION", output);
			// One cached picture for each of the three banners.
			Assert.Equal(3, Directory.GetFiles(cache).Length);
		}

		// Next starts: a server with the feed but no pictures, so banners can only come from the cache.
		string folder = Directory.CreateTempSubdirectory("promo-test").FullName;
		// The feed is copied alone into a new folder, without the pictures.
		string feed = File.ReadAllText(Path.Combine(PlayerRun.Root, "stubs/promo/promo2.xml"));
		File.WriteAllText(Path.Combine(folder, "promo2.xml"), feed);
		using var feedServer = new PromoServer(folder);
		run.PromoAddress = feedServer.Address;
		// The finally block deletes the temporary folder even when an assertion fails.
		try
		{
			string output = run.Play("wait 8", "click moregames_button", "wait 1", "show", "click banner1");
			Assert.Contains("grid/banner3", output);
			Assert.Contains("open http://promo.example/games/solitaire\n", output);

			// A new date in the feed empties the cache, and the server has no pictures to fill it again.
			File.WriteAllText(Path.Combine(folder, "promo2.xml"), Regex.Replace(feed, "date=\"[^\"]*\"", "date=\"2099-12-31\""));
			// The feed now has a new date, so the cache is dropped and the pictures cannot be
			// fetched again.
			output = run.Play("wait 8", "show");
			Assert.DoesNotContain("moregames_button/button", output);
			Assert.DoesNotContain("EXCEPTION", output);
			// The cache folder itself is removed, not just emptied.
			Assert.False(Directory.Exists(cache));
		}
		finally
		{
			Directory.Delete(folder, true);
		}
	}

	[Fact]
	public void WithTheServerDownTheMoreGamesButtonStaysHidden()
	{
		using var run = new PlayerRun();
		string output = run.Play("wait 1", "type InputField Ann", "click ok_button", "wait 10", "show", "click moregames_button", "wait 1", "show");
		Assert.Contains("scene: mainmenu", output);
		Assert.DoesNotContain("moregames_button/button", output);
		Assert.DoesNotContain("dialog_moregames", output);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
