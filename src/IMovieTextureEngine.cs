/*
 * Declares an abstract MonoBehaviour contract for a video player. It loads a file, controls
 * playback, seeking and volume, and exposes frames as a Texture2D. It reports readiness, end and
 * errors through delegate fields that subclasses invoke.
 */
using UnityEngine;

public abstract class IMovieTextureEngine : MonoBehaviour
{
	public delegate void VideoReady();
	public delegate void VideoEnd();
	public delegate void VideoError(IMovieTextureEngineError errorCode, IMovieTextureEngineError errorCodeExtra);
	public delegate void VideoFirstFrameReady();

	/// <summary>
	/// These are plain public fields rather than events, so any caller can overwrite them. Invoking
	/// one while it is unassigned throws NullReferenceException, so check for null first.
	/// </summary>
	public VideoReady OnReady;
	public VideoEnd OnEnd;
	public VideoError OnVideoError;
	public VideoFirstFrameReady OnVideoFirstFrameReady;

	public abstract void SetTargetMaterials( GameObject[] targetMaterials );

	public abstract void Load(string strFileName);
	public abstract void Play();
	public abstract void Pause();
	public abstract void Stop();
	public abstract void Unload();
	public abstract void SeekToPercent(float positionPercent);
	public abstract void SetVolume(float volumePercent);
	public abstract float GetVolume();
	public abstract Texture2D GetVideoTexture();
	public abstract int GetSeekPosition();
	public abstract int GetDuration();
	public abstract IMovieTextureEngineState GetCurrentState();
}
