/*
 * Plays a VR video for a content id, either at once or after an ad from a given ad space finishes.
 * Both LoadAndPlay overloads build a fresh VRPlayerInternal that resolves the content; its
 * OnLoaded callback picks a video URL by screen size and passes it to the player controller,
 * creating the controller if the ad path has not yet done so. Ad status changes show the ad when
 * it is ready and start the content load on completion. Back clicks, controller unloads and errors
 * all go through Unload, which restores saved state, detaches from the pending load, destroys the
 * prefab and raises OnUnloaded.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BellaVan
{
	public class VRPlayer: VRPlayerCommon
	{
		public delegate void ClickAction();
		public event ClickAction OnVideoReady;
		public event ClickAction OnVideoEnd;
		public event ClickAction OnUnloaded;

		/// <summary>
		/// Recreated by each LoadAndPlay; Unload detaches its handlers so a late OnLoaded is not
		/// acted on.
		/// </summary>
		private VRPlayerInternal bellavanVRPlayerInternal;

		private string LOG_TAG = "VRPlayer";

		private BellaVanVRPlayerController bellavanVRPlayerController = null;
		private VRAd vrAd = null;

		/// <summary>
		/// Held for the ad path, where the content load starts only after the ad completes.
		/// </summary>
		private int contentIdToPlay;
		private bool cardboardModeToPlay;
		/// <summary>
		/// Makes OnAdStatusChanged start the content load only once, even if completion is reported
		/// on several status changes.
		/// </summary>
		private bool isloadvideo = false;

		public VRPlayer ()
		{
			
		}

		/// <summary>
		/// Direct path with no ad: the controller is created right away, so OnBellaVanVRPlayerLoaded
		/// only starts playback.
		/// </summary>
		public void LoadAndPlay (int contentId, bool cardboardEnabled = true)
		{
			// An existing player is torn down first, which also raises OnUnloaded.
			if (bellavanVRPlayerController != null)
				Unload ();
			
			cardboardModeToPlay = cardboardEnabled;

			bellavanVRPlayerInternal = new VRPlayerInternal();
			bellavanVRPlayerInternal.OnLoaded += OnBellaVanVRPlayerLoaded;
			bellavanVRPlayerInternal.OnError += OnBellaVanVRPlayerError;
			bellavanVRPlayerInternal.Load (contentId);



			// Paired with restoreStates in Unload.
			saveStates ();
			bellavanVRPlayerController = createPrefab();
			bellavanVRPlayerController.OnBackClicked += OnBellaVanVRPlayerBackClicked;
			bellavanVRPlayerController.OnVideoReady += delegate { OnBellaVanVRPlayerVideoReady(); };
			bellavanVRPlayerController.OnVideoEnd += delegate { OnBellaVanVRPlayerVideoEnd(); };
			bellavanVRPlayerController.OnUnloaded += delegate { OnBellaVanVRPlayerPlayerUnloaded(); };
			bellavanVRPlayerController.OnError += OnBellaVanVRPlayerError;
			bellavanVRPlayerController.OnVideoPositionUpdated += OnBellaVanVRPlayerVideoPositionUpdated;
		}

		/// <summary>
		/// Ad path: the video loads only after the ad completes, and the controller is created
		/// later in OnBellaVanVRPlayerLoaded.
		/// </summary>
		public void LoadAndPlay (int contentId, int adSpaceId, bool cardboardEnabled = true)
		{
			if (bellavanVRPlayerController != null)
				Unload ();
			
			contentIdToPlay = contentId;
			cardboardModeToPlay = cardboardEnabled;
			// Reset so that this ad's completion can start the content load.
			isloadvideo = false;

			bellavanVRPlayerInternal = new VRPlayerInternal();
			bellavanVRPlayerInternal.OnLoaded += OnBellaVanVRPlayerLoaded;
			bellavanVRPlayerInternal.OnError += OnBellaVanVRPlayerError;

			// An earlier ad is unloaded before the new one replaces it.
			if (vrAd != null) {
				vrAd.Unload ();
				vrAd = null;
			}

			vrAd = new VRAd (adSpaceId);
			vrAd.AdStatusChanged += OnAdStatusChanged;
			vrAd.LoadAd ();
		}

		void OnBellaVanVRPlayerLoaded ()
		{
			Logger.DebugLog (LOG_TAG, "OnBellaVanVRPlayerLoaded");

			string vidUrl;
			// 1080P is used only if that URL exists and the screen is at least 1080 on both sides,
			// or it is an iPhone above 720 on both sides; for example, an iPhone at 750x1334 gets
			// 1080P, while a 720x1280 Android screen falls back to 720P.
			if (bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality (VideoQualityType.Quality1080P) != null && 
			    (Screen.width >= 1080 && Screen.height >= 1080 ||
			    (Application.platform == RuntimePlatform.IPhonePlayer && Screen.width > 720 && Screen.height > 720))) 
			{
				vidUrl = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality (VideoQualityType.Quality1080P);
			} 
			else 
			{
				vidUrl = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality (VideoQualityType.Quality720P);
				if (vidUrl == null) vidUrl = bellavanVRPlayerInternal.GetVideoUrlFromVideoQuality (VideoQualityType.Quality480P);
				// With neither a 720P nor a 480P URL, the controller receives an empty string
				// instead of null.
				if (vidUrl == null) vidUrl = "";
			}

			Logger.DebugLog (LOG_TAG, ">>> " + bellavanVRPlayerInternal.mediaRenderingType);
			Logger.DebugLog (LOG_TAG, ">>> " + bellavanVRPlayerController);
			Logger.DebugLog (LOG_TAG, "contentIdToPlay >>> " + contentIdToPlay);


			// On the ad path the controller is still null at this point, so it is first created
			// here after the ad.
			if (bellavanVRPlayerController == null)
			{
				saveStates ();
				bellavanVRPlayerController = createPrefab();
				bellavanVRPlayerController.OnBackClicked += OnBellaVanVRPlayerBackClicked;
				bellavanVRPlayerController.OnVideoReady += delegate { OnBellaVanVRPlayerVideoReady(); };
				bellavanVRPlayerController.OnVideoEnd += delegate { OnBellaVanVRPlayerVideoEnd(); };
				bellavanVRPlayerController.OnUnloaded += delegate { OnBellaVanVRPlayerPlayerUnloaded(); };
				bellavanVRPlayerController.OnError += OnBellaVanVRPlayerError;
				bellavanVRPlayerController.OnVideoPositionUpdated += OnBellaVanVRPlayerVideoPositionUpdated;

			}

			bellavanVRPlayerController.InternalLoadAndPlay(vidUrl, bellavanVRPlayerInternal.mediaRenderingType, cardboardModeToPlay);
		}

		void OnBellaVanVRPlayerVideoPositionUpdated (float currentVideoPosition, int videoDuration)
		{
			Logger.DebugLog (LOG_TAG, "VRPlayer: currentVideoPositionX --> " + currentVideoPosition +" | videoDuration --> " + videoDuration);

		}
			
		void OnAdStatusChanged()
		{
			// Both checks run on every status change: ready shows the ad in the requested
			// cardboard mode, and completed starts the content.
			if (vrAd.IsReady ()) {
				vrAd.Show (cardboardModeToPlay);
			}

			if (vrAd.IsCompleted ()) {
				if (!isloadvideo) {

					isloadvideo = true;

					//check if Cardboard mode is enabled in the Ad Tag Configuration
					cardboardModeToPlay = vrAd.CardboardEnabled;

					// Its OnLoaded callback later creates the controller and starts playback.
					bellavanVRPlayerInternal.Load (contentIdToPlay);

				}
			}
		}

		public void Unload ()
		{
			if (bellavanVRPlayerController != null) {
				cardboardModeToPlay = bellavanVRPlayerController.CardboardEnabled;
			}

			restoreStates();

			// A content load still pending must not bring the player back.
			if (bellavanVRPlayerInternal != null) {
				bellavanVRPlayerInternal.OnLoaded -= OnBellaVanVRPlayerLoaded;
				bellavanVRPlayerInternal.OnError -= OnBellaVanVRPlayerError;
			}

			if (bellavanVRPlayerController != null)
			{
				// The camera texture is released before the reference is dropped and the prefab
				// destroyed.
				bellavanVRPlayerController.ReleaseCameraTexture();
				bellavanVRPlayerController = null;
			}

			destroyPrefab();

			// Trigger the event
			if (OnUnloaded != null) OnUnloaded.Invoke();
		}

		void OnBellaVanVRPlayerBackClicked ()
		{
			Unload ();
		}

		void OnBellaVanVRPlayerVideoReady ()
		{
			// Trigger the event
			if (OnVideoReady != null) OnVideoReady.Invoke();

			// Playback starts only after listeners have been told the video is ready.
			bellavanVRPlayerController.Play ();
		}

		void OnBellaVanVRPlayerVideoEnd ()
		{
			// Trigger the event
			if (OnVideoEnd != null) 
			{
				OnVideoEnd.Invoke();
			}
		}

		void OnBellaVanVRPlayerPlayerUnloaded ()
		{
			Unload ();
		}

		void OnBellaVanVRPlayerError (int errorCode, string errorMessage)
		{
			// Any error from the content load or the controller ends the session; the code and
			// message are not used here.
			Unload ();
		}
	}
}
