/*
 * Plays a saved i-spy pairs round on a handheld run: a two-finger pan moves the camera against the
 * fingers, two taps match a pair, and a drag moves an object without sound or selection to a
 * clamped place that is saved; on the map, a tapped star's hint lasts only while touched.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class HandheldTests
{
	[Fact]
	public void TouchesTapAndDragObjectsTwoFingersPanTheBoardAndATapOnAStarShowsItsHint()
	{
		using var run = new PlayerRun { Handheld = true };
		IspyTests.prepare(run, "pairs_normal", "apple1", "apple2", "ball1", "ball2");
		string output = run.Play(IspyTests.Resume.Concat(new[] { "pan 100 0", "show", "tap apple1", "tap apple2", "wait 2",
			"drag ball1 100 100", "show", "click menu_button", "wait 1", "click mainmenu_button", "wait 2",
			"click newgame_button", "wait 2", "tap stella0", "show", "wait 1", "show" }).ToArray());
		// shows[1] is Resume's show and shows[2] follows the pan; shows[4] and shows[5] are the
		// map just after the star tap and a second later.
		string[] shows = output.Split("scene: ");
		Assert.Contains("camera (0.0, 0.0)", shows[1]);
		// Fingers moving right pull the board along: the camera goes left.
		Match camera = Regex.Match(shows[2], @"camera \((\S+), (\S+)\)");
		Assert.True(float.Parse(camera.Groups[1].Value, CultureInfo.InvariantCulture) < -0.5f, camera.Value);
		Assert.Equal("0.0", camera.Groups[2].Value);
		Assert.Contains("play hogdouble", MahjongTests.part(output, "tap apple1", "wait 2"));
		string dragged = MahjongTests.part(output, "drag ball1", "click menu_button");
		Assert.DoesNotContain("play hog", dragged);
		Assert.Contains("object ball1 ball1 RGBA(0.800, 0.800, 0.800, 1.000)", dragged);
		// ball1, third in its row, starts at -1, -2, and the drag clamps it to 6.6, 3.6.
		Assert.Contains("<obj name=\"ball1\" px=\"6.6\" py=\"3.6\"", File.ReadAllText(Path.Combine(run.DataPath, "p1")));
		// On the map a star's hint shows while the finger is on it and fades when it lifts.
		Assert.StartsWith("map", shows[4]);
		Assert.Contains("achievement_hint/title: Brave", shows[4]);
		Assert.DoesNotContain("achievement_hint", shows[5]);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
