using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Prime31;
using UnityEngine.SceneManagement;

/*****************************************************************************
 * SaveDataScript
 * @brief Saves the users data of what level they installed and which levels they have unlocked
 *****************************************************************************/
public class SaveDataScript : MonoBehaviour 
{
	const string snapshotName = "cloudsyncdata";
    public static SaveDataScript instance {get; private set;}	// Reference to the instance of the script

	public bool debugOutput;

	bool requestSave = false;

	Dictionary<string, int> cloudDictionary = new Dictionary<string, int>();

	public int numberOfCommonScenes = 2;                        // How many common scenes do you have vs. those of each level

	/*****************************************************************************
	 * Awake
	 * @brief Called when component instance is loaded. Provides singleton support.
	 *****************************************************************************/
	void Awake()
	{
		// Only allow one instance of this GameObject
		if(instance != null)
		{
			Destroy(gameObject);
			return;
		}
		else
		{
			instance = this;                            // Set instance

			requestSave = false;

			DontDestroyOnLoad(gameObject);              // Keep alive

			LoadData();

			// Setting the framerate to 60 will also enforce Vsync to help preventing tearing.
			Application.targetFrameRate = 60;
			
			// Disable the stack trace (the errors are in the log!) - helpful to improve performance!
			Application.stackTraceLogType = StackTraceLogType.None;
		}
	}
	
	/*****************************************************************************
	 * OnEnable
	 *****************************************************************************/
	void OnEnable()
	{
		// Listens to all the GPG events
		GPGManager.loadSnapshotSucceededEvent += LoadSnapshotSucceededEvent;
		GPGManager.loadSnapshotFailedEvent += LoadSnapshotFailedEvent;
		GPGManager.saveSnapshotSucceededEvent += SaveSnapshotSucceededEvent;
		GPGManager.saveSnapshotFailedEvent += SaveSnapshotFailedEvent;
	}
	
	
	/*****************************************************************************
	 * OnDisable
	 *****************************************************************************/
	void OnDisable()
	{
		// Remove all the event handlers
		GPGManager.loadSnapshotSucceededEvent -= LoadSnapshotSucceededEvent;
		GPGManager.loadSnapshotFailedEvent -= LoadSnapshotFailedEvent;
		GPGManager.saveSnapshotSucceededEvent -= SaveSnapshotSucceededEvent;
		GPGManager.saveSnapshotFailedEvent -= SaveSnapshotFailedEvent;
	}
	
	/*****************************************************************************
	 * Update
	 * @brief Called every frame.
	 *****************************************************************************/
	void Update()
	{
		if(requestSave == true)
		{
			requestSave = false;
			InternalSave();
		}
	}

	/*****************************************************************************
	 * ResetSaveProgress
	 * @brief Resets the save data at the end of a game over
	 *****************************************************************************/
	public void ResetSaveProgress()
	{
		// Wipe prefs
		PlayerPrefs.DeleteAll ();
		cloudDictionary.Clear ();
		
		// Delete cloud snapshot
		if(SocialControllerScript.instance.authenticated)
		{
			PlayGameServices.deleteSnapshot(snapshotName);
		}
		
		// Sync
		InternalSave ();
	}
	
	/*****************************************************************************
	 * LoadData. 
	 * @brief Load save information from PlayerPrefs
	 *****************************************************************************/
	void LoadData()
	{
		// Check if the developer has enabled wipe save in the editor
		if(PlayerPrefs.GetInt("WipeSave", 0) == 1)
		{
			ResetSaveProgress();
		}
		
		// Sync prefs with cloud
		SyncCloudDictionaryWithPrefs();
	}
	
	/*****************************************************************************
	 * SyncCloudDictionaryWithPrefs
	 * @brief Make sure cloud save dictionary contains correct values and keys
	 *****************************************************************************/
	void SyncCloudDictionaryWithPrefs()
	{
		// Sync everything to cloud
		SetScore(GetScore());

		// Get items out of the configuration file shop items
		foreach(string shopItem in ConfigCommonScript.instance.ids)
		{
			bool purchased = GetShopPurchaseItem(shopItem);
			
			if(purchased == true)
				SetShopPurchaseItem(shopItem, purchased);
		}
	}
	
	/*****************************************************************************
	 * LoadCloudData
	 * @brief Load save information from Cloud
	 *****************************************************************************/
	public void LoadCloudData()
	{
		// Load saved game from cloud
		if(SocialControllerScript.instance.authenticated)
		{
			PlayGameServices.loadSnapshot(snapshotName);
		}
	}
	
	/*****************************************************************************
	 * Save
	 * @brief Save information to PlayerPrefs
	 *****************************************************************************/
	public void Save()
	{
		// Queue data saving
		requestSave = true;
	}
	
	/*****************************************************************************
	 * InternalSave
	 * @brief Save information to PlayerPrefs
	 *****************************************************************************/
	void InternalSave()
	{
		PlayerPrefs.Save();
		
		if(SocialControllerScript.instance.authenticated)
		{
			// Serialize our world
			string jsonString = cloudDictionary.toJson();
			
			if(Debug.isDebugBuild)
				Debug.Log("Saving snapshot data: " + jsonString);

			byte[] snapshotData = Encoding.UTF8.GetBytes(jsonString);
			PlayGameServices.saveSnapshot(snapshotName, true, snapshotData, "Northwind Studio", GPGSnapshotConflictPolicy.LastKnownGood);
		}
	}
	
	
	/*****************************************************************************
	 * CloudKeyValueStoreDidChangeEvent
	 *****************************************************************************/
	void CloudKeyValueStoreDidChangeEvent(List<object> keys)
	{
		if(Debug.isDebugBuild)
			Debug.Log("keyValueStoreDidChangeEvent.  changed keys: ");
		
		foreach(var key in keys)
		{
			string keyString = key.ToString();
			
			// Sync information with PlayerPrefs, decided by which has the highest value
			int cloudValue = 0;
			cloudDictionary.TryGetValue (keyString, out cloudValue);
			
			int prefsValue = PlayerPrefs.GetInt (keyString, 0);
			
			if(cloudValue > prefsValue)
			{
				// Save only cloud value
				PlayerPrefs.SetInt (keyString, cloudValue);
				
				if(Debug.isDebugBuild && debugOutput == true)
					Debug.Log ("["+key+"] cloud is higher than local " + cloudValue + ">" + prefsValue);
			}
			else if(prefsValue > cloudValue)
			{
				// Save only prefs value
				cloudDictionary[keyString] = prefsValue;
				
				if(Debug.isDebugBuild && debugOutput == true)
					Debug.Log ("["+key+"] local is higher than cloud " + prefsValue + ">" + cloudValue);
			}
			else
			{
				// Do nothing
				if(Debug.isDebugBuild && debugOutput == true)
					Debug.Log ("["+key+"] same as local " + cloudValue + "=" + prefsValue);
			}
			
		}
	}


	/// <summary>
	/// Listens to GPG events
	/// </summary>
	#region GPG Events
	void LoadSnapshotSucceededEvent(GPGSnapshot snapshot)
	{
		if(Debug.isDebugBuild)
		{
			Debug.Log("loadSnapshotSucceededEvent");
			Utils.logObject( snapshot );
		}
					
		// Check the modification time of the snapshot
		string lastSnapShotString = PlayerPrefs.GetString("LastSnapShotTime", "0");
		double lastSnapTime = System.Convert.ToDouble(lastSnapShotString);
					
		if(snapshot.metadata.lastModifiedTimestamp <= lastSnapTime)
		{
			// Data is too old, don't overwite local
			return;
		}
					
		// Decode data using encoding UTF8
		string recoveredData = Encoding.UTF8.GetString(snapshot.snapshotData);

		if(Debug.isDebugBuild && debugOutput == true)
			Debug.Log("Loading snapshot data: " + recoveredData);

		if(!string.IsNullOrEmpty(recoveredData))
		{
			var dictionary = recoveredData.dictionaryFromJson();
			
			if(Debug.isDebugBuild && debugOutput == true)
				Debug.Log("Dictionary data: " + dictionary.Keys.Count);
			
			List<object> keylist = new List<object>();
			
			foreach(var key in dictionary.Keys)
			{
				// Get associated value
				object val;
				
				if(dictionary.TryGetValue(key, out val))
				{
					// Should be an integer otherwise it would not be stored in the dictionary
					int valueToStore = System.Convert.ToInt32(val);
					
					// Store in the cloud dictionary
					cloudDictionary[key] = valueToStore;
				}
				
				keylist.Add (key);
			}

			if(Debug.isDebugBuild && debugOutput == true)
				Debug.Log("Keylist data: " + keylist.Count);

			// Manually trigger everything from the cloud
			CloudKeyValueStoreDidChangeEvent(keylist);
		}
		
		PlayerPrefs.SetString ("LastSnapShotTime", snapshot.metadata.lastModifiedTimestamp.ToString());
	}
	
	
	void LoadSnapshotFailedEvent(string error)
	{
		if(Debug.isDebugBuild && debugOutput == true)
			Debug.Log("loadSnapshotFailedEvent: " + error);
	}
	
	
	void SaveSnapshotSucceededEvent()
	{
		if(Debug.isDebugBuild && debugOutput == true)
			Debug.Log("saveSnapshotSucceededEvent");
	}
	
	
	void SaveSnapshotFailedEvent(string error)
	{
		if(Debug.isDebugBuild && debugOutput == true)
			Debug.Log("saveSnapshotFailedEvent: " + error);
	}
	#endregion
	
	/*****************************************************************************
	 * SetScore
	 *****************************************************************************/
	public void SetScore(int value)
	{
		string key = "Score";
		PlayerPrefs.SetInt(key, value);
		
		// Set in cloud data
		int cloudValue = 0;
		cloudDictionary.TryGetValue (key, out cloudValue);
		
		if(value > cloudValue)
		{
			cloudDictionary[key] = value;
		}
	}
	
	/*****************************************************************************
	 * GetScore
	 *****************************************************************************/
	public int GetScore()
	{
		string key = "Score";
		return PlayerPrefs.GetInt(key);
	}
	
	/*****************************************************************************
	 * SetShopPurchaseItem
	 *****************************************************************************/
	public void SetShopPurchaseItem(string item, bool enable)
	{
		string key = "ShopItem" + item;
		int val = enable ? 1 : 0;
		PlayerPrefs.SetInt(key, val);
		
		// Set in cloud data
		int cloudValue = 0;
		cloudDictionary.TryGetValue (key, out cloudValue);
		
		if(val > cloudValue)
		{
			cloudDictionary[key] = val;
		}
	}
	
	/*****************************************************************************
	 * GetShopPurchaseItem
	 *****************************************************************************/
	public bool GetShopPurchaseItem(string item)
	{
		if(PlayerPrefs.GetInt("UnlockAllItems", 0) == 1)
			return true;

		// If configured, all items are unlocked once no ads has been purchased
		if(ConfigCommonScript.instance != null)
		{
			if(ConfigCommonScript.instance.unlockAllItemsWithNoAds == true)
			{
				if(GetIAPPurchaseItem(EIAPProducts.NoAds) == true)
					return true;				
			}
		}

		string key = "ShopItem" + item;
		return (PlayerPrefs.GetInt(key, 0) == 0) ? false : true;
	}
	
	/*****************************************************************************
	 * SetTokens
	 * @brief Set the number of tokens
	 *****************************************************************************/
	public void SetTokens(int value)
	{
		string key = "Tokens";
		PlayerPrefs.SetInt(key, value);
	}
	
	/*****************************************************************************
	 * GetTokens
	 * @brief Get the number of tokens
	 *****************************************************************************/
	public int GetTokens()
	{
		if(PlayerPrefs.GetInt("InfiniteTokens", 0) == 1)
			return 999;
		
		string key = "Tokens";
		return PlayerPrefs.GetInt(key);
	}
	
	/*****************************************************************************
	 * SetActiveItem
	 * @brief Set the item that the user has selected
	 *****************************************************************************/
	public void SetActiveItem(string itemID)
	{
		string key = "ActiveItem";
		PlayerPrefs.SetString(key, itemID);
	}
	
	/*****************************************************************************
	 * GetActiveItem
	 * @brief Get the item that the user selected
	 *****************************************************************************/
	public string GetActiveItem()
	{
		string key = "ActiveItem";
		string item = PlayerPrefs.GetString(key, null);
		if(string.IsNullOrEmpty(item))
		{
			item = ConfigCommonScript.instance.defaultItem;
		}
		
		return item;
	}
	
	/*****************************************************************************
	 * SetIAPPurchaseItem
	 *****************************************************************************/
	public void SetIAPPurchaseItem(EIAPProducts item, bool enable)
	{
		string key = "IAPItem" + ((int)item).ToString();
		int val = enable ? 1 : 0;
		PlayerPrefs.SetInt(key, val);
	}
	
	/*****************************************************************************
	 * GetIAPPurchaseItem
	 *****************************************************************************/
	public bool GetIAPPurchaseItem(EIAPProducts item)
	{
		string key = "IAPItem" + ((int)item).ToString();
		return (PlayerPrefs.GetInt(key, 0) == 0) ? false : true;
	}
	
	/*****************************************************************************
	 * AutoSignInGooglePlay
	 *****************************************************************************/
	public bool AutoSignInGooglePlay()
	{
		return (PlayerPrefs.GetInt("AutoSignInGooglePlay", 1) == 0) ? false : true;
	}
	
	/*****************************************************************************
	 * SetAutoSignInGooglePlay
	 *****************************************************************************/
	public void SetAutoSignInGooglePlay(bool enable)
	{
		PlayerPrefs.SetInt("AutoSignInGooglePlay", enable ? 1 : 0);
	}
	
	/*****************************************************************************
	 * QueueAchievement
	 *****************************************************************************/
	public void QueueAchievement(SocialControllerScript.EAchievement achievement, bool enable)
	{
		string keyName = "QueueAchievement" + ((int)achievement).ToString();
		PlayerPrefs.SetInt (keyName, enable ? 1 : 0);
	}
	
	/*****************************************************************************
	 * IsAchievementQueued
	 *****************************************************************************/
	public bool IsAchievementQueued(SocialControllerScript.EAchievement achievement)
	{
		string keyName = "QueueAchievement" + ((int)achievement).ToString();
		return (PlayerPrefs.GetInt (keyName, 0) == 0) ? false : true;
	}
	
	/*****************************************************************************
	 * SFXEnabled
	 *****************************************************************************/
	public bool SFXEnabled()
	{
		return (PlayerPrefs.GetInt("SFXEnabled", 1) == 0) ? false : true;
	}
	
	/*****************************************************************************
	 * SetSFXEnabled
	 *****************************************************************************/
	public void SetSFXEnabled(bool enabled)
	{
		PlayerPrefs.SetInt ("SFXEnabled", enabled ? 1 : 0);
	}
	
	/*****************************************************************************
	 * MusicEnabled
	 *****************************************************************************/
	public bool MusicEnabled()
	{
		return (PlayerPrefs.GetInt("MusicEnabled", 1) == 0) ? false : true;
	}
	
	/*****************************************************************************
	 * SetMusicEnabled
	 *****************************************************************************/
	public void SetMusicEnabled(bool enabled)
	{
		PlayerPrefs.SetInt ("MusicEnabled", enabled ? 1 : 0);
	}

	/*****************************************************************************
	 * GetNumberOfLevels
	 * @brief Get the supported number of levels set in configuration
	 *****************************************************************************/
	public int GetNumberOfLevels()
	{
		return SceneManager.sceneCountInBuildSettings - numberOfCommonScenes;
	}

	/*****************************************************************************
	 * LoadLevelNumber
	 * @brief Load a level number
	 *****************************************************************************/
	public void LoadLevelNumber(int number, bool additive = true)
	{
		// Unload each subsequent level
		int levelCount = GetNumberOfLevels();
		for(int i = 0; i < levelCount; ++i)
		{
			UnloadLevelNumber(i);
		}

		// Don't load level number outside the supported range
		if(number >= levelCount)
			number = 0;

		if(additive == true)
		{
			SceneManager.LoadSceneAsync(numberOfCommonScenes + number, LoadSceneMode.Additive);
		}
		else
		{
			SceneManager.LoadSceneAsync(numberOfCommonScenes + number);
		}
	}

	/*****************************************************************************
	 * UnloadLevelNumber
	 * @brief Unload a level number
	 *****************************************************************************/
	public void UnloadLevelNumber(int number)
	{
		SceneManager.UnloadScene(numberOfCommonScenes + number);
	}

}
