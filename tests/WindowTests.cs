using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests that build objects in this process and step the engine share its static state, so they
/// run one at a time, apart from the tests that run in parallel.
/// </summary>
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

[Collection("Engine")]
public class WindowTests
{
	[Fact]
	public void AWindowAppearsHidesUnderAnOverlapAndOnHideClosesItForGood()
	{
		var canvas = new GameObject("Canvas");
		var fader = newFader();
		var window = new InstructionsWindow { TextData = "Pairs of equal tiles." };
		var flags = new List<bool>();
		window.show();
		window.OnHide += flags.Add;
		step(1f);
		GameObject panel = window.CurrentPanel;
		Assert.Same(canvas.transform, panel.transform.parent);
		Assert.Equal("Pairs of equal tiles.", panel.transform.Find("comment").GetComponent<Text>().text);
		Assert.Equal(1f, panel.GetComponent<Image>().color.a);
		Assert.Equal(UIWindow.GlobalScale, panel.transform.localScale.x);

		// Hidden under an overlap, it stays, inactive, and comes back.
		window.applyAppear(false, false);
		step(1f);
		Assert.True(panel != null && !panel.activeSelf);
		window.applyAppear(true, false);
		step(1f);
		Assert.True(panel.activeSelf);
		Assert.Empty(flags);

		// Its close button hides it: OnHide hears false and the panel goes.
		panel.transform.Find("close_button").GetComponent<Button>().onClick.Invoke();
		Assert.Equal(new[] { false }, flags);
		step(1f);
		Assert.True(panel == null);

		var other = new InstructionsWindow();
		other.show();
		other.OnHide += flags.Add;
		other.hide(true);
		Assert.Equal(new[] { false, true }, flags);
		step(1f);
		Assert.True(other.CurrentPanel == null);
		UnityEngine.Object.Destroy(canvas);
		UnityEngine.Object.Destroy(fader);
		step(0.1f);
	}

	[Fact]
	public void TheProcessorKeepsOneAnimationPerObjectAndTypeDropsFinishedOnesAndPauses()
	{
		var processor = new proc.Processor();
		var a = new GameObject("a");
		var b = new GameObject("b");
		var fadeIn = new proc.AppearLerp(a, true, false);
		var fadeOut = new proc.AppearLerp(a, false, false);
		var move = new proc.PointLerp(a, Vector2.zero, Vector2.one, 1f, true);
		var other = new proc.AppearLerp(b, true, false);
		processor.add(fadeIn);
		processor.add(move);
		processor.add(other);
		processor.add(fadeOut);
		// The fade-out replaces the fade-in of the same object; the move and b's fade stay.
		Assert.Equal(new proc.Processable[] { move, other, fadeOut }, processor.Processables);
		Assert.Same(move, processor.getProcessable(a));

		processor.Paused = true;
		processor.update(0.5f);
		Assert.Equal(0f, move.Progress);
		processor.Paused = false;

		// Instant ends one at once and drops it; a fade-out not allowed to destroy deactivates.
		processor.instant(fadeOut);
		Assert.True(fadeOut.Finished);
		Assert.False(a.activeSelf);
		Assert.Equal(new proc.Processable[] { move, other }, processor.Processables);
		// So does a fade-out that destroys, and a move shows the sprite that fades in with it in full.
		var c = new GameObject("c");
		var vanish = new proc.AppearLerp(c, false, true);
		var glide = new proc.PointLerp(c, Vector2.zero, Vector2.one, 1f, true) { AppearAlpha = c.AddComponent<SpriteRenderer>() };
		processor.add(vanish);
		processor.add(glide);
		processor.instant(glide);
		Assert.Equal(1f, c.GetComponent<SpriteRenderer>().color.a);
		processor.instant(vanish);
		Assert.Equal(new proc.Processable[] { move, other }, processor.Processables);

		// Finished ones are dropped as they end: a fade takes five updates.
		for (int i = 0; i < 4; i++) processor.update(0.1f);
		Assert.Equal(new proc.Processable[] { move, other }, processor.Processables);
		processor.update(0.1f);
		Assert.Equal(new proc.Processable[] { move }, processor.Processables);
		Assert.True(processor.isFinished(b));
		Assert.False(processor.isFinished(a));
		processor.update(0.5f);
		Assert.False(processor.Busy);
		Assert.Equal(new Vector3(1, 1, 0), a.transform.position);
	}

	[Fact]
	public void TheFaderShowsPassesAClickToItsHandlerAndHides()
	{
		var fader = newFader();
		var script = fader.GetComponent<UIFaderScript>();
		var image = fader.GetComponent<Image>();
		var button = fader.GetComponent<Button>();
		int clicks = 0;
		Assert.Equal(UIFaderScript.FaderState.Hidden, script.State);
		Assert.False(image.enabled);

		// A menu's dimming: from none to half opacity in a quarter of a second.
		script.startShowing(() => clicks++, 0f, 0.5f, 4f);
		Assert.Equal(UIFaderScript.FaderState.Showing, script.State);
		step(0.1f);
		Assert.True(image.enabled && image.color.a > 0f && image.color.a < 0.5f);
		step(0.2f);
		Assert.Equal(UIFaderScript.FaderState.Shown, script.State);
		Assert.Equal(0.5f, image.color.a);
		Assert.Equal(0.5f, script.Alpha * script.MaxAlpha);
		button.onClick.Invoke();
		Assert.Equal(1, clicks);

		// Hiding starts from the opacity seen; a click no longer reaches the handler.
		script.startHiding();
		Assert.Equal(UIFaderScript.FaderState.Hiding, script.State);
		// Alpha is then the opacity seen, which the main menu's fade to black starts from.
		Assert.Equal(0.5f, script.Alpha);
		Assert.Equal(0.5f, script.Alpha * script.MaxAlpha);
		button.onClick.Invoke();
		Assert.Equal(1, clicks);
		step(1f);
		Assert.Equal(UIFaderScript.FaderState.Hidden, script.State);
		Assert.False(image.enabled);

		// A scene uncovers from black at its own speed.
		script.startHiding(1f, 0.5f);
		step(1f);
		Assert.Equal(UIFaderScript.FaderState.Hiding, script.State);
		step(1.1f);
		Assert.Equal(UIFaderScript.FaderState.Hidden, script.State);
		UnityEngine.Object.Destroy(fader);
		step(0.1f);
	}

	private static GameObject newFader()
	{
		return UnityEngine.Object.Instantiate((GameObject)Resources.Load("prefabs/ui/ui_fader_pref", typeof(GameObject)));
	}

	private static void step(float seconds)
	{
		for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) Engine.step();
	}
}
