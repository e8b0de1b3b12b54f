/*
 * Applies the first touch's drag to a scroll position and tracks a selected flag. The flag is set
 * true when a touch begins, ends or is cancelled, and false on each frame the touch moves. In the
 * OSX or Windows editor, scrolling is skipped and GetSelected always returns true.
 */
using UnityEngine;

/// <summary>SCROLL</summary>
public class FingerScroll : MonoBehaviour
{	
	private static bool selected = false;
	/// <summary>CAN SCROLL</summary>
	public static void Scroll(Rect area, ref Vector2 scrollPos, float sensitivity, bool moveOnX, bool moveOnY)
	{
		if (!moveOnX && !moveOnY)
			Debug.LogError(scrollPos + " error. Please specify at least one direction (X / Y)");
		
		if (Application.platform != RuntimePlatform.OSXEditor && Application.platform != RuntimePlatform.WindowsEditor && Input.touchCount > 0 )
		{
			if ( Input.GetTouch(0).phase == TouchPhase.Began)
				selected = true;
			
			if (Input.GetTouch(0).phase == TouchPhase.Moved) 
			{
				selected = false;
				if (moveOnX)
					scrollPos.x += Input.GetTouch(0).deltaPosition.x * sensitivity;
				if (moveOnY)
					scrollPos.y += Input.GetTouch(0).deltaPosition.y * sensitivity;
			}

			if (Input.GetTouch(0).phase == TouchPhase.Canceled)
				selected = true;

			if (Input.GetTouch(0).phase == TouchPhase.Ended)
				selected = true;
		}
	}

	public static bool GetSelected()
	{
		if (Application.platform == RuntimePlatform.OSXEditor || Application.platform == RuntimePlatform.WindowsEditor)
			return true;
		return selected;
	}
}
