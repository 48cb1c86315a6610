using System;
using System.Collections;
using UnityEngine;
using SimpleJSON;

namespace BellaVan
{
	/// <summary>
	/// Runs one WWW request as a coroutine: a GET when post is null, else a POST of the form; onError gets the request
	/// when www.error is set, onSuccess otherwise.
	/// </summary>
	internal class HttpRequestController
	{
		internal IEnumerator HandleWWWRequest(string url, WWWForm post, Action<WWW> onSuccess, Action<WWW> onError) {
			WWW www = (post == null) ? new WWW (url) : new WWW (url, post);
			yield return www;
			if (!String.IsNullOrEmpty (www.error)) {
				onError (www);
			} else {
				onSuccess (www);
			}
		}

		/// <summary>
		/// Runs HandleWWWRequest on a temporary object, which is destroyed before either callback runs.
		/// </summary>
		internal static void Request(string url, WWWForm post, Action<WWW> onSuccess, Action<WWW> onError) {
			EmptyScript tempScript = new GameObject ().AddComponent<EmptyScript> ();
			tempScript.StartCoroutine (new HttpRequestController ().HandleWWWRequest (url, post, delegate (WWW www) {
				UnityEngine.Object.Destroy (tempScript.gameObject);
				onSuccess (www);
			}, delegate (WWW www) {
				UnityEngine.Object.Destroy (tempScript.gameObject);
				onError (www);
			}));
		}

		/// <summary>
		/// Requests a service answer. An answer whose "success" is not true gives its error code and message; a
		/// transport failure gives code 0 and the WWW error.
		/// </summary>
		internal static void RequestJSON(string url, WWWForm post, Action<JSONNode, string> onSuccess, Action<int, string> onError) {
			Request (url, post, delegate (WWW www) {
				JSONNode json;
				try {
					json = JSON.Parse (www.text);
				} catch (FormatException e) {
					onError (0, e.Message);
					return;
				}
				if (json ["success"].AsBool) {
					onSuccess (json, www.text);
				} else {
					onError (json ["error"] ["code"].AsInt, json ["error"] ["message"]);
				}
			}, delegate (WWW www) {
				onError (0, www.error);
			});
		}
	}
}
