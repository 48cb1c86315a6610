/*
 * Holds the SDK version string and the version expected of saved stats.
 */
namespace BellaVan{	
	public static class SDK {
		public const string SDK_VERSION = "2.5.3";
		internal const int STAT_VERSION = 2;
	}
}
