/*
 * Checks the intro's narration in two ways: a full run from a new profile through the intro into
 * the first mahjong round, where a tap cuts the first line short, and a SimpleCommentScript
 * stepped frame by frame through fade-in, shown time, fade-out, skip and forceShow.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class IntroTests
{
	[Fact]
	public void NewGamePlaysTheIntroIntoTheFirstRoundAndATapCutsALineShort()
	{
		using var run = new PlayerRun();
		string output = run.Play("wait 2", "type InputField Ann", "click ok_button", "click newgame_button", "wait 1",
			"click easy_button", "wait 3", "show", "tap camera", "wait 1.2", "show", "wait 100", "show");
		string beforeTap = output.Substring(0, output.IndexOf("> tap camera"));
		// From the tap up to the wait 100 command, so it takes in the show 1.2 seconds after the
		// tap but not the last show.
		string afterTap = output.Substring(output.IndexOf("> tap camera"), output.IndexOf("> wait 100") - output.IndexOf("> tap camera"));
		Assert.Contains("scene: intro", beforeTap);
		Assert.Contains("simple_comment_pref(Clone): Long ago, a family lived in the old house on the hill.", beforeTap);
		// Without the tap the first line would stay five seconds more.
		Assert.Contains("simple_comment_pref(Clone): One night Death came to the door.", afterTap);
		Assert.DoesNotContain("Long ago", afterTap);
		Assert.Contains("scene: mahjong", output.Substring(output.IndexOf("> wait 100")));
		Assert.DoesNotContain("EXCEPTION", output);
	}

	[Fact]
	public void ACommentFadesInStaysFadesOutAndATapStartsItsFadeOut()
	{
		var text = new GameObject("comment").AddComponent<Text>();
		var comment = text.gameObject.AddComponent<SimpleCommentScript>();
		comment.ShownDuration = 2f;
		comment.setText("a line");
		step(0.5f);
		Assert.True(text.enabled && text.color.a > 0f && text.color.a < 1f);
		Assert.False(comment.HiddenOrHiding);
		// With ShownDuration 2 the line is fully shown at 2.5 seconds, fading at 3.5, and hidden
		// with its Text disabled at 4.5.
		step(2f);
		Assert.Equal(1f, text.color.a);
		Assert.False(comment.HiddenOrHiding);
		step(1f);
		Assert.True(comment.HiddenOrHiding && !comment.Hidden);
		step(1f);
		Assert.True(comment.Hidden);
		Assert.False(text.enabled);

		// A tap while hidden shows nothing; a tap while shown starts the fade-out at once.
		comment.trySkip();
		step(0.1f);
		Assert.True(comment.Hidden);
		comment.setText("the next line");
		step(1.5f);
		comment.trySkip();
		Assert.True(comment.HiddenOrHiding && !comment.Hidden);
		step(1.1f);
		Assert.True(comment.Hidden);

		// forceShow brings a comment back for its full time.
		comment.forceShow();
		step(2.5f);
		Assert.False(comment.HiddenOrHiding);
		Assert.Equal("the next line", text.text);
	}

	private static void step(float seconds)
	{
		// Rounds the frame count, so at a deltaTime of 0.02, say, 0.5 seconds is 25 steps even if
		// the division lands at 24.999.
		for (int i = 0; i < Math.Round(seconds / Time.deltaTime); i++) Engine.step();
	}
}
