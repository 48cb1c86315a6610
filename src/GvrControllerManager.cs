/*
 * Exposes Daydream controller input through a script set at runtime, reading its Orientation,
 * TouchDown, AppButtonDown and ClickButtonDown properties by reflection. This needs no
 * compile-time reference to the controller type. Each getter returns a neutral value (identity
 * rotation or false) when no script is set or the property is absent.
 */
using UnityEngine;

public class GvrControllerManager 
{
	// if Daydream is not being used, this variable will be null
	public static MonoBehaviour gvrControllerScript { get; set; }

	/// <summary>
	/// This is only stored here; nothing in this class reads it.
	/// </summary>
	public static Transform rayTransform { get; set; }

	public static bool IsGvrControllerExisted()
	{
		return gvrControllerScript != null;
	}

	public static Quaternion Orientation {
		get {
			if (!IsGvrControllerExisted())
				return Quaternion.identity;
		
			// The property is looked up by name on the script's runtime type and read with a null
			// target, which is how a static property is read.
			if (gvrControllerScript.GetType().GetProperty ("Orientation") != null) {
				return (Quaternion)gvrControllerScript.GetType().GetProperty ("Orientation").GetValue (null, null);
			}
		    
			return Quaternion.identity;
		}
	}

	public static bool TouchDown {
		get {
			if (!IsGvrControllerExisted())
				return false;
				
			if (gvrControllerScript.GetType().GetProperty ("TouchDown") != null) {
				return (bool)(gvrControllerScript.GetType().GetProperty ("TouchDown").GetValue (null, null));
			}
			
			return false;
		}
	}

	public static bool AppButtonDown {
		get {
			if (!IsGvrControllerExisted())
				return false;

			if (gvrControllerScript.GetType().GetProperty ("AppButtonDown") != null) {
				return (bool)(gvrControllerScript.GetType().GetProperty ("AppButtonDown").GetValue (null, null));
			}

			return false;
		}
	}

	public static bool ClickButtonDown {
		get {
			if (!IsGvrControllerExisted())
				return false;

			if (gvrControllerScript.GetType().GetProperty ("ClickButtonDown") != null) {
				return (bool)(gvrControllerScript.GetType().GetProperty ("ClickButtonDown").GetValue (null, null));
			}

			return false;
		}
	}
}
