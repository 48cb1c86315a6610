/*
 * Coroutine that waits for a WWW download, passes its texture to an optional callback, then
 * disposes the request.
 */
using UnityEngine;
using System.Collections;

public class ImageLoader {

	public delegate void LoadedAction(Texture texture);

	public static IEnumerator LoadTexture(string url, LoadedAction callback) {
		WWW www = new WWW(url);
		yield return www;

		if(callback != null)
			callback (www.texture);
		www.Dispose ();
	}
}
