/*
 * A persistent singleton for the Flurry analytics plugin. In Awake it copies the keys from
 * ConfigCommonScript when that instance exists, and otherwise keeps its Inspector values. It then
 * starts a session with the Android debug key in debug builds and the Android release key
 * otherwise. Events are logged by name, with an optional single key/value parameter.
 */
using UnityEngine;
using System.Collections.Generic;
using Prime31;

public class FlurryControllerScript : MonoBehaviour
{	
    public static FlurryControllerScript instance
    { get; private set; }
	
	public string iosApplicationKey = string.Empty;
	public string iosApplicationKeyDebug = string.Empty;
	
	public string androidApplicationKey = string.Empty;
	public string androidApplicationKeyDebug = string.Empty;
	
	void Awake()
	{
		if(instance != null)
		{
			Destroy(this.gameObject);
			return;
		}
		
		instance = this;
		
		DontDestroyOnLoad(this.gameObject);
		
		// ConfigCommonScript sets its instance before adding this component, so the keys are
		// available when it is created that way.
		if(ConfigCommonScript.instance != null)
		{
			iosApplicationKey = ConfigCommonScript.instance.iosApplicationKey;
			iosApplicationKeyDebug = ConfigCommonScript.instance.iosApplicationKeyDebug;
			
			androidApplicationKey = ConfigCommonScript.instance.androidApplicationKey;
			androidApplicationKeyDebug = ConfigCommonScript.instance.androidApplicationKeyDebug;
		}
		
		if(Debug.isDebugBuild)
		{
			FlurryAnalytics.startSession(androidApplicationKeyDebug, false);
		}
		else
		{
			FlurryAnalytics.startSession(androidApplicationKey, false);
		}
	}

	void Start()
	{
	}
	
	void Update()
	{
	}
	
	public void LogEvent(string eventName)
	{
		FlurryAnalytics.logEvent(eventName, false);
	}
	
	public void LogEventWithParameters(string eventName, string key, string value)
	{
		// A new dictionary with one entry is built on each call.
		Dictionary<string, string> parameters = new Dictionary<string, string>();
		
		parameters.Add(key, value);
		FlurryAnalytics.logEvent(eventName, parameters, false);
	}
}
