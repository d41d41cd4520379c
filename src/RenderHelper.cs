/*
 * Sets the window or fullscreen resolution on non-mobile platforms, keeping the aspect ratio
 * between 4:3 and 16:9. Fullscreen takes the largest listed resolution that fits the display and
 * passes the aspect test, and windowed mode scales that to 75% in each dimension.
 */
using System.Collections.Generic;
using UnityEngine;

public class RenderHelper
{
	static readonly Vector2Int MinAspectRatio = new Vector2Int(4, 3);
	static readonly Vector2Int MaxAspectRatio = new Vector2Int(16, 9);

	public RenderHelper()
	{
	}

	public static void refreshResolution(bool fullScreen)
	{
		if (!PlatformHelper.IsMobile())
		{
			Resolution resolution = fullScreen ? getFullScreenResolution() : getNotFullScreenResolution();

			// Checked again because the fallback native size may fail the test; in that case the
			// resolution is left unchanged.
			if (isGood(resolution))
			{
				Debug.Log(string.Format("SET RESOLUTION: resolution {0}x{1}  (fullscreen = {2})", resolution.width, resolution.height, fullScreen));
				Screen.SetResolution(resolution.width, resolution.height, fullScreen);
			}
			else
			{
				Debug.Log("SET RESOLUTION: Apropriate resolution not found");
			}
		}
	}

	private static Resolution getFullScreenResolution()
	{
		var max = new Resolution();
		max.width = Display.main.systemWidth;
		max.height = Display.main.systemHeight;

		List<Resolution> resList = new List<Resolution>();
		foreach (var resolution in Screen.resolutions)
		{
			if (resolution.width > max.width || resolution.height > max.height)
				continue;
			if (!isGood(resolution))
				continue;

			resList.Add(resolution);
		}

		// With no candidate, the display's native size is used even if it fails isGood.
		// Native size takes no refresh rate from the list.
		if (resList.Count == 0) return max;

		// Sorted by pixel count in ascending order, so the last entry is the largest.
		resList.Sort((a, b) =>
		{
			return (a.width * a.height).CompareTo(b.width * b.height);
		});

		return resList[resList.Count - 1];
	}

	private static Resolution getNotFullScreenResolution()
	{
		var resolution = getFullScreenResolution();

		// A failing resolution is returned unscaled, and refreshResolution then rejects it.
		if (!isGood(resolution))
			return resolution;

		// E.g. 1920x1080 becomes 1440x810, still 16:9.
		resolution.width = (int)(0.75f * resolution.width);
		resolution.height = (int)(0.75f * resolution.height);

		return resolution;
	}

	private static bool isGood(Resolution resolution)
	{
		// The bounds are about 1.333 and 1.778; e.g. 1920x1200 (1.6) passes, while 2560x1080
		// (about 2.37) fails.
		var minAspect = (float)MinAspectRatio.x / (float)MinAspectRatio.y;
		var maxAspect = (float)MaxAspectRatio.x / (float)MaxAspectRatio.y;

		var curAspect = (float)resolution.width / (float)resolution.height;

		return minAspect <= curAspect && curAspect <= maxAspect;
	}

}
