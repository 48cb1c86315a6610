// Stand-in for the EMT media player plug-in that EMTEngine wraps. It decodes nothing: it reads the MP4's duration and
// frame size from its header (mvhd, tkhd), plays by advancing the position with the frame time, and gives a blank
// texture of the frame size.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;

public class EMTMediaPlayerCtrl : MonoBehaviour
{
	public enum MEDIAPLAYER_STATE { NOT_READY, READY, END, PLAYING, PAUSED, STOPPED, ERROR }

	public enum MEDIAPLAYER_ERROR
	{
		MEDIA_ERROR_NOT_VALID_FOR_PROGRESSIVE_PLAYBACK = 200,
		MEDIA_ERROR_IO = -1004,
		MEDIA_ERROR_MALFORMED = -1007,
		MEDIA_ERROR_TIMED_OUT = -110,
		MEDIA_ERROR_UNSUPPORTED = -1010,
		MEDIA_ERROR_SERVER_DIED = 100,
		MEDIA_ERROR_UNKNOWN = 1
	}

	public delegate void VideoReady();
	public delegate void VideoEnd();
	public delegate void VideoError(MEDIAPLAYER_ERROR errorCode, MEDIAPLAYER_ERROR errorCodeExtra);
	public delegate void VideoFirstFrameReady();

	public VideoReady OnReady;
	public VideoEnd OnEnd;
	public VideoError OnVideoError;
	public VideoFirstFrameReady OnVideoFirstFrameReady;

	public GameObject[] m_TargetMaterial;
	public string m_strFileName = "";

	static readonly HttpClient client = new HttpClient();
	MEDIAPLAYER_STATE state = MEDIAPLAYER_STATE.NOT_READY;
	Task<(int duration, int width, int height)> loading;
	MEDIAPLAYER_ERROR loadError;
	Texture2D texture;
	float position, volume;
	int duration;
	bool firstFrameRaised;

	public void Load(string strFileName)
	{
		UnLoad();
		m_strFileName = strFileName;
		loading = Task.Run(async () => {
			byte[] data;
			try {
				data = strFileName.StartsWith("http") ? await client.GetByteArrayAsync(strFileName)
					: await File.ReadAllBytesAsync(strFileName.StartsWith("file://") ? strFileName.Substring(7) : strFileName);
			} catch (Exception) {
				loadError = MEDIAPLAYER_ERROR.MEDIA_ERROR_IO;
				throw;
			}
			loadError = MEDIAPLAYER_ERROR.MEDIA_ERROR_UNSUPPORTED;
			return ReadHeader(data, 0, data.Length, (0, 0, 0));
		});
	}

	public void Play()
	{
		if (state == MEDIAPLAYER_STATE.END) position = 0;
		if (state != MEDIAPLAYER_STATE.NOT_READY && state != MEDIAPLAYER_STATE.ERROR) state = MEDIAPLAYER_STATE.PLAYING;
	}

	public void Pause()
	{
		if (state == MEDIAPLAYER_STATE.PLAYING) state = MEDIAPLAYER_STATE.PAUSED;
	}

	public void Stop()
	{
		if (state == MEDIAPLAYER_STATE.NOT_READY || state == MEDIAPLAYER_STATE.ERROR) return;
		state = MEDIAPLAYER_STATE.STOPPED;
		position = 0;
	}

	public void UnLoad()
	{
		loading = null;
		state = MEDIAPLAYER_STATE.NOT_READY;
		texture = null;
		position = duration = 0;
		firstFrameRaised = false;
	}

	public void SeekTo(int iSeek) { position = Mathf.Clamp(iSeek, 0, duration); }
	public void SetVolume(float fVolume) { volume = fVolume; }
	public Texture2D GetVideoTexture() { return texture; }
	public int GetSeekPosition() { return (int)position; }
	public int GetDuration() { return duration; }
	public MEDIAPLAYER_STATE GetCurrentState() { return state; }

	void Update()
	{
		if (loading != null && loading.IsCompleted) {
			Task<(int duration, int width, int height)> done = loading;
			loading = null;
			if (done.IsCompletedSuccessfully && done.Result.duration > 0) {
				duration = done.Result.duration;
				texture = new Texture2D(done.Result.width, done.Result.height);
				state = MEDIAPLAYER_STATE.READY;
				if (OnReady != null) OnReady();
			} else {
				state = MEDIAPLAYER_STATE.ERROR;
				if (OnVideoError != null) OnVideoError(loadError, MEDIAPLAYER_ERROR.MEDIA_ERROR_UNKNOWN);
			}
			return;
		}
		if (state != MEDIAPLAYER_STATE.PLAYING) return;
		if (!firstFrameRaised) {
			firstFrameRaised = true;
			if (OnVideoFirstFrameReady != null) OnVideoFirstFrameReady();
			return;
		}
		position += Time.deltaTime * 1000;
		if (position >= duration) {
			position = duration;
			state = MEDIAPLAYER_STATE.END;
			if (OnEnd != null) OnEnd();
		}
	}

	/// <summary>Walks the MP4 boxes for the movie's duration (mvhd) and the first track with a frame size (tkhd).</summary>
	static (int duration, int width, int height) ReadHeader(byte[] data, int start, int end, (int duration, int width, int height) found)
	{
		for (int at = start; at + 8 <= end;) {
			long size = U32(data, at);
			string type = System.Text.Encoding.ASCII.GetString(data, at + 4, 4);
			if (size == 1 && at + 16 <= end) size = (long)U32(data, at + 8) << 32 | U32(data, at + 12);
			if (size == 0) size = end - at;
			if (size < 8 || at + size > end) break;
			int body = at + 8, version = data[body];
			if (type == "moov" || type == "trak") {
				found = ReadHeader(data, body, (int)(at + size), found);
			} else if (type == "mvhd") {
				long timescale = U32(data, body + (version == 1 ? 20 : 12));
				long length = version == 1 ? (long)U32(data, body + 24) << 32 | U32(data, body + 28) : U32(data, body + 16);
				found.duration = (int)(length * 1000 / Math.Max(timescale, 1));
			} else if (type == "tkhd" && found.width == 0) {
				int sizeAt = body + (version == 1 ? 88 : 76);
				found.width = (int)(U32(data, sizeAt) >> 16);
				found.height = (int)(U32(data, sizeAt + 4) >> 16);
			}
			at += (int)size;
		}
		if (start == 0 && (found.duration == 0 || found.width == 0)) throw new InvalidDataException("not an MP4 video");
		return found;
	}

	static long U32(byte[] d, int i) { return (long)d[i] << 24 | (long)d[i + 1] << 16 | (long)d[i + 2] << 8 | d[i + 3]; }
}
