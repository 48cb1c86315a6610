/*
 * Caches downloaded files on disk under the app's temporary cache folder and keeps that cache
 * under a size limit. StartDownload is a coroutine. On a cache hit it refreshes the file's write
 * time and calls back at once. On a miss it fetches the file with WWW, writes the bytes and calls
 * back with the path. Pruning deletes files in order of oldest write time, so refreshing hits
 * keeps recently used files.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System;

internal class AdDownloader
{
	private static string LOG_TAG = "AdDownloader";
	private static string CACHED_LOG_TAG = "Cached";

	/// <summary>
	/// On failure this receives an error with a null URL and path; on success it receives a null
	/// error with the URL and the cached file path.
	/// </summary>
	public delegate void DownloadedAction(string error, string fileUrl, string filePath);

	internal static IEnumerator StartDownload(string fileUrl, DownloadedAction callback)
	{
		Logger.DebugLog (LOG_TAG, "Filepath = " + GetCacheFullFilePath (fileUrl));

		if (IsFileUrlCached (fileUrl)) {
			Logger.DebugLog (LOG_TAG, "Ad Cached");

			// Update the file timestamp
			string fullPath = GetCacheFullFilePath (fileUrl);
			Logger.DebugLog(LOG_TAG, "Set New Modified Time (" + DateTime.Now + ") for " + fullPath);
			// If touching the file fails, the error is ignored and the cached path is still
			// reported.
			try {
				File.SetLastWriteTime(fullPath, DateTime.Now);
			} catch(Exception) {}

			Logger.DebugLog(LOG_TAG, "Callback");
			callback (null, fileUrl, fullPath);
		} else {

			Logger.DebugLog(LOG_TAG, "Creating Cache Directory");
			CreateCacheDirectory(); // Make sure that the cache folder has been created

			Logger.DebugLog(LOG_TAG, "Starting Download");
			using (WWW www = new WWW(fileUrl)) {
				Logger.DebugLog(LOG_TAG, "Starting Download: Connected");

				// The timer counts requested waits, not measured time: the check fires once it
				// passes 60, which is after 241 waits of 0.25 s.
				float timer = 0;
				float timeOut = 60; // One minute timeout

				while (!www.isDone) {
					if (timer > timeOut) {
						// The callback gets "Timeout" and the coroutine ends without writing a
						// file.
						callback("Timeout", null, null);
						yield break;
					}

					timer += 0.25f;
					yield return new WaitForSeconds(0.25f);
				}

				Logger.DebugLog(LOG_TAG, "Downloaded");

				// Wait for download to complete
				yield return www;

				// Download failed 
				if (!String.IsNullOrEmpty(www.error)) {
					Logger.DebugLog(LOG_TAG, "Downloading Error: " + www.error);
					callback (www.error, null, null);
				}
				else {
					Logger.DebugLog(LOG_TAG, "Downloading Done");

					// Save file to the cache directory
					string fullPath = GetCacheFullFilePath (fileUrl);
					// This overwrites any existing file at that path; the directory exists because
					// CreateCacheDirectory ran before the download.
					File.WriteAllBytes (fullPath, www.bytes);
					
					callback (null, fileUrl, fullPath);
				}
			}
		}
	}

	private static string GetFileNameHash(string fileUrl)
	{
		UTF8Encoding encoder = new UTF8Encoding();
		byte[] originalBytes = encoder.GetBytes(fileUrl);

		MD5CryptoServiceProvider md5Cryptor = new MD5CryptoServiceProvider();
		byte[] encodedBytes = md5Cryptor.ComputeHash(originalBytes);
		string encodedText = "";
		// Each byte becomes two lowercase hex digits, e.g. 10 gives "a", which is padded to "0a",
		// so the 16 MD5 bytes give 32 characters.
		for (int i = 0; i < encodedBytes.Length; i++)
			encodedText += Convert.ToString(encodedBytes[i], 16).PadLeft(2, '0');
		return encodedText.PadLeft(32, '0');
	}

	private static string GetCachePath()
	{
		return Application.temporaryCachePath + "/cache/";
	}

	private static void CreateCacheDirectory()
	{
		string cacheDirPath = GetCachePath ();
		Directory.CreateDirectory (cacheDirPath);
	}

	private static string GetCacheFullFilePath(string fileUrl)
	{
		string filename = GetFileNameHash (fileUrl);
		string cacheDirPath = GetCachePath ();
		// The URL's extension is kept, e.g. a URL ending in clip.mp4 maps to a file named with the
		// hash plus ".mp4".
		return cacheDirPath + filename + Path.GetExtension(fileUrl);
	}

	private static bool IsFileUrlCached(string fileUrl)
	{
		string fileFullPath = GetCacheFullFilePath (fileUrl);
		return File.Exists (fileFullPath);
	}

	internal static void PruneCachedFiles(MonoBehaviour script, Action<string> callback)
	{
		script.StartCoroutine(PruneCachedFilesInternal(callback));
	}

	internal static void PruneCachedFiles(GameObject g, MonoBehaviour script, Action<string> callback)
	{
		script.StartCoroutine(PruneCachedFilesInternal(callback));
	}

	private static IEnumerator PruneCachedFilesInternal(Action<string> callback)
	{
		long totalFileSize = 0;
		string cachePath = GetCachePath ();

		if (Directory.Exists (cachePath)) {
			DirectoryInfo info = new DirectoryInfo(cachePath);
			FileInfo[] fileInfo = info.GetFiles();

			// Sort the files by date
			Array.Sort(fileInfo, delegate(FileInfo f1, FileInfo f2)
			                                            {
				return f1.LastWriteTime.CompareTo(f2.LastWriteTime);
			});

			// Get the total size of the cached files
			foreach (FileInfo f in fileInfo) {
				totalFileSize += f.Length;
				Logger.DebugLog(CACHED_LOG_TAG, f.FullName + ": " + f.Length + ", " + f.LastWriteTime);
			}

			// Delete the oldest files until the cache fits into 50 MB
            int fileIndex = 0;
            // This stops once the total is at or below 50 × 1024 × 1024 bytes. For example, with
            // three 20 MB files only the oldest is deleted, leaving 40 MB.
            while (totalFileSize > 52428800L && fileIndex < fileInfo.Length)
            {
                Logger.DebugLog(CACHED_LOG_TAG, "Deleting " + fileInfo[fileIndex].FullName);

                totalFileSize -= fileInfo[fileIndex].Length;
                File.Delete(fileInfo[fileIndex].FullName);

                fileIndex++;
            }
		}

		// This runs even when the cache folder is missing, and it runs before the coroutine's only
		// yield.
		if (callback != null)
			callback (null);
		yield return null;
	}

    public static void DoPruneCachedFiles()
    {
        // A temporary object hosts the coroutine, and the callback destroys it once pruning has
        // reported.
        EmptyScript script = new GameObject().AddComponent<EmptyScript>();
		AdDownloader.PruneCachedFiles (script, delegate(string result) {
			// Delete the temporary game object
			GameObject.Destroy (script.gameObject);
		});
    }
}
