using System;
using System.IO;
using System.Linq;
using BellaVanService;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BellaVan.Tests
{
	/// <summary>
	/// One service stand-in and one data folder for the run; each test starts from an empty scene with the game's own
	/// camera and canvas in it.
	/// </summary>
	public abstract class World
	{
		protected static readonly ServiceStandIn Service = Start();
		protected readonly GameObject gameCamera, gameCanvas;
		int requestMark;

		static ServiceStandIn Start()
		{
			var service = new ServiceStandIn(ServiceStandIn.FreePort());
			Environment.SetEnvironmentVariable("BELLAVAN_SERVICE_DOMAIN", service.BaseUrl);
			Environment.SetEnvironmentVariable("BELLAVAN_STAT_COLLECTING_DOMAIN", service.BaseUrl);
			Host.SetDataRoot(Path.Combine(Path.GetTempPath(), "bellavan-tests-" + Guid.NewGuid().ToString("N")));
			return service;
		}

		protected World()
		{
			Host.Reset();
			LocalNotification.Sent.Clear();
			gameCamera = new GameObject("Game Camera") { tag = "MainCamera" };
			gameCamera.AddComponent<Camera>();
			gameCanvas = new GameObject("Game Canvas");
			gameCanvas.AddComponent<Canvas>();
			requestMark = Service.Requests.Length;
		}

		/// <summary>The service's log lines since the test began.</summary>
		protected string[] Requests { get { return Service.Requests.Skip(requestMark).ToArray(); } }

		protected static void RunUntil(Func<bool> condition, float seconds = 10, string what = "condition")
		{
			Assert.True(Host.RunUntil(condition, seconds), "timed out waiting for " + what);
		}

		protected static BellaVanVRPlayerController Player()
		{
			return UnityEngine.Object.FindObjectsOfType(typeof(BellaVanVRPlayerController)).Cast<BellaVanVRPlayerController>().SingleOrDefault();
		}

		/// <summary>The player once its video's first frame is shown.</summary>
		protected static BellaVanVRPlayerController ReadyPlayer()
		{
			RunUntil(() => Player() != null && Player().playbackControls3DController.VideoIsReady, what: "the first frame");
			return Player();
		}

		/// <summary>Turns the cardboard view (the camera rig's wrapper) to look at a point.</summary>
		protected static void LookAt(BellaVanVRPlayerController player, Vector3 point)
		{
			player.bellavanVRCam.cameraWrapper.transform.rotation = Direction(player.bellavanVRLeftCam.transform.position, point);
		}

		protected static Quaternion Direction(Vector3 from, Vector3 to)
		{
			Vector3 d = to - from;
			float yaw = (float)(Math.Atan2(d.x, d.z) * 180 / Math.PI);
			float pitch = (float)(Math.Atan2(-d.y, Math.Sqrt(d.x * d.x + d.z * d.z)) * 180 / Math.PI);
			return Quaternion.Euler(pitch, yaw, 0);
		}

		protected static Transform Find(Component root, string name)
		{
			foreach (Transform child in root.transform) {
				if (child.gameObject.name == name) return child;
				Transform found = Find(child, name);
				if (found != null) return found;
			}
			return null;
		}
	}
}
