using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

//Represents an item to be potentially loaded as an external asset
public class LoadItem
{
	public string file;							//Item name
	public LoadCallback callback;               //Informs a sender of the item's state

	/// <summary>
	/// Holds the loaded data. It is null until loading starts and is disposed by UnloadFile.
	/// </summary>
	public WWW www;
    public bool loaded;							//Is this item loaded

	public DateTime lastModified;               //Last modified date for this item
}

//Manages loading external assets in a background queue
public class BackgroundLoadManagerScript : MonoBehaviour
{
	public static BackgroundLoadManagerScript instance { get; private set; }     //Singleton access

    //Queue of LoadItems to process
    private List<LoadItem> loadQueue = new List<LoadItem>();

	//Are we currently loading an item?
	private bool loading;
	//What item are we loading
	private LoadItem itemBeingLoaded;

	public bool debugOutput = false;

	//Directory to load files from
	private string localStorageDir;

	//Prefix for loading local files through WWW
	private string wwwFileRoot = "file:///";

	private void Awake()
	{
		//Set up singleton - only allow one instance throughout the scene
		if (instance != null)
		{
			Destroy(gameObject);
		}
		else
		{
			instance = this;
			DontDestroyOnLoad(gameObject);
			localStorageDir = Application.temporaryCachePath + "/";
		}
	}

	// Use this for initialization
	private void Start()
	{
	}

	// Check for queue updates
	private void Update()
	{
		// A coroutine runs synchronously up to its first yield, so loading is already true before
		// the next Update. This keeps loads one at a time.
		if (!loading)
		{
            //Start loading if there's an item to load
			LoadItem item = GetNextItemToLoad();
			if (item != null)
			{
				//Start the load!
				StartCoroutine(StartLoading(item));
			}
		}
	}

	//Actually load the specified item
	private IEnumerator StartLoading(LoadItem item)
	{
		loading = true;
		itemBeingLoaded = item;

		if (Debug.isDebugBuild && debugOutput)
			Debug.Log("BackgroundLoadManagerScript: Started loading: " + item.file);

		item.www = new WWW(wwwFileRoot + localStorageDir + item.file);

		yield return item.www;

		if (string.IsNullOrEmpty(item.www.error))
		{
			if (Debug.isDebugBuild && debugOutput)
				Debug.Log("BackgroundLoadManagerScript: Finished loading: " + item.file);

			item.loaded = true;
			if (item.callback != null)
				item.callback(item.file, true);
		}
		else
		{
			if (Debug.isDebugBuild && debugOutput)
				Debug.Log("BackgroundLoadManagerScript: Error loading: " + item.file + ", " + item.www.error);

			// A failed item leaves the queue, so it is not retried forever. A later LoadFile call
			// queues it again.
			UnloadFile(item.file);
			if (item.callback != null)
				item.callback(item.file, false);
		}

		itemBeingLoaded = null;
		loading = false;
	}

	//Find the next item in the queue to load
	private LoadItem GetNextItemToLoad()
	{
		// Returns the first unloaded item in insertion order, so files load in the order they were
		// requested.
		foreach (var item in loadQueue)
		{
			if (!item.loaded)
				return item;
		}

		//Queue is empty - nothing to load
		return null;
	}

	//Begin loading specified file - loaded item is accessible via GetFileData
	public bool LoadFile(string file, LoadCallback callback)
	{
		LoadItem existingItem = GetItemByFile(file);
		if (existingItem != null)
		{
			// A duplicate request never queues a second item. The callback fires at once if the
			// file is loaded, or is chained onto the pending item otherwise.
			if (callback != null)
			{
				if (existingItem.loaded)
					callback(file, true);
				else
					existingItem.callback += callback;
			}
			//If we are already loading, or finished, return
			return true;
		}
		
		//Check it actually exists
		if (!File.Exists(localStorageDir + file))
		{
			// False only for a file that is neither queued nor on disk.
			return false;
		}

		//Create a new item
		LoadItem newItem = new LoadItem();
		newItem.file = file;
		newItem.callback = callback;

		//Set last modified time so we can spot changed files later
		newItem.lastModified = File.GetLastWriteTime(localStorageDir + file);

		loadQueue.Add(newItem);

		return true;
	}

	//Remove the specified file from the queue and free loaded data
	public void UnloadFile(string file)
	{
		LoadItem item = GetItemByFile(file);
		if (item != null)
		{
			//Free loaded data, if any
			if (item.www != null)
				item.www.Dispose();

			loadQueue.Remove(item);
		}
	}

	//Get file data for the specified file, if any
	public WWW GetFileData(string file, out DateTime lastModified)
	{
		LoadItem item = GetItemByFile(file);
		if (item != null && item.loaded)
		{
			lastModified = item.lastModified;
			return item.www;
		}
		// On a miss this is today's date at midnight, not a sentinel. Test the return value for
		// null instead.
		lastModified = DateTime.Today;
		//Not found / not loaded
		return null;
	}

	//Find an item based on its filename
	private LoadItem GetItemByFile(string file)
	{
		foreach (var item in loadQueue)
		{
			if (item.file.CompareTo(file) == 0)
			{
				return item;
			}
		}

		//Not found
		return null;
	}

	//Are we currently loading?
	public bool IsLoading()
	{
		return loading;
	}

	//Is the specified file currently being loaded?
	public bool IsLoading(string file)
	{
		if (loading && itemBeingLoaded != null && itemBeingLoaded.file.CompareTo(file) == 0)
		{
			return true;
		}

		return false;
	}

	//Is a file pending load
	public bool PendingLoad(string file)
	{
		var loadItem = GetItemByFile(file);
		// True for queued or in-progress files. False for unknown or already loaded ones.
		return loadItem != null && !loadItem.loaded;
	}
}
