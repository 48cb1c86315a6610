using UnityEngine;

public class BellaVanTexture : MonoBehaviour
{
    public Texture sampleTexture;
    public bool preview;
}
