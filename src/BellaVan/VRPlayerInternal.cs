using System.Collections.Generic;
using SimpleJSON;

namespace BellaVan
{
	/// <summary>
	/// Fetches one content's rendering type and its video (or image) url for each quality.
	/// </summary>
	internal class VRPlayerInternal
	{
		public delegate void LoadedAction();
		public delegate void ErrorAction(int errorCode, string errorMessage);
		public event LoadedAction OnLoaded;
		public event ErrorAction OnError;

		internal RenderingType mediaRenderingType;

		private Dictionary<VideoQualityType, string> videoUrls = new Dictionary<VideoQualityType, string> ();

		internal void Load(int contentId) {
			HttpRequestController.RequestJSON (BillboardAdInternal.SERVICE_DOMAIN + "/api/v2/content/" + contentId, null, delegate (JSONNode json, string text) {
				mediaRenderingType = (RenderingType)json ["rendering_type"].AsInt;
				videoUrls.Clear ();
				foreach (JSONNode video in json ["videos"].AsArray ?? new JSONArray ()) {
					videoUrls [(VideoQualityType)video ["quality"].AsInt] = video ["url"];
				}
				if (OnLoaded != null) {
					OnLoaded ();
				}
			}, delegate (int errorCode, string errorMessage) {
				if (OnError != null) {
					OnError (errorCode, errorMessage);
				}
			});
		}

		internal string GetVideoUrlFromVideoQuality(VideoQualityType quality) {
			string url;
			return videoUrls.TryGetValue (quality, out url) ? url : null;
		}
	}
}
