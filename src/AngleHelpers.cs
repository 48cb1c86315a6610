/*
 * Gives the signed difference of two angles in degrees, wrapped into -180..180, and its magnitude.
 */
using UnityEngine;

class AngleHelpers
{
	public static float AngleDiff(float angle1, float angle2)
	{
		float difference = angle1 - angle2;
		while (difference < -180) difference += 360;
		while (difference > 180) difference -= 360;
		return difference;
	}

	public static float AngleDiffAbs(float angle1, float angle2)
	{
		return Mathf.Abs (AngleDiff (angle1, angle2));
	}
}
