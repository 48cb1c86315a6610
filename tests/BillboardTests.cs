/*
 * Tests of BillboardAdStatCollector, which gathers per-ad display statistics. Stats are collected
 * under "adSpace,adId" keys and sent as a version 2 JSON POST, which the tests read back from
 * Requests. They also check that stats are cleared after a send succeeds and merged back after a
 * refused one. Further tests cover the encrypted stats file read by the next session, and the
 * on-screen threshold taken from the service and clamped. Each test starts without a stats file.
 */
using System;
using System.IO;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using Xunit;

namespace BellaVan.Tests
{
	public class BillboardTests : World
	{
		static string StatsFile { get { return Application.persistentDataPath + "/bbadstats.dat"; } }

		/// <summary>A new session's collector, as the next run of the game would make it.</summary>
		static BillboardAdStatCollector NextSession()
		{
			// The constructor is not public, so Activator is asked to use non-public constructors.
			// Each call gives a collector with no in-memory state, so only the stats file and
			// PlayerPrefs carry over between sessions.
			return (BillboardAdStatCollector)Activator.CreateInstance(typeof(BillboardAdStatCollector), true);
		}

		string[] Sent()
		{
			// Returns the JSON after the first '=' of each stats POST, in the order the requests
			// were recorded.
			return Requests.Where(r => r.StartsWith("POST /billboard_ad/collect stats=")).Select(r => r.Substring(r.IndexOf('=') + 1)).ToArray();
		}

		/// <summary>Forces a send and waits for it to reach the service; gives the stats of the one session sent.</summary>
		JSONNode SendNow(BillboardAdStatCollector collector, string key)
		{
			int before = Sent().Length;
			// The send is forced again on every frame until one more stats POST appears. The last
			// POST must carry version 2 and exactly one session under the key.
			RunUntil(() => { collector.SendStatIfPeriodReached(true); return Sent().Length > before; }, what: "the stats");
			JSONNode json = JSON.Parse(Sent().Last());
			Assert.Equal(2, json["version"].AsInt);
			return json["stats"][key].AsObject.Single().Value;
		}

		public BillboardTests()
		{
			// xUnit builds a new instance for each test, so every test begins with no saved stats.
			File.Delete(StatsFile);
		}

		[Fact]
		public void StatisticsAndImpressionsAreSentAndClearedOnSuccess()
		{
			BillboardAdStatCollector collector = NextSession();
			collector.CollectStat(7, 8, 0.5f, 2000);
			JSONNode stat = SendNow(collector, "7,8");
			Assert.Equal(0.5f, stat["average_area"].AsFloat);
			Assert.Equal(2000, stat["total_time_shown"].AsInt);
			collector.CollectStat(9, 9, 0.1f, 100);
			SendNow(collector, "9,9");
			// The send after a success must no longer carry the 7,8 stats.
			Assert.True(JSON.Parse(Sent().Last())["stats"]["7,8"].IsNull);

			collector.SendImpression(3, 4);
			RunUntil(() => Requests.Any(r => r.StartsWith("POST /billboard_ad/im ad_space_id=3 billboard_ad_id=4 session_id=")), what: "the impression");
		}

		[Fact]
		public void TimeWeightedAverageIsMergedBackWhenASendIsRefused()
		{
			BillboardAdStatCollector collector = NextSession();
			collector.CollectStat(1, 2, 0.2f, 1000);
			collector.CollectStat(1, 2, 0.5f, 3000);
			Service.RefuseStats = true;
			try {
				SendNow(collector, "1,2");
				// A few frames run while stats are still being refused, so the refusal arrives
				// before the flag is reset.
				Host.RunFor(0.3f);
			} finally {
				Service.RefuseStats = false;
			}
			collector.CollectStat(1, 2, 0.8f, 4000);
			JSONNode stat = SendNow(collector, "1,2");
			Assert.Equal(8000, stat["total_time_shown"].AsInt);
			// Time-weighted average: 0.2·1000 + 0.5·3000 = 1700 for 4000 ms is merged back, then
			// 0.8·4000 = 3200 is added. That gives (1700 + 3200) / 8000 = 0.6125.
			Assert.Equal(0.6125f, stat["average_area"].AsFloat, 4);
		}

		[Fact]
		public void StatsAreSavedEncryptedAndLoadedByTheNextSession()
		{
			BillboardAdStatCollector collector = NextSession();
			collector.CollectStat(5, 6, 0.3f, 1500);
			Assert.False(File.Exists(StatsFile));
			// Not forced and the period not reached, so nothing is sent within 0.2 seconds.
			collector.SendStatIfPeriodReached();
			Host.RunFor(0.2f);
			Assert.Empty(Sent());
			collector.SaveCurrentStatsIfNeeded(true);
			// The saved file must not show the field names in plain text.
			Assert.DoesNotContain("average_area", File.ReadAllText(StatsFile));

			JSONNode stat = SendNow(NextSession(), "5,6");
			Assert.Equal(1500, stat["total_time_shown"].AsInt);
		}

		[Fact]
		public void StatsFileOfAnotherVersionIsCleared()
		{
			NextSession().SaveCurrentStatsIfNeeded(true);
			string old = "{\"version\":1,\"stats\":{\"5,6\":{\"s\":{\"average_area\":0.3,\"total_time_shown\":1500,\"first_shown_timestamp\":1}}}}";
			// The old version 1 stats are encrypted with whatever key PlayerPrefs holds under
			// BELLAVANK2 after the save above. The next session must then drop them instead of
			// sending them.
			File.WriteAllText(StatsFile, StringCipher.Encrypt(old, PlayerPrefs.GetString("BELLAVANK2")));
			BillboardAdStatCollector collector = NextSession();
			collector.CollectStat(1, 1, 0.1f, 10);
			SendNow(collector, "1,1");
			Assert.True(JSON.Parse(Sent().Last())["stats"]["5,6"].IsNull);
		}

		[Fact]
		public void OnScreenThresholdComesFromTheServiceEncryptedAndClamped()
		{
			BillboardAdStatCollector collector = NextSession();
			// The value 0.2 must come from the service, and the stored text must not contain it in
			// the clear.
			RunUntil(() => collector.AdOnScreenThreshold == 0.2f, what: "the configuration");
			Assert.DoesNotContain("0.2", PlayerPrefs.GetString("BellaVanAdOnScreenThreshold"));
			collector.AdOnScreenThreshold = 0;
			collector.LoadAdOnScreenThreshold();
			Assert.Equal(0.2f, collector.AdOnScreenThreshold);
			// Saved values are clamped on load: 5 becomes 1 and 0.001 becomes 0.01.
			collector.SaveAdOnScreenThreshold(5f);
			collector.LoadAdOnScreenThreshold();
			Assert.Equal(1f, collector.AdOnScreenThreshold);
			collector.SaveAdOnScreenThreshold(0.001f);
			collector.LoadAdOnScreenThreshold();
			Assert.Equal(0.01f, collector.AdOnScreenThreshold);
		}
	}
}
