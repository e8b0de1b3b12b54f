/*
 * Builds a static lookup from the XML text asset at the Resources path PlatformResources/ID. Every
 * Achievement element and then every Leaderboard element under the first ID element adds its ID
 * attribute as the key and its Text attribute as the value. SetUp must run before either lookup:
 * GetTextID reads by key, and GetID searches the values.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System.IO;

public static class ID
{
    
    //************************************
    // VARIABLES
    //************************************

    private static Dictionary<string, string> IDDictionary = new Dictionary<string, string>();
    
    //*************************************
    // PUBLIC CLASS METHODS
    //*************************************

	public static void SetUp()
    {
        ReadID();
    }

    //*************************************
    // PRIVATE CLASS METHODS
    //*************************************

    private static void ReadID()
    {
        XmlDocument xmlfile = new XmlDocument();
        TextAsset textXml = Resources.Load("PlatformResources/ID") as TextAsset;
        using(XmlReader reader = XmlReader.Create(new StringReader(textXml.text))){
            xmlfile.Load(reader);

            XmlNodeList idList = xmlfile.GetElementsByTagName("ID");
            // Only the first ID element is read, and GetElementsByTagName also finds matching
            // elements nested at any depth beneath it.
            XmlNodeList achievementIDList = ((XmlElement)idList[0]).GetElementsByTagName("Achievement");
            foreach (XmlElement element in achievementIDList)
            {
                string currentID = element.GetAttribute("ID");
                string currentText = element.GetAttribute("Text");
                // Add throws on a repeated ID, so an achievement and a leaderboard cannot share
                // one.
                IDDictionary.Add(currentID,currentText);
            }

            XmlNodeList leaderboardIDList = ((XmlElement)idList[0]).GetElementsByTagName("Leaderboard");
            foreach (XmlElement element in leaderboardIDList)
            {
                string currentID = element.GetAttribute("ID");
                string currentText = element.GetAttribute("Text");
                IDDictionary.Add(currentID, currentText);
            }
        }
    }

    //*************************************
    // PUBLIC CLASS METHODS
    //*************************************

    public static string GetTextID(string ID)
    {
        string idName = string.Empty;

        // On a miss TryGetValue sets idName to null, so an unknown ID returns null rather than an
        // empty string.
        IDDictionary.TryGetValue(ID, out idName);

        return idName;
    }

    public static string GetID(string text)
    {
        // Linear scan that returns the key of the first entry whose value matches, or an empty
        // string when none does.
        foreach(KeyValuePair<string,string> pair in IDDictionary)
        {
            if(pair.Value == text)
            {
                return pair.Key;
            }
        }

        return string.Empty;
    }
}
