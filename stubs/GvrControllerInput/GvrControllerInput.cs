// Stand-in for Google VR's controller script: GvrControllerManager reads these static properties by reflection; the
// host (the example or a test) sets them to stand for the Daydream controller.
using UnityEngine;

public class GvrControllerInput : MonoBehaviour
{
	public static Quaternion Orientation { get; set; } = Quaternion.identity;
	public static bool TouchDown { get; set; }
	public static bool AppButtonDown { get; set; }
	public static bool ClickButtonDown { get; set; }
}
