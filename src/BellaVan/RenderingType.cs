/*
 * Lists nine rendering kinds with explicit values zero through eight.
 */
namespace BellaVan{	
	public enum RenderingType{
		Video360Mono = 0,
		Video360Stereo = 1,
		Video180Mono = 2,
		Video180Stereo = 3,
		Video2D = 4,
		Image2D = 5,
		Image2DPanorama = 6,
		Image360Mono = 7,
		Image360Stereo = 8
	}
}
