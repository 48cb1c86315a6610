using UnityEngine;
using UnityEditor;

/// <summary>
/// The string must match BellaVanPos's displayType field, or FindProperty returns null.
/// </summary>
[CustomEditor(typeof(BellaVanPos))]
public class BellaVanPosEditor : Editor
{
	SerializedProperty displayTypeProp;
		
	void OnEnable()
	{
		displayTypeProp = serializedObject.FindProperty ("displayType");
	}
}
