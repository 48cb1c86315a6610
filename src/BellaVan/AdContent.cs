/*
 * Turns an ad description JSON string into typed fields. The "type" string selects the impression
 * kind, "media" and the two end-card nodes become their own objects, and the numeric and flag
 * fields are read through SimpleJSON's AsInt and AsBool.
 */
using SimpleJSON;

namespace BellaVan
{
	public class AdContent
	{
		public AdImpressionType type { get; set; }
		public AdMedia media { get; set; }
		public int backupAdId { get; set; }
		public bool skippable { get; set; }
		public bool backupAdSkippable { get; set; }
		public int skipTime { get; set; }
		public int backupAdSkipTime { get; set; }
		public AdEndCard endCard { get; set; }
		public AdEndCard backupAdEndCard { get; set; }
		public string adType { get; set; }


		public AdContent (string str)
		{
			JSONNode jNode = JSON.Parse (str);
			// Any value other than the three known strings falls to Unsupported.
			switch ((string)jNode ["type"]) {
			case "direct":
				this.type = AdImpressionType.Direct;
				break;
			case "bellavan":
				this.type = AdImpressionType.BellavanAdNetwork;
				break;
			case "passback":
				this.type = AdImpressionType.Passback;
				break;
			default:
				this.type = AdImpressionType.Unsupported;
				break;
			}
			this.adType = jNode ["ad_type"];
			this.media = new AdMedia(jNode["media"]);
			this.backupAdId = jNode ["backupAdId"].AsInt;
			this.skippable = jNode ["skippable"].AsBool;
			this.backupAdSkippable = jNode ["backupAdSkippable"].AsBool;
			this.skipTime = jNode ["skipTime"].AsInt;
			this.backupAdSkipTime = jNode ["backupAdSkipTime"].AsInt;
			// An end card stays null when its key is absent, so readers such as VRAd must handle a
			// null card.
			if (jNode ["endCard"] != null) {
				this.endCard = new AdEndCard (jNode ["endCard"]);
			} else {
				this.endCard = null;
			}
			if (jNode ["backupAdEndCard"] != null) {
				this.backupAdEndCard = new AdEndCard (jNode ["backupAdEndCard"]);
			} else {
				this.backupAdEndCard = null;
			}
		}
	}
}
