/*
 * Smoothstep easing: clamps t to 0..1, then returns 3t² − 2t³.
 */
using UnityEngine;

class AnimationUtils
{
	public static float EaseInEaseOut(float t) {
		t = Mathf.Clamp(t, 0.0f, 1.0f);
		return t * t * (3.0f - 2.0f * t);
	}
}
