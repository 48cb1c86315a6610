// Stand-in for the BellaVan content and ad service (shared/bellavan-api.md): answers contents, ads, VAST documents,
// impressions, tracking and billboard statistics from a catalog file, serves the media beside it, and writes one line
// to standard output for every request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace BellaVanService
{
	public class ServiceStandIn : IDisposable
	{
		readonly HttpListener listener = new HttpListener();
		readonly JsonNode catalog;
		readonly string mediaFolder;
		readonly List<string> requests = new List<string>();

		public string BaseUrl { get; }

		/// <summary>While set, billboard statistics are answered with success false.</summary>
		public bool RefuseStats { get; set; }

		public ServiceStandIn(int port, string catalogPath = null)
		{
			catalogPath = catalogPath ?? Path.Combine(AppContext.BaseDirectory, "catalog.json");
			catalog = JsonNode.Parse(File.ReadAllText(catalogPath));
			string beside = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(catalogPath)), "media");
			mediaFolder = Directory.Exists(beside) ? beside : Path.Combine(AppContext.BaseDirectory, "media");
			BaseUrl = "http://127.0.0.1:" + port;
			listener.Prefixes.Add(BaseUrl + "/");
			listener.Prefixes.Add("http://localhost:" + port + "/");
			listener.Start();
			Task.Run(Serve);
		}

		public static int FreePort()
		{
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		/// <summary>The log lines so far, each "METHOD /path?query field=value ...".</summary>
		public string[] Requests { get { lock (requests) return requests.ToArray(); } }

		public void Dispose() { listener.Close(); }

		async Task Serve()
		{
			while (listener.IsListening) {
				HttpListenerContext context;
				try { context = await listener.GetContextAsync(); } catch (Exception) { return; }
				_ = Task.Run(() => Handle(context));
			}
		}

		void Handle(HttpListenerContext context)
		{
			HttpListenerRequest request = context.Request;
			string path = request.Url.AbsolutePath;
			var form = request.HasEntityBody ? HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd()) : null;
			string line = request.HttpMethod + " " + request.Url.PathAndQuery + (form == null ? "" : " " + string.Join(" ", form.AllKeys.Select(k => k + "=" + form[k])));
			lock (requests) requests.Add(line);
			Console.WriteLine("service: " + line);

			string[] parts = path.Trim('/').Split('/');
			byte[] body;
			string type = "application/json";
			int status = 200;
			if (path.StartsWith("/api/v2/content/")) {
				body = Answer(catalog["contents"]?[parts[3]], "Unknown content " + parts[3]);
			} else if (path.StartsWith("/api/v2/vr_ad/")) {
				body = Answer(catalog["ad_spaces"]?[parts[3]], "Unknown ad space " + parts[3]);
			} else if (path == "/api/v2/billboard_ad/configuration") {
				body = Answer(new JsonObject { ["ad_on_screen_threshold"] = catalog["billboard"]?["ad_on_screen_threshold"]?.DeepClone() ?? 0.05 }, null);
			} else if (path == "/billboard_ad/collect" && RefuseStats) {
				body = Answer(null, "Statistics refused");
			} else if (path == "/vr_ad/im" || path.StartsWith("/billboard_ad/") || path.StartsWith("/track/")) {
				body = Answer(new JsonObject(), null);
			} else if (path.StartsWith("/vast/") && catalog["vast"]?[Path.GetFileNameWithoutExtension(path)] is JsonNode vast) {
				body = Encoding.UTF8.GetBytes(Vast(Path.GetFileNameWithoutExtension(path), vast));
				type = "application/xml";
			} else if (path.StartsWith("/media/") && File.Exists(Path.Combine(mediaFolder, Path.GetFileName(path)))) {
				body = File.ReadAllBytes(Path.Combine(mediaFolder, Path.GetFileName(path)));
				type = path.EndsWith(".png") ? "image/png" : "video/mp4";
			} else {
				body = Encoding.UTF8.GetBytes("Not Found");
				type = "text/plain";
				status = 404;
			}
			context.Response.StatusCode = status;
			context.Response.ContentType = type;
			context.Response.OutputStream.Write(body, 0, body.Length);
			context.Response.Close();
		}

		/// <summary>The catalog entry with "success" beside it and its "/..." paths made urls of this service; or the error.</summary>
		byte[] Answer(JsonNode entry, string error)
		{
			JsonObject answer = entry == null
				? new JsonObject { ["success"] = false, ["error"] = new JsonObject { ["code"] = 404, ["message"] = error } }
				: (JsonObject)Absolute(entry.DeepClone());
			answer["success"] = entry != null;
			return Encoding.UTF8.GetBytes(answer.ToJsonString());
		}

		JsonNode Absolute(JsonNode node)
		{
			if (node is JsonObject obj) {
				foreach (string key in obj.Select(p => p.Key).ToList()) obj[key] = Absolute(obj[key]?.DeepClone());
			} else if (node is JsonArray array) {
				for (int i = 0; i < array.Count; i++) array[i] = Absolute(array[i]?.DeepClone());
			} else if (node is JsonValue value && value.TryGetValue(out string text) && text.StartsWith("/")) {
				return JsonValue.Create(BaseUrl + text);
			}
			return node;
		}

		string Vast(string id, JsonNode vast)
		{
			string trackings = string.Concat(new[] { "firstQuartile", "midpoint", "thirdQuartile", "complete" }.Select(e =>
				"<Tracking event=\"" + e + "\"><![CDATA[" + BaseUrl + "/track/" + id + "/" + e + "]]></Tracking>"));
			return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><VAST version=\"3.0\"><Ad id=\"" + id + "\"><InLine><AdSystem>stand-in</AdSystem>"
				+ "<AdTitle>ad " + id + "</AdTitle><Impression/><Creatives><Creative><Linear><Duration>" + vast["duration"] + "</Duration>"
				+ "<TrackingEvents>" + trackings + "</TrackingEvents><MediaFiles><MediaFile delivery=\"progressive\" type=\"video/mp4\" width=\"320\" height=\"180\">"
				+ "<![CDATA[" + BaseUrl + vast["media"] + "]]></MediaFile></MediaFiles></Linear></Creative></Creatives></InLine></Ad></VAST>";
		}
	}
}
