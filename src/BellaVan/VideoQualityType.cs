/*
 * Lists five video quality levels with explicit values zero through four.
 */
namespace BellaVan{	
	public enum VideoQualityType{
		Quality480P = 0,
		Quality720P = 1,
		Quality1080P = 2,
		Quality4K = 3,
		Quality8K = 4
	}
}
