using System;
using UnityEngine;
using SimpleJSON;

namespace BellaVan
{
	/// <summary>
	/// Fetches the ad of an ad space, with its VAST document first where the ad names one, and sends its impression.
	/// </summary>
	internal class VRAdInternal
	{
		public delegate void LoadedAction();
		public delegate void ErrorAction(int errorCode, string errorMessage);
		public event LoadedAction OnLoaded;
		public event ErrorAction OnError;

		internal AdContent adContent;
		internal VastController vastController = new VastController ();
		internal bool isAlreadyRequestTrackImpression = false;

		private int adSpaceId;

		internal void Load(int adSpaceId) {
			this.adSpaceId = adSpaceId;
			string url = BillboardAdInternal.SERVICE_DOMAIN + "/api/v2/vr_ad/" + adSpaceId + "?ifa=" + Uri.EscapeDataString (DeviceUtils.GetIFA ())
				+ "&bundle_id=" + Uri.EscapeDataString (ApplicationHelpers.GetBundleID ()) + "&sdk_version=" + SDK.SDK_VERSION;
			HttpRequestController.RequestJSON (url, null, delegate (JSONNode json, string text) {
				adContent = new AdContent (text);
				bool vast = adContent.type == AdImpressionType.BellavanAdNetwork || adContent.type == AdImpressionType.Passback;
				if (vast && adContent.media.contentId == 0 && URLUtils.IsURL (adContent.media.url)) {
					vastController.Load (adContent.media.url, RaiseLoaded);
				} else {
					RaiseLoaded ();
				}
			}, delegate (int errorCode, string errorMessage) {
				if (OnError != null) {
					OnError (errorCode, errorMessage);
				}
			});
		}

		private void RaiseLoaded() {
			if (OnLoaded != null) {
				OnLoaded ();
			}
		}

		internal void requestTrackImpression(string type, string source) {
			isAlreadyRequestTrackImpression = true;
			WWWForm post = new WWWForm ();
			post.AddField ("ad_space_id", adSpaceId);
			post.AddField ("type", type);
			post.AddField ("source", source);
			post.AddField ("ifa", DeviceUtils.GetIFA ());
			post.AddField ("bundle_id", ApplicationHelpers.GetBundleID ());
			post.AddField ("sdk_version", SDK.SDK_VERSION);
			HttpRequestController.RequestJSON (BillboardAdInternal.STAT_COLLECTING_DOMAIN + "/vr_ad/im", post, delegate (JSONNode json, string text) {
			}, delegate (int errorCode, string errorMessage) {
			});
		}
	}
}
