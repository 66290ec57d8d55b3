/*
 * Downloads queued files one at a time from a server base URL and saves each into the temporary
 * cache. A file is first written under a ".saving" name and then renamed into place. The async
 * write callback only sets saveFileComplete, and Update does the rename on a later frame once
 * BackgroundLoadManagerScript is no longer loading that file. A failed item moves to the back of
 * the queue and waits retryTime seconds. Callbacks get the file name and a success flag, and
 * Update starts a new download only when neither downloading nor saving is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class DownloadItem
{
	public string file;
	public DownloadCallback callback;
	public bool bypassHTTPCache;
	public float retryTime;
	/// <summary>
	/// Counts down in unscaled seconds; 0 means the item may be tried now.
	/// </summary>
	public float timeTillNextRetry;
}

public class DownloadManagerScript : MonoBehaviour
{
    public static DownloadManagerScript instance
    { get; private set; }
	/// <summary>
	/// An item stays here until it is saved or RemoveFromQueue drops it; list order decides which
	/// ready item Update starts next.
	/// </summary>
	private List<DownloadItem> downloadQueue = new List<DownloadItem>();

	public WWW www
	{ get; private set; }
	
	public FileStream fileStream
	{ get; private set; }
	
	public bool debugOutput = false;
	
	private const string savingPostfix = ".saving";
	
	private string serverURL;
	private string localStorageDir;
	
	private bool downloading = false;
	private bool saving = false;
	private bool saveFileComplete = false;
	
	private DownloadItem itemInProcess = null;

	void Awake()
	{
		if(instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		
		instance = this;

		if(Debug.isDebugBuild)
			serverURL = "https://www.config-server.example/appconfigdebug/";
		else
			serverURL = "https://www.config-server.example/appconfig/";
		// A "ServerURL" value stored in PlayerPrefs replaces the build-dependent default.
		serverURL = PlayerPrefs.GetString("ServerURL", serverURL);
		DontDestroyOnLoad(this.gameObject);
		localStorageDir = Application.temporaryCachePath + "/";	
	}
	
	void Start()
	{
	}
	
	void Update()
	{
		if(saveFileComplete)
		{
			if(FinaliseSaveFile())
			{
				saveFileComplete = false;
				saving = false;
			}
		} 


		// Uses unscaled time, so retry delays keep counting while timeScale is 0.
		foreach (DownloadItem item in downloadQueue)
		{
			if(item.timeTillNextRetry > 0f)
			{
				item.timeTillNextRetry -= Time.unscaledDeltaTime;
				if(item.timeTillNextRetry < 0f)
					item.timeTillNextRetry = 0f;
			}
		}
		
		if(!saving && !downloading && (downloadQueue.Count > 0))
		{
			// Starts only the first ready item in list order, and that coroutine's flags block any
			// other start.
			foreach (DownloadItem item in downloadQueue)
			{
				if(item.timeTillNextRetry <= 0f)
				{
					StartCoroutine(Download(item));
					break;
				}
			}
		}
	}
	
	public void AddToQueue(string file, DownloadCallback downloadCallback, float retryTime = 60f, bool bypassHTTPCache = false)
	{
		// A name that is already queued is ignored, so the first callback and retry settings are
		// kept.
		foreach(DownloadItem item in downloadQueue)
		{
			if(item.file.CompareTo(file) == 0)
				return;
		}

		DownloadItem newItem = new DownloadItem();
		newItem.file = file;
		newItem.callback = downloadCallback;
		newItem.bypassHTTPCache = bypassHTTPCache;
		newItem.retryTime = retryTime;
		newItem.timeTillNextRetry = 0f;

		if(Debug.isDebugBuild && debugOutput)
			Debug.Log ("DownloadManagerScript: AddToQueue: " + file);

		downloadQueue.Add(newItem);
	}
	
	public void RemoveFromQueue(string file)
	{
		if(Debug.isDebugBuild && debugOutput)
			Debug.Log ("DownloadManagerScript: RemoveFromQueue: " + file);

		foreach(DownloadItem item in downloadQueue)
		{
			if(item.file.CompareTo(file) == 0)
			{
				downloadQueue.Remove(item);
				return;
			}
		}
	}
	
	public bool PendingDownload(string file)
	{
		foreach (DownloadItem item in downloadQueue)
		{
			if(item.file.CompareTo(file) == 0)
				return true;
		}

		return false;
	}
	
	/// <summary>
	/// Returns the temporary ".saving" name for the item in progress, in both the download and the
	/// save phase.
	/// </summary>
	public string CurrentlyDownloading()
	{
		if(Downloading())
			return  itemInProcess.file + savingPostfix;
		else
			return null;
	}
	
	public bool Downloading()
	{
		return downloading || saving;
	}
	
	IEnumerator Download(DownloadItem item)
	{
		itemInProcess = item;

		downloading = true;
		
		// add a random to stop caching 
		string url;
		if(item.bypassHTTPCache)
			url = serverURL + item.file + "?t=" + UnityEngine.Random.Range(int.MinValue, int.MaxValue);
		else
			url = serverURL + item.file;
		
		www = new WWW(url);
		
		yield return www;

		downloading = false;
		
		if(string.IsNullOrEmpty(www.error) && IsDownloadedResourceCorrect(item, www)) 
		{
			saving = true;
			
			fileStream = File.Open(localStorageDir + item.file + savingPostfix, FileMode.Create);
			// The write finishes asynchronously; EndWriteCallback closes the stream and flags
			// completion for Update.
			fileStream.BeginWrite(www.bytes, 0, www.bytes.Length, new System.AsyncCallback(EndWriteCallback), this);
		}
		else
		{
			// Moves the failed item to the end of the queue, so other ready items are tried before
			// it.
			downloadQueue.Remove(item);
			downloadQueue.Add(item);

			item.timeTillNextRetry = item.retryTime;

			if(Debug.isDebugBuild && debugOutput)
				Debug.Log ("DownloadManagerScript: OnDownloadFailed: " + item.file);
			if(item.callback != null)
				item.callback(item.file, false);
			www.Dispose();
		}
	}
	
	public void SaveFileComplete()
	{
		saveFileComplete = true;
	}
	
	private bool FinaliseSaveFile()
	{
		// Postpones the rename while the background loader is still reading the old file; Update
		// will call this again on a later frame.
		if(BackgroundLoadManagerScript.instance.IsLoading(itemInProcess.file))
			return false;

		// File.Move throws if the target exists, so the previous copy is deleted first.
		if (File.Exists (localStorageDir + itemInProcess.file))
			File.Delete(localStorageDir + itemInProcess.file);

		File.Move(localStorageDir + itemInProcess.file + savingPostfix, localStorageDir + itemInProcess.file);
		
		downloadQueue.Remove(itemInProcess);
		
		if(Debug.isDebugBuild && debugOutput)
			Debug.Log("DownloadManagerScript: OnDownloadComplete: " + itemInProcess.file);
		
		if(itemInProcess.callback != null)
			itemInProcess.callback(itemInProcess.file, true);
		
		www.Dispose();
		
		return true;
	}

	private bool IsDownloadedResourceCorrect(DownloadItem item, WWW wwwForDownload)
	{
		string location;
		// If the response carries a Location header that does not contain the requested file name,
		// the download counts as failed.
		if(www.responseHeaders.TryGetValue("LOCATION", out location))
		{
			if(!location.Contains(item.file))
			{
				if(Debug.isDebugBuild && debugOutput)
					Debug.Log ("DownloadManagerScript: Download resource mismatch: " + location + ", doesn't match file: " + item.file);
				return false;
			}
		}

		return true;
	}
	
	public static void EndWriteCallback(System.IAsyncResult e)
	{
		// AsyncState is the manager instance passed to BeginWrite.
		DownloadManagerScript dms = e.AsyncState as DownloadManagerScript;
		dms.fileStream.EndWrite(e);
		dms.fileStream.Dispose();
		dms.SaveFileComplete();
	}
	
}
