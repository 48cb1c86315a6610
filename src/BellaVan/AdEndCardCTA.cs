/*
 * Copies a call-to-action's text and action strings from a JSON node.
 */
using SimpleJSON;

namespace BellaVan
{
	public class AdEndCardCTA
	{
		public string text { set; get; }
		public string action { set; get; }

		public AdEndCardCTA (JSONNode jNode)
		{
			text = jNode ["text"];
			action = jNode ["action"];
		}
	}
}
