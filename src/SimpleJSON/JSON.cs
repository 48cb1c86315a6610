/*
 * A static entry point that passes the string straight to JSONNode.Parse.
 */
namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string jsonString)
		{
			return JSONNode.Parse(jsonString);
		}
	}
}
