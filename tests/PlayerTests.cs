/*
 * Drives VRPlayer through a simulated frame loop. Each test loads a content id and waits on events
 * or scene state through RunUntil and the Host clock. It then clicks buttons, drags the mouse,
 * turns the camera rig or sets XR input, and checks playback state, camera layout and the requests
 * the service logged. Gaze controls fire only after a dwell, so the waits use Host.RunFor
 * durations that bracket each hover time.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BellaVan.Tests
{
	public class PlayerTests : World
	{
		[Fact]
		public void PlaysContentToItsEndAndRestoresTheGameOnUnload()
		{
			var player = new VRPlayer();
			bool ready = false, ended = false, unloaded = false;
			player.OnVideoReady += () => ready = true;
			player.OnVideoEnd += () => ended = true;
			player.OnUnloaded += () => unloaded = true;
			player.LoadAndPlay(1, false);
			RunUntil(() => ready, what: "OnVideoReady");
			Assert.False(gameCamera.activeSelf);
			Assert.False(gameCanvas.activeSelf);
			RunUntil(() => ended, what: "OnVideoEnd");
			player.Unload();
			Assert.True(unloaded);
			// OnUnloaded fires inside Unload, but the player object is gone only after one more
			// frame, when the game's camera and canvas are active again.
			Host.RunFrame();
			Assert.Null(Player());
			Assert.True(gameCamera.activeSelf && gameCanvas.activeSelf);

			// Unloading before anything is ready must leave no player behind, even after a second
			// of frames.
			player.LoadAndPlay(1, false);
			player.Unload();
			Host.RunFor(1);
			Assert.Null(Player());
		}

		[Fact]
		public void PlaysThePrerollAdThenTheContentInTheCardboardModeTheAdEndedIn()
		{
			var player = new VRPlayer();
			bool ready = false;
			player.OnVideoReady += () => ready = true;
			player.LoadAndPlay(1, 100, true);
			// A seek position past 0 shows the ad is really playing when the cardboard button is
			// pressed.
			RunUntil(() => Player() != null && Player().AdMode && Player().movieTexturePlayerCtrl.GetSeekPosition() > 0, what: "the ad playing");
			Player().btnCardboard.onClick.Invoke();
			RunUntil(() => ready, 15, "the content");
			// The content player comes up out of ad mode with CardboardEnabled false, the mode
			// left by that single toggle during the ad.
			Assert.Contains(Requests, r => r.StartsWith("POST /vr_ad/im ad_space_id=100 type=Direct"));
			Assert.Contains(Requests, r => r.StartsWith("GET /api/v2/content/1"));
			BellaVanVRPlayerController content = Player();
			Assert.False(content.AdMode);
			Assert.False(content.CardboardEnabled);
		}

		[Fact]
		public void ControlsPauseSeekVolumeCardboardAndLookAround()
		{
			// The volume starts at 4, so the gaze volume-up below can be seen reaching 5 and
			// carrying over to the next player.
			PlayerPrefs.SetInt("BellaVanVRPlayerVolume", 4);
			var player = new VRPlayer();
			player.LoadAndPlay(2, false);
			BellaVanVRPlayerController p = ReadyPlayer();
			p.btnPause.onClick.Invoke();
			Host.RunFrame();
			Assert.Equal(IMovieTextureEngineState.PAUSED, p.movieTexturePlayerCtrl.GetCurrentState());
			Assert.True(p.btnPlay.gameObject.activeSelf);

			// Drags along the progress bar from x = 415 to x = 865 (190 plus 0.25 and 0.75 of
			// 900). The seek lands at 1500 ms, and the sphere is not rotated.
			Host.SetMouse(190 + 0.25f * 900, 40, true);
			Host.RunFrames(2);
			Host.SetMouse(190 + 0.75f * 900, 45, true);
			Host.RunFrames(2);
			Host.SetMouse(190 + 0.75f * 900, 45, false);
			Host.RunFrames(2);
			Assert.Equal(1500, p.movieTexturePlayerCtrl.GetSeekPosition());
			Assert.Equal("00:01 | 00:02", p.ProgressText.text);
			Assert.Equal(Quaternion.identity.eulerAngles, p.leftWorld.transform.rotation.eulerAngles);

			// A 200-pixel drag across mid-screen turns the view instead, by 5 to 90 degrees of
			// yaw.
			Host.SetMouse(400, 400, true);
			Host.RunFrames(2);
			Host.SetMouse(600, 400, true);
			Host.RunFrames(2);
			Host.SetMouse(600, 400, false);
			Host.RunFrame();
			Assert.InRange(AngleHelpers.AngleDiffAbs(p.leftWorld.transform.rotation.eulerAngles.y, 0), 5f, 90f);

			p.btnPlay.onClick.Invoke();
			Host.RunFrame();
			Assert.Equal(IMovieTextureEngineState.PLAYING, p.movieTexturePlayerCtrl.GetCurrentState());

			// Cardboard splits the screen into half-width viewports and switches the right camera
			// on; a second press restores one full viewport.
			Assert.Equal(new Rect(0, 0, 1, 1), p.bellavanVRLeftCam.rect);
			p.btnCardboard.onClick.Invoke();
			Assert.Equal(new Rect(0, 0, 0.5f, 1), p.bellavanVRLeftCam.rect);
			Assert.Equal(new Rect(0.5f, 0, 0.5f, 1), p.bellavanVRRightCam.rect);
			Assert.True(p.bellavanVRRightCam.gameObject.activeSelf);
			p.btnCardboard.onClick.Invoke();
			Assert.Equal(new Rect(0, 0, 1, 1), p.bellavanVRLeftCam.rect);
			Assert.False(p.bellavanVRRightCam.gameObject.activeSelf);

			Host.SetScreen(1280, 720, 0);
			p.btnCardboard.onClick.Invoke();
			Assert.Equal(new Rect(0, 0, 0.5f, 1), p.bellavanVRLeftCam.rect);
			OpenVrMenu(p);
			Transform volumeUp = Find(p.playbackControls3DController, "BtnVolumeUp");
			LookAt(p, volumeUp.position);
			RunUntil(() => p.movieTexturePlayerCtrl.Volume == 5, what: "the volume up gaze");
			Transform seekBar = Find(p.playbackControls3DController, "BtnProgressBar");
			// The seek bar needs a dwell. Aimed 0.4 left of its centre with playback paused, the
			// position is still between 1000 and 2000 ms after 0.8 s, then jumps to about 500 ms
			// within another second.
			LookAt(p, seekBar.position - new Vector3(0.4f, 0, 0));
			p.movieTexturePlayerCtrl.Pause();
			Host.RunFor(0.8f);
			Assert.InRange(p.movieTexturePlayerCtrl.GetSeekPosition(), 1000, 2000);
			RunUntil(() => Math.Abs(p.movieTexturePlayerCtrl.GetSeekPosition() - 500) < 30, 1, "the 3D seek");
			bool unloaded = false;
			player.OnUnloaded += () => unloaded = true;
			p.btnBack.onClick.Invoke();
			Assert.True(unloaded);
			Host.RunFrame();

			player.LoadAndPlay(2, false);
			// The new player starts at volume 5, so the gaze change was persisted.
			RunUntil(() => Player() != null && Player().playbackControls3DController.Volume == 5, what: "the next player's volume");
		}

		/// <summary>
		/// Looking down at (0, -1.2, 2) shows the lower bar; holding the gaze there must open the
		/// VR menu 1.4 to 1.8 s after the bar appeared.
		/// </summary>
		static void OpenVrMenu(BellaVanVRPlayerController p)
		{
			Transform menu = Find(p.playbackControls3DController, "BtnVrMenu");
			LookAt(p, new Vector3(0, -1.2f, 2));
			RunUntil(() => menu.gameObject.activeInHierarchy, what: "the lower bar");
			float start = Time.time;
			RunUntil(() => p.playbackControls3DController.PlaybackControlsShowing, what: "the VR menu gaze");
			Assert.InRange(Time.time - start, 1.4f, 1.8f);
		}

		[Fact]
		public void GazeButtonClicksAfterItsHoverTimeRestartsWhenLeftAndIsInertWhileDisabled()
		{
			new VRPlayer().LoadAndPlay(2, true);
			BellaVanVRPlayerController p = ReadyPlayer();
			var volumeDown = Find(p.playbackControls3DController, "BtnVolumeDown").GetComponent<VRButton>();
			int clicks = 0;
			volumeDown.OnClicked += () => clicks++;
			OpenVrMenu(p);
			LookAt(p, volumeDown.transform.position);
			// No click after two 1.2 s looks split by 0.5 s away means leaving restarts the hover
			// timer. The click then comes within a second, which puts the hover time between 1.2
			// and 2.2 s.
			Host.RunFor(1.2f);
			LookAt(p, new Vector3(0, -1.2f, 2));
			Host.RunFor(0.5f);
			LookAt(p, volumeDown.transform.position);
			Host.RunFor(1.2f);
			Assert.Equal(0, clicks);
			RunUntil(() => clicks == 1, 1, "the click");

			volumeDown.disabled = true;
			Host.RunFor(2);
			Assert.Equal(1, clicks);
		}

		[Fact]
		public void LookingUpShowsTheBackButtonWhoseGazeUnloadsAndTheReticleFades()
		{
			var player = new VRPlayer();
			bool unloaded = false;
			player.OnUnloaded += () => unloaded = true;
			player.LoadAndPlay(1, true);
			BellaVanVRPlayerController p = ReadyPlayer();
			var reticle = p.bellavanVRCamRetical.GetComponent<SpriteRenderer>();
			GameObject back = Find(p.playbackControls3DController, "BtnBack3D").gameObject;
			// At rest the back button is hidden and the reticle is transparent. After 0.6 s of
			// looking up at (0, 1.2, 2) both are at full alpha, and holding the gaze unloads the
			// player within 2 s.
			Host.RunFor(0.3f);
			Assert.False(back.activeSelf);
			Assert.Equal(0f, reticle.color.a);
			LookAt(p, new Vector3(0, 1.2f, 2));
			Host.RunFor(0.6f);
			Assert.True(back.activeSelf);
			Assert.Equal(1f, back.GetComponent<SpriteRenderer>().color.a);
			Assert.Equal(1f, reticle.color.a);
			RunUntil(() => unloaded, 2, "the back gaze");
		}

		[Fact]
		public void DaydreamControllerPointsAndClicksTheButtons()
		{
			Host.SetXRDevice("daydream");
			var pad = new GameObject("Controller");
			pad.AddComponent<BellaVanGameController>();
			pad.AddComponent<GvrControllerInput>();
			new VRPlayer().LoadAndPlay(2, true);
			// A 31-degree downward head pitch brings up the lower bar. Aiming the controller at
			// the menu button only hovers; a one-frame button press opens the menu.
			Host.SetHeadRotation(Quaternion.Euler(31, 0, 0));
			BellaVanVRPlayerController p = ReadyPlayer();
			RunUntil(() => Find(p.playbackControls3DController, "BtnVrMenu").gameObject.activeInHierarchy, what: "the lower bar");
			Assert.True(p.reticalWrapper.activeSelf);
			GvrControllerInput.Orientation = Direction(p.reticalWrapper.transform.position, new Vector3(0, -1.2f, 2));
			Host.RunFrames(2);
			Assert.False(p.playbackControls3DController.PlaybackControlsShowing);
			GvrControllerInput.ClickButtonDown = true;
			Host.RunFrame();
			GvrControllerInput.ClickButtonDown = false;
			GvrControllerInput.Orientation = Quaternion.identity;
			Assert.True(p.playbackControls3DController.PlaybackControlsShowing);
		}

		[Fact]
		public void NativeHeadsetUsesTheEyeCamerasAndRecentersTracking()
		{
			Host.SetXRDevice("oculus");
			new VRPlayer().LoadAndPlay(1, false);
			BellaVanVRPlayerController p = ReadyPlayer();
			// A native headset uses the per-eye cameras instead of the cardboard camera, counts as
			// cardboard enabled and makes the left eye Camera.main.
			Assert.True(p.leftCam.gameObject.activeSelf && p.rightCam.gameObject.activeSelf);
			Assert.False(p.bellavanVRCam.gameObject.activeSelf);
			Assert.True(p.CardboardEnabled);
			Assert.Same(p.leftCam, Camera.main);

			// After a 90-degree head turn the controls follow within 0.8 s. The radar button then
			// recenters tracking and brings both back to about 0.
			Host.SetHeadRotation(Quaternion.Euler(0, 90, 0));
			Host.RunFor(0.8f);
			Assert.InRange(p.leftCam.transform.rotation.eulerAngles.y, 88f, 92f);
			Assert.InRange(p.playbackControls3DController.transform.rotation.eulerAngles.y, 89f, 91f);

			p.btnRadar.onClick.Invoke();
			Assert.InRange(AngleHelpers.AngleDiffAbs(UnityEngine.XR.InputTracking.GetLocalRotation(UnityEngine.XR.XRNode.CenterEye).eulerAngles.y, 0), 0f, 0.5f);
			Assert.InRange(AngleHelpers.AngleDiffAbs(p.playbackControls3DController.transform.rotation.eulerAngles.y, 0), 0f, 0.5f);
		}

		[Fact]
		public void StereoSphereVideoShowsItsFrameOnTheSpheres()
		{
			new VRPlayer().LoadAndPlay(6, true);
			BellaVanVRPlayerController p = ReadyPlayer();
			Assert.True(p.leftWorld.activeSelf && p.rightWorld.activeSelf);
			Assert.False(p.plane2D.activeSelf);
			// Stereo content 6 shows both spheres, hides the flat plane and clips the sphere
			// texture's U range at 1.
			Assert.Equal(1f, p.leftWorld.GetComponent<Renderer>().material.GetFloat("_clipUVMaxX"));
		}

		[Fact]
		public void UnknownContentUnloadsThePlayer()
		{
			var player = new VRPlayer();
			bool unloaded = false;
			player.OnUnloaded += () => unloaded = true;
			// Content 99 makes the player unload itself and restore the game.
			player.LoadAndPlay(99, false);
			RunUntil(() => unloaded, what: "OnUnloaded");
			Host.RunFrame();
			Assert.Null(Player());
			Assert.True(gameCamera.activeSelf && gameCanvas.activeSelf);
		}

		/// <summary>
		/// The 1136×750 rows pick clip1080 on iPhone but clip720 on Android, so the platform counts
		/// as well as the resolution.
		/// </summary>
		[Theory]
		[InlineData(1920, 1080, RuntimePlatform.Android, "clip1080")]
		[InlineData(1280, 720, RuntimePlatform.Android, "clip720")]
		[InlineData(1136, 750, RuntimePlatform.IPhonePlayer, "clip1080")]
		[InlineData(1136, 750, RuntimePlatform.Android, "clip720")]
		public void ChoosesTheVideoQualityByScreenSize(int width, int height, RuntimePlatform platform, string clip)
		{
			Host.SetScreen(width, height, 320);
			Host.SetPlatform(platform);
			new VRPlayer().LoadAndPlay(1, false);
			RunUntil(() => Requests.Any(r => r.StartsWith("GET /media/")), what: "the video request");
			Assert.Equal("GET /media/" + clip + ".mp4", Requests.First(r => r.StartsWith("GET /media/")));
		}
	}
}
