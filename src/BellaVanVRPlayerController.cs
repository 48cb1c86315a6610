/*
 * Drives a persistent video and image player for flat screens and VR headsets, wiring a
 * MovieTexturePlayerCtrl, a 3D playback-controls controller, and both 2D overlay and 3D
 * world-space UI together. Content starts through PlayAd or InternalLoadAndPlay, which picks a
 * RenderingType and shows either the left/right spheres or the flat 2D plane and canvas. It then
 * waits for the player's first-frame event to attach the video texture. Update runs every frame:
 * it mirrors position and duration into the 3D controls, drives countdowns, skip buttons, fades
 * and head-following rotations, and turns the world from mouse drags when no VR view is on. The
 * CardboardEnabled setter re-applies every mode-dependent visibility, so it must run again
 * whenever related state such as the end-card flag changes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using UnityEngine.UI;
using BellaVan;
using System;

public class BellaVanVRPlayerController : MonoBehaviour
{
    public delegate void ClickAction();
    /// <summary>
    /// Signature for OnError; the code raises it with code 5 and a text on the ad load timeout, and
    /// with 0 and an empty text on player errors.
    /// </summary>
    public delegate void ErrorAction(int errorCode, String errorMessage);
    /// <summary>
    /// Signature for OnVideoPositionUpdated, raised each frame with the position held before this
    /// frame's refresh and the player's duration as an int.
    /// </summary>
    public delegate void UpdateAction(float currentVideoPosition, int videoDuration);

    /// <summary>
    /// True while an end card is up; it keeps the 3D controls, countdown and overlay skip button
    /// hidden and forces the reticle to show in VR.
    /// </summary>
    private bool isEndCardShown = false;

    /*************/
    // COMPONENTS

    // Controllers
    public PlaybackControls3DController playbackControls3DController;

    // Texture
    public Texture textureBlank;

    // Left & Right camera
    public GameObject leftCamWrapper;
    public GameObject rightCamWrapper;

    public Camera leftCam;
    public Camera rightCam;
    
    // Cameras (In case of non-VR mode where native VR is unavailable)
    public BellaVanCameraController bellavanVRCam;
    public Camera bellavanVRLeftCam;
    public Camera bellavanVRRightCam;

    // Reticals
    public GameObject normalCamRetical;
    public GameObject bellavanVRCamRetical;

    // Progress bars
    public GameObject normalCamProgress;
    public GameObject bellavanVRCamProgress;

    // Layers
    private int bellavanLeftWorldLayer = 24;
    private int bellavanRightWorldLayer = 25;
    private int bellavanCommonWorldLayer = 26;

    // Popup dialog (as world object)
    public GameObject popupAlertArea3D;
    public GameObject loading3D;
    public GameObject loading3DText;
    public GameObject dialog3D;
    public GameObject dialog3DText;
    public VRButton btnCloseDialog3D;
    
	// Popup dialog (as overlay)
	public GameObject popupAlertArea2D;
    public GameObject loading2D;
    public GameObject loading2DText;
    public GameObject dialog2D;
    public GameObject dialog2DText;
    public Button btnCloseDialog2D;

    // Environment
    public GameObject leftWorld;
    public GameObject rightWorld;

    // 2D Player
    public GameObject world2D;
    public GameObject plane2DBackground;
    public GameObject plane2D;
    public GameObject playerCanvas2D;

    // Skip ad Button (2D)
    public VRButton btnSkipAd2D;

    // Logos
    public GameObject btnLogo;
    public GameObject btnLogoAd;

    public GameObject logoAd3D;
    public GameObject logoAd2DMode;

    // Button
    public Button btnSkipAdOverlay;

    // Flip screen prompt
    public GameObject imgFlipScreen;

	// End card
	public GameObject endCardArea3D;
	public GameObject endCardArea2D;

    // End card text information (2D)
    public Button btnEndCardCTA;
    public Button btnEndCardNotNow;
    public Text btnEndCardCTAText;
    public RawImage endCardBannerImage2D;

    // End card text information (3D)
    public VRButton btnEndCardCTA3D;
    public VRButton btnEndCardNotNow3D;
    public TextMesh btnEndCardCTA3DText;
    public GameObject endCardBannerImage3D;

    /// <summary>
    /// End-card settings filled by SetEndCardInformation; when endCardNeeded is false, the end of
    /// an ad goes straight to close and unload.
    /// </summary>
    private Boolean endCardNeeded = false;
    private string endCardImageUrl = null;
    private string endCardCTAText = "";
    private string endCardCTAActionUrl = null;
    private string endCardNotificationLabel = "Learn More";

    // Toast
    public GameObject notificationsAlertArea3D;
    public GameObject notificationsAlertAndroid;
    public GameObject notificationsAlertiOS;

    // Countdown
    public GameObject countdownArea2D;
    public GameObject countdownText2D;

    // MovieTexture Core (Android/iOS)
    public MovieTexturePlayerCtrl movieTexturePlayerCtrl;
	/// <summary>
	/// Base scale of the 2D plane before RefreshPlane2DDimension multiplies it by the view factor;
	/// x follows the content width and z its height, recomputed from each texture's aspect.
	/// </summary>
	private Vector3 plane2DDimension = new Vector3(0.006f, 0.004f, 0.004f);
	/// <summary>
	/// playingMedia and timeStartPlayStamp are set when a load starts and feed the 5-second ad load
	/// timeout in Update; videoFirstFrameReady gates texture reloads and the big play button.
	/// </summary>
	private bool playingMedia = false;
    private bool videoFirstFrameReady = false;
    /// <summary>
    /// Makes the timeout error fire only once per load; InternalLoadAndPlay clears it.
    /// </summary>
    private bool timeOutFired = false;
    /// <summary>
    /// Screen size seen at the last canvas resize, so RefreshPlayerCanvas2DDimension only redoes
    /// its work when the screen changes or it is forced.
    /// </summary>
    private int currentScreenWidth = 0;
    private int currentScreenHeight = 0;
    /// <summary>
    /// Multipliers applied to the world sphere scale and the 2D plane height;
    /// SetupEnvironmentByPlatform sets all three to 1.
    /// </summary>
    private int scaleCorrectionFactorX = 1;
    private int scaleCorrectionFactorY = 1;
    private int scaleCorrectionFactorZ = 1;

    private RenderingType _renderingType;
    /// <summary>
    /// Setting it also pushes the type to the 3D controls; SwitchRenderingType is the place that
    /// changes it together with the visible objects.
    /// </summary>
    public RenderingType renderingType
    {
        get
        {
            return _renderingType;
        }
        set
        {
            _renderingType = value;
            playbackControls3DController.renderingType = value;
        }
    }

    public GameObject displayComponents2D;
	public Canvas playbackControls2D;
	public Button btnPlay;
	public Button btnPlayBig;
	public Button btnPause;
	public Button btnCardboard;
	public Button btnBack;
	public GameObject progressBarBG;
	public GameObject progressBarActive;
	public GameObject progressBarActiveAd;
	private float _CurrentVideoPosition = 0f;
	/// <summary>
	/// Playback position as read from the player each frame; the setter mirrors it into the 3D
	/// controls, and its units match SkippableAfter, which is the skip time times 1000.
	/// </summary>
	private float CurrentVideoPosition
	{
		get
		{
			return _CurrentVideoPosition;
		}
		set
		{
			_CurrentVideoPosition = value;
			playbackControls3DController.CurrentVideoPosition = value;
		}
	}
	private float _VideoDuration = 0f;
	public float VideoDuration
	{
		get 
		{
			return _VideoDuration;
		}
		set
		{
			_VideoDuration = value;
			playbackControls3DController.VideoDuration = value;
		}
	}
	private float timeStartPlayStamp = 0f;

	private bool _LoadingData = false;
    /// <summary>
    /// Toggles the loading indicators in the 2D overlay and the 3D popup together; turning loading
    /// on also hides any open alert dialog, while turning it off leaves dialogs as they are.
    /// </summary>
    public bool LoadingData {
		get { return _LoadingData; }
        set
        {
            _LoadingData = value;
            loading2D.SetActive(_LoadingData);
            loading2DText.gameObject.SetActive(_LoadingData);
            loading3D.SetActive(_LoadingData);
            loading3DText.gameObject.SetActive(_LoadingData);
            if (value)
            {
                dialog2D.SetActive(false);
                dialog3D.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Gives the same result as the CardboardEnabled getter: true under native VR or when the
    /// fallback camera's VR mode is on.
    /// </summary>
    private Boolean isInVRMode()
    {
        if (VRUtils.isNativeVR()) {
            return true;
        } else {
            return CardboardEnabled;
        }
    }

    /// <summary>
    /// The getter is true whenever native VR is loaded. The setter is the one place that re-applies
    /// every VR-dependent piece of UI, so it is also assigned to itself (see CloseEndCard) to
    /// refresh visibility after other state changes.
    /// </summary>
    public Boolean CardboardEnabled
	{
		get
		{
			return bellavanVRCam.VRModeEnabled || VRUtils.isNativeVR();
		}
		set
		{
            // Native VR never uses the fallback camera's stereo mode, so that mode is forced off
            // and the 3D controls show unless an end card is up.
            if (VRUtils.isNativeVR())
            {
                bellavanVRCam.VRModeEnabled = false;
                playbackControls3DController.Visible = !isEndCardShown;
            }
            else {
				bellavanVRCam.VRModeEnabled = value;
                // Entering the fallback VR mode sets the world yaw offset to the current head yaw
                // and clears the pitch offset, re-centring the world on where the user looks.
                if (bellavanVRCam.VRModeEnabled)
                {
                    offsetLatitude = bellavanVRCam.Orientation.eulerAngles.y;
                    offsetLongitude = 0;
                    leftWorld.transform.rotation = Quaternion.identity;
                }
                playbackControls3DController.Visible = bellavanVRCam.VRModeEnabled && !isEndCardShown;
                if(!bellavanVRCam.VRModeEnabled) playbackControls3DController.CloseVrMenu();
            }
            // The refreshes below read the new CardboardEnabled value and the current
            // renderingType, so they come after the mode change; OnCardboardModeChanged fires
            // last, once all visibility is consistent.
            SetPlayback2DControlsVisibility();
            playbackControls3DController.CardboardEnabled = CardboardEnabled;
			RefreshPlane2DDimension();
			RefreshPlayerCanvas2DDimension(true);
			RefreshPlaneAndCanvas2DVisibility();
			RefreshBtnSkipAd2DVisibility();
			popupAlertArea3D.gameObject.SetActive(isInVRMode());
			popupAlertArea2D.gameObject.SetActive(!isInVRMode());
			RefreshBellaVanAdLogoVisibility();
			RefreshEndCardAreaVisibility();
            if (OnCardboardModeChanged != null) OnCardboardModeChanged();
            	}
	}

	private bool _AdMode = false;
	/// <summary>
	/// Swaps between the normal and ad logo and progress bar, hides the back button in ad mode and
	/// hides both skip buttons; Update and RefreshBtnSkipAd2DVisibility turn the skip buttons back
	/// on once SkippableAfter is passed.
	/// </summary>
	public bool AdMode
	{
		get
		{
			return _AdMode;
		}
		set
		{
			_AdMode = value;
			playbackControls3DController.AdMode = value;
			if (value)
			{
				btnLogo.gameObject.SetActive (false);
				btnLogoAd.gameObject.SetActive (true);
				progressBarActive.gameObject.SetActive (false);
				progressBarActiveAd.gameObject.SetActive (true);
			}
			else
			{
				btnLogo.gameObject.SetActive (true);
				btnLogoAd.gameObject.SetActive (false);
				progressBarActive.gameObject.SetActive (true);
				progressBarActiveAd.gameObject.SetActive (false);
			}
			btnBack.gameObject.SetActive (!value);
			logoAd3D.gameObject.SetActive(value && isInVRMode());
			btnSkipAd2D.gameObject.SetActive(false);
			btnSkipAdOverlay.gameObject.SetActive(false);
			RefreshBellaVanAdLogoVisibility();
		}
	}

	private int _SkippableAfter = 0;
	/// <summary>
	/// Position after which an ad may be skipped, in the same units as CurrentVideoPosition; 0
	/// means not skippable, since every skip check requires it to be above 0.
	/// </summary>
	public int SkippableAfter
	{
		get
		{
			return _SkippableAfter;
		}
		set
		{
			_SkippableAfter = value;
			playbackControls3DController.SkippableAfter = value;
		}
	}

    /// <summary>
    /// Drag state for the flat view: lastMousePosition and lastWorldPoint use Vector3.zero to mean
    /// no previous sample, and the offsets accumulate yaw (offsetLatitude) and pitch
    /// (offsetLongitude) in degrees, applied to the world in Update.
    /// </summary>
    private Vector3 lastWorldPoint = Vector3.zero;
    private Vector3 lastMousePosition = Vector3.zero;
    private float offsetLatitude = 0f;
    private float offsetLongitude = 0f;
    
    public Text ProgressText;
    public SeekBar progressSeekBar;
    public Button btnRadar;
    public GameObject radar;

	private float appliedGyroYAngle;
	private float calibrationYAngle;
	private int gyroCount = 0;

	/// <summary>
	/// Cached renderers of the spheres, the 2D plane and the 2D canvas image; GetWorldRenderer
	/// refills them before each use.
	/// </summary>
	Renderer leftWorldRenderer;
	Renderer rightWorldRenderer;
	Renderer plane2DRenderer;
	RawImage playerCanvas2DRawImage;

    /* EVENTS */
    public event ClickAction OnBackClicked;
	public event ClickAction OnVideoReady;
	public event ClickAction OnVideoEnd;
    public event ClickAction OnUnloaded;
    public event ClickAction OnCardboardModeChanged;
    public event UpdateAction OnVideoPositionUpdated;
    public event ErrorAction OnError;

    // Dialogs
    private ClickAction alertDialogCallback;

    /// <summary>
    /// Animation state for turning the 3D popup and the end card toward the head: a start yaw, a
    /// target yaw, a start time and a running flag, with each turn lasting half a second in Update.
    /// </summary>
    private float dialogRotateStartAngle = 0;
    private float dialogRotateTargetAngle = 0;
    private float dialogRotationStartTime = 0;
    private bool dialogRotating = false;
    private float endCard3DRotateStartAngle = 0;
    private float endCard3DRotateTargetAngle = 0;
    private float endCard3DRotationStartTime = 0;
    private bool endCard3DRotating = false;

    public GameObject reticalWrapper;

    /// <summary>
    /// Reticle fade state; isReticalVisible holds the target state, so the fade requests Update
    /// makes every frame do not restart a fade that is already running.
    /// </summary>
    private float reticalFadeStartAlpha = 0;
    private float reticalFadeStopAlpha = 0;
    private bool isReticalVisible = false;
    private bool reticalFading = false;
    private float reticalFadingStartTime = 0;

    /// <summary>
    /// Keeps the player alive across scene loads and pushes an initial skip time and an empty end
    /// card, so the 3D controls and end-card texts have defined values before Start.
    /// </summary>
    private void Awake()
    {
        DontDestroyOnLoad(transform.gameObject);

        SkippableAfter = 0;
        SetEndCardInformation(false);
    }

    /// <summary>
    /// Order matters here: renderers are cached first, and the device setup decides which cameras
    /// are active before layers and culling masks are assigned. Player events are subscribed before
    /// any content can load. Both end cards start hidden, and recentering is deferred by one frame.
    /// </summary>
    void Start()
	{
        GetWorldRenderer(out leftWorldRenderer, out rightWorldRenderer, out plane2DRenderer, out playerCanvas2DRawImage);
        SetupEnvironmentByUnityVersion();
        SetupEnvironmentByPlatform();
		SetupEnvironmentByLoadedDevice ();
		SetupUI ();
		SetupLayers ();
        SetupGameController();

        RefreshVolumeBar();

		movieTexturePlayerCtrl.OnReady += OnMovieTexturePlayerCtrlReady;
		movieTexturePlayerCtrl.OnEnd += OnMovieTexturePlayerCtrlVideoEnd;
		movieTexturePlayerCtrl.OnVideoError += OnMovieTexturePlayerCtrlVideoError;
		movieTexturePlayerCtrl.OnVideoFirstFrameReady += OnMovieTexturePlayerCtrlVideoFirstFrameReady;

		endCardArea3D.gameObject.SetActive(false);
		endCardArea2D.gameObject.SetActive(false);

        StartCoroutine(RecenterRoutine());
    }

    private void SetupEnvironmentByUnityVersion()
    {
        // stereoTargetEye is looked up by reflection so this still works when the property is
        // absent; where it exists, the left camera renders to the left eye and the right camera to
        // the right eye.
        if(leftCam.GetType().GetProperty("stereoTargetEye") != null)
        {
            leftCam.GetType().GetProperty("stereoTargetEye").SetValue(leftCam, 1 /* Left Eye */, null);
            rightCam.GetType().GetProperty("stereoTargetEye").SetValue(rightCam, 2 /* Right Eye */, null);
        }
    }

    /// <summary>
    /// All three correction factors are fixed at 1, so the spheres get scales of 100 and 101, the
    /// right sphere one unit larger than the left; only notificationsAlertAndroid is enabled and
    /// notificationsAlertiOS is hidden.
    /// </summary>
    private void SetupEnvironmentByPlatform()
    {
        scaleCorrectionFactorX = 1;
        scaleCorrectionFactorY = 1;
        scaleCorrectionFactorZ = 1;

        leftWorld.transform.localScale = new Vector3(100 * scaleCorrectionFactorX, 100f * scaleCorrectionFactorY, 100 * scaleCorrectionFactorZ);
        rightWorld.transform.localScale = new Vector3(101 * scaleCorrectionFactorX, 101f * scaleCorrectionFactorY, 101 * scaleCorrectionFactorZ);

        notificationsAlertiOS.gameObject.SetActive(false);
        notificationsAlertAndroid.gameObject.SetActive(true);
    }

    /// <summary>
    /// Under native VR, the XR eye cameras are used with their wrappers yawed 1.5 degrees in
    /// opposite directions, and the fallback camera with its Cardboard and back buttons is
    /// disabled. Otherwise the fallback camera renders and the back button follows AdMode.
    /// </summary>
    private void SetupEnvironmentByLoadedDevice() {
        if (VRUtils.isNativeVR()) {
            leftCamWrapper.transform.rotation = Quaternion.Euler(new Vector3(0f, 1.5f, 0f));
            rightCamWrapper.transform.rotation = Quaternion.Euler(new Vector3(0f, -1.5f, 0f));
            leftCam.gameObject.SetActive(true);
            rightCam.gameObject.SetActive(true);

            bellavanVRCam.gameObject.SetActive(false);
            btnCardboard.gameObject.SetActive(false);
            btnBack.gameObject.SetActive(false); // Match layout of cardboard/daydream mode - remove action buttons
            bellavanVRCam.VRModeEnabled = false;
        } else {
            leftCam.gameObject.SetActive(false);
            rightCam.gameObject.SetActive(false);

            bellavanVRCam.gameObject.SetActive(true);
            btnCardboard.gameObject.SetActive(true);
            btnBack.gameObject.SetActive(!AdMode);
        }
    }

    /// <summary>
    /// Wires every button, both 2D Unity UI and 3D (VRButton and the 3D controls), to the shared
    /// handlers, so both UIs end in the same Play, Pause, Seek, Skip, Back and end-card logic. It
    /// runs once from Start; running it again would add duplicate listeners.
    /// </summary>
    private void SetupUI()
    {
        progressSeekBar.OnDragged += OnSeekBarDragged;
        progressSeekBar.OnSeeked += OnSeekBarSeeked;

		btnPlay.onClick.AddListener (BtnPlayClicked);
		btnPlayBig.onClick.AddListener (BtnPlayClicked);
		btnPause.onClick.AddListener (BtnPauseClicked);
		btnCardboard.onClick.AddListener (BtnCardboardClicked);
		btnBack.onClick.AddListener (BtnBackClicked);

		btnRadar.onClick.AddListener (BtnRadarClicked);
		btnSkipAdOverlay.onClick.AddListener (SkipClicked);

		btnEndCardCTA.onClick.AddListener(BtnEndCardAdCTAClicked);
		btnEndCardNotNow.onClick.AddListener (BtnEndCardAdNotNowClicked);

        playbackControls3DController.OnPlayClicked += BtnPlayClicked;
        playbackControls3DController.OnPauseClicked += BtnPauseClicked;
        playbackControls3DController.OnRecenterClicked += BtnRecenterClicked;
        playbackControls3DController.OnVolumeDownClicked += BtnVolumeDownClicked;
        playbackControls3DController.OnVolumeUpClicked += BtnVolumeUpClicked;
        playbackControls3DController.OnSeekClicked += SeekClicked;
        playbackControls3DController.OnBackClicked += BackClicked;
        playbackControls3DController.OnSkipClicked += SkipClicked;

        btnCloseDialog3D.OnClicked += BtnCloseDialogClicked;
        btnCloseDialog2D.onClick.AddListener(BtnCloseDialogClicked);

		btnSkipAd2D.OnClicked += SkipClicked;

		btnEndCardCTA3D.OnClicked += BtnEndCardAdCTAClicked;
        btnEndCardNotNow3D.OnClicked += BtnEndCardAdNotNowClicked;
    }

    /// <summary>
    /// Puts each eye's sphere on its own layer and everything shared (reticles, progress, 2D plane,
    /// popups, end card, controls) on the common layer, so each eye camera culls the other eye's
    /// sphere. world2D goes on the right-eye layer, so only right-eye cameras draw it. The chosen
    /// layers are also handed to the fallback camera controller.
    /// </summary>
    private void SetupLayers()
	{
        FindBestLayers();

		// Example: left layer 31 and common layer 30 give the mask (1 << 31) | (1 << 30); bit 31
		// makes the int negative, which is still a valid mask.
		leftCam.cullingMask = ((1 << bellavanLeftWorldLayer)|(1 << bellavanCommonWorldLayer));
		rightCam.cullingMask = ((1 << bellavanRightWorldLayer)|(1 << bellavanCommonWorldLayer));
		bellavanVRLeftCam.cullingMask = ((1 << bellavanLeftWorldLayer)|(1 << bellavanCommonWorldLayer));
		bellavanVRRightCam.cullingMask = ((1 << bellavanRightWorldLayer)|(1 << bellavanCommonWorldLayer));

		normalCamRetical.layer = bellavanCommonWorldLayer;
		normalCamProgress.layer = bellavanCommonWorldLayer;

		bellavanVRCamRetical.layer = bellavanCommonWorldLayer;
		bellavanVRCamProgress.layer = bellavanCommonWorldLayer;

		leftWorld.layer = bellavanLeftWorldLayer;
		rightWorld.layer = bellavanRightWorldLayer;
		world2D.layer = bellavanRightWorldLayer;
        plane2DBackground.layer = bellavanCommonWorldLayer;
		plane2D.layer = bellavanCommonWorldLayer;
		logoAd2DMode.layer = bellavanCommonWorldLayer;

        ApplyLayerToAllChildren(btnSkipAd2D.gameObject, bellavanCommonWorldLayer);
		ApplyLayerToAllChildren(playbackControls3DController.gameObject, bellavanCommonWorldLayer);
		ApplyLayerToAllChildren(popupAlertArea3D.gameObject, bellavanCommonWorldLayer);
		ApplyLayerToAllChildren(endCardArea3D.gameObject, bellavanCommonWorldLayer);
		ApplyLayerToAllChildren(notificationsAlertArea3D.gameObject, bellavanCommonWorldLayer);
        ApplyLayerToAllChildren(reticalWrapper.gameObject, bellavanCommonWorldLayer);

        bellavanVRCam.bellavanLeftWorldLayer = bellavanLeftWorldLayer;
		bellavanVRCam.bellavanRightWorldLayer = bellavanRightWorldLayer;
		bellavanVRCam.bellavanCommonWorldLayer = bellavanCommonWorldLayer;
	}

    /// <summary>
    /// Each pass scans from layer 31 down to 10, takes the first layer with no name and skips
    /// layers already taken by earlier passes. Example: if 31 is named and 30, 29 and 28 are free,
    /// left gets 30, common 29 and right 28. A pass that finds nothing leaves its field at its
    /// previous value.
    /// </summary>
    private void FindBestLayers() {
        // Find left world layer (first free layer from layer#31 to layer#10)
        for (int i = 31; i >= 10; i--) {
            if (LayerMask.LayerToName(i) == "") {
                bellavanLeftWorldLayer = i;
                break;
            }
        }
        // Find common world layer (first free layer (not equals to bellavanLeftWorldLayer) from layer#31 to layer#10)
        for (int i = 31; i >= 10; i--) {
			if (i == bellavanLeftWorldLayer) continue;
            if (LayerMask.LayerToName(i) == "") {
				bellavanCommonWorldLayer = i;
                break;
            }
        }
        // Find right world layer (first free layer (not equals to bellavanLeftWorldLayer and bellavanCommonWorldLayer) from layer#31 to layer#10)
        for (int i = 31; i >= 10; i--) {
            if (i == bellavanLeftWorldLayer) continue;
            if (i == bellavanCommonWorldLayer) continue;
            if (LayerMask.LayerToName(i) == "") {
				bellavanRightWorldLayer = i;
                break;
            }
        }
    }

    /// <summary>
    /// Looks for components whose type is named GvrController or GvrControllerInput on every
    /// BellaVanGameController object, matching by name so no compile-time reference to those types
    /// is needed; when several match, the last one found is kept. When VRUtils.isDaydream() holds
    /// and a controller exists, the gaze reticles are hidden and reticalWrapper is used; otherwise
    /// reticalWrapper is hidden.
    /// </summary>
    private void SetupGameController() {
        BellaVanGameController[] componentList = (BellaVanGameController[])FindObjectsOfType(typeof(BellaVanGameController));
        foreach(BellaVanGameController component in componentList) {

            GameObject gameObject = component.gameObject;
            MonoBehaviour[] monoBehaviourList = gameObject.GetComponents<MonoBehaviour>();
            foreach(MonoBehaviour monoBehaviour in monoBehaviourList) {
                if (monoBehaviour.GetType().Name == "GvrController" ||
               monoBehaviour.GetType().Name == "GvrControllerInput") {
                    GvrControllerManager.gvrControllerScript = monoBehaviour;
                    break;
                }
            }
        }
        if (VRUtils.isDaydream() && GvrControllerManager.IsGvrControllerExisted()) {
            normalCamRetical.SetActive(false);
            bellavanVRCamRetical.SetActive(false);
        } else {
            reticalWrapper.SetActive(false);
        }
    }

	/// <summary>
	/// Sets the layer on the object and, recursively, on every descendant, inactive ones included,
	/// because enumerating a Transform lists all of its direct children.
	/// </summary>
	private void ApplyLayerToAllChildren(GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		foreach(Transform trans in gameObject.transform)
		{
			ApplyLayerToAllChildren(trans.gameObject, layer);
		}
	}

    #region Control Functions

    private void BtnPlayClicked()
	{
		Play();
	}

	private void BtnPauseClicked()
	{
		Pause();
	}

	private void BtnCardboardClicked()
	{
		ToggleCardboard();
	}

	private void BtnBackClicked()
	{
		if (OnBackClicked != null) OnBackClicked();
	}

	private void BtnRadarClicked()
	{
		Recenter();
	}

    private void BtnRecenterClicked()
    {
        Recenter();
    }

    private void BtnVolumeDownClicked()
    {
        movieTexturePlayerCtrl.VolumeDown();
        RefreshVolumeBar();
    }

    private void BtnVolumeUpClicked()
    {
        movieTexturePlayerCtrl.VolumeUp();
        RefreshVolumeBar();
    }

    /// <summary>
    /// A tap on the 3D seek bar goes through the same two handlers as a 2D drag followed by a
    /// release, so both seek paths stay in step.
    /// </summary>
    private void SeekClicked(float positionPercent)
    {
        OnSeekBarDragged(positionPercent);
        OnSeekBarSeeked(positionPercent);
    }

    private void BackClicked()
    {
        if(OnBackClicked != null) OnBackClicked();
    }

    /// <summary>
    /// Skipping pauses and then calls the player's end handler directly, so listeners and the end
    /// card treat a skip exactly like a natural end.
    /// </summary>
    private void SkipClicked()
    {
        Pause();
        OnMovieTexturePlayerCtrlVideoEnd();
    }

    /// <summary>
    /// Shows the 3D notification area, posts a local notification carrying the stored label and
    /// action URL, closes the end card and unloads after 1.5 seconds rather than at once.
    /// </summary>
    private void BtnEndCardAdCTAClicked() {
		notificationsAlertArea3D.gameObject.SetActive(true);
        LocalNotification.SendNotification(1, 0, "BellaVan", endCardNotificationLabel,
            new Color32(255, 68, 68, 255), endCardCTAActionUrl);

        CloseEndCard();
        UnloadAfterSeconds(1.5f);
    }

    /// <summary>
    /// Also the path LaunchEndCard takes when no end card is needed.
    /// </summary>
    private void BtnEndCardAdNotNowClicked()
	{
        CloseEndCard();
		Unload();
	}

    private void BtnCloseDialogClicked()
	{
		CloseAlertDialog();
	}

    /// <summary>
    /// Copies the player's volume into the 3D controls; called after each volume step and once from
    /// Start.
    /// </summary>
    private void RefreshVolumeBar()
    {
        playbackControls3DController.Volume = movieTexturePlayerCtrl.Volume;
    }

	private void OnSeekBarDragged(float percent)
	{
	}

    private void OnSeekBarSeeked(float percent)
    {
        movieTexturePlayerCtrl.SeekToPercent(percent);
    }

    private void OnMovieTexturePlayerCtrlReady()
	{
		if (OnVideoReady != null) OnVideoReady();
	}

	/// <summary>
	/// OnVideoEnd listeners run before the end-card decision; outside ad mode nothing else happens.
	/// </summary>
	private void OnMovieTexturePlayerCtrlVideoEnd()
	{
        Logger.DebugLog("VRAd", "aaa1");
        if (OnVideoEnd != null) {
            Logger.DebugLog("VRAd", "aaa2");
            OnVideoEnd();
        }
        Logger.DebugLog("VRAd", "aaa3");
        if (AdMode) {
            LaunchEndCard();
        }
	}

	private void OnMovieTexturePlayerCtrlVideoError(IMovieTextureEngineError errorCode, IMovieTextureEngineError errorCodeExtra)
	{
        if (OnError != null) OnError(0, "");
	}

	/// <summary>
	/// On the first decoded frame, this hides loading, allows seeking only outside ad mode and
	/// attaches the video texture to all four surfaces. The plane shape comes from an integer test
	/// of width*4/height above 6. For 1920x1080, 7680/1080 = 7, so x stays 0.006 and z becomes
	/// 1080*0.006/1920 = 0.003375. For 1600x1200 the test gives 5, so z stays 0.004 and x becomes
	/// about 0.00533.
	/// </summary>
	private void OnMovieTexturePlayerCtrlVideoFirstFrameReady()
	{
		videoFirstFrameReady = true;

		LoadingData = false;
        playbackControls3DController.VideoIsReady = true;

        progressSeekBar.Seekable = !AdMode;

		// Renderers are looked up again so the texture goes onto the current components.
		GetWorldRenderer(out leftWorldRenderer, out rightWorldRenderer, out plane2DRenderer, out playerCanvas2DRawImage);
		leftWorldRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();
		rightWorldRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();
		plane2DRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();
		playerCanvas2DRawImage.texture = movieTexturePlayerCtrl.GetVideoTexture();
		if (movieTexturePlayerCtrl.GetVideoTexture().width * 4/ movieTexturePlayerCtrl.GetVideoTexture().height > 6)
		{
			plane2DDimension = new Vector3 (0.006f, 0.004f, movieTexturePlayerCtrl.GetVideoTexture().height*0.006f/movieTexturePlayerCtrl.GetVideoTexture().width*scaleCorrectionFactorY);
			RefreshPlane2DDimension();
		}
		else
		{
			plane2DDimension = new Vector3 (movieTexturePlayerCtrl.GetVideoTexture().width*0.004f/movieTexturePlayerCtrl.GetVideoTexture().height, 0.004f, 0.004f*scaleCorrectionFactorY);
			RefreshPlane2DDimension();
		}

		// Clipping and the canvas size depend on the new texture, so they run after it is
		// assigned; the canvas resize is forced because the screen size may not have changed.
		SetClippingByRenderingType();
		RefreshPlayerCanvas2DDimension(true);
	}



    #endregion

    #region Renderer Configurations

    /// <summary>
    /// Sets renderingType first, which also pushes it to the 3D controls, then shows either the
    /// spheres or the 2D plane, background, canvas and 2D skip button. Image360 and panorama types
    /// change no objects here.
    /// </summary>
    private void SwitchRenderingType(RenderingType newRenderingType)
    {
        renderingType = newRenderingType;

        switch (renderingType)
        {
            case RenderingType.Video360Mono:
            case RenderingType.Video360Stereo:
            case RenderingType.Video180Mono:
                leftWorld.SetActive(true);
                rightWorld.SetActive(true);
                plane2DBackground.SetActive(false);
                plane2D.SetActive(false);
                playerCanvas2D.SetActive(false);
                btnSkipAd2D.gameObject.SetActive(false);
                break;
            case RenderingType.Video180Stereo:
                leftWorld.SetActive(true);
                rightWorld.SetActive(true);
                plane2DBackground.SetActive(false);
                plane2D.SetActive(false);
                playerCanvas2D.SetActive(false);
                btnSkipAd2D.gameObject.SetActive(false);
                break;
            case RenderingType.Image2D:
            case RenderingType.Video2D:
                leftWorld.SetActive(false);
                rightWorld.SetActive(false);
                plane2DBackground.SetActive(true);
                plane2D.SetActive(true);
                playerCanvas2D.SetActive(true);
                btnSkipAd2D.gameObject.SetActive(true);
                break;
        }

        SetPlayback2DControlsVisibility();
    }

    /// <summary>
    /// Writes per-type shader parameters on both sphere materials; the 360 and 180 cases set all
    /// five floats, so switching between them leaves no stale values, while 2D types leave the
    /// spheres untouched.
    /// </summary>
    private void SetClippingByRenderingType()
    {
        GetWorldRenderer(out leftWorldRenderer, out rightWorldRenderer, out plane2DRenderer, out playerCanvas2DRawImage);

        switch (renderingType)
        {
            case RenderingType.Video360Mono:
            case RenderingType.Video360Stereo:
            case RenderingType.Video180Mono:
                leftWorldRenderer.material.SetFloat("_clipped", 0f);
                leftWorldRenderer.material.SetFloat("_clipUVMinX", 0f);
                leftWorldRenderer.material.SetFloat("_clipUVMaxX", 1f);
				leftWorldRenderer.material.SetFloat("_flipX", 0f);
				leftWorldRenderer.material.SetFloat("_offsetX", 0.25f);
                rightWorldRenderer.material.SetFloat("_clipped", 0f);
                rightWorldRenderer.material.SetFloat("_clipUVMinX", 0f);
                rightWorldRenderer.material.SetFloat("_clipUVMaxX", 1f);
				rightWorldRenderer.material.SetFloat("_flipX", 0f);
				rightWorldRenderer.material.SetFloat("_offsetX", 0.25f);
                break;
            // Video180Stereo clips both spheres to the 0 to 0.5 range; only _offsetX differs, 0
            // for the left sphere and 0.5 for the right.
            case RenderingType.Video180Stereo:
                leftWorldRenderer.material.SetFloat("_clipped", 1f);
                leftWorldRenderer.material.SetFloat("_clipUVMinX", 0f);
                leftWorldRenderer.material.SetFloat("_clipUVMaxX", 0.5f);
				leftWorldRenderer.material.SetFloat("_flipX", 0f);
				leftWorldRenderer.material.SetFloat("_offsetX", 0f);
                rightWorldRenderer.material.SetFloat("_clipped", 1f);
                rightWorldRenderer.material.SetFloat("_clipUVMinX", 0f);
                rightWorldRenderer.material.SetFloat("_clipUVMaxX", 0.5f);
				rightWorldRenderer.material.SetFloat("_flipX", 0f);
				rightWorldRenderer.material.SetFloat("_offsetX", 0.5f);
                break;
            case RenderingType.Image2D:
                break;
            case RenderingType.Video2D:
                break;
        }
    }

	/// <summary>
	/// Video types show the 2D display and playback controls only outside Cardboard mode; image
	/// types may show the display but never the playback controls.
	/// </summary>
	private void SetPlayback2DControlsVisibility()
	{
		switch (renderingType)
		{
            case RenderingType.Video360Mono:
            case RenderingType.Video360Stereo:
            case RenderingType.Video180Mono:
            case RenderingType.Video180Stereo:
            case RenderingType.Video2D:
                if (CardboardEnabled)
                {
                    displayComponents2D.gameObject.SetActive(false);
                    playbackControls2D.gameObject.SetActive(false);
                }
                else
                {
                    displayComponents2D.gameObject.SetActive(true);
                    playbackControls2D.gameObject.SetActive(true);
                }
                break;

            case RenderingType.Image2D:
            case RenderingType.Image2DPanorama:
            case RenderingType.Image360Mono:
            case RenderingType.Image360Stereo:
                if (CardboardEnabled)
                {
                    displayComponents2D.gameObject.SetActive(false);
                }
                else
                {
                    displayComponents2D.gameObject.SetActive(true);
                }
                playbackControls2D.gameObject.SetActive(false);
                break;
		}
	}

	/// <summary>
	/// Replaces every surface texture with textureBlank before a new load so the previous content
	/// is not shown, and sets a zero-width clip range on both spheres until
	/// SetClippingByRenderingType writes new values at the first frame.
	/// </summary>
	private void ClearTexture()
	{
		GetWorldRenderer(out leftWorldRenderer, out rightWorldRenderer, out plane2DRenderer, out playerCanvas2DRawImage);
		leftWorldRenderer.material.mainTexture = textureBlank;
		rightWorldRenderer.material.mainTexture = textureBlank;
		plane2DRenderer.material.mainTexture = textureBlank;
		playerCanvas2DRawImage.texture = textureBlank;

		leftWorldRenderer.material.SetFloat("_clipped", 1f);
		leftWorldRenderer.material.SetFloat("_clipUVMinX", 0f);
		leftWorldRenderer.material.SetFloat("_clipUVMaxX", 0f);
		rightWorldRenderer.material.SetFloat("_clipped", 1f);
		rightWorldRenderer.material.SetFloat("_clipUVMinX", 0f);
		rightWorldRenderer.material.SetFloat("_clipUVMaxX", 0f);
	}

	/// <summary>
	/// Detaches any render targets from the fallback camera's two eye cameras.
	/// </summary>
	public void ReleaseCameraTexture()
	{
		if (bellavanVRLeftCam.targetTexture != null) bellavanVRLeftCam.targetTexture = null;
		if (bellavanVRRightCam.targetTexture != null) bellavanVRRightCam.targetTexture = null;
	}

    #endregion

    #region Render Area Visibility

    /// <summary>
    /// Does nothing under native VR, where the mode is fixed; otherwise flips the fallback camera's
    /// VR mode through the CardboardEnabled setter so that all visibility is refreshed.
    /// </summary>
    private void ToggleCardboard()
	{
		if (VRUtils.isNativeVR ()) return;
		CardboardEnabled = !bellavanVRCam.VRModeEnabled;
	}

    #endregion

    /// <summary>
    /// Per-frame driver. The countdown and the overlay skip button use CurrentVideoPosition before
    /// it is refreshed from the player further down, so they trail the player by one frame.
    /// </summary>
    void Update () 
	{
		// Ad load timeout: an ad that has been playing for over 5 seconds without a first frame
		// raises error 5, once per load.
		if (AdMode && Time.time - timeStartPlayStamp > 5f && playingMedia && !videoFirstFrameReady)
		{
            if (!timeOutFired) {
                if (OnError != null) OnError(5, "Load Ad Timeout");
                timeOutFired = true;
            }
		}

		// Seconds left, rounded up, until the skip point, or until the end for non-skippable
		// content. Example: SkippableAfter 5000 and position 2300 give ceil(2.7) = 3. Past the
		// point the value clamps to 0, which hides the countdown.
		int countDown = 0;
		if (VideoDuration > 0)
		{
			if (SkippableAfter > 0)
				countDown = Mathf.CeilToInt((SkippableAfter - CurrentVideoPosition) / 1000);
			else
				countDown = Mathf.CeilToInt((VideoDuration - CurrentVideoPosition) / 1000);
			if (countDown < 0) countDown = 0;
		}

        if (OnVideoPositionUpdated != null) OnVideoPositionUpdated(CurrentVideoPosition, movieTexturePlayerCtrl.GetDuration());

		countdownArea2D.gameObject.SetActive(!isEndCardShown && AdMode && countDown > 0);
		countdownText2D.GetComponent<Text>().text = "" + countDown;

		// The overlay skip button appears in ad mode once the position passes SkippableAfter; a
		// SkippableAfter of 0 keeps it hidden.
		btnSkipAdOverlay.gameObject.SetActive(!isEndCardShown && AdMode && SkippableAfter > 0 && CurrentVideoPosition > SkippableAfter);

        // Shows the flip-screen prompt when the fallback VR view runs with the screen taller than
        // it is wide.
        imgFlipScreen.gameObject.SetActive(isInVRMode() && !VRUtils.isNativeVR() && Screen.width < Screen.height);

		CurrentVideoPosition = movieTexturePlayerCtrl.GetSeekPosition();
		VideoDuration = movieTexturePlayerCtrl.GetDuration();

		ReloadMovieTextureIfNeeded();
        RefreshPlayerCanvas2DDimension(false);

        RefreshBtnSkipAd2DVisibility();

		Vector3 headPoseAngles = GetHeadPoseAngles();

		playbackControls3DController.HeadPoseY = headPoseAngles.y;

		// Controls, popup and end card follow the head only when the yaw difference exceeds 30
		// degrees; for example, controls at 0 with the head at 40 trigger a turn, and the head at
		// 25 does not.
		if (playbackControls3DController.Visible)
		{
			float angleDiff = AngleHelpers.AngleDiff(headPoseAngles.y, playbackControls3DController.gameObject.transform.rotation.eulerAngles.y);
			if (Mathf.Abs(angleDiff) > 30f) playbackControls3DController.RotateControlsToAngle(headPoseAngles.y);
		}

		if (popupAlertArea3D.activeSelf)
		{
			float angleDiff = AngleHelpers.AngleDiff(headPoseAngles.y, popupAlertArea3D.gameObject.transform.rotation.eulerAngles.y);
			if (Mathf.Abs(angleDiff) > 30f) RotateDialogsToAngle(headPoseAngles.y);
		}

        if (endCardArea3D.activeSelf) {
            float angleDiff = AngleHelpers.AngleDiff(headPoseAngles.y, endCardArea3D.gameObject.transform.rotation.eulerAngles.y);
            if (Mathf.Abs(angleDiff) > 30f) RotateEndCard3DToAngle(headPoseAngles.y);
        }

        // The target is recomputed every frame from the live head yaw, so the popup keeps tracking
        // during its 0.5-second turn; elapsed*2 maps that half second onto the 0 to 1 easing
        // input.
        if (dialogRotating)
        {
            float rotateElapsed = Time.time - dialogRotationStartTime;
            dialogRotateTargetAngle = dialogRotateStartAngle + AngleHelpers.AngleDiff(headPoseAngles.y, dialogRotateStartAngle);

			popupAlertArea3D.transform.rotation = Quaternion.Euler (0f, Mathf.Lerp (dialogRotateStartAngle, dialogRotateTargetAngle, AnimationUtils.EaseInEaseOut (rotateElapsed * 2f)), 0f);

            if (rotateElapsed >= 0.5f)
            {
                dialogRotating = false;
            }
        }

		if (endCard3DRotating) {
            float rotateElapsed = Time.time - endCard3DRotationStartTime;
            endCard3DRotateTargetAngle = endCard3DRotateStartAngle + AngleHelpers.AngleDiff(headPoseAngles.y, endCard3DRotateStartAngle);

			endCardArea3D.transform.rotation = Quaternion.Euler (0f, Mathf.Lerp (endCard3DRotateStartAngle, endCard3DRotateTargetAngle, AnimationUtils.EaseInEaseOut (rotateElapsed * 2f)), 0f);

            if (rotateElapsed >= 0.5f) {
                endCard3DRotating = false;
            }
        }

        // The fade lasts 0.25 seconds, with elapsed*4 mapping it onto 0 to 1; both reticles share
        // one alpha.
        if (reticalFading) {
            float reticalFadeElapsed = Time.time - reticalFadingStartTime;
            SpriteRenderer mySpriteRenderer = normalCamRetical.GetComponent<Renderer>() as SpriteRenderer;
            mySpriteRenderer.color = new Color(1f, 1f, 1f, Mathf.Lerp(reticalFadeStartAlpha, reticalFadeStopAlpha, AnimationUtils.EaseInEaseOut(reticalFadeElapsed*4f)));
            mySpriteRenderer = bellavanVRCamRetical.GetComponent<Renderer>() as SpriteRenderer;
            mySpriteRenderer.color = new Color(1f, 1f, 1f, Mathf.Lerp(reticalFadeStartAlpha, reticalFadeStopAlpha, AnimationUtils.EaseInEaseOut(reticalFadeElapsed * 4f)));
            if (reticalFadeElapsed >= 0.25f) {
                reticalFading = false;
            }
        }
        // Euler x runs from 0 to 360, with positive values looking down, so 15 to 60 means looking
        // down and 305 to 350 means looking up by 10 to 55 degrees. Looking down or up fades in
        // the lower or upper bar, first turning hidden controls to face the current yaw.
        if (isInVRMode())
        {
            if (headPoseAngles.x >= 15f && headPoseAngles.x <= 60f)
            {
                if(!playbackControls3DController.IsVisible()) playbackControls3DController.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0f, headPoseAngles.y, 0f));
                playbackControls3DController.FadeInLowerBarArea();
            }
            else if (playbackControls3DController.IsLowerAreaShown() && !playbackControls3DController.PlaybackControlsShowing)
            {
                playbackControls3DController.FadeOutLowerBarArea();
            }

			if (headPoseAngles.x <= 350f && headPoseAngles.x >= 305f)
            {
                // Hidden controls are not turned toward the head while the 3D ad logo is active.
                if(!playbackControls3DController.IsVisible() && !logoAd3D.gameObject.activeSelf) playbackControls3DController.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0f, headPoseAngles.y, 0f));
                playbackControls3DController.FadeInUpperBarArea();
            }
            else if (playbackControls3DController.IsUpperAreaShown()) {
                playbackControls3DController.FadeOutUpperBarArea();
            }
		}

        // && binds tighter than ||, so this is (10 to 60) or (305 to 350); 2D content widens the
        // lower band to start at 3 degrees, and an open end card always shows the reticle.
        bool IsOnReticalArea = headPoseAngles.x >= 10f && headPoseAngles.x <= 60f || (headPoseAngles.x <= 350f && headPoseAngles.x >= 305f);

        if (RenderingTypeExtensions.IsIn2DMode(renderingType)) IsOnReticalArea = headPoseAngles.x >= 3f && headPoseAngles.x <= 60f || (headPoseAngles.x <= 350f && headPoseAngles.x >= 305f); 

        if (isEndCardShown) IsOnReticalArea = true;

        if (IsOnReticalArea && isInVRMode())
        {
            FadeInRetical();
        } else {
            FadeOutRetical();
        }


        // With a controller present, the reticle wrapper follows the controller orientation and
        // serves as the ray origin.
        if (VRUtils.isDaydream() && GvrControllerManager.IsGvrControllerExisted()) {
            reticalWrapper.transform.localRotation = GvrControllerManager.Orientation;
            GvrControllerManager.rayTransform = reticalWrapper.transform;
        }

        // Play and pause buttons follow the player state every frame; the big play button only
        // appears once a first frame exists.
        if(movieTexturePlayerCtrl.GetCurrentState() == IMovieTextureEngineState.PLAYING)
		{
			btnPlay.gameObject.SetActive(false);
            btnPlayBig.gameObject.SetActive(false);
            btnPause.gameObject.SetActive(true);
            playbackControls3DController.Playing = true;
        }
		else
		{
			btnPlay.gameObject.SetActive(true);
            btnPlayBig.gameObject.SetActive(videoFirstFrameReady);
            btnPause.gameObject.SetActive(false);
            playbackControls3DController.Playing = false;
        }
		
		// Bar width is the screen width converted from inches to millimetres (25.4 per inch) times
		// the played fraction. For example, 1080 px at 432 dpi is 63.5, so half played gives
		// 31.75. A zero duration gives an empty bar.
		RectTransform rect = (progressBarActive.transform as RectTransform);
		if (movieTexturePlayerCtrl.GetDuration () != 0)
		{
			rect.sizeDelta = new Vector2(Screen.width/Screen.dpi*25.4f*CurrentVideoPosition/movieTexturePlayerCtrl.GetDuration(), rect.sizeDelta.y);
            playbackControls3DController.Progress = CurrentVideoPosition * 100f / movieTexturePlayerCtrl.GetDuration();
        } else {
            rect.sizeDelta = new Vector2(0, rect.sizeDelta.y);
            playbackControls3DController.Progress = 0;
        }
		
		// The ad bar is sized the same way and sets the 3D controls' progress to the same value
		// again.
		rect = (progressBarActiveAd.transform as RectTransform);
		if (movieTexturePlayerCtrl.GetDuration () != 0)
		{
			rect.sizeDelta = new Vector2(Screen.width/Screen.dpi*25.4f*CurrentVideoPosition/movieTexturePlayerCtrl.GetDuration(), rect.sizeDelta.y);
            playbackControls3DController.Progress = CurrentVideoPosition * 100f / movieTexturePlayerCtrl.GetDuration();
        }
        else {
            rect.sizeDelta = new Vector2(0, rect.sizeDelta.y);
            playbackControls3DController.Progress = 0;
        }

        // Position and duration are divided by 1000 and floored to whole seconds; for example,
        // 75500 becomes 75 and prints as 01:15.
        float seconds = Mathf.Floor(CurrentVideoPosition / 1000);
		float totalSeconds = Mathf.Floor((float)movieTexturePlayerCtrl.GetDuration() / 1000);

		string minStr = Mathf.Floor(seconds / 60).ToString("00");
		string secStr = (seconds % 60).ToString("00");
		string totalMinStr = Mathf.Floor(totalSeconds / 60).ToString("00");
		string totalSecStr = (totalSeconds % 60).ToString("00");
		ProgressText.text = minStr + ":" + secStr + " | " + totalMinStr + ":" + totalSecStr;

		// Mouse or touch drag turns the world only on the flat-screen view. The first frame of a
		// drag stores only the mouse position and the second stores a world point. From the third
		// frame on, the arcsine differences of x and y are added to the yaw and pitch offsets in
		// degrees.
		if (!VRUtils.isNativeVR () && !bellavanVRCam.VRModeEnabled)
		{
			if (Input.GetMouseButton(0))
			{
				if (lastMousePosition != Vector3.zero)
				{
					// Convert to world origin based coordinates
					float mouseX = Input.mousePosition.x - Screen.width / 2;
					mouseX = mouseX * Mathf.Sin(0.7853982f) / (Screen.height / 2);
					float mouseY = Input.mousePosition.y - Screen.height / 2;
					mouseY = mouseY * Mathf.Sin(0.7853982f) / (Screen.height / 2);
					float mouseZ = 1f / Mathf.Sqrt(2f);

					// Normalize
					float mouseWorldDist = 1f / Mathf.Sqrt(mouseX * mouseX + mouseY * mouseY + mouseZ * mouseZ);
					float mouseWorldDistX = mouseX * mouseWorldDist;
					float mouseWorldDistY = mouseY * mouseWorldDist;
					float mouseWorldDistZ = mouseZ * mouseWorldDist;

					// While the seek bar is being dragged the world does not turn, but the point
					// is still stored, so no jump follows afterwards.
					if (!progressSeekBar.BeingSeeked)
					{
						if (lastWorldPoint != Vector3.zero)
						{
							offsetLatitude += (Mathf.Asin(mouseWorldDistX) - Mathf.Asin(lastWorldPoint.x))*180f/Mathf.PI;
							offsetLongitude += -(Mathf.Asin(mouseWorldDistY) - Mathf.Asin(lastWorldPoint.y))*180f/Mathf.PI;
						}
					}

					lastWorldPoint = new Vector3(mouseWorldDistX, mouseWorldDistY, mouseWorldDistZ);
				}
				lastMousePosition = Input.mousePosition;
			}
			else
			{
				lastMousePosition = Vector3.zero;
				lastWorldPoint = Vector3.zero;
			}
		}

		// eyeAngle is the view pitch minus the pitch offset, wrapped to -180..180, and when it
		// leaves -90..90 the offset is pulled back to the limit. Example: pitch 30 and offset -70
		// give 100, so the offset becomes 30-90 = -60 and eyeAngle is 90.
		if (!VRUtils.isNativeVR ())
		{
			Quaternion orientation = bellavanVRCam.Orientation;

			// Convert to world origin based coordinates
			Vector3 viewDirection = orientation * Vector3.forward;
			float eyeAngle = orientation.eulerAngles.x - offsetLongitude;
			while(eyeAngle > 180f) eyeAngle -= 360f;
			while(eyeAngle < -180f) eyeAngle += 360f;
			if (eyeAngle > 90f) offsetLongitude = (orientation.eulerAngles.x - 90f);
			if (eyeAngle < -90f) offsetLongitude = (180 + orientation.eulerAngles.x - 90f);

			// The world is rebuilt from identity each frame: a yaw by offsetLatitude, then a pitch
			// by -offsetLongitude about the horizontal axis perpendicular to the view direction.
			// The right sphere and world2D copy the result, and the radar shows head yaw relative
			// to the yaw offset.
			leftWorld.transform.rotation = Quaternion.identity;
			leftWorld.transform.Rotate (new Vector3 (0f, offsetLatitude, 0f));
			leftWorld.transform.RotateAround (Vector3.zero, new Vector3 (-viewDirection.z, 0, viewDirection.x), -offsetLongitude);

			rightWorld.transform.rotation = leftWorld.transform.rotation;
			world2D.transform.rotation = leftWorld.transform.rotation;

			radar.transform.eulerAngles = new Vector3(0f, 0f, -bellavanVRCam.Orientation.eulerAngles.y + offsetLatitude);
		}
	}

	private void ReloadMovieTextureIfNeeded()
	{
		// Textures are reassigned every frame only after the first frame has arrived and the
		// player is neither not ready, ended nor in error; the 2D surfaces take the video texture
		// only for Video2D, so an image keeps its texture.
		if (!videoFirstFrameReady) return;

		GetWorldRenderer(out leftWorldRenderer, out rightWorldRenderer, out plane2DRenderer, out playerCanvas2DRawImage);
		if (movieTexturePlayerCtrl.GetCurrentState() != IMovieTextureEngineState.END &&
			movieTexturePlayerCtrl.GetCurrentState() != IMovieTextureEngineState.NOT_READY &&
			movieTexturePlayerCtrl.GetCurrentState () != IMovieTextureEngineState.ERROR)
		{
			leftWorldRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();
			rightWorldRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();
			if (renderingType == RenderingType.Video2D)
			{
				plane2DRenderer.material.mainTexture = movieTexturePlayerCtrl.GetVideoTexture();
				playerCanvas2DRawImage.texture = movieTexturePlayerCtrl.GetVideoTexture();
			}
		}
	}

	/// <summary>
	/// Applies only to 2D types: the world-space plane and background show in headset or Cardboard
	/// views, and the overlay canvas image shows on the flat screen.
	/// </summary>
	private void RefreshPlaneAndCanvas2DVisibility()
	{
		if (renderingType == RenderingType.Image2D || renderingType == RenderingType.Video2D)
		{
			if (!VRUtils.isNativeVR())
			{
				if (CardboardEnabled)
				{
					plane2DBackground.gameObject.SetActive(true);
					plane2D.gameObject.SetActive(true);
					playerCanvas2DRawImage.gameObject.SetActive(false);
				}
				else
				{
					plane2DBackground.gameObject.SetActive(false);
					plane2D.gameObject.SetActive(false);
					playerCanvas2DRawImage.gameObject.SetActive(true);
				}
			}
			else
			{
				plane2DBackground.gameObject.SetActive(true);
				plane2D.gameObject.SetActive(true);
				playerCanvas2DRawImage.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Applies only to 2D types: the world-space skip button follows the skip rule in headset or
	/// Cardboard views and stays hidden on the flat screen, where Update handles the overlay skip
	/// button instead.
	/// </summary>
	private void RefreshBtnSkipAd2DVisibility()
	{
		if (renderingType == RenderingType.Image2D || renderingType == RenderingType.Video2D)
		{
			if (!VRUtils.isNativeVR())
			{
				if (CardboardEnabled)
				{
					btnSkipAd2D.gameObject.SetActive(AdMode && SkippableAfter > 0 && CurrentVideoPosition > SkippableAfter);
				}
				else
				{
					btnSkipAd2D.gameObject.SetActive(false);
				}
			}
			else
			{
				btnSkipAd2D.gameObject.SetActive(AdMode && SkippableAfter > 0 && CurrentVideoPosition > SkippableAfter);
			}
		}
	}

    /// <summary>
    /// The plane is 0.45 of plane2DDimension in any VR view and 0.91 on the flat screen. The ad
    /// logo and skip button positions are derived from the plane's new scale, so this must run
    /// after the scale is set and whenever plane2DDimension changes.
    /// </summary>
    private void RefreshPlane2DDimension()
    {
		if (VRUtils.isNativeVR ()) {
			plane2D.transform.localScale = plane2DDimension*0.45f;
		} else {
			if (bellavanVRCam.VRModeEnabled)
			{
				plane2D.transform.localScale = plane2DDimension*0.45f;
			}
			else
			{
				plane2D.transform.localScale = plane2DDimension * 0.91f;
            }
		}

        logoAd2DMode.transform.localPosition = new Vector3(0f, -Mathf.Abs(plane2D.transform.localScale.z) * 0.023f / 0.003960398f, 0.02f);
		btnSkipAd2D.transform.localPosition = new Vector3(0.01444f*plane2D.transform.localScale.x/0.00288f - 0.004f + 0.0001f, -0.0061f * Mathf.Abs(plane2D.transform.localScale.z) / 0.0018f, btnSkipAd2D.transform.localPosition.z);
    }

	/// <summary>
	/// Fits the canvas to the screen while keeping the texture's aspect, using integer arithmetic.
	/// Example: a 1920x1080 texture on a 1080x1920 screen gives 1920*1920/1080 = 3413 &gt; 1080, so
	/// the size becomes 1080 by 1080*1080/1920 = 607. It is skipped when there is no texture, or
	/// when not forced and the screen size is unchanged.
	/// </summary>
	private void RefreshPlayerCanvas2DDimension(bool force = false)
    {
		Texture texture = playerCanvas2D.GetComponent<RawImage>().texture;
		if (texture == null) return;
		if (!force && currentScreenWidth == Screen.width && currentScreenHeight == Screen.height) return;
		if (texture.width * Screen.height / texture.height > Screen.width)
		{
			playerCanvas2D.GetComponent<RectTransform>().sizeDelta = new Vector2(Screen.width, texture.height*Screen.width/texture.width);
		}
		else
		{
			playerCanvas2D.GetComponent<RectTransform>().sizeDelta = new Vector2(texture.width*Screen.height/texture.height, Screen.height);
		}
		if (renderingType == RenderingType.Image2D)
		{
			playerCanvas2D.GetComponent<RectTransform>().localScale = new Vector3(1f, 1f, 1f);
		}
		else if (renderingType == RenderingType.Video2D)
		{
			playerCanvas2D.GetComponent<RectTransform>().localScale = new Vector3(1f, videoFirstFrameReady ? scaleCorrectionFactorY : 1, 1f);
		}
		currentScreenWidth = Screen.width;
        currentScreenHeight = Screen.height;
    }

	/// <summary>
	/// Spherical types use the 3D ad logo and flat types the logo by the 2D plane; either shows
	/// only in ad mode inside a VR view.
	/// </summary>
	private void RefreshBellaVanAdLogoVisibility()
	{
		switch (renderingType)
		{
		case RenderingType.Video360Mono:
		case RenderingType.Video360Stereo:
		case RenderingType.Video180Mono:
		case RenderingType.Video180Stereo:
		case RenderingType.Image360Mono:
		case RenderingType.Image360Stereo:
			logoAd3D.gameObject.SetActive(AdMode && isInVRMode ());
			logoAd2DMode.gameObject.SetActive(false);
			break;
		case RenderingType.Video2D:
		case RenderingType.Image2D:
		case RenderingType.Image2DPanorama:
			logoAd3D.gameObject.SetActive(false);
			logoAd2DMode.gameObject.SetActive(AdMode && isInVRMode ());
			break;
		}
	}

    /// <summary>
    /// Looks the components up from their GameObjects on each call, so callers always work on the
    /// current renderers and image.
    /// </summary>
    private void GetWorldRenderer(out Renderer leftWorldRenderer,out Renderer rightWorldRenderer, out Renderer plane2DRenderer, out RawImage playerCanvas2DRawImage)
    {
		leftWorldRenderer = leftWorld.GetComponent<Renderer>();
		rightWorldRenderer = rightWorld.GetComponent<Renderer>();
        plane2DRenderer = plane2D.GetComponent<Renderer>();
        playerCanvas2DRawImage = playerCanvas2D.GetComponent<RawImage>();
    }

    /// <summary>
    /// Returned angles are Unity euler angles in 0 to 360; native VR reads the centre eye's tracked
    /// rotation, otherwise the fallback camera's orientation.
    /// </summary>
    private Vector3 GetHeadPoseAngles()
    {
        if (VRUtils.isNativeVR())
        {
			return InputTracking.GetLocalRotation (XRNode.CenterEye).eulerAngles;
        }
        else {
            return bellavanVRCam.Orientation.eulerAngles;
        }
    }

    #region 3D Engine APIs

    /// <summary>
    /// Only shows the loading indicator and hides the notification area.
    /// </summary>
    public void LoadAd(int adSpaceId)
	{
		LoadingData = true;
		notificationsAlertArea3D.gameObject.SetActive (false);
    }

    /// <summary>
    /// Same as the full overload with Cardboard mode on.
    /// </summary>
    internal void PlayAd(String videoUrl, RenderingType renderingType, int skipTime, AdEndCard endCard)
    {
        PlayAd(videoUrl, renderingType, skipTime, endCard, true);
    }

    /// <summary>
    /// Sets the mode, skip time and end card before loading, so the skip rule and end card are in
    /// place when the video ends; InternalLoadAndPlay applies the mode again.
    /// </summary>
    internal void PlayAd(String videoUrl, RenderingType renderingType, int skipTime, AdEndCard endCard, Boolean cardboardEnabled)
    {
        Logger.DebugLog("VRAd", "PlayAd");
        CardboardEnabled = cardboardEnabled;
        setAdSkipTime(skipTime);
        setEndCard(endCard);
        InternalLoadAndPlay(videoUrl, renderingType, CardboardEnabled);
    }

    private void setEndCard(AdEndCard endCard) {
        if (endCard != null) {
            SetEndCardInformation(true, endCard.img, endCard.cta.text, endCard.cta.action, endCard.notificationText);
        } else {
            SetEndCardInformation(false);
        }
    }

    /// <summary>
    /// Scales the skip time by 1000 into the units of CurrentVideoPosition, so 5 gives 5000; zero
    /// or a negative value makes the ad non-skippable.
    /// </summary>
    private void setAdSkipTime(int skipTime) {
        if (skipTime > 0) {
            SkippableAfter = skipTime * 1000;
        } else {
            SkippableAfter = 0;
        }
    }

    internal void InternalLoadAndPlay(String strFileName, RenderingType renderingType) {
        InternalLoadAndPlay(strFileName, renderingType, CardboardEnabled);
    }

    /// <summary>
    /// Order matters: textures are cleared and the rendering type switched before the old media is
    /// unloaded and flags reset, and the CardboardEnabled setter runs after the switch so its
    /// refreshes use the new type. Spherical video shows loading and waits for the first-frame
    /// event. 2D image and video show a placeholder first. 360 images and panoramas only update the
    /// 3D controls.
    /// </summary>
    internal void InternalLoadAndPlay(String strFileName, RenderingType renderingType, Boolean cardboardEnabled)
    {
        Logger.DebugLog("VRAd", "cardboardEnabled ====> " + cardboardEnabled );
        ClearTexture ();
        SwitchRenderingType (renderingType);
        movieTexturePlayerCtrl.Unload ();
        videoFirstFrameReady = false;
        timeOutFired = false;

        // Starts the 5-second timeout window checked in Update.
        timeStartPlayStamp = Time.time;
        playingMedia = true;
        progressSeekBar.Seekable = false;

        CardboardEnabled = cardboardEnabled;

        switch (renderingType)
        {
            case RenderingType.Video360Mono:
            case RenderingType.Video360Stereo:
            case RenderingType.Video180Mono:
            case RenderingType.Video180Stereo:
				playbackControls3DController.ContentIsVideo = true;
                playbackControls3DController.VideoIsReady = false;
				LoadingData = true;
				timeStartPlayStamp = Time.time;
				playingMedia = true;
				notificationsAlertArea3D.gameObject.SetActive (false);
                movieTexturePlayerCtrl.Load(strFileName);
                break;
            case RenderingType.Image2D:
                playbackControls3DController.ContentIsVideo = false;
                playbackControls3DController.VideoIsReady = false;
                LoadingData = false;
                plane2DDimension = new Vector3(0.006f, 0.004f, 0.004f);
                plane2D.GetComponent<Renderer>().material.mainTexture = Resources.Load("loadingimg") as Texture;
                playerCanvas2DRawImage.texture = Resources.Load("loadingimg") as Texture;
				RefreshPlane2DDimension();
				RefreshPlayerCanvas2DDimension(true);
				// The image loads asynchronously; when it arrives, the plane and canvas are
				// resized by the same aspect rule as video. For example, a 1200x1200 image gives
				// 4800/1200 = 4, so x = 0.004 and z stays 0.004.
				StartCoroutine (ImageLoader.LoadTexture (strFileName, (Texture texture) =>
					{
						if (texture.width * 4/ texture.height > 6)
						{
							plane2DDimension = new Vector3 (0.006f, 0.004f, texture.height*0.006f/texture.width);
							RefreshPlane2DDimension();
						}
						else
						{
							plane2DDimension = new Vector3 (texture.width*0.004f/texture.height, 0.004f, 0.004f);
							RefreshPlane2DDimension();
						}

						plane2D.GetComponent<Renderer>().material.mainTexture = texture;
						playerCanvas2DRawImage.texture = texture;
						RefreshPlayerCanvas2DDimension(true);
					}));
                break;
            case RenderingType.Video2D:
                playbackControls3DController.ContentIsVideo = true;
                playbackControls3DController.VideoIsReady = false;
                LoadingData = false;
                plane2DDimension = new Vector3(0.006f, 0.004f, 0.004f);
                plane2D.GetComponent<Renderer>().material.mainTexture = Resources.Load("loadingimg") as Texture;
                playerCanvas2DRawImage.texture = Resources.Load("loadingimg") as Texture;
				RefreshPlane2DDimension();
				RefreshPlayerCanvas2DDimension(true);
                movieTexturePlayerCtrl.Load(strFileName);
                break;
            case RenderingType.Image360Mono:
			case RenderingType.Image360Stereo:
			case RenderingType.Image2DPanorama:
                playbackControls3DController.ContentIsVideo = false;
                playbackControls3DController.VideoIsReady = false;
                break;
        }
    }

	public void Play()
	{
		movieTexturePlayerCtrl.Play();
	}

	public void Pause()
	{
		movieTexturePlayerCtrl.Pause();
    }

    public void Stop()
    {
        movieTexturePlayerCtrl.Stop();
    }

    /// <summary>
    /// Unloads the player and raises OnUnloaded; Not Now calls it at once and the CTA after a
    /// 1.5-second delay.
    /// </summary>
    public void Unload()
	{
		movieTexturePlayerCtrl.Unload();
        if (OnUnloaded != null)
            OnUnloaded();
    }

    /// <summary>
    /// Runs as a coroutine on this component, so the delay needs the GameObject to stay active.
    /// </summary>
    private IEnumerator UnloadAfterSecondsRoutine(float seconds)
    {
        yield return new WaitForSeconds(seconds);
        Unload();
    }

    private void UnloadAfterSeconds(float seconds)
    {
        StartCoroutine(UnloadAfterSecondsRoutine(seconds));
    }


    /// <summary>
    /// Native VR recenters the tracking space and resets the controls and popup to yaw 0. Otherwise
    /// the current head yaw becomes the world's yaw offset, the pitch offset is cleared, and the
    /// controls and popup turn to face that yaw.
    /// </summary>
    public void Recenter()
    {
        if (VRUtils.isNativeVR())
        {
            InputTracking.Recenter();
            playbackControls3DController.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
            popupAlertArea3D.transform.rotation = Quaternion.Euler(new Vector3(0f, 0f, 0f));
        }
        else
		{
			offsetLatitude = bellavanVRCam.Orientation.eulerAngles.y;
			offsetLongitude = 0f;
			playbackControls3DController.gameObject.transform.rotation = Quaternion.Euler(new Vector3(0f, bellavanVRCam.Orientation.eulerAngles.y, 0f));
			popupAlertArea3D.transform.rotation = Quaternion.Euler(new Vector3(0f, bellavanVRCam.Orientation.eulerAngles.y, 0f));
        }
    }

    /// <summary>
    /// Yielding null resumes on the next frame, so the first recenter happens after Start rather
    /// than inside it.
    /// </summary>
    private IEnumerator RecenterRoutine()
    {
        yield return null; // Delay 1 frame
        Recenter();
    }
    #endregion

    #region Dialog APIs
    /// <summary>
    /// Replaces any earlier callback; the loading indicators are hidden directly, without going
    /// through LoadingData.
    /// </summary>
    private void Alert(string text, ClickAction callback = null)
	{
		loading2D.gameObject.SetActive(false);
		loading3D.gameObject.SetActive(false);
		// NOTE: Currently, alert dialogs are shown in both 2D and 3D modes.
		dialog2D.gameObject.SetActive(true);
		dialog2DText.GetComponent<Text>().text = text;
		dialog3D.gameObject.SetActive(true);
		dialog3DText.GetComponent<TextMesh>().text = text;
		alertDialogCallback = callback;
	}

	/// <summary>
	/// Hides both dialogs, then runs the stored callback and clears it, so each Alert callback runs
	/// at most once.
	/// </summary>
	private void CloseAlertDialog()
	{
		dialog2D.gameObject.SetActive(false);
		dialog3D.gameObject.SetActive(false);
		if (alertDialogCallback != null)
		{
			alertDialogCallback();
			alertDialogCallback = null;
		}
	}

	/// <summary>
	/// Checks the dialog that belongs to the current view: the overlay on the flat screen, the 3D
	/// one in VR.
	/// </summary>
	public bool IsAlertVisible() {
		return (!isInVRMode() && dialog2D.gameObject.activeSelf) || (isInVRMode() && dialog3D.gameObject.activeSelf);
	}

	/// <summary>
	/// Ignored while a turn is running; the start yaw is read from dialog3D while Update turns
	/// popupAlertArea3D, and Update recomputes the target every frame.
	/// </summary>
	public void RotateDialogsToAngle(float newAngle)
	{
		if (dialogRotating) return;

		dialogRotateStartAngle = dialog3D.transform.rotation.eulerAngles.y;
		dialogRotationStartTime = Time.time;
		dialogRotateTargetAngle = dialogRotateStartAngle + AngleHelpers.AngleDiff(newAngle, dialogRotateStartAngle);
		dialogRotating = true;
	}

    /// <summary>
    /// Works like RotateDialogsToAngle for the end card, reading and turning endCardArea3D itself.
    /// </summary>
    public void RotateEndCard3DToAngle(float newAngle) {
        if (endCard3DRotating) return;

        endCard3DRotateStartAngle = endCardArea3D.transform.rotation.eulerAngles.y;
        endCard3DRotationStartTime = Time.time;
        endCard3DRotateTargetAngle = endCard3DRotateStartAngle + AngleHelpers.AngleDiff(newAngle, endCard3DRotateStartAngle);
        endCard3DRotating = true;
    }

    /// <summary>
    /// Only starts a fade when the reticle is hidden: both reticles are set to alpha 0 at once, and
    /// Update brings them to 1.
    /// </summary>
    public void FadeInRetical()
    {
        if (isReticalVisible) return;

        reticalFading = true;
        reticalFadeStartAlpha = 0f;
        reticalFadeStopAlpha = 1f;
        reticalFadingStartTime = Time.time;
        SpriteRenderer mySpriteRenderer = normalCamRetical.GetComponent<Renderer>() as SpriteRenderer;
        mySpriteRenderer.color = new Color(1f, 1f, 1f, reticalFadeStartAlpha);
        mySpriteRenderer = bellavanVRCamRetical.GetComponent<Renderer>() as SpriteRenderer;
        mySpriteRenderer.color = new Color(1f, 1f, 1f, reticalFadeStartAlpha);

        isReticalVisible = true;
    }

    /// <summary>
    /// Mirrors FadeInRetical, fading from alpha 1 to 0.
    /// </summary>
    public void FadeOutRetical()
    {
        if (!isReticalVisible) return;

        reticalFading = true;
        reticalFadeStartAlpha = 1f;
        reticalFadeStopAlpha = 0f;
        reticalFadingStartTime = Time.time;
        SpriteRenderer mySpriteRenderer = normalCamRetical.GetComponent<Renderer>() as SpriteRenderer;
        mySpriteRenderer.color = new Color(1f, 1f, 1f, reticalFadeStartAlpha);
        mySpriteRenderer = bellavanVRCamRetical.GetComponent<Renderer>() as SpriteRenderer;
        mySpriteRenderer.color = new Color(1f, 1f, 1f, reticalFadeStartAlpha);

        isReticalVisible = false;
    }
    #endregion

    #region End Card APIs

    /// <summary>
    /// With no end card, this behaves as Not Now, closing and unloading. Otherwise it hides the 3D
    /// controls and shows the end card for the current view.
    /// </summary>
    private void LaunchEndCard() {
        if (!endCardNeeded) {
            BtnEndCardAdNotNowClicked();
            return;
        }
        isEndCardShown = true;
        playbackControls3DController.Visible = false;
        RefreshEndCardAreaVisibility();
    }

    /// <summary>
    /// Assigning CardboardEnabled to itself re-runs its setter, which now sees isEndCardShown as
    /// false and restores the 3D controls and other mode-dependent visibility.
    /// </summary>
    private void CloseEndCard() {
        isEndCardShown = false;
        CardboardEnabled = CardboardEnabled;
        RefreshEndCardAreaVisibility();
    }

    /// <summary>
    /// Always resets the texts and banners to the placeholder first; the remote image loads only
    /// when a URL is given and the GameObject is active, because a coroutine cannot start on an
    /// inactive object.
    /// </summary>
    public void SetEndCardInformation(Boolean endCardNeeded, string endCardImageUrl = null, string endCardCTAText = "", string endCardCTAActionUrl = null, string endCardNotificationLabel = "Learn More") {
        this.endCardNeeded = endCardNeeded;
        this.endCardImageUrl = endCardImageUrl;
        this.endCardCTAText = endCardCTAText;
        this.endCardCTAActionUrl = endCardCTAActionUrl;
        this.endCardNotificationLabel = endCardNotificationLabel;

        btnEndCardCTAText.text = this.endCardCTAText;
        btnEndCardCTA3DText.text = this.endCardCTAText;
        endCardBannerImage3D.GetComponent<Renderer>().material.mainTexture = Resources.Load("placeholderbannerimg") as Texture;
        endCardBannerImage2D.texture = Resources.Load("placeholderbannerimg") as Texture;

        if (this.endCardImageUrl != null && gameObject.activeSelf) {
            StartCoroutine(ImageLoader.LoadTexture(this.endCardImageUrl, (Texture texture) => {
                endCardBannerImage3D.GetComponent<Renderer>().material.mainTexture = texture;
                endCardBannerImage2D.texture = texture;
            }));
        }
    }

    /// <summary>
    /// Re-applies the stored settings, which starts the banner image load again, for example after
    /// the object becomes active, since that load is skipped while it is inactive.
    /// </summary>
    public void RefreshEndCardInformation() {
        SetEndCardInformation(endCardNeeded, endCardImageUrl, endCardCTAText, endCardCTAActionUrl, endCardNotificationLabel);
    }

    /// <summary>
    /// A shown end card appears as the overlay on the flat screen and in 3D in VR; otherwise both
    /// are hidden.
    /// </summary>
    private void RefreshEndCardAreaVisibility() {
        if (isEndCardShown) {
            endCardArea2D.gameObject.SetActive(!isInVRMode());
            endCardArea3D.gameObject.SetActive(isInVRMode());
        } else {
            endCardArea2D.gameObject.SetActive(false);
            endCardArea3D.gameObject.SetActive(false);
        }
    }
    #endregion

}
