/*
 * Lists ad impression kinds with fixed values zero through three.
 */
namespace BellaVan{	
	public enum AdImpressionType{
		Direct = 0,
		BellavanAdNetwork = 1,
		Passback = 2,
		Unsupported = 3
	}
}
