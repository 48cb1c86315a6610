using UnityEngine;


/// <summary>
/// Represents a VR button. Can be set to disabled (doesn't respond to gaze), and can be configured to change its color
/// according to the clicked state. To set the behavior of the button when it is clicked, the <see cref="OnClicked" />
/// event should be used.
/// </summary>
public class VRButton : MonoBehaviour {

    public delegate void ClickAction();
    public event ClickAction OnClicked;

    /// <summary>
    /// The GameObject that will be enabled when we start looking at the button, and which shows the time we still need to stare
    /// before the button is clicked.
    /// </summary>
    public GameObject           progress;
    public float                hoverTimeToClick    = 1.5f;                         // seconds

    /// <summary>
    /// Use this property to disable/enable the button with its color and collision detection.
    /// </summary>
    public bool disabled
    {
        get
        {
            return _disabled;
        }

        set
        {
            _disabled = value;

            if (_disabled)
            {
                GetComponent<SpriteRenderer>().color = new Color(0.5f, 0.5f, 0.5f);
                this.GetComponent<Collider>().enabled = false;
                // Hiding progress and disabling the collider together means the raycasts in Update
                // can no longer hit this button.
                progress.SetActive(false);
            }
            else
            {
                GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f);
                this.GetComponent<Collider>().enabled = true;
                progress.SetActive(true);
            }
        }
    }
    
    [SerializeField]
    private bool                _disabled               = false;                       // this should not be set in the Inspector

    private enum State
    {
        IDLE = 0,
        HOVER,
        CLICKED
    }

    private State               currentState        = State.IDLE;
    private Collider            buttonCollider;             // the collider of the button, used to raycast if we are looking at it
    private Renderer            progressRenderer;           // the progress bar renderer, used to set the color/fill of it 
    private float               startTime;                  // the time we started hovering at the button

    /*
     *  Daydream controller
     */
     private bool               IsGazedAt               = false;

    //----------------------------------------------------------


    private void Start () 
    {
        buttonCollider      = GetComponent<Collider>();
        progressRenderer    = progress.GetComponent<Renderer>();

    }



    private void Update ()
    {
        // With a controller present, gaze timing is skipped entirely: the pointer ray decides
        // hover and only a button press fires OnClicked, so the state machine below never runs.
        if (VRUtils.isDaydream() && GvrControllerManager.IsGvrControllerExisted())
        {       
            CheckRayCast(GvrControllerManager.Orientation);

            if(IsGazedAt){
                if(GvrControllerManager.ClickButtonDown)
                {
                    OnPointerClicked();
                }   
            }
            return;
        }
        if (Camera.main == null)
            return;

        Ray ray = new Ray(Camera.main.transform.position, Camera.main.transform.forward);
        RaycastHit hit;

        if (buttonCollider.Raycast(ray, out hit, 10000))
        {
            // Once clicked, the button stays inert until the ray leaves it and ResetState returns
            // it to IDLE, so a long stare fires only once.
            if (currentState == State.CLICKED)
                return;

            // if we just started hovering at the button
            if (currentState == State.IDLE)
            {
                currentState = State.HOVER;
                startTime = Time.time;
            }

            // Adjust cut off
            float currentTime = Time.time;
            // The fill grows from 0 toward 1 over hoverTimeToClick; with 1.5 s, after 0.75 s of
            // hover the cutoff is 0.5. It keeps rising past 1 until the click on that frame.
            progressRenderer.material.SetFloat("_Cutoff", (currentTime - startTime) / hoverTimeToClick);

            //  if enough time has gone by since the start of the hover: click!
            if (currentState == State.HOVER && currentTime - startTime >= hoverTimeToClick)
            {
                currentState = State.CLICKED;
                
                // call the OnClicked event
                if (OnClicked != null)
                    OnClicked();
            }
        }
        else
        {
            // Looking away at any point, including after a click, restarts the countdown from
            // zero.
            ResetState();
        }
    }

    /// <summary>
    /// Resets the state of the button to IDLE, and resets the progress bar.
    /// </summary>
    public void ResetState()
    {
        progressRenderer.material.SetFloat("_Cutoff", 0);
        currentState=State.IDLE;
    }


    /// <summary>
    /// Forces the button state to the clicked position regardless of raycasts. Be careful when using this function! Usually you should only set this when you want to force
    /// the clicked state BEFORE this button is even active. For other uses use events instead.
    /// </summary>
    public void ForceStateClicked()
    {
        // This leaves the progress cutoff untouched; the button only becomes clickable again after
        // the gaze misses it and resets the state.
        currentState=State.CLICKED;
    }

    public void OnValidate()
    {
        // Reapplies the serialized flag through the setter so color, collider and progress match
        // it when edited in the Inspector; this needs progress assigned.
        disabled = _disabled;
    }


    /*
     *  Daydream PointerObject
     */
    private void CheckRayCast(Quaternion ori)
    {
        Ray ray = new Ray(GvrControllerManager.rayTransform.position, GvrControllerManager.rayTransform.forward);
        Collider col = GetComponent<Collider>();
        RaycastHit hit;

        if (col.Raycast(ray, out hit, 10000))
        {
            SetPointerGazedAt(true);
        }else
        {
            SetPointerGazedAt(false);
        }
    }
    
    private void SetPointerGazedAt(bool gazedAt) {
        IsGazedAt = gazedAt;
        if (gazedAt) {
            // In controller mode the progress shows full at once rather than filling over time.
            progressRenderer.material.SetFloat("_Cutoff", 1); 
        } else {
            progressRenderer.material.SetFloat("_Cutoff", 0);
        }
    }

    private void OnPointerClicked() {
        if (OnClicked != null)
            OnClicked();
    }
}
