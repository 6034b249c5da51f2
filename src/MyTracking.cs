using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

/**
 * 玩家行为统计
 */
public class MyTracking : MonoBehaviour
{
	static MyTracking _instance;
	public static MyTracking instance { get {
			if(_instance==null){
				_instance = FindObjectOfType<MyTracking>();
			}
			return _instance;
		}}

	private static DateTime trackingUIDT = new DateTime(1900,1,1);
	private FileStream file;
	private StreamWriter sw;

	private bool enable = true;

	public void SetEnable(bool value){
		enable = value;
	}

	public void SetTrackUIDate(DateTime dt){
		trackingUIDT = dt;
	}

	public void Login(int user_id, string channel, string device_id, string account_id, string open_info, string login_ip, string country, bool is_new, string ab_test)
	{
		if(!enable) {
			return;
		}
		var track_data = new Dictionary<string, object>();
		track_data ["type"] = "login";
		track_data ["gameid"] = BuildSettings.instance.BraneVioID;
		track_data ["userid"] = user_id;
		track_data ["channel"] = channel;
		track_data ["device_id"] = device_id;
		track_data ["account_id"] = account_id;
		track_data ["open_info"] = open_info;
		track_data ["login_ip"] = login_ip;
		track_data ["country"] = country;
		track_data ["is_new"] = is_new;
		track_data ["ab_test"] = ab_test;
		track_data ["imei"] = getIMEI();
		StartCoroutine (TrackingPost (CloudNet.instance.trackingServer, DataParser.ObjectToJson(track_data)));
	}

	public void EventUI(string label=null,object value=null,object param=null)
	{
		if(Singleton<PlayerData>.Instance.createAt>=trackingUIDT)
			Event("UIAction",label,value,param);
	}

	/// <summary>
	/// 统计用户行为
	/// </summary>
	public void Event(string eventId,string label=null,object value=null,object param=null)
	{
		if(!enable) {
			return;
		}
		if(string.IsNullOrEmpty(CloudNet.instance.trackingServer))
		{
			return;
		}
		var track_data = new Dictionary<string, object>();
		track_data ["type"] = "event";
		track_data ["gameid"] = BuildSettings.instance.BraneVioID;
		track_data ["userid"] = Singleton<PlayerData>.Instance.id;
		track_data ["event"] = eventId;						//一组事件id
		track_data ["label"] = label;
		if(value!=null){
			track_data ["value"] = value;
		}
		if(param!=null){
			track_data ["param"] = param;			
		}
		track_data ["sample"] = Singleton<MyABTest>.Instance.tag;
		StartCoroutine (TrackingPost (CloudNet.instance.trackingServer, DataParser.ObjectToJson(track_data)));
	}

	/// <summary>
	/// 跟踪post其统计服务器.
	/// </summary>
	/// <returns>The post.</returns>
	/// <param name="url">URL.</param>
	/// <param name="content">Content.</param>
    private IEnumerator TrackingPost(string url,string content){
		var form = new WWWForm();
		form.AddField("content", content);
		var www = new WWW(url,form);
		yield return www;
		if(www.error!=null){
			Debug.LogError("TrackingPost error :"+www.error);
		}
        #if UNITY_EDITOR
        Debug.LogFormat("TrackingPost({0})", content);
        #endif
    }

    private string getIMEI(){
		string deviceId = null;
		if(Application.platform == RuntimePlatform.Android){
			AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");  
			AndroidJavaClass permissionClass = new AndroidJavaClass("android.support.v4.content.ContextCompat");
			if(jc!=null && permissionClass != null){
				AndroidJavaObject activityObj = jc.GetStatic<AndroidJavaObject>("currentActivity");
				int per = permissionClass.CallStatic<int>("checkSelfPermission",activityObj , "android.permission.READ_PHONE_STATE");
				if(per == 0){
					AndroidJavaObject phoneObj = activityObj.Call<AndroidJavaObject>("getSystemService","phone");  
					deviceId = phoneObj.Call<string>("getDeviceId");  
				}
			}
		}
		return deviceId;
	}
}
