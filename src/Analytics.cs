using System;
using System.Collections.Generic;
using UnityEngine;
using JsonFx.Json;
using Firebase.Analytics;

public class Analytics
{
	public Analytics ()
	{
	}

    public static void LogEvent(string id,Dictionary<string, object> eventData)
    {
        #if !UNITY_EDITOR
        string kmDict = JsonWriter.Serialize(eventData);
        Kochava.Tracker.SendEvent(id,kmDict);
        #if UNITY_ANDROID || UNITY_IPHONE
        UnityEngine.Analytics.Analytics.CustomEvent (id,eventData);
        List<Parameter> fbList = new List<Parameter>();
        foreach (KeyValuePair<string, object> kvp in eventData){
            string key = kvp.Key;
            if (kvp.Value.GetType () == typeof(double) || kvp.Value.GetType () == typeof(float)) {
                fbList.Add(new Parameter(key,(double)Convert.ChangeType(kvp.Value,typeof(double))));
            }else if (kvp.Value.GetType () == typeof(long) || kvp.Value.GetType () == typeof(int)) {
                fbList.Add(new Parameter(key,(long)Convert.ChangeType(kvp.Value,typeof(long))));
            }else{
                fbList.Add(new Parameter(key,kvp.Value.ToString()));
            }
        }
        FirebaseAnalytics.LogEvent (id, fbList.ToArray());
        #endif
        #endif
    }

    public static void LogPurchaseEvent(string productid, double price, string currency)
    {
        #if !UNITY_EDITOR
        Kochava.Tracker.SendEvent(new Kochava.Event(Kochava.EventType.Purchase){price=price,currency=currency,name=productid});
        #endif
    }
}
