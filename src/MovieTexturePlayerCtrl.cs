using UnityEngine;

public class MovieTexturePlayerCtrl : MonoBehaviour {

    private const string VOLUME_PREFS_KEY = "BellaVanVRPlayerVolume";

    IMovieTextureEngine movieTextureEngine;
    public EMTEngine emtEngine;

    public delegate void VideoReady();
    public VideoReady OnReady;

    /// <summary>
    /// OnEnd is raised when a video ends.
    /// </summary>
    public delegate void VideoEnd();

    /// <summary>
    /// OnEnd is raised when a video ends.
    /// </summary>
    public VideoEnd OnEnd;

    /// <summary>
    /// OnVideoError is raised when a video error happens.
    /// </summary>
    public delegate void VideoError(IMovieTextureEngineError errorCode, IMovieTextureEngineError errorCodeExtra);

    /// <summary>
    /// OnVideoError is raised when a video error happens.
    /// </summary>
    public VideoError OnVideoError;

    /// <summary>
    /// OnVideoFirstFrameReady is raised when a video is loaded and the first frame is current.
    /// </summary>
    public delegate void VideoFirstFrameReady();

    /// <summary>
    /// OnVideoFirstFrameReady is raised when a video is loaded and the first frame is current.
    /// </summary>
    public VideoFirstFrameReady OnVideoFirstFrameReady;

    public GameObject[] targetMaterials = null;

    int _Volume = 5;
    public int Volume
    {
        get { return _Volume; }
        // The volume is kept as an integer step from 0 to 10, and the engine gets a tenth of it,
        // so 7 becomes 0.7. Each set, including the restore in Awake and a VolumeUp at 10, writes
        // and saves the clamped value.
        set { _Volume = Mathf.Clamp (value, 0, 10); 
            movieTextureEngine.SetVolume (_Volume / 10f);
            PlayerPrefs.SetInt (VOLUME_PREFS_KEY, _Volume);
            PlayerPrefs.Save ();
        }
    }

    void Awake()
    {
        // emtEngine must be set before Awake runs. Every other member goes through this reference,
        // and the engine must exist before the volume is restored below.
        movieTextureEngine = emtEngine;

        movieTextureEngine.SetTargetMaterials (targetMaterials);

        // Engine events are relayed through this component's own delegates, so callers subscribe
        // here and never touch the engine.
        movieTextureEngine.OnReady += OnMovieTextureEngineReady;
        movieTextureEngine.OnEnd += OnMovieTextureEngineEnd;
        movieTextureEngine.OnVideoError += OnMovieTextureEngineVideoError;
        movieTextureEngine.OnVideoFirstFrameReady += OnMovieTextureEngineVideoFirstFrameReady;

        // The stored level is restored only when one exists. Otherwise the default 5 stays in
        // place, and Start pushes it as 0.5.
        if (PlayerPrefs.HasKey (VOLUME_PREFS_KEY))
            Volume = PlayerPrefs.GetInt (VOLUME_PREFS_KEY);
    }

	// Use this for initialization
	void Start () {
        // Note: Initialize Volume to default value
        movieTextureEngine.SetVolume (Volume / 10f);
    }

	// Update is called once per frame
	void Update () {
	}

    /// <summary>
    /// Tries to open the specified file and initiate playback.
    /// </summary>
    /// <param name="strFileName">String file name path specified.</param>
    public void Load(string strFileName)
    {
        movieTextureEngine.Load (strFileName);
    }

    /// <summary>
    /// Tells the engine to start/resume playback.
    /// </summary>
    public void Play()
    {
        movieTextureEngine.Play ();
    }

    /// <summary>
    /// Tells the engine to pause playback.
    /// </summary>
    public void Pause()
    {
        movieTextureEngine.Pause ();
    }

    /// <summary>
    /// Tells the engine to stop playback.
    /// </summary>
    public void Stop()
    {
        movieTextureEngine.Stop ();
    }

    /// <summary>
    /// Unload the loaded video.
    /// </summary>
    public void Unload()
    {
        movieTextureEngine.Unload ();
    }

    /// <summary>
    /// Seeks to the position specified.
    /// </summary>
    /// <param name="positionPercent">Position percent in seekbar.</param>
    public void SeekToPercent(float positionPercent)
    {
        movieTextureEngine.SeekToPercent (positionPercent);
    }

    /// <summary>
    /// Gets the texture of the loaded video.
    /// </summary>
    public Texture2D GetVideoTexture()
    {
        return movieTextureEngine.GetVideoTexture ();
    }

    /// <summary>
    /// Gets the time in the video corresponding to the current frame.
    /// </summary>
    public int GetSeekPosition()
    {
        return movieTextureEngine.GetSeekPosition ();
    }

    /// <summary>
    /// Gets the duration of the loaded video.
    /// </summary>
    public int GetDuration()
    {
        return movieTextureEngine.GetDuration ();
    }

    /// <summary>
    /// Gets the current state of the movie texture engine.
    /// </summary>
    /// <returns>Current state of the the movie texture engine, defined in <see cref="IMovieTextureEngineState"/>.</returns>
    public IMovieTextureEngineState GetCurrentState()
    {
        return movieTextureEngine.GetCurrentState ();
    }

    /// <summary>
    /// Increases the media volume.
    /// This will modify Volume by +1.
    /// </summary>
    public void VolumeUp()
    {
        Volume++;
    }

    /// <summary>
    /// Decreases the media volume.
    /// This will modify Volume by -1.
    /// </summary>
    public void VolumeDown()
    {
        Volume--;
    }

    void OnMovieTextureEngineReady()
    {
        // A delegate with no subscribers is null, so each relay checks before invoking.
        if (OnReady != null)
        {
            OnReady();
        }
    }

    void OnMovieTextureEngineEnd()
    {
        if (OnEnd != null)
        {
            OnEnd();
        }
    }

    void OnMovieTextureEngineVideoError(IMovieTextureEngineError errorCode, IMovieTextureEngineError errorCodeExtra)
    {
        if (OnVideoError != null)
        {
            OnVideoError(errorCode, errorCodeExtra);
        }
    }

    void OnMovieTextureEngineVideoFirstFrameReady ()
    {
        // The current volume is sent to the engine again for each video whose first frame is
        // ready, before listeners are told.
        movieTextureEngine.SetVolume (Volume / 10f);
        if (OnVideoFirstFrameReady != null)
        {
            OnVideoFirstFrameReady ();
        }
    }
}
