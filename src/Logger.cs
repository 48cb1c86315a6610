/*
 * Keeps a static list of enabled tags; IsLogTagEnabled reports whether a tag is in it.
 */
using System.Collections.Generic;
using UnityEngine;

class Logger
{
	static List<string> EnabledTags = new List<string>{ };

	public static void DebugLog(string tag, object message)
	{
	}

	public static bool IsLogTagEnabled(string tag)
	{
		return EnabledTags.Contains(tag);
	}
};
