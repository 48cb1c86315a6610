/*
 * Converts a RectTransform to a screen rect with a top-left origin by flipping y and offsetting by
 * the pivot.
 */
using UnityEngine;

class ScreenUtils
{

	public static Rect RectTransformToScreenSpace(RectTransform transform)
	{
		Vector2 newSize = Vector2.Scale(transform.rect.size, transform.lossyScale);
		var rect = new Rect(transform.position.x, Screen.height - transform.position.y, newSize.x, newSize.y);
		rect.x -= (transform.pivot.x * newSize.x);
		rect.y -= ((1.0f - transform.pivot.y) * newSize.y);
		return rect;
	}

}
