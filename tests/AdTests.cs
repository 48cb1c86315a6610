/*
 * Tests that drive VRAd ads through the World fixture, frame by frame. Each test builds an ad for
 * an ad space id, calls LoadAd, and runs frames until the ad reaches a state. It then checks the
 * ad's state events, the strings gathered in Requests, the files in the video cache folder, and
 * the player's countdown, skip and end card widgets. Showing an ad hides the game camera, and
 * unloading it after the end card brings the camera and canvas back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace BellaVan.Tests
{
	public class AdTests : World
	{
		/// <summary>
		/// The video cache folder. Several tests empty it first, so that only files written during
		/// the test are found there.
		/// </summary>
		static string CacheFolder { get { return Path.Combine(Application.temporaryCachePath, "cache"); } }

		/// <summary>
		/// Loads a new ad and returns it only once IsReady holds, so callers can call Show straight
		/// away.
		/// </summary>
		static VRAd ReadyAd(int adSpaceId)
		{
			var ad = new VRAd(adSpaceId);
			ad.LoadAd();
			RunUntil(() => ad.IsReady(), what: "Ready");
			return ad;
		}

		[Fact]
		public void VastAdIsCachedTrackedAndEndsWithTheCallToAction()
		{
			// The cache is emptied so that the check made at Ready can only pass on a file written
			// by this load.
			if (Directory.Exists(CacheFolder)) Directory.Delete(CacheFolder, true);
			byte[] video = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "media", "ad.mp4"));
			var ad = new VRAd(102);
			var states = new List<AdState>();
			bool cachedWhenReady = false, unloaded = false;
			float unloadedAt = 0;
			ad.AdStatusChanged += () => {
				states.Add(ad.adState);
				// The check runs inside the handler, at the moment of Ready. It compares every
				// cached file byte for byte with media/ad.mp4.
				if (ad.IsReady()) cachedWhenReady = Directory.GetFiles(CacheFolder).Any(f => File.ReadAllBytes(f).SequenceEqual(video));
			};
			ad.OnUnloaded += () => { unloaded = true; unloadedAt = Time.time; };
			ad.LoadAd();
			Assert.True(ad.IsLoading());
			RunUntil(() => ad.IsReady(), what: "Ready");
			Assert.True(cachedWhenReady);
			ad.Show(false);
			Assert.True(ad.IsShowing());
			Assert.False(gameCamera.activeSelf);
			RunUntil(() => ad.IsCompleted(), what: "Completed");
			Host.RunFrame();
			Assert.Equal(new[] { AdState.Loading, AdState.Ready, AdState.Showing, AdState.Completed }, states);
			// The impression POST and each of the four quartile tracking GETs must each appear
			// exactly once, however many frames ran.
			Assert.Single(Requests, r => r.StartsWith("POST /vr_ad/im ad_space_id=102 type=Bellavan source=network ifa="));
			foreach (string e in new[] { "firstQuartile", "midpoint", "thirdQuartile", "complete" }) Assert.Single(Requests, r => r == "GET /track/1/" + e);

			BellaVanVRPlayerController p = Player();
			Assert.True(p.endCardArea2D.activeSelf);
			Assert.Equal("Visit", p.btnEndCardCTAText.text);
			p.btnEndCardCTA.onClick.Invoke();
			float tapped = Time.time;
			Assert.Equal("http://example.test/offer", LocalNotification.Sent.Single().url);
			RunUntil(() => unloaded, what: "the unload");
			// The unload is expected between 1.45 and 1.9 seconds of game time after the
			// call-to-action tap.
			Assert.InRange(unloadedAt - tapped, 1.45f, 1.9f);
			Assert.True(gameCamera.activeSelf && gameCanvas.activeSelf);
		}

		[Theory]
		[InlineData(103, "BackupAd", "GET /api/v2/content/2")]
		[InlineData(104, "Passback", "GET /vast/1.xml")]
		public void FallsBackToTheBackupAdAndPlaysPassback(int adSpaceId, string impression, string request)
		{
			VRAd ad = ReadyAd(adSpaceId);
			Assert.Contains(request, Requests);
			ad.Show(false);
			RunUntil(() => Requests.Any(r => r.StartsWith("POST /vr_ad/im ad_space_id=" + adSpaceId + " type=" + impression + " ")), what: "the impression");
		}

		[Fact]
		public void SkipButtonAppearsAfterTheSkipTimeAndNotNowUnloads()
		{
			VRAd ad = ReadyAd(102);
			int unloads = 0;
			ad.OnUnloaded += () => unloads++;
			ad.Show(false);
			BellaVanVRPlayerController p = Player();
			MovieTexturePlayerCtrl video = p.movieTexturePlayerCtrl;
			// The countdown is checked once more than 100 ms of video has played. At that point it
			// reads "1".
			RunUntil(() => video.GetSeekPosition() > 100, what: "playback");
			Assert.True(p.countdownArea2D.activeSelf);
			Assert.Equal("1", p.countdownText2D.GetComponent<UnityEngine.UI.Text>().text);
			RunUntil(() => p.btnSkipAdOverlay.gameObject.activeSelf, what: "the skip button");
			// The skip button must show up when between 1000 and 1200 ms of the video have played.
			Assert.InRange(video.GetSeekPosition(), 1000, 1200);
			p.btnSkipAdOverlay.onClick.Invoke();
			Assert.True(ad.IsCompleted());
			Assert.True(p.endCardArea2D.activeSelf);
			p.btnEndCardNotNow.onClick.Invoke();
			Host.RunFrame();
			Assert.Equal(1, unloads);
			Assert.Null(Player());
			Assert.Empty(LocalNotification.Sent);
		}

		[Fact]
		public void LoadingAgainDropsTheEarlierAnswersAndVideo()
		{
			// Standard error is captured while LoadAd runs twice in a row, and nothing may be
			// written to it. The finally block restores the real stream even when RunUntil throws.
			TextWriter stderr = Console.Error;
			var errors = new StringWriter();
			Console.SetError(errors);
			var ad = new VRAd(100);
			try {
				ad.LoadAd();
				ad.LoadAd();
				RunUntil(() => ad.IsReady(), what: "Ready");
			} finally {
				Console.SetError(stderr);
			}
			Assert.Equal("", errors.ToString());
			// A third LoadAd just before Show must leave the player with an empty file name, so
			// the earlier video is not played.
			ad.LoadAd();
			ad.Show(false);
			Host.RunFrame();
			Assert.Equal("", Player().movieTexturePlayerCtrl.emtEngine.mediaPlayerCtrl.m_strFileName);
		}

		[Theory]
		[InlineData(999)]
		[InlineData(105)]
		[InlineData(106)]
		public void ServiceDownloadAndPlayerErrorsFailTheAd(int adSpaceId)
		{
			var ad = new VRAd(adSpaceId);
			// The handler shows the ad as soon as it is ready, so errors raised by the player also
			// end in Failed, not only service and download errors.
			ad.AdStatusChanged += () => { if (ad.IsReady()) ad.Show(false); };
			ad.LoadAd();
			RunUntil(() => ad.IsFailed(), what: "Failed");
		}

		[Fact]
		public void AdFailsWhenItsVideoDoesNotStartWithinFiveSeconds()
		{
			VRAd first = ReadyAd(100);
			first.Unload();
			Host.RunFrame();
			// The newest cached file, written by the first ad, is swapped for a named pipe of the
			// same name. Opening a pipe for reading blocks until a writer comes, so the video can
			// never start.
			string cached = new DirectoryInfo(CacheFolder).GetFiles().OrderBy(f => f.LastWriteTime).Last().FullName;
			File.Delete(cached);
			Process.Start("mkfifo", cached).WaitForExit();
			try {
				VRAd ad = ReadyAd(100);
				ad.Show(false);
				float shown = Time.time;
				// Failure is waited for up to 8, and must come 5 to 5.5 seconds after Show.
				RunUntil(() => ad.IsFailed(), 8, "Failed");
				Assert.InRange(Time.time - shown, 5f, 5.5f);
			} finally {
				try {
					// Opening the pipe for writing pairs with a reader still blocked in opening
					// it, so that reader is released before the pipe is deleted.
					new FileStream(cached, FileMode.Open, FileAccess.Write, FileShare.ReadWrite).Dispose();
				} finally {
					File.Delete(cached);
				}
			}
		}

		[Fact]
		public void NewAdPrunesTheCacheToFiftyMegabytesOldestFirst()
		{
			if (Directory.Exists(CacheFolder)) Directory.Delete(CacheFolder, true);
			Directory.CreateDirectory(CacheFolder);
			string[] files = Enumerable.Range(0, 3).Select(i => Path.Combine(CacheFolder, "old" + i + ".mp4")).ToArray();
			for (int i = 0; i < files.Length; i++) {
				// Three files of 20 << 20 = 20,971,520 bytes each, written 3, 2 and 1 hours ago,
				// total 60 MB. A new VRAd must delete only the oldest, leaving 40 MB, which is
				// under the 50 MB limit.
				using (FileStream f = File.Create(files[i])) f.SetLength(20 << 20);
				File.SetLastWriteTime(files[i], DateTime.Now.AddHours(i - 3));
			}
			new VRAd(100);
			Assert.Equal(new[] { false, true, true }, files.Select(File.Exists));
		}
	}
}
