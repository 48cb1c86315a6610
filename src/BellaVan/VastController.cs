using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace BellaVan
{
	/// <summary>
	/// Reads a VAST 2.0 or 3.0 document: the first MP4 media file, and the tracking urls of each event, which the
	/// Request*Track methods hit.
	/// </summary>
	internal class VastController
	{
		internal string videoUrl = null;
		internal bool isRunningVast = false;
		internal bool isAlreadyTrackFirstQuartile = false;
		internal bool isAlreadyTrackMidpoint = false;
		internal bool isAlreadyTrackThirdQuartile = false;
		internal bool isAlreadyTrackComplete = false;

		private Dictionary<string, List<string>> trackingUrls = new Dictionary<string, List<string>> ();

		/// <summary>
		/// videoUrl stays null when the document can't be had, can't be parsed or has no MP4; onDone runs either way.
		/// </summary>
		internal void Load(string url, Action onDone) {
			HttpRequestController.Request (url, null, delegate (WWW www) {
				try {
					XmlDocument document = new XmlDocument ();
					document.LoadXml (www.text);
					XmlNode mediaFile = document.SelectSingleNode ("//MediaFile[@type='video/mp4']");
					videoUrl = (mediaFile != null) ? mediaFile.InnerText.Trim () : null;
					foreach (XmlNode tracking in document.SelectNodes ("//Tracking[@event]")) {
						string trackingEvent = tracking.Attributes ["event"].Value;
						if (!trackingUrls.ContainsKey (trackingEvent)) {
							trackingUrls [trackingEvent] = new List<string> ();
						}
						trackingUrls [trackingEvent].Add (tracking.InnerText.Trim ());
					}
				} catch (XmlException) {
					videoUrl = null;
				}
				onDone ();
			}, delegate (WWW www) {
				onDone ();
			});
		}

		internal void RequestFirstQuartileTrack() {
			Track ("firstQuartile");
		}

		internal void RequestMidpointTrack() {
			Track ("midpoint");
		}

		internal void RequestThirdQuartileTrack() {
			Track ("thirdQuartile");
		}

		internal void RequestCompleteTrack() {
			Track ("complete");
		}

		private void Track(string trackingEvent) {
			if (!trackingUrls.ContainsKey (trackingEvent)) {
				return;
			}
			foreach (string url in trackingUrls [trackingEvent]) {
				HttpRequestController.Request (url, null, delegate (WWW www) {
				}, delegate (WWW www) {
				});
			}
		}
	}
}
