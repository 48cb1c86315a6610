using UnityEngine;
using UnityEditor;
using UnityEditor.Callbacks;

#if UNITY_IOS
using UnityEditor.iOS.Xcode;
#endif

#if UNITY_ANDROID
#endif

public class BellaVanPos : MonoBehaviour
{
    public enum AdUnitType
    {
        Vertical,
        Horizontal
    };
    public AdUnitType displayType = AdUnitType.Vertical;
}
