// Stand-ins for the phone's native plugins: PluginManager (analytics, ads, share, store: a purchase
// always answers unpaid), EtceteraAndroid (phone dialogs), the camera image effects
// BloomAndLensFlares and ColorDesaturationEffect, and the string.hashtableFromJson() extension
// (Newtonsoft.Json underneath). Each logs what the game asked of it and does nothing more.
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class PluginManager : MonoBehaviour
{
    public enum ShareType { Battle, Item, Achievement }

    public static bool m_ChartBoost_Placement;

    public static void FlurryEvent(string eventName) { Debug.Log("Analytics: " + eventName); }

    public static void FlurryEvent(string eventName, Dictionary<string, string> parameters)
    {
        List<string> pairs = new List<string>();
        foreach (var p in parameters) pairs.Add(p.Key + "=" + p.Value);
        Debug.Log("Analytics: " + eventName + " {" + string.Join(", ", pairs) + "}");
    }

    public static void Share(string text, ShareType type) { Debug.Log("Share (" + type + "): " + text); }

    public static IEnumerator DrawCharBoostBanner()
    {
        yield break;
    }

    public static void iOSDrawTapjoyBanner(bool show) { }

    public static void AndroidDrawTapjoyBanner(bool show) { }

    public static void removeAdBanner() { }

    public static string GetUrlRateThisApp() { return "market://details"; }

    public static void ShowOffers() { Debug.Log("Offers wall: not available"); }

    /// <summary>The store answers every purchase unpaid: nothing is credited.</summary>
    public static void PurchaseItem(string sku) { Debug.Log("Purchase " + sku + ": unpaid"); }
}

public static class EtceteraAndroid
{
    public static void showProgressDialog(string title, string message) { }

    public static void hideProgressDialog() { }

    public static void askForReviewNow(string title, string message, string url, bool hideDoNotAskButton)
    {
        Debug.Log("Review prompt: " + title);
    }
}

public class BloomAndLensFlares : MonoBehaviour { }

public class ColorDesaturationEffect : MonoBehaviour { }

public static class JsonExtensions
{
    /// <summary>A JSON object as a Hashtable: objects as Hashtables, arrays as ArrayLists, numbers, strings and booleans boxed.</summary>
    public static Hashtable hashtableFromJson(this string json)
    {
        return (Hashtable)Convert(JToken.Parse(json));
    }

    // Unity's runtime hashes a string the same way every run, so a Hashtable enumerates in the
    // same order every run (the atlas frame order, so a seeded deal); .NET's string hash changes.
    static readonly IEqualityComparer s_fixedHash = new FixedStringHash();

    sealed class FixedStringHash : IEqualityComparer
    {
        public new bool Equals(object a, object b) { return object.Equals(a, b); }

        public int GetHashCode(object o)
        {
            string s = o as string;
            if (s == null) return o.GetHashCode();
            int h = 0;
            foreach (char c in s) h = h * 31 + c;
            return h;
        }
    }

    static object Convert(JToken token)
    {
        switch (token.Type)
        {
            case JTokenType.Object:
                Hashtable table = new Hashtable(s_fixedHash);
                foreach (JProperty p in ((JObject)token).Properties()) table[p.Name] = Convert(p.Value);
                return table;
            case JTokenType.Array:
                ArrayList list = new ArrayList();
                foreach (JToken t in (JArray)token) list.Add(Convert(t));
                return list;
            case JTokenType.Null:
                return null;
            default:
                return ((JValue)token).Value;
        }
    }
}
