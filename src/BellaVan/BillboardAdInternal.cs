using System;

namespace BellaVan
{
	/// <summary>
	/// The service's two addresses, read once from the environment; unset, both are the local service stand-in.
	/// </summary>
	internal class BillboardAdInternal
	{
		internal static readonly string SERVICE_DOMAIN = Setting ("BELLAVAN_SERVICE_DOMAIN");
		internal static readonly string STAT_COLLECTING_DOMAIN = Setting ("BELLAVAN_STAT_COLLECTING_DOMAIN");

		private static string Setting(string name) {
			string value = Environment.GetEnvironmentVariable (name);
			return String.IsNullOrEmpty (value) ? "http://localhost:5080" : value.TrimEnd ('/');
		}
	}
}
