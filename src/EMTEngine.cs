/*
 * Adapts EMTMediaPlayerCtrl to the IMovieTextureEngine base type. Playback calls are forwarded
 * directly to the controller. Controller states and error codes are translated into the engine's
 * own enums. Controller events are relayed to the engine's events through handlers that Start
 * subscribes, so mediaPlayerCtrl must be assigned before Start runs. Volume is cached locally so
 * it can be read back and reapplied.
 */
using System;
using UnityEngine;

/// <summary>
/// EMTEngine video player plugin for TalteNix
/// </summary>
public class EMTEngine : IMovieTextureEngine {
	public EMTMediaPlayerCtrl mediaPlayerCtrl;
	
	/// <summary>
	/// Holds the last value passed to SetVolume and starts at 0. GetVolume returns it, and it is
	/// reapplied whenever the state is polled as READY.
	/// </summary>
	private float _volumePercent;
	
	void Start()
	{
		mediaPlayerCtrl.OnReady += OnMediaPlayerCtrlReady;
		mediaPlayerCtrl.OnEnd += OnMediaPlayerCtrlEnd;
		mediaPlayerCtrl.OnVideoError += OnMediaPlayerCtrlVideoError;
		mediaPlayerCtrl.OnVideoFirstFrameReady += OnMediaPlayerCtrlVideoFirstFrameReady;
	}
	
	void Update()
    {
	}
	
	public override void SetTargetMaterials(GameObject[] targetMaterials)
	{
		mediaPlayerCtrl.m_TargetMaterial = targetMaterials;
	}
	
	public override void Load(String strFileName)
	{
		mediaPlayerCtrl.Load (strFileName);
	}
	
	public override void Play()
	{
		mediaPlayerCtrl.Play ();
	}
	
	public override void Pause()
	{
		mediaPlayerCtrl.Pause ();
	}
	
	public override void Stop()
	{
		mediaPlayerCtrl.Stop ();
	}
	
	public override void Unload()
	{
		mediaPlayerCtrl.UnLoad ();
		// The file name is cleared after unloading so the controller no longer holds the old path.
		mediaPlayerCtrl.m_strFileName = "";
	}
	
	public override void SeekToPercent(float positionPercent)
	{
		// The position is a 0–100 percent of the controller's duration; for example, 25 with a
		// duration of 8000 seeks to RoundToInt(25 × 8000 / 100) = 2000.
		mediaPlayerCtrl.SeekTo(Mathf.RoundToInt((positionPercent * GetDuration()) / 100));
	}
	
	public override void SetVolume(float volumePercent)
	{
		_volumePercent = volumePercent;
		mediaPlayerCtrl.SetVolume(_volumePercent);
	}  
	
	public override float GetVolume()
	{
		return _volumePercent;
	}
	
	public override Texture2D GetVideoTexture()
	{
		return mediaPlayerCtrl.GetVideoTexture();
	}
	
	public override int GetSeekPosition()
	{
		return mediaPlayerCtrl.GetSeekPosition();
	}
	
	public override int GetDuration()
	{
		return mediaPlayerCtrl.GetDuration();
	}
	
	public override IMovieTextureEngineState GetCurrentState()
	{
		switch (mediaPlayerCtrl.GetCurrentState()) {
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.NOT_READY:
				return IMovieTextureEngineState.NOT_READY;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.READY:
				// The player does not retain the volume when resuming play, so the same volume is applied again.
				mediaPlayerCtrl.SetVolume(_volumePercent);
				return IMovieTextureEngineState.READY;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.END:
				return IMovieTextureEngineState.END;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.PLAYING:
				return IMovieTextureEngineState.PLAYING;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.PAUSED:
				return IMovieTextureEngineState.PAUSED;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.STOPPED:
				return IMovieTextureEngineState.STOPPED;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_STATE.ERROR:
				return IMovieTextureEngineState.ERROR;
		}
		
		// Any controller state without a matching case is reported as NOT_READY.
		return IMovieTextureEngineState.NOT_READY;
	}
	
	private void OnMediaPlayerCtrlReady()
	{
		// The check is needed because raising an event that has no subscribers would throw a
		// NullReferenceException.
		if (OnReady != null)
		{
			OnReady();
		}
	}
	
	private void OnMediaPlayerCtrlEnd()
	{
		if (OnEnd != null)
		{
			OnEnd();
		}
	}
	
	private void OnMediaPlayerCtrlVideoError(EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode, EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR errorCodeExtra)
	{
		if (OnVideoError != null)
		{
			// The main code and the extra code are converted separately, so each may become
			// MEDIA_ERROR_UNKNOWN on its own.
			OnVideoError(convertToMovieTextureEngineError(errorCode), convertToMovieTextureEngineError(errorCodeExtra));
		}
	}
	
	private void OnMediaPlayerCtrlVideoFirstFrameReady()
	{
		if (OnVideoFirstFrameReady != null)
		{
			OnVideoFirstFrameReady();
		}
	}
	
	private IMovieTextureEngineError convertToMovieTextureEngineError(EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR errorCode)
	{
		switch (errorCode) {
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_IO: 
				return IMovieTextureEngineError.MEDIA_ERROR_IO;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_MALFORMED:
				return IMovieTextureEngineError.MEDIA_ERROR_MALFORMED;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_TIMED_OUT:
				return IMovieTextureEngineError.MEDIA_ERROR_TIMED_OUT;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_UNSUPPORTED:
				return IMovieTextureEngineError.MEDIA_ERROR_UNSUPPORTED;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK:
				return IMovieTextureEngineError.MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK;
			case EMTMediaPlayerCtrl.MEDIAPLAYER_ERROR.MEDIA_ERROR_SERVER_DIED:
				return IMovieTextureEngineError.MEDIA_ERROR_SERVER_DIED;
		}
		
		// Any code without a matching case, including a NONE-like value, maps to
		// MEDIA_ERROR_UNKNOWN.
		return IMovieTextureEngineError.MEDIA_ERROR_UNKNOWN;
	}
}
