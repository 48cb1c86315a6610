/*
 * Runs a 3D playback panel for VR video. Public property setters show, hide or enable buttons and
 * set shader cutoffs, and VRButton clicks are passed on as this class's events. Each frame, Update
 * runs the ad countdown, seeking by controller or by gaze, the panel rotation and the button
 * fades. The public Fade and Rotate methods only set a flag and a start time, and Update reads
 * those each frame until the half-second animation ends. Start has to run first, because it wires
 * the click handlers and measures seekBarWidth, which every seek percentage is divided by.
 */
using System.Collections;
using UnityEngine;

public class PlaybackControls3DController : MonoBehaviour {
  public delegate void ClickAction();
  public delegate void SeekAction(float percent);

  public GameObject lowerBarMenuArea;
  public GameObject upperBarMenuArea;

  public VRButton btnVrMenu;
  public VRButton btnPlay;
  public VRButton btnPause;

  public VRButton btnVolumeDown;
  public VRButton btnVolumeUp;

  public VRButton btnRecenter;

  public VRButton btnClose;

  public VRButton btnBack;
  public VRButton btnRecenterLower;

  public VRButton btnSkipAd;

  public GameObject btnProgressBar;
  public GameObject btnProgressBarActive;
  public GameObject btnProgressBarActiveAd;
  public GameObject volumeBar;
  public GameObject reticleCircularProgress, reticleCircularProgressOculus;
  public GameObject countdownArea, countdownText;

  public BoxCollider seekBarCollider;

  public GameObject activeButtonsGroup;

  /// <summary>
  /// Gaze-seek state. It records where and when the current stare on the seek bar began;
  /// seekClicked blocks a repeat seek until the gaze leaves the bar.
  /// </summary>
  private bool isSeekBarStaring = false;
  private float seekBarStaringXPos = 0, seekBarStaringStartTime = 0;
  private float seekBarWidth = 0;
  bool seekClicked = false;

  public Sprite[] volumeBarSprites;

  public event ClickAction OnVolumeDownClicked;
  public event ClickAction OnVolumeUpClicked;
  public event ClickAction OnPlayClicked;
  public event ClickAction OnPauseClicked;
  public event ClickAction OnRecenterClicked;
  public event ClickAction OnBackClicked;
  public event ClickAction OnSkipClicked;
  public event SeekAction OnSeekClicked;

  private bool _Visible = false;
  public bool Visible {
    get { return _Visible; }
    set {
      _Visible = value;
      gameObject.SetActive(value);
    }
  }

  public bool Playing {
    set {
      btnPlay.gameObject.SetActive(!value);
      btnPause.gameObject.SetActive(value);
    }
  }

  public float Progress {
    set {
      // The percent is mapped to a 0..1 alpha cutoff, so 25 becomes 0.25. The normal bar and the
      // ad bar are both kept in step, so switching AdMode shows the right fill at once.
      btnProgressBarActive.GetComponent<Renderer>().material.SetFloat("_Cutoff", value / 100.0f);
      btnProgressBarActiveAd.GetComponent<Renderer>().material.SetFloat("_Cutoff", value / 100.0f);
    }
  }

  private int _Volume = 0;
  public int Volume {
    get { return _Volume; }
    set {
      // The volume is clamped to 0..10 and then used as an index, so volumeBarSprites needs at
      // least 11 entries.
      _Volume = Mathf.Clamp(value, 0, 10);
      volumeBar.GetComponent<SpriteRenderer>().sprite = volumeBarSprites[_Volume];
    }
  }

  public bool CardboardEnabled = false;

  public bool PlaybackControlsShowing = false;

  private bool _ContentIsVideo = true;
  public bool ContentIsVideo {
    get { return _ContentIsVideo; }
    set {
      _ContentIsVideo = value;

      // Whichever value is assigned, the menu is closed and the VR menu, back and lower recenter
      // buttons are hidden, so the fades have to show them again.
      CloseVrMenu();
      btnVrMenu.gameObject.SetActive(false);
      btnBack.gameObject.SetActive(false);
      btnRecenterLower.gameObject.SetActive(false);
    }
  }

  private bool _VideoIsReady = false;
  public bool VideoIsReady {
    get { return _VideoIsReady; }
    set {
      _VideoIsReady = value;
      btnPlay.disabled = !value;
      btnPause.disabled = !value;
    }
  }

  private bool _AdMode = false;
  public bool AdMode {
    get { return _AdMode; }
    set {
      _AdMode = value;
      // The skip button is always hidden here, and Update decides each frame whether to show it
      // again.
      btnProgressBarActive.gameObject.SetActive(!value);
      btnProgressBarActiveAd.gameObject.SetActive(value);
      btnBack.gameObject.SetActive(!value);
      btnSkipAd.gameObject.SetActive(false);
    }
  }

  private int _SkippableAfter = 0;
  public int SkippableAfter {
    get { return _SkippableAfter; }
    set { _SkippableAfter = value; }
  }

  public float CurrentVideoPosition = 0;
  public float VideoDuration = 0;

  void Start() {
    Visible = true;
    btnVrMenu.gameObject.SetActive(false);
    btnBack.gameObject.SetActive(false);
    btnRecenterLower.gameObject.SetActive(false);

    btnPlay.gameObject.SetActive(true);
    btnPause.gameObject.SetActive(false);
    activeButtonsGroup.SetActive(false);

    btnVrMenu.OnClicked += OnBtnVrMenuClicked;
    btnPlay.OnClicked += OnBtnPlayClicked;
    btnPause.OnClicked += OnBtnPauseClicked;
    btnClose.OnClicked += OnBtnCloseClicked;
    btnVolumeDown.OnClicked += OnBtnVolumeDownClicked;
    btnVolumeUp.OnClicked += OnBtnVolumeUpClicked;
    btnRecenter.OnClicked += OnBtnRecenterClicked;
    btnBack.OnClicked += OnBtnBackClicked;
    btnRecenterLower.OnClicked += OnBtnRecenterClicked;
    btnSkipAd.OnClicked += OnBtnSkipClicked;

    // The width is read once, from the renderer's bounds. Later seek percentages use this cached
    // value.
    seekBarWidth = btnProgressBarActive.GetComponent<Renderer>().bounds.size.x;
  }

  private float _HeadPoseY = 0;
  public float HeadPoseY {
    get { return _HeadPoseY; }
    set { _HeadPoseY = value; }
  }

  void Update() {
    // The seconds left until skip is allowed, or until the end when SkippableAfter is 0. Positions
    // are divided by 1000 and rounded up. For example, SkippableAfter 5000 and position 3200 give
    // ceil(1.8) = 2. A negative result is held at 0, and so is the case where no duration is known
    // yet.
    int skipSeconds = 0;
    if (VideoDuration > 0) {
      if (SkippableAfter > 0) {
        skipSeconds = Mathf.CeilToInt((SkippableAfter - CurrentVideoPosition) / 1000);
        if (skipSeconds < 0) skipSeconds = 0;
      } else {
        skipSeconds = Mathf.CeilToInt((VideoDuration - CurrentVideoPosition) / 1000);
        if (skipSeconds < 0) skipSeconds = 0;
      }
    }

    // The countdown shows only outside 2D mode, during an ad, while seconds remain.
    countdownArea.gameObject.SetActive(!renderingType.IsIn2DMode() && AdMode && skipSeconds > 0);
    countdownText.GetComponent<TextMesh>().text = "" + skipSeconds;

    btnSkipAd.gameObject.SetActive(!renderingType.IsIn2DMode() && AdMode && SkippableAfter > 0 && CurrentVideoPosition > SkippableAfter);

    // With a Daydream controller, a seek happens at once on a click button press where its ray
    // meets the bar. There is no stare timer on this path.
    if (VRUtils.isDaydream() && GvrControllerManager.IsGvrControllerExisted()) {
      Ray ray = new Ray(GvrControllerManager.rayTransform.position, GvrControllerManager.rayTransform.forward);
      RaycastHit hit;
      if (seekBarCollider.Raycast(ray, out hit, 10000)) {
        if (GvrControllerManager.ClickButtonDown) {
          Vector3 controlSpaceHitPoint = transform.InverseTransformPoint(hit.point);
          // The local x is shifted by half the bar width and scaled to a percent. With width 2, x
          // = -0.5 gives (-0.5 + 1) * 100 / 2 = 25.
          if (OnSeekClicked != null) OnSeekClicked((controlSpaceHitPoint.x + seekBarWidth / 2) * 100.0f / seekBarWidth);
        }
      }
    } else {
      Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
      RaycastHit hit;
      if (seekBarCollider.Raycast(ray, out hit, 10000)) {
        if (!seekClicked) {
          Vector3 controlSpaceHitPoint = transform.InverseTransformPoint(hit.point);
          if (isSeekBarStaring) {
            // If the gaze drifts more than a twentieth of the bar width, the stare timer and
            // reticle restart at the new spot. This keeps a slow sweep along the bar from seeking.
            if (Mathf.Abs(controlSpaceHitPoint.x - seekBarStaringXPos) > seekBarWidth / 20.0f) {
              seekBarStaringStartTime = Time.time;
              seekBarStaringXPos = controlSpaceHitPoint.x;
              reticleCircularProgress.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
              reticleCircularProgressOculus.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
            }
            float time = Time.time - seekBarStaringStartTime;
            // The reticle fill equals the seconds spent staring, so it is full after one second,
            // at the moment the seek fires.
            reticleCircularProgress.GetComponent<Renderer>().material.SetFloat("_Cutoff", time);
            reticleCircularProgressOculus.GetComponent<Renderer>().material.SetFloat("_Cutoff", time);
            if (time >= 1.0f) {
              if (OnSeekClicked != null) OnSeekClicked((controlSpaceHitPoint.x + seekBarWidth / 2) * 100.0f / seekBarWidth);
              // This latch makes a stare seek only once. It clears only when the gaze ray misses
              // the collider.
              seekClicked = true;
            }
          } else {
            seekBarStaringStartTime = Time.time;
            seekBarStaringXPos = controlSpaceHitPoint.x;
            isSeekBarStaring = true;
            reticleCircularProgress.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
            reticleCircularProgressOculus.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
          }
        }
      } else {
        // Leaving the bar resets the whole stare state and empties both reticles.
        seekClicked = false;
        isSeekBarStaring = false;
        reticleCircularProgress.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
        reticleCircularProgressOculus.GetComponent<Renderer>().material.SetFloat("_Cutoff", 0);
      }
    }

    if (rotating) {
      float timeSinceAction = Time.time - rotationStartTime;
      // The target is worked out again from HeadPoseY every frame, so the panel follows the
      // current head yaw and not a fixed angle. AngleDiff keeps the turn relative to startAngle.
      targetAngle = startAngle + AngleHelpers.AngleDiff(HeadPoseY, startAngle);
      // Doubling the elapsed time makes the eased curve reach 1 at 0.5 seconds, which is when the
      // rotating flag is cleared.
      transform.rotation = Quaternion.Euler(0, Mathf.Lerp(startAngle, targetAngle, AnimationUtils.EaseInEaseOut(timeSinceAction * 2)), 0);

      if (timeSinceAction >= 0.5) rotating = false;
    }

    if (fadingInLowerBarArea) {
      float elapsed = Time.time - fadingInLowerBarAreaStartTime;
      GameObject targetButton = null;
      // The lower bar has one visible button: the VR menu for video, the lower recenter button
      // otherwise. The fade-in, the fade-out and FadeInLowerBarArea all use the same choice.
      if (ContentIsVideo) targetButton = btnVrMenu.gameObject;
      else targetButton = btnRecenterLower.gameObject;
      SpriteRenderer renderer = targetButton.GetComponent<Renderer>() as SpriteRenderer;
      renderer.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Lerp(0.0f, 1.0f, AnimationUtils.EaseInEaseOut(elapsed * 2)));
      if (elapsed >= 0.5) fadingInLowerBarArea = false;
    }

    if (fadingOutLowerBarArea) {
      float elapsed = Time.time - fadingOutLowerBarAreaStartTime;
      GameObject targetButton = null;
      if (ContentIsVideo) targetButton = btnVrMenu.gameObject;
      else targetButton = btnRecenterLower.gameObject;
      SpriteRenderer renderer = targetButton.GetComponent<Renderer>() as SpriteRenderer;
      renderer.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Lerp(1.0f, 0.0f, AnimationUtils.EaseInEaseOut(elapsed * 2)));
      if (elapsed >= 0.5) {
        fadingOutLowerBarArea = false;
        // Deactivating the button at the end of the fade-out is what makes IsLowerAreaShown return
        // false, which allows a new fade-in.
        targetButton.gameObject.SetActive(false);
      }
    }

    if (fadingInUpperBarArea) {
      float elapsed = Time.time - fadingInUpperBarAreaStartTime;
      SpriteRenderer renderer = btnBack.GetComponent<Renderer>() as SpriteRenderer;
      renderer.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Lerp(0.0f, 1.0f, AnimationUtils.EaseInEaseOut(elapsed * 2)));
      if (elapsed >= 0.5) fadingInUpperBarArea = false;
    }

    if (fadingOutUpperBarArea) {
      float elapsed = Time.time - fadingOutUpperBarAreaStartTime;
      SpriteRenderer renderer = btnBack.GetComponent<Renderer>() as SpriteRenderer;
      renderer.color = new Color(1.0f, 1.0f, 1.0f, Mathf.Lerp(1.0f, 0.0f, AnimationUtils.EaseInEaseOut(elapsed * 2)));
      if (elapsed >= 0.5) {
        fadingOutUpperBarArea = false;
        // As with the lower bar, hiding btnBack here makes IsUpperAreaShown false afterwards.
        btnBack.gameObject.SetActive(false);
      }
    }
  }

  /// <summary>
  /// Opening the menu swaps the lower bar for the full button group. PlaybackControlsShowing keeps
  /// IsVisible true even though both bar buttons may be hidden.
  /// </summary>
  void OnBtnVrMenuClicked() {
    lowerBarMenuArea.gameObject.SetActive(false);
    activeButtonsGroup.SetActive(true);
    PlaybackControlsShowing = true;
  }

  void OnBtnPlayClicked() {
    if (OnPlayClicked != null) OnPlayClicked();
    btnPause.ForceStateClicked();
  }

  void OnBtnPauseClicked() {
    if (OnPauseClicked != null) OnPauseClicked();
    btnPlay.ForceStateClicked();
  }

  void OnBtnCloseClicked() {
    lowerBarMenuArea.gameObject.SetActive(true);
    activeButtonsGroup.SetActive(false);
    PlaybackControlsShowing = false;
  }

  void OnBtnVolumeDownClicked() {
    if (OnVolumeDownClicked != null) OnVolumeDownClicked();
    // The volume buttons are reset after each click so they can be clicked again.
    btnVolumeDown.ResetState();
  }

  void OnBtnVolumeUpClicked() {
    if (OnVolumeUpClicked != null) OnVolumeUpClicked();
    btnVolumeUp.ResetState();
  }

  void OnBtnRecenterClicked() {
    if (OnRecenterClicked != null) OnRecenterClicked();
    // The coroutine runs after the recenter event, one frame later.
    StartCoroutine(TemporarilyDisablePlayPauseButton());
  }

  void OnBtnSkipClicked() {
    if (OnSkipClicked != null) OnSkipClicked();
  }

  void OnBtnBackClicked() {
    if (OnBackClicked != null) OnBackClicked();
  }

  /// <summary>
  /// It waits one frame, calls ForceStateClicked on btnPlay, waits another frame, then does the
  /// same for btnPause.
  /// </summary>
  IEnumerator TemporarilyDisablePlayPauseButton() {
    yield return null;
    btnPlay.ForceStateClicked();
    yield return null;
    btnPause.ForceStateClicked();
  }

  public bool IsVisible() {
    // The controls count as visible if either bar's button is active or the full menu is open.
    return IsLowerAreaShown() || IsUpperAreaShown() || PlaybackControlsShowing;
  }

  /// <summary>
  /// Native VR always counts as VR mode; otherwise the CardboardEnabled flag decides.
  /// </summary>
  private bool isInVRMode() {
    if (VRUtils.isNativeVR()) {
      return true;
    }
    return CardboardEnabled;
  }

  public bool IsLowerAreaShown() {
    return btnVrMenu.gameObject.activeSelf || btnRecenterLower.gameObject.activeSelf;
  }

  private bool fadingInLowerBarArea = false;
  private bool fadingOutLowerBarArea = false;
  private float fadingInLowerBarAreaStartTime = 0, fadingOutLowerBarAreaStartTime = 0;

  public void FadeInLowerBarArea() {
    // A fade-in already running, or a button already active, makes this return at once. A fade-out
    // still running keeps the button active, so a fade-in cannot start until it ends.
    if (fadingInLowerBarArea) return;
    if (IsLowerAreaShown()) return;

    lowerBarMenuArea.gameObject.SetActive(true);
    activeButtonsGroup.SetActive(false);
    PlaybackControlsShowing = false;

    GameObject targetButton = null;
    if (ContentIsVideo) targetButton = btnVrMenu.gameObject;
    else targetButton = btnRecenterLower.gameObject;
    SpriteRenderer renderer = targetButton.GetComponent<Renderer>() as SpriteRenderer;
    // Alpha is set to 0 before activating the button, so it does not flash at full alpha for a
    // frame before Update starts the fade.
    renderer.color = new Color(1.0f, 1.0f, 1.0f, 0);
    targetButton.gameObject.SetActive(true);

    fadingInLowerBarAreaStartTime = Time.time;
    fadingInLowerBarArea = true;
  }

  public void FadeOutLowerBarArea() {
    if (fadingOutLowerBarArea) return;
    if (!IsLowerAreaShown()) return;

    // The lower bar area is made active and the full menu closed here too, so the fade-out starts
    // from the collapsed bar.
    lowerBarMenuArea.gameObject.SetActive(true);
    activeButtonsGroup.SetActive(false);
    PlaybackControlsShowing = false;

    GameObject targetButton = null;
    if (ContentIsVideo) targetButton = btnVrMenu.gameObject;
    else targetButton = btnRecenterLower.gameObject;
    SpriteRenderer renderer = targetButton.GetComponent<Renderer>() as SpriteRenderer;
    renderer.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    fadingOutLowerBarAreaStartTime = Time.time;
    fadingOutLowerBarArea = true;
  }

  public bool IsUpperAreaShown() {
    return btnBack.gameObject.activeSelf;
  }

  private bool fadingInUpperBarArea = false;
  private bool fadingOutUpperBarArea = false;
  private float fadingInUpperBarAreaStartTime = 0, fadingOutUpperBarAreaStartTime = 0;
  public void FadeInUpperBarArea() {
    if (fadingInUpperBarArea) return;
    if (IsUpperAreaShown()) return;
    // During an ad the upper bar is neither faded in nor out, because the AdMode setter keeps
    // btnBack hidden.
    if (AdMode) return;

    SpriteRenderer renderer = btnBack.GetComponent<Renderer>() as SpriteRenderer;
    renderer.color = new Color(1.0f, 1.0f, 1.0f, 0);
    btnBack.gameObject.SetActive(true);

    fadingInUpperBarAreaStartTime = Time.time;
    fadingInUpperBarArea = true;
  }

  public void FadeOutUpperBarArea() {
    if (fadingOutUpperBarArea) return;
    if (!IsUpperAreaShown()) return;
    if (AdMode) return;

    SpriteRenderer renderer = btnBack.GetComponent<Renderer>() as SpriteRenderer;
    renderer.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);

    fadingOutUpperBarAreaStartTime = Time.time;
    fadingOutUpperBarArea = true;
  }

  private bool rotating = false;
  public void RotateControlsToAngle(float newAngle) {
    // A call made while a rotation is running is ignored and not queued.
    if (rotating) return;
    startAngle = transform.rotation.eulerAngles.y;
    rotationStartTime = Time.time;
    // newAngle only sets the starting target, because Update replaces targetAngle from HeadPoseY
    // on each frame of the rotation.
    targetAngle = startAngle + AngleHelpers.AngleDiff(newAngle, startAngle);
    rotating = true;
  }

  private float startAngle = 0, targetAngle = 0, rotationStartTime = 0;

  public BellaVan.RenderingType renderingType;

  public void CloseVrMenu() {

    // Clearing both fade flags stops Update from changing alpha. Full alpha is then set on
    // btnVrMenu, and the close handler collapses the menu back to the lower bar.
    fadingOutLowerBarArea = false;
    fadingInLowerBarArea = false;
    SpriteRenderer renderer = btnVrMenu.GetComponent<Renderer>() as SpriteRenderer;
    renderer.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
    OnBtnCloseClicked();
  }
}
