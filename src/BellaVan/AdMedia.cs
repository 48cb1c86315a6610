/*
 * Copies a media item's URL, numeric content id and source from a JSON node.
 */
using SimpleJSON;

namespace BellaVan
{
	public class AdMedia
	{
		public string url { set; get; }
		public int contentId { set; get; }
		public string source { set; get; }

		public AdMedia (JSONNode jNode)
		{
			url = jNode ["url"];
			contentId = jNode ["contentId"].AsInt;
			source = jNode ["source"];
		}
	}
}
