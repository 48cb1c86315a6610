/*
 * Reads the loaded XR device name by reflection on XRSettings, giving an empty string or false
 * when that property does not exist, and compares it with device names case-insensitively.
 */
using UnityEngine;

class VRUtils {
	public static string loadedDeviceName() {
		if (typeof(UnityEngine.XR.XRSettings).GetProperty ("loadedDeviceName") != null) {
			return typeof(UnityEngine.XR.XRSettings).GetProperty ("loadedDeviceName").GetValue (null, null) as string;
		} else {
			return "";
		}
	}

	public static bool isDaydream() {
		if (typeof(UnityEngine.XR.XRSettings).GetProperty ("loadedDeviceName") != null) {
			string val = typeof(UnityEngine.XR.XRSettings).GetProperty ("loadedDeviceName").GetValue (null, null) as string;

			// ToLower makes the match case-insensitive, so "Daydream" also matches.
			return val.ToLower () == "daydream";
		} else {
			return false;
		}
	}

	public static bool isCardboard() {
		if (typeof(UnityEngine.XR.XRSettings).GetProperty ("loadedDeviceName") != null) {
			string val = typeof(UnityEngine.XR.XRSettings).GetProperty ("loadedDeviceName").GetValue (null, null) as string;

			return val.ToLower () == "cardboard";
		} else {
			return false;
		}
	}

	public static bool isOculus() {
		if (typeof(UnityEngine.XR.XRSettings).GetProperty ("loadedDeviceName") != null) {
			string val = typeof(UnityEngine.XR.XRSettings).GetProperty ("loadedDeviceName").GetValue (null, null) as string;

			return val.ToLower () == "oculus";
		} else {
			return false;
		}
	}

	public static bool isNativeVR() {
		// Any non-empty device name counts as native VR; the empty fallback does not.
		return loadedDeviceName () != "";
	}
}
