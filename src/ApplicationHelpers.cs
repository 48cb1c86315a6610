/*
 * Reads the bundle identifier by reflection, using Application.identifier or else
 * bundleIdentifier, whichever exists; returns an empty string if neither exists.
 */
using System.Reflection;
using UnityEngine;

class ApplicationHelpers
{
	public static string GetBundleID()
	{
		if(typeof(Application).GetProperty("identifier") != null) {
			return typeof(Application).GetProperty("identifier").GetValue(null, null) as string;
		}
		else if(typeof(Application).GetProperty("bundleIdentifier") != null) {
			return typeof(Application).GetProperty("bundleIdentifier").GetValue(null, null) as string;
		}
		return "";
	}
}
