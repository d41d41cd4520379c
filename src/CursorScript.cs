/*
 * Draws a cursor image that follows the mouse and hides the system cursor; checkCursorVisible
 * switches between the two from the profile's "customcursor" flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class CursorScript : MonoBehaviour
{
	private Image Cursor;

	void Start()
	{
		Cursor = transform.Find("cursor").GetComponent<Image>();

		var canvas = GetComponent<Canvas>();
		canvas.sortingOrder = 1;

		// Kept across scene loads, so checkCursorVisible can find "CanvasTop" in any scene.
		DontDestroyOnLoad(gameObject);

		Cursor.enabled = false;
		UnityEngine.Cursor.visible = false;
	}

	void Update()
	{
		Cursor.transform.position = Input.mousePosition;
	}

	internal void showCursor(bool visible)
	{
		Cursor.enabled = visible;
	}

	public static void checkCursorVisible(GameScript gameScript)
	{
		var cursorObject = GameObject.Find("CanvasTop");
		if (cursorObject != null)
		{
			bool customCursor = gameScript.ProfileMgr.getBool("customcursor");
			cursorObject.GetComponent<CursorScript>().showCursor(customCursor);

			UnityEngine.Cursor.visible = !customCursor;
		}
		else
			UnityEngine.Cursor.visible = true;
	}

}
