using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Xunit;

public class IspyTests
{
	/// <summary>
	/// A profile Ann whose save, in the form GameScript.saveGame writes, stands in an i-spy round of
	/// level 02 in the given mode, with the given objects in that order, two units apart in rows of six.
	/// </summary>
	internal static void prepare(PlayerRun run, string mode, params string[] objects)
	{
		File.WriteAllText(Path.Combine(run.DataPath, "data"), "<data language=\"\" counter=\"1\" current=\"p1\"><profile name=\"Ann\" filename=\"p1\">"
			+ "<param name=\"maxlevel\" value=\"1\"/><param name=\"mapshown\" value=\"1\"/></profile></data>");
		File.WriteAllText(Path.Combine(run.DataPath, "p1"), $"<game state=\"ispy\"><level currentlayout=\"0\" background=\"02\"><layout ispy=\"attic\" ispymode=\"{mode}\"/></level>"
			+ $"<ispydata mode=\"{mode}\">" + string.Concat(objects.Select((name, i) => $"<obj name=\"{name}\" px=\"{i % 6 * 2 - 5}\" py=\"{i / 6 * 2 - 2}\" rot=\"0\"/>"))
			+ "</ispydata></game>");
	}

	/// <summary>The commands that continue the saved game into its round and close the round's instructions.</summary>
	internal static readonly string[] Resume = { "wait 2", "click newgame_button", "wait 2", "click play_button", "wait 4", "show", "click close_button" };

	private static int count(string text, string pattern) => Regex.Matches(text, pattern, RegexOptions.Multiline).Count;

	[Fact]
	public void ASingleRoundIsWonByClickingTheObjectsWhosePicturesItsSlotsShowAndAHintPointsOneOut()
	{
		using var run = new PlayerRun();
		string[] names = { "acorn1", "anchor2", "apple1", "axe1", "ball2", "banana1", "barrel1", "battery2", "bell1", "bird1", "bomb2", "book1", "boot1" };
		// The user taps the objects whose pictures the slots show; the seeded game replays alike, so
		// each run goes on from the last one's final show.
		var commands = Resume.Concat(new[] { "tap acorn1", "wait 2", "show", "wait 30", "click hint_button", "wait 4" }).ToList();
		string output = "";
		for (int i = 0; i < 5; i++)
		{
			prepare(run, "single_normal", names);
			output = run.Play(commands.Append("show").ToArray());
			var pictures = Regex.Matches(output.Substring(output.LastIndexOf("> show")), @"^  image \S+/slot\d/spot/\S+: (\w+)$", RegexOptions.Multiline);
			if (pictures.Count == 0) break;
			commands.AddRange(pictures.Select(p => "tap " + p.Groups[1].Value).Append("wait 8"));
		}
		Assert.Contains("dialog_instructions_pref(Clone)/comment: Find the objects shown in the slots below", output);
		// The first object is not among the last twelve that the six slots are filled from: a click leaves it.
		string first = MahjongTests.part(output, "tap acorn1", "wait 30");
		Assert.Equal(6, count(first, "^  image .*/slot"));
		Assert.DoesNotContain("play hogdouble", first);
		Assert.Contains("object acorn1 acorn1", first);
		Assert.Contains("play hoghint", MahjongTests.part(output, "click hint_button", "wait 4"));
		// Each object shown goes when clicked, and the emptied slots take the rest, the first too.
		Assert.Equal(names.Length, count(output, "^play hogdouble"));
		Assert.Equal(names.Length, count(output, "^> tap ") - 1);
		string end = output.Substring(output.LastIndexOf("> show"));
		Assert.Contains("play mahjongfinish", output);
		Assert.DoesNotContain("object ", end);
		Assert.Contains("dialog_levelcomplete_pref(Clone)/comment: Level complete!", end);
		Assert.DoesNotContain("EXCEPTION", output);
	}
	[Fact]
	public void PairsNormalMatchesTheTwoLooksOfAnObjectClickedOneAfterTheOther()
	{
		using var run = new PlayerRun();
		prepare(run, "pairs_normal", "apple1", "apple2", "ball1", "ball2", "cup1", "cup2");
		string output = run.Play(Resume.Concat(new[] { "wait 30", "click hint_button", "wait 1", "tap apple1", "tap ball2", "show", "tap ball1", "wait 2", "show",
			"tap apple1", "tap apple2", "tap cup2", "tap cup1", "wait 8", "show" }).ToArray());
		Assert.Contains("dialog_instructions_pref(Clone)/comment: Find pairs of objects that belong together", output);
		// A hint after its wait pulses a pair with its sound.
		Assert.Contains("play hoghint", MahjongTests.part(output, "click hint_button", "wait 1"));
		// Two objects of different kinds do not match: the second is selected instead of the first.
		string wrong = MahjongTests.part(output, "tap apple1", "tap ball1");
		Assert.DoesNotContain("play hogdouble", wrong);
		Assert.Contains("object apple1 apple1 RGBA(0.800, 0.800, 0.800, 1.000)", wrong);
		Assert.Contains("object ball2 ball2 RGBA(1.000, 1.000, 1.000, 1.000)", wrong);
		string pair = MahjongTests.part(output, "tap ball1", "tap apple1");
		Assert.Contains("play hogdouble", pair);
		Assert.DoesNotContain("object ball", pair);
		Assert.Equal(3, count(output, "^play hogdouble"));
		Assert.Contains("dialog_levelcomplete_pref(Clone)/comment: Level complete!", MahjongTests.part(output, "wait 8"));
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void PairsIdenticalMatchesTwoCopiesOfOneLookAndResumesARoundWhereHalfOfThemAreFound()
	{
		using var run = new PlayerRun();
		// As saved after apple1 and its copy apple1- were found: the apple2 copies have lost their entries' first sides.
		prepare(run, "pairs_identical", "ball1", "ball2", "ball1-", "ball2-", "apple2", "apple2-");
		string output = run.Play(Resume.Concat(new[] { "tap ball1", "tap ball2", "tap ball2-", "wait 2", "show",
			"tap ball1", "tap ball1-", "tap apple2", "tap apple2-", "wait 8", "show" }).ToArray());
		Assert.Contains("dialog_instructions_pref(Clone)/comment: Find pairs of identical objects", output);
		Assert.DoesNotContain("play hogdouble", MahjongTests.part(output, "tap ball1", "tap ball2-"));
		string pair = MahjongTests.part(output, "tap ball2-", "tap ball1");
		Assert.Contains("play hogdouble", pair);
		Assert.DoesNotContain("object ball2", pair);
		Assert.Contains("object ball1 ", pair);
		Assert.Equal(3, count(output, "^play hogdouble"));
		Assert.Contains("dialog_levelcomplete_pref(Clone)/comment: Level complete!", MahjongTests.part(output, "wait 8"));
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void ADraggedObjectMovesWithinTheFieldUnselectedAndItsPlaceIsSaved()
	{
		using var run = new PlayerRun();
		prepare(run, "pairs_normal", "apple1", "apple2", "ball1", "ball2");
		string saved = Path.Combine(run.DataPath, "p1");
		File.WriteAllText(saved, File.ReadAllText(saved).Replace("py=\"-2\" rot=\"0\"", "py=\"-2\" rot=\"30\""));
		string output = run.Play(Resume.Concat(new[] { "drag apple1 100 100", "drag ball2 -100 -100", "show",
			"click menu_button", "wait 1", "click mainmenu_button", "wait 2" }).ToArray());
		string dragged = MahjongTests.part(output, "drag apple1", "click menu_button");
		Assert.DoesNotContain("play hog", dragged);
		Assert.Contains("object apple1 apple1 RGBA(0.800, 0.800, 0.800, 1.000)", dragged);
		// The field is the picture inset by 0.4: 14 by 8 units less 0.8.
		string save = File.ReadAllText(Path.Combine(run.DataPath, "p1"));
		Assert.Contains("<obj name=\"apple1\" px=\"6.6\" py=\"3.6\"", save);
		// An object keeps the turn it was saved with.
		Assert.Contains("<obj name=\"apple2\" px=\"-3\" py=\"-2\" rot=\"30\"", save);
		Assert.Contains("<obj name=\"ball2\" px=\"-6.6\" py=\"-3.6\"", save);
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void SavedObjectsLoadTheSameInACultureThatWritesADecimalComma()
	{
		var document = new XmlDocument();
		document.LoadXml("<ispydata mode=\"pairs_normal\"><obj name=\"apple1\" px=\"6.6\" py=\"-3.5\" rot=\"12.5\"/></ispydata>");
		var data = new IspyData();
		CultureInfo culture = CultureInfo.CurrentCulture;
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try { Assert.True(data.loadFromXml(document.DocumentElement)); }
		finally { CultureInfo.CurrentCulture = culture; }
		Assert.Equal((6.6f, -3.5f, 12.5f), (data.Objects[0].Position.x, data.Objects[0].Position.y, data.Objects[0].Rotation));
	}

	[Fact]
	public void ANewRoundLaysOutItsObjectsShowsItsInstructionsOnHelpAndSkipEndsIt()
	{
		using var run = new PlayerRun();
		// A level's round whose mahjong part has no tiles: the i-spy round begins at once.
		StoryTests.prepare(run, 2, "mahjong", "background=\"03\"", "<layout ispy=\"library\" ispymode=\"single_silhouette\"/>");
		string output = run.Play("wait 2", "click newgame_button", "wait 2", "click play_button", "wait 4", "show", "click close_button",
			"wait 1", "click shuffle_button", "wait 1", "show", "click close_button", "click skip_button", "wait 120", "click skip_button", "wait 2", "show", "wait 4", "show");
		string[] shows = output.Split("scene: ");
		Assert.Equal(50, count(shows[1], "^  object "));
		Assert.Contains("dialog_instructions_pref(Clone)/comment: Find the objects whose outlines are shown", shows[1]);
		Assert.Contains("dialog_instructions_pref(Clone)/comment: Find the objects whose outlines are shown", shows[2]);
		// Skip waits out its time, then every object flies away and the round ends.
		Assert.Contains("cannot click skip_button", MahjongTests.part(output, "click skip_button", "wait 120"));
		Assert.Contains("play mahjongfinish", MahjongTests.part(output, "wait 120"));
		Assert.DoesNotContain("object ", shows[4]);
		Assert.Contains("dialog_levelcomplete_pref(Clone)/comment: Level complete!", shows[4]);
		Assert.DoesNotContain("EXCEPTION", output);
	}
}
