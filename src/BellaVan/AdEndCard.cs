/*
 * Copies an end card's image, notification text and call-to-action from a JSON node; AdEndCardCTA
 * parses the call-to-action.
 */
using SimpleJSON;

namespace BellaVan
{
	public class AdEndCard
	{
		public string img { set; get; }
		public string notificationText { set; get; }
		public AdEndCardCTA cta { set; get; }

		public AdEndCard (JSONNode jNode)
		{
			img = jNode ["img"];
			notificationText = jNode ["notificationText"];
			cta = new AdEndCardCTA (jNode ["cta"]);
		}
	}
}
