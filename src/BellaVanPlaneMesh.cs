using UnityEngine;

[ExecuteInEditMode, RequireComponent (typeof (MeshFilter))]
public class BellaVanPlaneMesh : MonoBehaviour
{
	public enum AdUnitType
	{
		Vertical,
		Horizontal
	};

	public Material placeHolderMaterial;
	public AdUnitType displayType = AdUnitType.Vertical;

	// Use this for initialization
	void Start ()
	{
		if (transform.gameObject.GetComponent<MeshFilter>().sharedMesh == null) {
			#if UNITY_WSA && !UNITY_EDITOR
			MeshFilter filter = transform.gameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
			filter.mesh = displayType == AdUnitType.Vertical ? CreateMesh(2, 3) : CreateMesh(3, 1.5f);
			#else
			MeshFilter filter = transform.gameObject.GetComponent(typeof(MeshFilter)) as MeshFilter;
			filter.mesh = displayType == AdUnitType.Vertical ? CreateMesh(2, 3) : CreateMesh(3, 1.5f);
			#endif
				
			MeshRenderer mr = transform.gameObject.AddComponent(typeof(MeshRenderer)) as MeshRenderer;
			Material mat = new Material(placeHolderMaterial);
			mat.shader = Shader.Find("Unlit/Texture");
			Texture2D texture = new Texture2D(1, 1);
			texture.SetPixel(0, 0, Color.gray);
			texture.Apply();
			mat.mainTexture = texture;
			mr.sharedMaterial = mat;
		}
	}
	
	// Update is called once per frame
	void Update ()
	{
		
	}

	Mesh CreateMesh (float width, float height)
	{
		Mesh m = new Mesh();
		m.name = "BellaVanPlaneMesh";
		m.vertices = new Vector3[] {
			new Vector3(width, -height, 0.01f),
			new Vector3(-width, -height, 0.01f),
			new Vector3(-width, height, 0.01f),
			new Vector3(width, height, 0.01f)
		};
		m.uv = new Vector2[] {
			new Vector2 (1, 0),
			new Vector2 (0, 0),
			new Vector2 (0, 1),
			new Vector2 (1, 1)
		};
		m.triangles = new int[] { 0, 1, 2, 0, 2, 3};
		m.RecalculateNormals();

		return m;
	}
}
