/*
 * Caches, for each AtlasType, the frame names read from AtlasReader, and uses that cache to gate
 * UV loads; it also tracks the character textures it creates so they can be destroyed later. Each
 * type maps to a path and atlas name built from its enum name: Icons gives
 * ProjectAssets/Textures/GUI/Atlas/Icons and GUIIcons. AtlasReader.SetUp must run before any SetUp
 * here, since the names come from its dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class AtlasResources 
{
	private static Dictionary<AtlasType, List<string> > s_resourcesDictionary = new Dictionary<AtlasType, List<string>>();
	private static List<string> s_usedTextures = new List<string>();
	private static List<Texture2D> s_textureListTBMaticTM = new List<Texture2D>();
	private static string s_path = "ProjectAssets/Textures/GUI/Atlas/";
	
	public enum AtlasType
	{
		Battle = 0,
		Cards,
		Generic,
		Icons,
		Territories,
		Event,
		Achievements,
		Options,
		Mode,
		Colors,
		Status,
		Factions,
		ScreenFX
	}

	public static void SetUp()
	{
		AtlasType[] atlasTypes = System.Enum.GetValues(typeof(AtlasType)) as AtlasType[];
		SetUp(atlasTypes);
	}

	public static void SetUp(AtlasType atlasType)
	{
		FillDictionary(atlasType);
	}


	public static void SetUp(AtlasType [] atlasType)
	{
		for(int i = 0; i < atlasType.Length; ++i) {
			FillDictionary(atlasType[i]);
		}
	}

	/// <summary>
	/// Does nothing when the name is missing from the cached list, so an unknown name leaves the
	/// mesh unchanged instead of showing the Void frame.
	/// </summary>
	public static void UVLoad(Transform transform, string textureName, AtlasType atlasType, bool overrideTexture = false)
	{
		if(CheckTextureName(textureName, atlasType)) {
			AtlasReader.GetUVFromAtlas(transform, s_path+atlasType.ToString(), "GUI" + atlasType.ToString(), textureName, false, overrideTexture);
		}
	}

	public static bool CheckTextureName(string textureName, AtlasType atlasType)
	{
		if(s_resourcesDictionary.ContainsKey(atlasType)) {
			if(s_resourcesDictionary[atlasType].Contains(textureName)) {
				return true;
			}
			else {
				return false;
			}
		}
		else {
			return false;
		}
	}

	public static void GetCharacterUV(Transform transform, string path, string atlasName, string textureName, bool isSprite=false, bool overrideTexture = true)
	{
		AtlasReader.GetUVFromAtlas(transform, path, atlasName, textureName, isSprite, overrideTexture);
	}

	public static Texture2D GetCharacterTexture(string path, string atlasName, string textureName, bool compress = false, bool isSprite = false)
	{
		Texture2D texture = AtlasReader.GetTextureFromAtlas(path, atlasName, textureName, compress, isSprite);
		// Every returned texture, the fallback included, stays in this list until
		// ClearCharacterTextures runs.
		s_textureListTBMaticTM.Add(texture);
		return texture;
	}

	public static void ClearCharacterTextures()
	{
		if(s_textureListTBMaticTM != null) {
			for(int i = 0; i < s_textureListTBMaticTM.Count; ++i) {
				// Textures named void, such as the shared fallback asset from Resources, are left
				// alive; only the list entry is dropped.
				if(s_textureListTBMaticTM[i].name != "void") {
					Texture2D.Destroy(s_textureListTBMaticTM[i]);
				}
			}
			s_textureListTBMaticTM.Clear();
		}
	}

	private static void FillDictionary(AtlasType atlasType)
	{
		string path = s_path + atlasType.ToString();
		string atlasName = "GUI" + atlasType.ToString();
		
		// A type is filled once; a repeated SetUp keeps its first list.
		if(!s_resourcesDictionary.ContainsKey(atlasType)) {
			List <string> resourcesList = new List<string>();
			
			foreach(string s in AtlasReader.GetTexturesInAtlas(atlasName)) {
				resourcesList.Add(s);
			}
			s_resourcesDictionary.Add(atlasType, resourcesList);
		}
	}
}
