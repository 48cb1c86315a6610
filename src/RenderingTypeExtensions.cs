using BellaVan;

/// <summary>
/// The flat rendering types, which RefreshBellaVanAdLogoVisibility groups together.
/// </summary>
public static class RenderingTypeExtensions
{
	public static bool IsIn2DMode(this RenderingType renderingType)
	{
		return renderingType == RenderingType.Video2D || renderingType == RenderingType.Image2D || renderingType == RenderingType.Image2DPanorama;
	}
}
