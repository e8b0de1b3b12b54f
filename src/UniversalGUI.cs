/*
 * Measures the screen diagonal in inches to classify the device as MOBILE, loads the GUI skin, and
 * caches its styles by name in a static table read by FindStyle. It also prepares the item list.
 * DownloadItemsXML tests the item XML given by Platform by writing it to a temporary file and
 * parsing it. It keeps that XML if it parses, else falls back to the existing Items.xml or the
 * bundled default. It sets s_hasList and then calls ItemSelector.LoadOfferItems.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Net;
using UnityEngine;

public class UniversalGUI : Photon.MonoBehaviour
{
    public enum TypeDevice { TABLET, MOBILE, PC };

    internal GUISkin skin = null;
    private static Dictionary<string, GUIStyle> GUIstyles = new Dictionary<string, GUIStyle>();

    public const string DEFAULT_SHADER_NAME = "Particles/Alpha Blended";

    private static double s_inchesScreen;
    private static string worldScene;
    private static TypeDevice typeDevice = TypeDevice.TABLET;
    /// <summary>
    /// Item list state: -1 before any attempt, 1 once a list is available, 0 after the default
    /// could not be written.
    /// </summary>
    private static int s_hasList = -1;
    /// <summary>
    /// Counts failed default writes across the whole run; it is never reset.
    /// </summary>
    private static int s_countTryWriteItemXML = 0;
    private const int NUM_TRY_COUNT_WRITE_ITEM_XML = 3;

    public virtual void Start()
    {
        // Must run first, because it loads the skin the loop below reads.
        CalculateResolution();

        foreach (GUIStyle style in skin)
        {
            try
            {
                // Add throws on a name already present, from a duplicate style or a second
                // instance running Start; the empty catch keeps the first entry.
                GUIstyles.Add(style.name, style);
            }
            catch
            { }
        }
    }

    private void CalculateResolution()
    {
        float dpiScreen = Screen.dpi;
        // The diagonal in pixels divided by dpi gives inches: 1920×1080 at 400 dpi is about 2203 /
        // 400 = 5.5, so MOBILE.
        float pitagoras = (float)System.Math.Sqrt(System.Math.Pow(Screen.width, 2) + System.Math.Pow(Screen.height, 2));
        if (dpiScreen == 0)
        {
            // An unknown dpi reads as 0 and is replaced by 30, which makes most screens count as
            // large: 1280×800 gives about 50 inches.
            dpiScreen = 30f;
        }
        s_inchesScreen = pitagoras / dpiScreen;
        if (s_inchesScreen <= 7.5)
        {
            // Only this branch changes typeDevice; otherwise it keeps its current value, TABLET by
            // default. worldScene is WorldMap either way.
            typeDevice = TypeDevice.MOBILE;
            worldScene = "WorldMap";
        }
        else
        {
            worldScene = "WorldMap";
        }
        skin = Resources.Load("ProjectAssets/Textures/GUI/Skins/GUISkin", typeof(GUISkin)) as GUISkin;
    }

    public static GUIStyle FindStyle(string styleName)
    {
        // A missing name logs and falls back to PopUp; if PopUp is missing too, the dictionary
        // lookup throws.
        if (!GUIstyles.ContainsKey(styleName))
        {
            Debug.Log("error finding style " + styleName);
            styleName = "PopUp";
        }
        return GUIstyles[styleName];
    }

    public static GUISkin GetSkin()
    {
        // Reads the first UniversalGUI in the scene; with none, indexing the empty result throws.
        UniversalGUI ugui = FindSceneObjectsOfType(typeof(UniversalGUI))[0] as UniversalGUI;
        return ugui.skin;
    }

    public static string GetWorldScene()
    {
        return worldScene;
    }

    public static TypeDevice GetDeviceType()
    {
        return typeDevice;
    }

    public static double GetInchesScreen()
    {
        return s_inchesScreen;
    }

    public virtual void OnGUI()
    {
        GUI.skin = skin;
    }


    //****************************************************************DOWNLOAD ITEMS**************************************************//
    public static void DownloadItemsXML()
    {
        string itemXmlPath = DataBase.CreateFolder("Data")+ "/Items.xml";
        string itemXmlPathTemporal = DataBase.CreateFolder("Data") + "/ItemsTemp.xml";
        if(Platform.GetItemXmlString() != null) {
            // The downloaded string is checked by writing it to a temporary file and parsing it;
            // only then is it handed to DataBase.EncryptDataFile as Items.xml.
            if (ReadItemXML(Platform.GetItemXmlString(), itemXmlPathTemporal))
            {
                DataBase.EncryptDataFile("Items.xml", Platform.GetItemXmlString());
                File.Delete(itemXmlPathTemporal);
                s_hasList = 1;
            }
            else
            {
                // Invalid XML keeps any existing Items.xml; only a missing file brings in the
                // bundled default.
                FileInfo fileInfo = new FileInfo(itemXmlPath);
                if (!fileInfo.Exists)
                {
                    WriteDefaultItemXML(itemXmlPath);
                }
                else
                {
                    s_hasList = 1;
                }
            }
        } else {
            FileInfo fileInfo = new FileInfo(itemXmlPath);
            if (!fileInfo.Exists)
            {
                WriteDefaultItemXML(itemXmlPath);
            }
            else
            {
                s_hasList = 1;
            }
        }
        // Runs on every path, including after the default write failed.
        ItemSelector.LoadOfferItems();
   }

    public static bool HasInternet()
    {
        try
        {
            // A blocking DNS lookup; any failure, for whatever reason, reports no connection.
            Dns.GetHostEntry("www.google.com");
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static int getHasList()
    {
        return s_hasList;
    }

    private static bool ReadItemXML(string itemsXmlString, string path)
    {
        try
        {
            // Any exception while writing or parsing goes to the catch, which deletes the
            // temporary file and returns false. Well-formed XML with no Item elements still
            // passes.
            File.WriteAllText(path, itemsXmlString);
            XmlDocument XmlDoc = new XmlDocument();
            using (FileStream stream = new FileStream(path, FileMode.Open))
            {
                using (XmlTextReader reader = new XmlTextReader(stream))
                {
                    XmlDoc.Load(reader);
                    XmlNodeList elemList = XmlDoc.GetElementsByTagName("Item");
                    foreach (XmlElement XmlObj in elemList)
                    {
                    }
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log("Exception: " + e);
            File.Delete(path);
            return false;
        }
        return true;
    }

    private static void WriteDefaultItemXML(string path)
    {
        TextAsset text = Resources.Load("ProjectAssets/Misc/Items/Items") as TextAsset;
        try
        {
            // A missing asset also fails here, because reading text from null throws inside the
            // try.
            DataBase.EncryptDataFile("Items.xml", text.text);
            s_hasList = 1;
        }
        catch (Exception)
        {
            s_countTryWriteItemXML++;
            // Failures retry recursively while the shared count stays below 3. The first call can
            // try three times, but once the count reaches 3, each later call tries once and then
            // sets s_hasList to 0.
            if (s_countTryWriteItemXML < NUM_TRY_COUNT_WRITE_ITEM_XML)
            {
                WriteDefaultItemXML(path);
            }
            else
            {
                s_hasList = 0;
            }
        }
    }
}
