/*
 * Loads the game's data in this process, without starting the player, and checks that its parts
 * fit together. It belongs to the Engine collection, so it never runs alongside the other tests
 * that touch the engine's static state. The first test walks every level GamePlay lists and checks
 * each layout's resources and dialogs. The second gathers every localization key that code and
 * dialogs ask for and checks that each language supplies it.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class ResourceTests
{
	[Fact]
	public void EveryLevelLoadsAndNamesOnlyDialogsAndResourcesThatExist()
	{
		var gamePlay = new GamePlay();
		gamePlay.load();
		var dialogMgr = new DialogMgr();
		dialogMgr.load();
		Assert.NotEmpty(gamePlay.Levels);
		foreach (string name in gamePlay.Levels)
		{
			var level = new Level();
			level.loadFromFile(name);
			Assert.NotNull(Resources.Load("gfx/back/" + level.BackGround, typeof(Sprite)));
			// An empty cut scene name means the level has none; any other name needs a matching
			// scene file.
			Assert.True(level.CutScene == "" || File.Exists(Path.Combine(PlayerRun.Root, "stubs/Player/scenes", level.CutScene + ".txt")), name + ": " + level.CutScene);
			Assert.NotEmpty(level.Layouts);
			foreach (Layout layout in level.Layouts)
			{
				Assert.NotEmpty(layout.Tiles);
				Assert.True(layout.Ispy == "" || Resources.Load("gfx/ispy/" + layout.Ispy, typeof(Sprite)) != null, name + ": " + layout.Ispy);
				// Empty dialog names are skipped; each named one must exist and have its character
				// picture and sound.
				foreach (string dialogName in new[] { layout.DialogBefore, layout.DialogAfter }.Where(d => d != ""))
				{
					Assert.True(dialogMgr.Dialogs.ContainsKey(dialogName), name + ": " + dialogName);
					DialogMgr.Dialog dialog = dialogMgr.Dialogs[dialogName];
					Assert.NotNull(Resources.Load("gfx/character/" + dialog.Character, typeof(Sprite)));
					Assert.NotNull(Resources.Load("sfx/" + dialog.Sound, typeof(AudioClip)));
				}
			}
		}
	}

	[Fact]
	public void EachLanguageHasEveryKeyThatScriptsAndDialogsAskFor()
	{
		// The keys asked for: literals in src/ (in getString calls, and dotted ones handed on or chosen in a condition),
		// the keys built at run time and the dialogs' speeches.
		string source = string.Join("\n", Directory.GetFiles(Path.Combine(PlayerRun.Root, "src"), "*.cs", SearchOption.AllDirectories).Select(File.ReadAllText));
		// Only one of the two groups matches, and the other is empty. getString("menu") gives
		// "menu" + "", and a bare "level.title" literal gives "" + "level.title".
		var keys = Regex.Matches(source, @"getString\(""([^""]+)""\)|""([a-z0-9_]+(?:\.[a-z0-9_]+)+)""").Select(m => m.Groups[1].Value + m.Groups[2].Value).ToHashSet();
		// Keys built at run time from each ispy mode name are added too.
		foreach (Layout.IspyMode mode in Enum.GetValues<Layout.IspyMode>()) keys.Add("instructions." + Layout.mode2str(mode));
		// Each achievement index i adds two keys, for example ach0.title and ach0.descr.
		for (int i = 0; i < new AchievementMgr().Achievements.Length; i++) keys.UnionWith(new[] { "ach" + i + ".title", "ach" + i + ".descr" });
		var dialogMgr = new DialogMgr();
		dialogMgr.load();
		foreach (DialogMgr.Dialog dialog in dialogMgr.Dialogs.Values) keys.UnionWith(dialog.Speeches);

		var buildSettings = new BuildSettings();
		buildSettings.load();
		var localization = new Localization();
		localization.load(buildSettings);
		// With more than one language, selecting each one really switches the lookup.
		Assert.True(buildSettings.Languages.Length > 1);
		foreach (string language in buildSettings.Languages)
		{
			localization.selectLanguage(language);
			Assert.Equal(language, localization.CurrentLanguage);
			// A missing key gives the key itself.
			Assert.Empty(keys.Where(key => localization.getString(key) == key).Select(key => language + ": " + key));
		}
	}
}
