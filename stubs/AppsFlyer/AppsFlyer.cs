// Stands in for the AppsFlyer attribution SDK (legacy v4 Unity API, global static class AppsFlyer):
// settings and events are logged; the AppsFlyer id of this install is the same at every start of the install.
using System.Collections.Generic;
using System.Linq;
using StandIns;
using UnityEngine;

public static class AppsFlyer
{
    public static void setAppsFlyerKey(string key) => Debug.Log("AppsFlyer key set");

    public static void setIsDebug(bool shouldEnable) => Debug.Log("AppsFlyer debug " + shouldEnable);

    public static void setAppID(string appleAppId) => Debug.Log("AppsFlyer app id " + appleAppId);

    public static void init(string devKey, string callbackObject) => Debug.Log("AppsFlyer init, callbacks to " + callbackObject);

    public static void trackRichEvent(string eventName, Dictionary<string, string> eventValues)
    {
        string values = eventValues == null ? "" : string.Join(", ", eventValues.Select(p => p.Key + "=" + p.Value));
        Debug.Log("AppsFlyer event " + eventName + " {" + values + "}");
    }

    public static string getAppsFlyerId() =>
        InstallIds.Digits("appsflyer id", 13) + "-" + InstallIds.Digits("appsflyer id suffix", 16);
}
