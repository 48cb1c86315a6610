// Stand-in for the OpenDive head-tracking plug-in script: BellaVanCameraController holds one and calls nothing on it.
using UnityEngine;

public class OpenDiveSensor : MonoBehaviour
{
}
