/*
 * Drives a pair of eye cameras under a wrapper object. In VR mode they show two side-by-side
 * viewports over a background camera; otherwise one camera fills the screen.
 * RecalculateCameraRectIfNeeded does all the layout. Update runs it every frame but it only acts
 * when the screen size or VR mode differs from the values cached at its last run. Property setters
 * force it to run at once. When bellavanWorld is set, the layer properties become per-eye culling
 * masks. setCorrectionFactor is separate: it shifts each eye's projection sideways through
 * SetVanishingPoint.
 */
using UnityEngine;

public class BellaVanCameraController : MonoBehaviour
{
    public GameObject cameraWrapper;
    public Camera blackBGCamera;
    public Camera leftCamera;
    public Camera rightCamera;
    public GameObject logoAd;
    public GameObject retical;
    public GameObject reticalProgress;
    public GameObject stereoSeparator;
    public OpenDiveSensor sensor;

    /// <summary>
    /// Serialized so the inspector edits it directly; only the property setter also updates the
    /// separator and the camera layout.
    /// </summary>
    [SerializeField]
    private bool _VRModeEnabled = true;
    public bool VRModeEnabled {
        get
        {
            return _VRModeEnabled;
        }
        set
        {
            _VRModeEnabled = value;
            stereoSeparator.SetActive(value);
            RecalculateCameraRectIfNeeded(true);
        }
    }
    /// <summary>
    /// Runs in the editor when inspector values change, routing the serialized value through the
    /// setter so the separator and viewports follow the checkbox.
    /// </summary>
    void OnValidate(){
        VRModeEnabled = _VRModeEnabled;
    }

    /// <summary>
    /// A plain field with no setter, so a change only shows at the next forced recalculation or the
    /// next screen or mode change.
    /// </summary>
    public bool bellavanWorld = false;

    private int _bellavanLeftWorldLayer;
    public int bellavanLeftWorldLayer {
        get
        {
            return _bellavanLeftWorldLayer;
        }
        set
        {
            // Each layer setter forces a recalculation so the culling masks pick up the new layer
            // at once.
            _bellavanLeftWorldLayer = value;
            RecalculateCameraRectIfNeeded(true);
        }
    }
    private int _bellavanRightWorldLayer;
    public int bellavanRightWorldLayer {
        get
        {
            return _bellavanRightWorldLayer;
        }
        set
        {
            _bellavanRightWorldLayer = value;
            RecalculateCameraRectIfNeeded(true);
        }
    }
    private int _bellavanCommonWorldLayer;
    public int bellavanCommonWorldLayer {
        get
        {
            return _bellavanCommonWorldLayer;
        }
        set
        {
            _bellavanCommonWorldLayer = value;
            RecalculateCameraRectIfNeeded(true);
        }
    }


    // Use this for initialization
    public void Start ()
    {
    }
    
	// Update is called once per frame
	public void Update ()
    {
        // An unforced call: it is a cheap check each frame and does real work only after a resize
        // or a mode change.
        RecalculateCameraRectIfNeeded ();
    }

	/// <summary>
	/// Values applied at the last recalculation; they start at 0 and false, and any mismatch with
	/// the current screen or mode triggers a new layout.
	/// </summary>
	int currentScreenWidth = 0;
	int currentScreenHeight = 0;
	bool currentVRModeEnabled = false;
	private void RecalculateCameraRectIfNeeded(bool force = false) {
        int width = Screen.width;
		int height = Screen.height;

		if (!force &&
			currentVRModeEnabled == VRModeEnabled &&
			width == currentScreenWidth &&
			height == currentScreenHeight) {
			return;
		}

  		if (VRModeEnabled) {
            blackBGCamera.gameObject.SetActive(true);
            leftCamera.gameObject.SetActive(true);
            rightCamera.gameObject.SetActive(true);

            if (bellavanWorld) {
                // Each layer is one bit; e.g. left layer 8 and common layer 9 give 256 | 512 =
                // 768, so each eye sees its own layer plus the shared one.
                leftCamera.cullingMask = (1 << bellavanLeftWorldLayer) | (1 << bellavanCommonWorldLayer);
                rightCamera.cullingMask = (1 << bellavanRightWorldLayer) | (1 << bellavanCommonWorldLayer);
            } else {
                // -1 sets every bit, so both eyes render all layers.
                leftCamera.cullingMask = -1;
                rightCamera.cullingMask = -1;
            }

            // Only the left camera is moved, 0.03 units left of its parent; the right camera keeps
            // whatever local position it has.
            leftCamera.transform.localPosition = new Vector3(-0.03f,0,0);
            retical.transform.localPosition = new Vector3(0.012f,retical.transform.localPosition.y,retical.transform.localPosition.z);
            reticalProgress.transform.localPosition = new Vector3(0.012f,reticalProgress.transform.localPosition.y,reticalProgress.transform.localPosition.z);
            if (logoAd != null) logoAd.transform.localPosition = new Vector3(0,logoAd.transform.localPosition.y,logoAd.transform.localPosition.z);

            float dpi = Screen.dpi;
            float xInInches = width / dpi;
            float yInInches = height / dpi;
            // Default viewport for each eye: half the screen width and the full height.
            float rectWidth = .5f;
            float rectHeight = 1;
            // Caps the pair at 4.1 by 2.3 inches; e.g. a 6-inch width gives each eye about 0.34.
            // A dpi of 0 means the size is unknown, and nothing is capped.
            if (dpi > 0 && xInInches > 4.1) rectWidth = 4.1f / xInInches/2;
            // e.g. a screen 3 inches high gives rectHeight = 2.3 / 3 ≈ 0.77.
            if (dpi > 0 && yInInches > 2.3) rectHeight = 2.3f / yInInches;
                
            // The left viewport ends at x = 0.5 and the right one starts there, so the pair stays
            // centred horizontally; both sit on the bottom edge (y = 0).
            leftCamera.rect = new Rect(.5f-rectWidth,0,rectWidth,rectHeight);
            rightCamera.rect = new Rect(.5f,0,rectWidth,rectHeight);
        } else {

            // Mono mode: only the left camera stays active and fills the screen, while the right
            // one gets an empty rect and mask 0 so it draws nothing.
            blackBGCamera.gameObject.SetActive(false);
            leftCamera.gameObject.SetActive(true);
            rightCamera.gameObject.SetActive(false);

            if (bellavanWorld) {
                leftCamera.cullingMask = (1 << bellavanLeftWorldLayer) | (1 << bellavanCommonWorldLayer);
                rightCamera.cullingMask = 0;
            } else {
                leftCamera.cullingMask = -1;
                rightCamera.cullingMask = 0;
            }
                
            leftCamera.transform.localPosition = new Vector3(0,0,0);            
            retical.transform.localPosition = new Vector3(0,retical.transform.localPosition.y,retical.transform.localPosition.z);
            reticalProgress.transform.localPosition = new Vector3(0,reticalProgress.transform.localPosition.y,reticalProgress.transform.localPosition.z);
            if (logoAd != null) logoAd.transform.localPosition = new Vector3(-0.012f,logoAd.transform.localPosition.y,logoAd.transform.localPosition.z);

            leftCamera.rect = new Rect(0,0,1,1);
            rightCamera.rect = new Rect(0,0,0,0);

        }
		// Caches what was just applied so the next unforced call can skip.
		currentScreenWidth = width;
		currentScreenHeight = height;
		currentVRModeEnabled = VRModeEnabled;

	}

    /// <summary>
    /// Recovers the near-plane width and height from the current projection (m00 = 2n/w, m11 =
    /// 2n/h), then rebuilds the frustum shifted by perspectiveOffset. Left and bottom are rebuilt
    /// from the centre each time, so repeated calls with the same offset give the same matrix
    /// rather than adding up. Once assigned, Unity uses this matrix instead of deriving one from
    /// the field of view.
    /// </summary>
    private void SetVanishingPoint(Camera cam, Vector2 perspectiveOffset) {
        Matrix4x4 p = cam.projectionMatrix;

        float w = 2.0f * cam.nearClipPlane / p.m00;
        float h = 2.0f * cam.nearClipPlane / p.m11;

        float left = -w / 2 - perspectiveOffset.x;
        float right = left + w;
        float bottom = -h / 2 - perspectiveOffset.y;
        float top = bottom + h;

        cam.projectionMatrix = PerspectiveOffCenter(left, right, bottom, top, cam.nearClipPlane, cam.farClipPlane);
    }

    /// <summary>
    /// Builds the standard OpenGL-style off-centre frustum matrix. a and b move the centre of
    /// projection, c and d map depth between near and far into clip space, and e = -1 puts -z into
    /// w for the perspective divide.
    /// </summary>
    private static Matrix4x4 PerspectiveOffCenter(float left, float right, float bottom, float top, float near, float far) {
        float x = 2.0F * near / (right - left);
        float y = 2.0F * near / (top - bottom);
        float a = (right + left) / (right - left);
        float b = (top + bottom) / (top - bottom);
        float c = -(far + near) / (far - near);
        float d = -(2.0F * far * near) / (far - near);
        float e = -1.0F;
        Matrix4x4 m = new Matrix4x4();
        m[0, 0] = x;
        m[0, 1] = 0;
        m[0, 2] = a;
        m[0, 3] = 0;
        m[1, 0] = 0;
        m[1, 1] = y;
        m[1, 2] = b;
        m[1, 3] = 0;
        m[2, 0] = 0;
        m[2, 1] = 0;
        m[2, 2] = c;
        m[2, 3] = d;
        m[3, 0] = 0;
        m[3, 1] = 0;
        m[3, 2] = e;
        m[3, 3] = 0;
        return m;
    }

    float offset = 0;
    float correctionfactor = 0;
    /// <summary>
    /// offset is ten times fac and is applied in opposite directions to the two eyes; e.g. fac 0.01
    /// shifts the left frustum 0.1 toward negative x on the near plane and the right frustum 0.1
    /// toward positive x.
    /// </summary>
    public void setCorrectionFactor(float fac) {
        offset = fac * 10;
        correctionfactor = fac;
        SetVanishingPoint(leftCamera, new Vector2(offset, 0));
        SetVanishingPoint(rightCamera, new Vector2(-offset, 0));
    }

    public Quaternion Orientation
    {
        get
        {
            // World rotation of the wrapper, not of either eye camera.
            return cameraWrapper.transform.rotation;
        }
    }

}
