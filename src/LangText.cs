/*
 * Loads localized strings from XML text assets under Resources/LangPacks, each named after a
 * SystemLanguage member. SetUp fills the language-to-asset table. ChangeLanguage picks the
 * requested language, or falls back to the first one found. LoadLanguage parses that asset into
 * the ID-to-text table that GetText reads. ChangeLanguage and LoadLanguage call each other, so
 * either can start from empty tables. The remaining members are IMGUI helpers: a scrolling label
 * that can be dragged by mouse or by the first touch, and a rect offset.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;

public class LangText {
	public static SystemLanguage CurrentLang;

	private static Dictionary<SystemLanguage, TextAsset> LanguageAssets = new Dictionary<SystemLanguage, TextAsset>();
	private static Dictionary<string, string> Language = new Dictionary<string, string>();
	
	private static List<SystemLanguage> AvailableLangs = new List<SystemLanguage>();

	public static void SetUp(){

		LanguageAssets.Clear();
		AvailableLangs.Clear();
		float initialTime = Time.realtimeSinceStartup;
		SystemLanguage temp = new SystemLanguage();
		foreach (TextAsset item in Resources.LoadAll("LangPacks", typeof(TextAsset))) {
			// An asset name that is not a SystemLanguage member makes Enum.Parse throw, and a
			// duplicate name makes Add throw.
			temp = (SystemLanguage)Enum.Parse(typeof(SystemLanguage), item.name);
		    LanguageAssets.Add( temp, item);
			AvailableLangs.Add(temp);
		}
	}
	
	public static void ChangeLanguage(SystemLanguage lang){
		// An empty table triggers SetUp and a retry; with no packs bundled at all, no retry is
		// made.
		if (LanguageAssets.Count > 0 && AvailableLangs.Count > 0) {
			if (AvailableLangs.Contains(lang)) {
				CurrentLang = lang;
				LoadLanguage (lang);
			} else {
				// The fallback order is the order in which Resources.LoadAll returned the assets.
				CurrentLang = AvailableLangs [0];
				LoadLanguage (AvailableLangs [0]);
			}
		} else {
			SetUp();
			if (LanguageAssets.Count > 0 && AvailableLangs.Count > 0) {
				ChangeLanguage(lang);
			}
		}

    }
	public static string GetText(string ID){
		string r = string.Empty;
		// On a missing ID, TryGetValue sets r to null, so callers get null rather than an empty
		// string.
		Language.TryGetValue(ID, out r);

        return r;
	}

	public static List<SystemLanguage> GetAvailableLanguageList(){			
		// This is the live list, so a caller changing it changes later language lookups.
		return AvailableLangs;
	}

	public static void LoadLanguage(SystemLanguage lang){
		Language.Clear();
		if (LanguageAssets.Count > 0 && AvailableLangs.Contains(lang)) {
			float initialTime = Time.realtimeSinceStartup;
			CurrentLang = lang;
			Language = ReadXMLLangData(LanguageAssets[lang].text);
		} else {
			// Because of the fallback in ChangeLanguage, an unavailable language comes back here
			// with the first available language instead.
			ChangeLanguage(lang);
		}
	}


	public static Dictionary<String,String> ReadXMLLangData(string data){

        XmlDocument xmlDoc = new XmlDocument();
		Dictionary<string,string> _returnedData = new Dictionary<string,string>();;
        using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(data))) {

        	xmlDoc.Load(reader);			
			XmlNodeList langData = xmlDoc.GetElementsByTagName("Language");
		
			// The XML needs at least one Language element, whose LangContent children carry ID and
			// Text attributes. A duplicate ID throws in Add.
			XmlNodeList dataXml = ((XmlElement)langData[0]).GetElementsByTagName("LangContent");
				
			foreach (XmlElement itemElem in dataXml) {

				string id, text;
				id = (itemElem).GetAttribute("ID");
				text = (itemElem).GetAttribute("Text");
				
				_returnedData.Add(id, text);
			}
		}
		return _returnedData;
	}
	
	public static Vector2 scrollPosition = Vector2.zero;
	
	public static void LongText (string text, Rect scrollArea, GUIStyle Label = null){
		scrollPosition = GUILayout.BeginScrollView (scrollPosition, GUILayout.ExpandHeight (false));
		// The drag applies only while the pointer is inside scrollArea, which is given in screen
		// coordinates.
		scrollPosition = DragFunction (scrollPosition, scrollArea);
		
		GUILayout.Label (text, Label!=null?Label:GUI.skin.label, GUILayout.ExpandHeight(true));
		
		GUILayout.EndScrollView ();
	}
	
	public static Vector2 DragFunction (Vector2 scrollBar){
		bool dragged = false;
		if ( Application.platform == RuntimePlatform.Android
		    || Application.platform == RuntimePlatform.IPhonePlayer){
			
			if (Input.touchCount > 0){
				if (Input.GetTouch (0).phase == TouchPhase.Moved){
					scrollBar += Input.GetTouch (0).deltaPosition;
					Debug.LogWarning (Input.GetTouch (0).deltaPosition);
					dragged = true;
				}
			}
			
		}
		
		// The mouse drag delta is used only when no touch moved during this call.
		if (!dragged && Event.current.type == EventType.MouseDrag) {
			scrollBar += Event.current.delta;
		}
		
		return scrollBar;
	}
	
	public static Vector2 DragFunction (Vector2 scrollBar, Rect rect, int multiplier = 1){
		
		Vector3 position = Input.mousePosition;
		// Input.mousePosition has a bottom-left origin, so y is flipped to match the top-left GUI
		// space of rect.
		position.y = Screen.height - position.y;
		
		if ( rect.Contains (position)){
			bool dragged = false;
			if ( Application.platform == RuntimePlatform.Android
			    || Application.platform == RuntimePlatform.IPhonePlayer){
				
				if (Input.touchCount > 0){
					if (Input.GetTouch (0).phase == TouchPhase.Moved){
						scrollBar += Input.GetTouch (0).deltaPosition;
						Debug.LogWarning (Input.GetTouch (0).deltaPosition);
						dragged = true;
					}
				}
				
			}
			
			if (!dragged && Event.current.type == EventType.MouseDrag) {
				scrollBar += Event.current.delta;
			}
		}
		
		return scrollBar;
	}

	public static Rect GetScreenRect(Rect workArea, Rect rect){

		// For example, workArea (10,20) with rect (5,5,100,50) gives (15,25,100,50).
		return new Rect(workArea.x + rect.x, workArea.y + rect.y, rect.width , rect.height); 
	}
}
