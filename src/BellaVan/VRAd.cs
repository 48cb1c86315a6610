/*
 * Runs one VR ad through load, download and display. LoadAd asks VRAdInternal for the ad
 * description. Depending on its type, the handler either resolves a content id through
 * VRPlayerInternal, choosing a video quality by screen size, or takes a VAST video URL. In both
 * cases the video is downloaded to a local file before the state becomes Ready. Show activates the
 * player and plays that file, and position updates send the impression and the VAST progress
 * tracking. Unload detaches the internal listeners and drops the controller, so download callbacks
 * that belong to an earlier controller change nothing.
 */
using UnityEngine;

namespace BellaVan
{
	public class VRAd : VRPlayerCommon
	{
		/// <summary>
		/// OnVideoEnd is raised after the state moves to Completed; OnUnloaded is raised at the end
		/// of every Unload, including the one LoadAd makes.
		/// </summary>
		public event ClickAction OnVideoEnd;
		public event ClickAction OnUnloaded;
		public event AdStatusChangeAction AdStatusChanged;
		public delegate void AdStatusChangeAction();
		public delegate void ClickAction();

		private string LOG_TAG = "VRAd";
		private string DOWNLOAD_AD_VIDEO_LOG_TAG = "DownloadAdVideo";

		private BellaVanVRPlayerController bellavanVRPlayerController;

		private int adSpaceId;
		private VRAdInternal bellavanAdNetworkInternal;
		private VRPlayerInternal bellavanVRPlayerInternal;

		private string videoURLToPlay;
		private RenderingType videoRenderingTypeToPlay;
		/// <summary>
		/// Zero when the ad is not skippable or its skip time is not positive.
		/// </summary>
		private int skipTimeToPlay;
		private AdEndCard endCardToPlay;

		/// <summary>
		/// This class changes the state only through ChangeAdStatus, so AdStatusChanged is raised
		/// on every change.
		/// </summary>
		public AdState adState = AdState.Idle;

		public bool CardboardEnabled;

		/// <summary>
		/// An empty label means no impression is sent on position updates; only ad-network ads set
		/// a source.
		/// </summary>
		private string trackImpressionStr = "";
		private string trackImpressionSourceStr = "";



		//-------------
		// Public API
		//-------------

		public VRAd(int adSpaceIdParam)
		{
			adSpaceId = adSpaceIdParam;
			AdDownloader.DoPruneCachedFiles();
		}

		public void LoadAd()
		{
			// A previous load is torn down first, so its listeners and prefab are released before
			// new ones are created.
			if (bellavanVRPlayerController != null) {
				Unload();
			}

			ChangeAdStatus(AdState.Loading);
			// Cleared so that tracking labels and a URL from the previous ad cannot carry over.
			trackImpressionStr = "";
			trackImpressionSourceStr = "";
			videoURLToPlay = null;

			//-- AD NETWORK
			bellavanAdNetworkInternal = new VRAdInternal();
			bellavanAdNetworkInternal.OnLoaded += OnBellavanAdNetworkInternalOnAdLoaded;
			bellavanAdNetworkInternal.OnError += OnBellavanAdNetworkInternalOnError;
			bellavanAdNetworkInternal.Load(adSpaceId);

			//-- VR PLAYER
			bellavanVRPlayerInternal = new VRPlayerInternal();
			bellavanVRPlayerInternal.OnLoaded += OnBellaVanVRPlayerLoaded;
			bellavanVRPlayerInternal.OnError += OnBellaVanVRPlayerError;

			bellavanVRPlayerController = createPrefab();
			// The prefab stays inactive until Show.
			bellavanVRPlayerController.gameObject.SetActive(false);
			bellavanVRPlayerController.AdMode = true;
			bellavanVRPlayerController.OnBackClicked += OnBellaVanVRPlayerBackClicked;
			bellavanVRPlayerController.OnVideoReady += OnBellaVanVRPlayerVideoReady;
			bellavanVRPlayerController.OnVideoEnd += OnBellaVanVRPlayerVideoEnd;
			bellavanVRPlayerController.OnUnloaded += OnBellaVanVRPlayerPlayerUnloaded;
			bellavanVRPlayerController.OnError += OnBellaVanVRPlayerError;
			bellavanVRPlayerController.OnVideoPositionUpdated += OnBellaVanVRPlayerVideoPositionUpdated;
			bellavanVRPlayerController.OnCardboardModeChanged += OnBellaVanVRPlayerCardboardModeChanged;

			Logger.DebugLog (LOG_TAG, "adSpaceId: " + adSpaceId);
			bellavanVRPlayerController.LoadAd (adSpaceId);
		}

		/// <summary>
		/// The parameter shadows the field, hence this.adState. The event is raised only on a real
		/// change, so two Failed reports in a row raise it once.
		/// </summary>
		private void ChangeAdStatus(AdState adState) {
			if (this.adState != adState) {
				this.adState = adState;
				if (AdStatusChanged != null) {
					AdStatusChanged();
				}
			}
		}
			

		private void OnBellaVanVRPlayerCardboardModeChanged() {
		}


		private void OnBellaVanVRPlayerVideoPositionUpdated(float currentVideoPosition, int videoDuration) {
			
			Logger.DebugLog (LOG_TAG, "currentVideoPositionX --> " + currentVideoPosition + " | videoDuration --> " + videoDuration);

			VastController vastController = bellavanAdNetworkInternal.vastController;
			// Worked example with videoDuration 30000: the tracking thresholds are 7000, 14500,
			// 22000 and 29500. Each one is guarded by its own flag, so it fires once, and a jump
			// in position can fire several in one update.
			if (currentVideoPosition > 0 && videoDuration > 0) {

				Logger.DebugLog (LOG_TAG, "Event is ready to fired");
				// The impression goes out on the first positive position, guarded by the
				// internal's flag and by a label having been set.
				if (!bellavanAdNetworkInternal.isAlreadyRequestTrackImpression && trackImpressionStr != "") {
					Logger.DebugLog (LOG_TAG, "!!!! Event not fired yet. Fire now !!!!");
					bellavanAdNetworkInternal.requestTrackImpression (trackImpressionStr, trackImpressionSourceStr);
				}
			
				if (vastController != null && vastController.isRunningVast) {
					int diff = 500;
					if (currentVideoPosition >= videoDuration / 4 - diff) {
						if (!vastController.isAlreadyTrackFirstQuartile) {
							vastController.isAlreadyTrackFirstQuartile = true;
							vastController.RequestFirstQuartileTrack ();
						}
					}

					if (currentVideoPosition >= videoDuration / 2 - diff) {
						if (!vastController.isAlreadyTrackMidpoint) {
							vastController.isAlreadyTrackMidpoint = true;
							vastController.RequestMidpointTrack ();
						}
					}

					if (currentVideoPosition >= videoDuration * 3 / 4 - diff) {
						if (!vastController.isAlreadyTrackThirdQuartile) {
							vastController.isAlreadyTrackThirdQuartile = true;
							vastController.RequestThirdQuartileTrack ();
						}
					}


					if (currentVideoPosition >= videoDuration - diff) {
						if (!vastController.isAlreadyTrackComplete) {
							vastController.isAlreadyTrackComplete = true;
							vastController.RequestCompleteTrack ();
						}
					}
				}

			} 
		}


		public void Unload() {

			// Undoes what saveStates stored in Show.
			restoreStates();

			// Answers still pending for this ad must not reach a later load.
			if (bellavanAdNetworkInternal != null) {
				bellavanAdNetworkInternal.OnLoaded -= OnBellavanAdNetworkInternalOnAdLoaded;
				bellavanAdNetworkInternal.OnError -= OnBellavanAdNetworkInternalOnError;
				// Both internals are created together in LoadAd, so the network internal's null
				// check also covers the player internal.
				bellavanVRPlayerInternal.OnLoaded -= OnBellaVanVRPlayerLoaded;
				bellavanVRPlayerInternal.OnError -= OnBellaVanVRPlayerError;
			}

			if (bellavanVRPlayerController != null) {
				bellavanVRPlayerController.ReleaseCameraTexture ();
				// Clearing the controller makes any pending DownloadAdVideo callback fail its
				// ReferenceEquals check.
				bellavanVRPlayerController = null;
			}
			destroyPrefab();

			if (OnUnloaded != null) {
				OnUnloaded();
			}
		}

		public void Show() {
			Show (true);
		}

		public void Show(bool cardboardEnabled) {
			ChangeAdStatus(AdState.Showing);

			CardboardEnabled = cardboardEnabled;
			saveStates();
			// Assumes LoadAd has created the controller. The state becomes Showing whether or not
			// it was Ready.
			bellavanVRPlayerController.gameObject.SetActive(true);
			bellavanVRPlayerController.RefreshEndCardInformation();
			if (videoURLToPlay != null) {
				bellavanVRPlayerController.PlayAd (videoURLToPlay, videoRenderingTypeToPlay, skipTimeToPlay, endCardToPlay, cardboardEnabled);
			}
		}



		//----------------------
		//   Listeners
		//----------------------

		private void OnBellavanAdNetworkInternalOnAdLoaded() {
			// The main ad's skip time and end card are set first; the backup branch below
			// overrides both.
			Logger.DebugLog (LOG_TAG, "OnBellavanAdNetworkInternalOnAdLoaded");
			AdContent adContent = bellavanAdNetworkInternal.adContent;
			setAdSkipTime ();
			endCardToPlay = adContent.endCard;

			// Unsupported has no case and Direct loads by content id without checking it, so an
			// unusable description can leave the state at Loading.
			switch (adContent.type)
			{
			case AdImpressionType.Direct:
				trackImpressionStr = "Direct";
				bellavanVRPlayerInternal.Load(adContent.media.contentId);
				break;

			case AdImpressionType.BellavanAdNetwork:
				// The ad network tries content id, then the VAST URL, then the backup id; if none
				// is present nothing loads.
				string source = "";
				if (adContent.media.source != null && adContent.media.source != "") {
					source = adContent.media.source;
				}

				if (adContent.media.contentId != 0) {
					Logger.DebugLog (LOG_TAG, "adContent.media.contentId => " + adContent.media.contentId);
					trackImpressionStr = "Bellavan";
					trackImpressionSourceStr = source;
					bellavanVRPlayerInternal.Load (adContent.media.contentId);
				} else if (bellavanAdNetworkInternal.vastController.videoUrl != null) {
					Logger.DebugLog (LOG_TAG, "vastController.videoUrl => " + bellavanAdNetworkInternal.vastController.videoUrl);
					trackImpressionStr = "Bellavan";
					trackImpressionSourceStr = source;
					// Marking VAST as running turns on the progress tracking in the position
					// handler; VAST video is always played as 2D.
					bellavanAdNetworkInternal.vastController.isRunningVast = true;
					videoURLToPlay = bellavanAdNetworkInternal.vastController.videoUrl;
					videoRenderingTypeToPlay = RenderingType.Video2D;
					DownloadAdVideo(videoURLToPlay);

				} else if (adContent.backupAdId != 0) {
					Logger.DebugLog (LOG_TAG, "adContent.backupAdId => " + adContent.backupAdId);
					trackImpressionStr = "BackupAd";
					setBackupAdSkipTime ();
					endCardToPlay = adContent.backupAdEndCard;
					bellavanVRPlayerInternal.Load (adContent.backupAdId);
				}
				break;

			// Passback follows the first two ad-network steps but has no backup ad and no source
			// label.
			case AdImpressionType.Passback:
				if (adContent.media.contentId != 0) {
					Logger.DebugLog (LOG_TAG, "adContent.media.contentId => " + adContent.media.contentId);
					trackImpressionStr = "Passback";
					bellavanVRPlayerInternal.Load (adContent.media.contentId);
				} else if (bellavanAdNetworkInternal.vastController.videoUrl != null) {
					Logger.DebugLog (LOG_TAG, "vastController.videoUrl => " + bellavanAdNetworkInternal.vastController.videoUrl);
					trackImpressionStr = "Passback";
					bellavanAdNetworkInternal.vastController.isRunningVast = true;
					videoURLToPlay = bellavanAdNetworkInternal.vastController.videoUrl;
					videoRenderingTypeToPlay = RenderingType.Video2D;
					DownloadAdVideo(videoURLToPlay);
				}
				break;
			}
		}

		private void OnBellavanAdNetworkInternalOnError(int errorCode, string errorMessage) {
			Logger.DebugLog (LOG_TAG, "OnBellavanAdNetworkInternalOnError");
			// The error code and message are not used; any network error becomes Failed.
			ChangeAdStatus(AdState.Failed);
		}

		private void setAdSkipTime() {
			AdContent adContent = bellavanAdNetworkInternal.adContent;
			// Example: skippable with skipTime 5 gives 5, skippable with 0 gives 0, and not
			// skippable with 5 gives 0.
			if (adContent.skippable) {
				if (adContent.skipTime > 0) {
					skipTimeToPlay = adContent.skipTime;
				} else {
					skipTimeToPlay = 0;
				}
			} else {
				skipTimeToPlay = 0;
			}
		}

		private void setBackupAdSkipTime() {
			AdContent adContent = bellavanAdNetworkInternal.adContent;
			if (adContent.backupAdSkippable) {
				if (adContent.backupAdSkipTime > 0) {
					skipTimeToPlay = adContent.backupAdSkipTime;
				} else {
					skipTimeToPlay = 0;
				}
			} else {
				skipTimeToPlay = 0;
			}
		}

		private void OnBellaVanVRPlayerLoaded() {
			string videoURL;
			// 1080p is chosen when it exists and the screen is at least 1080 in both dimensions,
			// or, on iPhone, above 720 in both. For example, 1280x720 off iPhone falls back to
			// 720p, then 480p, then an empty string.
			if (bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality (VideoQualityType.Quality1080P) != null && ((Screen.width >= 1080 && Screen.height >= 1080) || ((Application.platform == RuntimePlatform.IPhonePlayer) && Screen.width > 720 && Screen.height > 720))) {
				videoURL = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality (VideoQualityType.Quality1080P);
			} else {
				videoURL = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality (VideoQualityType.Quality720P);
				if (videoURL == null) {
					videoURL = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality (VideoQualityType.Quality480P);
				}
				if (videoURL == null) {
					videoURL = "";
				}
			}
			videoURLToPlay = videoURL;
			videoRenderingTypeToPlay = bellavanVRPlayerInternal.mediaRenderingType;

			DownloadAdVideo (videoURLToPlay);
		}

		private void DownloadAdVideo(string videoUrl) {
			// The controller is captured now so the callback can tell whether it still belongs to
			// the current load.
			BellaVanVRPlayerController playerController = bellavanVRPlayerController;
			// A throwaway GameObject hosts the coroutine and is destroyed in the callback on every
			// path.
			EmptyScript emptyGameObject = new GameObject ().AddComponent <EmptyScript> ();
			emptyGameObject.StartCoroutine(AdDownloader.StartDownload (videoUrl, delegate(string error, string fileUrl, string filePath) {
				Logger.DebugLog(DOWNLOAD_AD_VIDEO_LOG_TAG, "AdDownloader Returned");
				if (!ReferenceEquals(playerController, bellavanVRPlayerController)) {
					// Unload or a later LoadAd has left this download behind; it changes nothing.
				} else if (!string.IsNullOrEmpty(error)) {
					Logger.DebugLog(DOWNLOAD_AD_VIDEO_LOG_TAG, "AdDownloader Failed");
					ChangeAdStatus(AdState.Failed);
				} else {
					Logger.DebugLog(DOWNLOAD_AD_VIDEO_LOG_TAG, "AdDownloader Ready");
					// The local file replaces the remote URL, so Show plays the cached copy.
					videoURLToPlay = "file://" + filePath;
					ChangeAdStatus(AdState.Ready);
				}
				GameObject.Destroy(emptyGameObject.gameObject);
			}));
		}

		private void OnBellaVanVRPlayerBackClicked() {
			Unload();
		}

		private void OnBellaVanVRPlayerVideoReady() {
			bellavanVRPlayerController.Play();
		}

		private void OnBellaVanVRPlayerVideoEnd() {
			// Copies the mode back so a toggle made during playback is kept.
			CardboardEnabled = bellavanVRPlayerController.CardboardEnabled;
			ChangeAdStatus(AdState.Completed);
			if (OnVideoEnd != null) {
				OnVideoEnd();
			}
		}
			

		private void OnBellaVanVRPlayerPlayerUnloaded() {
			Unload();
		}

		private void OnBellaVanVRPlayerError(int errorCode, string errorMessage) {
			// Unload does not change the state, so it remains Failed afterwards.
			ChangeAdStatus(AdState.Failed);
			Unload();
		}

		/// <summary>
		/// Each query compares adState with a single value.
		/// </summary>
		public bool IsLoading() {
			return (adState == AdState.Loading);
		}

		public bool IsReady() {
			return (adState == AdState.Ready);
		}

		public bool IsShowing() {
			return (adState == AdState.Showing);
		}

		public bool IsCompleted() {
			return (adState == AdState.Completed);
		}

		public bool IsFailed() {
			return (adState == AdState.Failed);
		}
	}
}
