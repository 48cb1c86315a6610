/*
 * Inspector for BellaVanTexture that caches its sampleTexture and preview serialized properties
 * when the inspector is enabled.
 */
using UnityEngine;
using UnityEditor;

[CustomEditor(typeof(BellaVanTexture))]
public class BellaVanTextureEditor : Editor
{
    SerializedProperty sampleTextureProp;
    SerializedProperty previewProp;

    void OnEnable()
    {
        sampleTextureProp = serializedObject.FindProperty ("sampleTexture");
        previewProp = serializedObject.FindProperty ("preview");
    }
}
