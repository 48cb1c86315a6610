// Stand-in for the local notification plug-in (a device service): it records each notification where the host can
// read it and writes one line to standard output.
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalNotification
{
	public class Notification
	{
		public int id;
		public long delay;
		public string title, message, url;
		public Color32 color;
	}

	public static readonly List<Notification> Sent = new List<Notification>();

	public static void SendNotification(int id, long delay, string title, string message, Color32 color, string url)
	{
		Sent.Add(new Notification { id = id, delay = delay, title = title, message = message, color = color, url = url });
		Console.WriteLine("notification " + id + ": " + title + " - " + message + " -> " + url);
	}
}
