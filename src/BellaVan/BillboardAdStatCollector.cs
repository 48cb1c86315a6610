/*
 * Accumulates per-session billboard ad visibility stats, keeps them encrypted in a local file, and
 * posts them to a collection server from time to time. CollectStat folds each visibility sample
 * into a dictionary keyed by ad space and ad id, then by session, and keeps a time-weighted
 * average area. Unforced saves happen at most every 30 seconds and unforced sends at most every
 * 100 seconds. A send snapshots and clears the live data, then merges the snapshot back if the
 * post fails. A lazily built singleton loads the on-screen threshold and saved stats, and asks the
 * server for a new threshold. Two random passphrases kept in PlayerPrefs key the encryption.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Linq;
using UnityEngine;
using SimpleJSON;

namespace BellaVan{
	internal sealed class BillboardAdStatCollector{
		
		#region Private Members
		
		private static string SERVICE_DOMAIN = BillboardAdInternal.SERVICE_DOMAIN;		
		private static string STAT_COLLECTING_DOMAIN = BillboardAdInternal.STAT_COLLECTING_DOMAIN;

		private const float AD_ONSCREEN_THRESHOLD_DEFAULT = 0.05f;
		private const float AD_ONSCREEN_THRESHOLD_MIN = 0.01f;
		private const string AD_ONSCREEN_THRESHOLD_KEY = "BellaVanAdOnScreenThreshold";
		/// <summary>
		/// Reset to 0.05 on load and clamped there to 0.01..1, while values set through
		/// SaveAdOnScreenThreshold are stored as given.
		/// </summary>
		public float AdOnScreenThreshold = AD_ONSCREEN_THRESHOLD_DEFAULT;
		private string AdOnScreenThresholdPassPhrase = "";

		private const string STATS_SAVING_KEY = "BellaVanBillboardAdStats";
		/// <summary>
		/// Instance field, so the path is resolved when the singleton is built, and each save
		/// overwrites the whole file.
		/// </summary>
		private string SAVED_STAT_FILE_PATH = Application.persistentDataPath + "/bbadstats.dat";

		/// <summary>
		/// Static but assigned in the constructor; since the singleton is built once, one GUID tags
		/// every stat of a process run.
		/// </summary>
		private static string SessionID;

		/// <summary>
		/// Maps "adSpaceId,billboardAdId" to a collection keyed by session id, each holding one
		/// BillboardAdStat.
		/// </summary>
		private BillboardAdStats StatsData = new BillboardAdStats();

		private readonly object StatCollectingLock = new object();

		/// <summary>
		/// Where locks nest, the collecting or sending lock is taken first and this one second,
		/// inside SaveCurrentStatsIfNeeded.
		/// </summary>
		private readonly object StatLoadingSavingLock = new object();

		private bool HasNewStat = false;
		/// <summary>
		/// Starts at construction time, so the first unforced save waits 30 seconds and the first
		/// unforced send waits 100 seconds.
		/// </summary>
		private int LastStatSavingTimestamp = TimeUtils.GetCurrentUnixTimestamp();

		private readonly object StatSendingLock = new object();

		/// <summary>
		/// Snapshot being posted: set to null on success, merged back into StatsData on any
		/// failure.
		/// </summary>
		private BillboardAdStats SendingStatsData;
		private int LastStatSendingTimestamp = TimeUtils.GetCurrentUnixTimestamp();
		/// <summary>
		/// True from the snapshot until a response callback runs, and it blocks new sends and
		/// unforced saves meanwhile.
		/// </summary>
		private bool StatIsSending = false;

		private string StatsPassPhrase = "";

		private static string LOG_TAG = "BillboardAdStatCollector";

		#endregion
		
		#region Constructor and Init
		
		/// <summary>
		/// The threshold is read from PlayerPrefs before the server request, so a value exists
		/// while that request is pending. SessionID is set before LoadSavedStats, which logs the
		/// stats with it.
		/// </summary>
		private BillboardAdStatCollector(){		
			LoadAdOnScreenThreshold();
			UpdateAdOnScreenThresholdFromServer();
			SessionID = System.Guid.NewGuid().ToString();
			LoadSavedStats();
		}

		/// <summary>
		/// Empty; calling it through Instance is enough to force the singleton to be built.
		/// </summary>
		public void Initialize() {}
		
		#endregion

		#region AdOnScreenThreshold
		
		internal void LoadAdOnScreenThreshold(){
			AdOnScreenThreshold = AD_ONSCREEN_THRESHOLD_DEFAULT; //Default
			if(PlayerPrefs.HasKey(AD_ONSCREEN_THRESHOLD_KEY)){
				string cipherText = PlayerPrefs.GetString (AD_ONSCREEN_THRESHOLD_KEY, "");
				if (String.IsNullOrEmpty (cipherText)) {
					return;
				}
				try{
					// The stored text is decrypted and parsed, so for example 0.005 becomes 0.01
					// and 1.5 becomes 1, while any decrypt or parse error leaves the 0.05 default.
					AdOnScreenThreshold = (float)double.Parse(StringCipher.Decrypt (cipherText, GetAdOnScreenThresholdPassPhrase ()));
					if (AdOnScreenThreshold < AD_ONSCREEN_THRESHOLD_MIN) {
						AdOnScreenThreshold = AD_ONSCREEN_THRESHOLD_MIN;
					}
					if (AdOnScreenThreshold > 1f) {
						AdOnScreenThreshold = 1f;
					}
					Logger.DebugLog (LOG_TAG, "Loaded Threshold = " + AdOnScreenThreshold);
				}catch(Exception){
					AdOnScreenThreshold = AD_ONSCREEN_THRESHOLD_DEFAULT; //Default
				}
			}
		}

		internal void SaveAdOnScreenThreshold(float newThreshold){
			AdOnScreenThreshold = newThreshold;
			// Stored as encrypted text without clamping, and saved at once so it survives a
			// restart.
			PlayerPrefs.SetString (AD_ONSCREEN_THRESHOLD_KEY, StringCipher.Encrypt (newThreshold + "", GetAdOnScreenThresholdPassPhrase ()));
			PlayerPrefs.Save ();
			Logger.DebugLog (LOG_TAG, "newThreshold = " + newThreshold);
		}

		/// <summary>
		/// Checks the cached field, then PlayerPrefs, and only then makes and stores a new
		/// 32-character key. A new key leaves earlier ciphertext undecryptable, so loading falls
		/// back to the default.
		/// </summary>
		private String GetAdOnScreenThresholdPassPhrase(){
			if (!String.IsNullOrEmpty (AdOnScreenThresholdPassPhrase)) {
				return AdOnScreenThresholdPassPhrase;
			}
			if (PlayerPrefs.HasKey ("BELLAVANK1")) {
				AdOnScreenThresholdPassPhrase = PlayerPrefs.GetString ("BELLAVANK1", "");
				if (!String.IsNullOrEmpty(AdOnScreenThresholdPassPhrase)) {
					return AdOnScreenThresholdPassPhrase;
				}
			}
			AdOnScreenThresholdPassPhrase = StringUtils.RandomString (32);
			PlayerPrefs.SetString ("BELLAVANK1", AdOnScreenThresholdPassPhrase);
			PlayerPrefs.Save ();
			return AdOnScreenThresholdPassPhrase;
		}

		internal void UpdateAdOnScreenThresholdFromServer(){
			string url = SERVICE_DOMAIN+"/api/v2/billboard_ad/configuration";

			var httpRequestController = new HttpRequestController ();

			// A throwaway GameObject hosts the coroutine, since StartCoroutine needs a
			// MonoBehaviour, and each callback destroys it when done.
			EmptyScript tempScript = new GameObject().AddComponent<EmptyScript>();
			tempScript.StartCoroutine(httpRequestController.HandleWWWRequest(url, null, delegate (WWW www) {
				Logger.DebugLog(LOG_TAG, "Configuration: Response.text " + www.text);
				try{
					BillboardAdConfigurationContent configurationContent = new BillboardAdConfigurationContent (www.text);
					// Only a response whose success flag is true replaces the threshold; parse
					// errors are logged and ignored.
					if(configurationContent.success){
						SaveAdOnScreenThreshold (configurationContent.adOnScreenThreshold);
					}
				}catch(Exception e){
					Logger.DebugLog(LOG_TAG, "Configuration: Error: " + e.ToString());
				}
				UnityEngine.Object.Destroy(tempScript.gameObject);
			}, delegate (WWW www) {
				Logger.DebugLog(LOG_TAG, "Configuration: Error: " + www.error);
				UnityEngine.Object.Destroy(tempScript.gameObject);
			}));
		}		
	
		#endregion

		#region Collecting Stats
		
		internal void CollectStat(int adSpaceId, int billboardAdId, float areaInPercentage, int timeShownInMilliseconds){
			lock (StatCollectingLock) {
				HasNewStat = true;
				// The key joins both ids with a comma, so space 3 and ad 17 give "3,17".
				string key = adSpaceId+","+billboardAdId;
				if(StatsData.stats.ContainsKey (key)){
					if(StatsData.stats[key].data.ContainsKey(SessionID)){
						// With no time shown yet, the average stays as it is.
						if (StatsData.stats [key].data [SessionID].total_time_shown + timeShownInMilliseconds > 0) {
							// Time-weighted mean: an entry at 0.2 over 1000 ms plus a 0.5 sample
							// over 3000 ms gives (200 + 1500) / 4000 = 0.425, with 4000 ms total.
							StatsData.stats [key].data [SessionID].average_area = (StatsData.stats [key].data [SessionID].average_area * StatsData.stats [key].data [SessionID].total_time_shown + areaInPercentage * timeShownInMilliseconds) / (StatsData.stats [key].data [SessionID].total_time_shown + timeShownInMilliseconds);
						}
						StatsData.stats [key].data [SessionID].total_time_shown += timeShownInMilliseconds;
					} else {
						// The first sample of this session records the current time as
						// first_shown_timestamp.
						StatsData.stats [key].data.Add (SessionID, new BillboardAdStat (areaInPercentage, timeShownInMilliseconds, TimeUtils.GetCurrentUnixTimestamp()));
					}
				} else {
					StatsData.stats.Add (key, new BillboardAdStatCollection ());
					StatsData.stats [key].data.Add (SessionID, new BillboardAdStat (areaInPercentage, timeShownInMilliseconds, TimeUtils.GetCurrentUnixTimestamp()));
				}
				// Called on every sample, while the save itself throttles the actual file writes.
				SaveCurrentStatsIfNeeded ();
			}
		}

		private void LoadSavedStats(){
			lock (StatLoadingSavingLock) {
				if(File.Exists(SAVED_STAT_FILE_PATH)){
					try{
						// If decryption or parsing throws, StatsData keeps the empty instance from
						// its field initializer.
						StatsData = new BillboardAdStats (StringCipher.Decrypt (File.ReadAllText (SAVED_STAT_FILE_PATH), GetStatsPassPhrase()));
						// The parsing constructor stops early on a version mismatch, so Clear also
						// resets the version to the current one.
						if (StatsData.version != SDK.STAT_VERSION) {
							Logger.DebugLog (LOG_TAG, "Clearing StatsData");
							StatsData.Clear ();
						} else {
							Logger.DebugLog (LOG_TAG, "Correct StatsData");
							Logger.DebugLog (LOG_TAG, StatsData.ToJSON (SessionID));
						}
					}catch(Exception e){
						Logger.DebugLog(LOG_TAG, "Parsing Error: " + e.ToString());
					}
				}
			}
		}

		internal void SaveCurrentStatsIfNeeded(bool forced = false){
			lock (StatLoadingSavingLock) {
				// An unforced save needs a new stat, 30 seconds since the last write, and no send
				// in progress, so a stat 25 seconds after a write waits for a later call.
				if (!forced) {
					if (!HasNewStat) {
						return;
					}
					if (TimeUtils.GetCurrentUnixTimestamp () - LastStatSavingTimestamp < 30) { //30 seconds
						return;
					}
					if (StatIsSending) {
						return;
					}
				}
				Logger.DebugLog (LOG_TAG, "Saving Stat");
				// Writes the whole of StatsData, encrypted with the stats passphrase, in place of
				// the file.
				File.WriteAllText (SAVED_STAT_FILE_PATH, StringCipher.Encrypt (StatsData.ToJSON (), GetStatsPassPhrase()));
				HasNewStat = false;
				LastStatSavingTimestamp = TimeUtils.GetCurrentUnixTimestamp ();
			}
		}

		internal void SendStatIfPeriodReached(bool forced = false){
			lock (StatSendingLock) {
				if (StatIsSending) {
					return;
				}
				if (!forced) {
					if (TimeUtils.GetCurrentUnixTimestamp () - LastStatSendingTimestamp < 100) { //100 seconds
						return;
					}
				}
				// With no stats, nothing is sent and the send timer is not reset.
				if (StatsData.stats.Count == 0) {
					return;
				}
				Logger.DebugLog (LOG_TAG, "Sending Stat");
				StatIsSending = true; //mark as sending before unlocking
				// The forced save keeps the data on disk until a successful response triggers the
				// next forced save of the cleared set. The clone is a deep copy, so clearing
				// StatsData leaves the snapshot intact.
				SaveCurrentStatsIfNeeded (true);
				SendingStatsData = StatsData.Clone();
				StatsData.Clear();
				string url = STAT_COLLECTING_DOMAIN+"/billboard_ad/collect";
				var httpRequestController = new HttpRequestController ();
				WWWForm post = new WWWForm();
				// The posted JSON carries the session id, unlike the saved file.
				post.AddField ("stats", SendingStatsData.ToJSON(SessionID));
				Logger.DebugLog(LOG_TAG, SendingStatsData.ToJSON(SessionID));
				EmptyScript tempScript = new GameObject().AddComponent<EmptyScript>();
				tempScript.StartCoroutine(httpRequestController.HandleWWWRequest(url, post, delegate (WWW www) {
					Logger.DebugLog(LOG_TAG, "Response.text " + www.text);
					try{
						JSONNode json = JSON.Parse(www.text);
						// Success needs a present and true success field; anything else, including
						// a parse error, merges the snapshot back.
						if (!json ["success"].IsNull && json ["success"].AsBool) {
							SendingStatsData = null;
							// Rewrites the file with only the stats collected since the snapshot.
							SaveCurrentStatsIfNeeded(true);
						} else {
							StatsData.Merge(SendingStatsData);
							Logger.DebugLog(LOG_TAG, "Invalid Response");
						}
					}catch(Exception e){
						StatsData.Merge(SendingStatsData);
						Logger.DebugLog(LOG_TAG, "Error: " + e.ToString());
					}
					UnityEngine.Object.Destroy(tempScript.gameObject);
					StatIsSending = false;
				}, delegate (WWW www) {
					StatsData.Merge(SendingStatsData);
					Logger.DebugLog(LOG_TAG, "Error: " + www.error);
					UnityEngine.Object.Destroy(tempScript.gameObject);
					StatIsSending = false;
				}));
				// Set when the request starts, so the 100-second period runs from the send, not
				// from the response.
				LastStatSendingTimestamp = TimeUtils.GetCurrentUnixTimestamp ();
			}
		}

		/// <summary>
		/// Works like the threshold passphrase but under its own key. If the key is regenerated,
		/// the saved file no longer decrypts and LoadSavedStats starts from empty stats.
		/// </summary>
		private String GetStatsPassPhrase(){
			if (!String.IsNullOrEmpty (StatsPassPhrase)) {
				return StatsPassPhrase;
			}
			if (PlayerPrefs.HasKey ("BELLAVANK2")) {
				StatsPassPhrase = PlayerPrefs.GetString ("BELLAVANK2", "");
				if (!String.IsNullOrEmpty(StatsPassPhrase)) {
					return StatsPassPhrase;
				}
			}
			StatsPassPhrase = StringUtils.RandomString (32);
			PlayerPrefs.SetString ("BELLAVANK2", StatsPassPhrase);
			PlayerPrefs.Save ();
			return StatsPassPhrase;
		}

		/// <summary>
		/// Posts the ids and session once; the response is only logged, and nothing is saved or
		/// retried on error.
		/// </summary>
		internal void SendImpression(int adSpaceId, int billboardAdId){
			string url = STAT_COLLECTING_DOMAIN + "/billboard_ad/im";
			var httpRequestController = new HttpRequestController ();
			WWWForm post = new WWWForm();
			post.AddField ("ad_space_id", adSpaceId);
			post.AddField ("billboard_ad_id", billboardAdId);
			post.AddField ("session_id", SessionID);
			EmptyScript tempScript = new GameObject().AddComponent<EmptyScript>();
			tempScript.StartCoroutine(httpRequestController.HandleWWWRequest(url, post, delegate (WWW www) {
				Logger.DebugLog(LOG_TAG, "Response.text " + www.text);
				UnityEngine.Object.Destroy(tempScript.gameObject);
			}, delegate (WWW www) {
				Logger.DebugLog(LOG_TAG, "Error: " + www.error);
				UnityEngine.Object.Destroy(tempScript.gameObject);
			}));
		}

		#endregion
		
		#region Getters and Setters
		
		public static BillboardAdStatCollector Instance {
			get {
				return Nested.instance;
			}
		}
				
		#endregion

		#region Nested Class

		/// <summary>
		/// The static constructor of this nested class defers building the instance until Instance
		/// is first read, and CLR type initialization runs it once.
		/// </summary>
		class Nested {
			internal static readonly BillboardAdStatCollector instance;

			static Nested(){
				instance = new BillboardAdStatCollector();
			}
		}

		class BillboardAdConfigurationContent {
			public bool success{ get; set; }
			public float adOnScreenThreshold{ get; set; }

			public BillboardAdConfigurationContent(String str){
				JSONNode json = JSON.Parse(str);
				success = json ["success"].AsBool;
				adOnScreenThreshold = json ["ad_on_screen_threshold"].AsFloat;
			}
		}

		class BillboardAdStats {
			internal int version{ get; set; }
			internal Dictionary<string, BillboardAdStatCollection> stats{ get; set; }

			internal BillboardAdStats(){
				version = SDK.STAT_VERSION;
				stats = new Dictionary<string, BillboardAdStatCollection>();
			}

			/// <summary>
			/// Expected shape: {"version":2,"stats":{"3,17":{"&lt;session
			/// id&gt;":{"average_area":..,"total_time_shown":..,"first_shown_timestamp":..}}}}. On
			/// a version mismatch it returns with empty stats but keeps the parsed version.
			/// </summary>
			internal BillboardAdStats(String str){
				version = SDK.STAT_VERSION;
				stats = new Dictionary<string, BillboardAdStatCollection>();
				JSONNode json = JSON.Parse(str);
				version = json ["version"].AsInt;
				if (version != SDK.STAT_VERSION) {
					return;
				}
				JSONClass statsJson = json ["stats"].AsObject;
				foreach (KeyValuePair<string, JSONNode> kvp in statsJson) {
					BillboardAdStatCollection statCollection = new BillboardAdStatCollection ();
					stats.Add (kvp.Key, statCollection);
					foreach (KeyValuePair<string, JSONNode> kvp2 in kvp.Value.AsObject) {
						statCollection.data.Add (kvp2.Key, new BillboardAdStat (kvp2.Value ["average_area"].AsFloat, kvp2.Value ["total_time_shown"].AsInt, kvp2.Value ["first_shown_timestamp"].AsInt));
					}
				}
			}

			/// <summary>
			/// session_id is included only when given, so saves omit it while posts and logs
			/// include it.
			/// </summary>
			internal String ToJSON(String SessionID = null){
				if (stats == null) {
					return "{}";
				}
				JSONNode statsJson = new JSONClass ();
				foreach (KeyValuePair<string, BillboardAdStatCollection> kvp in stats) {
					statsJson [kvp.Key] = kvp.Value.ToJSONNode();
				}
				JSONNode json = new JSONClass ();
				json ["version"] = new JSONData (version);
				json ["stats"] = statsJson;
				if (!String.IsNullOrEmpty (SessionID)) {
					json ["session_id"] = SessionID;
				}
				return json.ToString ();
			}

			/// <summary>
			/// Deep copy through a JSON round trip, without a session id.
			/// </summary>
			internal BillboardAdStats Clone(){
				return new BillboardAdStats (ToJSON ());
			}

			internal void Clear(){
				version = SDK.STAT_VERSION;
				stats = new Dictionary<string, BillboardAdStatCollection>();
			}

			/// <summary>
			/// For each session it uses the same time-weighted average as CollectStat, sums the
			/// times, and keeps the earlier first_shown_timestamp. Missing entries are copied into
			/// new BillboardAdStat objects, so the two sets share no instances.
			/// </summary>
			internal void Merge(BillboardAdStats NewStatsData){
				if (NewStatsData == null) {
					return;
				}
				Logger.DebugLog (LOG_TAG, "Merging");
				foreach (KeyValuePair<string, BillboardAdStatCollection> kvp in NewStatsData.stats) {
					if (stats.ContainsKey(kvp.Key)) {
						foreach (KeyValuePair<string, BillboardAdStat> kvp2 in kvp.Value.data) {
							if (stats[kvp.Key].data.ContainsKey(kvp2.Key)){
								if (stats [kvp.Key].data [kvp2.Key].total_time_shown + kvp2.Value.total_time_shown > 0) {
									stats [kvp.Key].data [kvp2.Key].average_area = (stats [kvp.Key].data [kvp2.Key].average_area * stats [kvp.Key].data [kvp2.Key].total_time_shown + kvp2.Value.average_area * kvp2.Value.total_time_shown) / (stats [kvp.Key].data [kvp2.Key].total_time_shown + kvp2.Value.total_time_shown);
								}
								stats [kvp.Key].data [kvp2.Key].total_time_shown += kvp2.Value.total_time_shown;
								stats [kvp.Key].data [kvp2.Key].first_shown_timestamp = Math.Min (stats [kvp.Key].data [kvp2.Key].first_shown_timestamp, kvp2.Value.first_shown_timestamp);
							} else {
								stats [kvp.Key].data.Add (kvp2.Key, new BillboardAdStat (kvp2.Value.average_area, kvp2.Value.total_time_shown, kvp2.Value.first_shown_timestamp));
							}
						}
					} else {
						stats.Add (kvp.Key, new BillboardAdStatCollection ()); // Key not found in StatsData. Copy all values from NewStatsData.
						foreach (KeyValuePair<string, BillboardAdStat> kvp2 in kvp.Value.data) {
							stats [kvp.Key].data.Add (kvp2.Key, new BillboardAdStat (kvp2.Value.average_area, kvp2.Value.total_time_shown, kvp2.Value.first_shown_timestamp));
						}
					}
				}
				Logger.DebugLog (LOG_TAG, ToJSON(SessionID));
			}
		}

		class BillboardAdStatCollection {
			internal Dictionary<string, BillboardAdStat> data{ get; set; }

			internal BillboardAdStatCollection(){
				data = new Dictionary<string, BillboardAdStat>();
			}

			internal JSONNode ToJSONNode(){
				JSONNode json = new JSONClass ();
				foreach (KeyValuePair<string, BillboardAdStat> kvp in data) {
					json [kvp.Key] = kvp.Value.ToJSONNode();
				}
				return json;
			}
		}

		/// <summary>
		/// One session's figures for one placement: time-weighted average area, total milliseconds
		/// shown, and the Unix time of the first sample.
		/// </summary>
		class BillboardAdStat {
			internal float average_area{ get; set; }
			internal int total_time_shown{ get; set; }
			internal int first_shown_timestamp{ get; set; }

			internal BillboardAdStat(float average_area, int total_time_shown, int first_shown_timestamp){
				this.average_area = average_area;
				this.total_time_shown = total_time_shown;
				this.first_shown_timestamp = first_shown_timestamp;
			}

			internal JSONNode ToJSONNode(){
				JSONNode json = new JSONClass ();
				json ["average_area"] = new JSONData (average_area);
				json ["total_time_shown"] = new JSONData (total_time_shown);
				json ["first_shown_timestamp"] = new JSONData (first_shown_timestamp);
				return json;
			}
		}
		#endregion
	}
}
