/*
 * Treats any non-null string containing "://" as a URL.
 */
using UnityEngine;

class URLUtils {
	public static bool IsURL(string url) {
		if (url == null) {
			return false;
		}
		return url.Contains ("://");
	}
}
