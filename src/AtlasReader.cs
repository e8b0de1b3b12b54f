/*
 * Loads atlas layout data from JSON text assets into a static two-level lookup (atlas name, then
 * frame name). It uses that lookup either to rewrite a quad mesh's UVs and vertices or to copy a
 * frame out of the atlas image into a new texture. SetUp must run before any other method, since
 * s_atlasDictionary stays null until then. The atlas image is loaded from Resources on demand and
 * kept in s_atlasTexture together with s_path, which both lookup methods share, so a later UV call
 * on the same path reuses the image last loaded by either method.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;


public class AtlasReader
{

	/// <summary>
	/// Frame entry from the atlas JSON: frame is the region in the atlas image, and
	/// spriteSourceSize is where that trimmed region sits inside the untrimmed image of size
	/// sourceSize; both rects count y downward from the top, and the methods below flip it to
	/// Unity's bottom-left origin.
	/// </summary>
	public struct AtlasTextureInfo
	{

		public Rect frame;
		public Rect spriteSourceSize;
		public Vector2 sourceSize;
		public bool trimmed;
		public bool rotated;
		

	}


	/// <summary>
	/// Multiplies every generated vertex; for an untrimmed frame the quad spans -0.9 to 0.9 on each
	/// axis.
	/// </summary>
	public const float MESH_SCALE_FACTOR = 1.8f; 
	private static Dictionary<string, Dictionary<string, AtlasTextureInfo>> s_atlasDictionary;
	private static Texture2D s_atlasTexture;
	/// <summary>
	/// 1024*1024 clear pixels used to blank each new texture before frames are copied in.
	/// </summary>
	private static Color[] s_baseColors;
	private static List<Texture2D> s_atlasTextureList = new List<Texture2D>();
	private static string s_path = string.Empty;

	/// <summary>
	/// Returns a new list of one atlas's frame names, including the Void entry SetUp adds, or null
	/// with a warning when the atlas name is unknown.
	/// </summary>
	public static List<string> GetTexturesInAtlas(string atlasName)
	{
		if (s_atlasDictionary.ContainsKey(atlasName)) {
			List<string> texturesList = new List<string>();
			foreach(string s in s_atlasDictionary[atlasName].Keys)
			{
				texturesList.Add(s);
			}
			return texturesList;
		}
		else {
			Debug.LogWarning(atlasName + " couldn't be found in AtlasReader.s_atlasDictionary!");
			return null;
		}
	}

	public static void GetUVFromAtlas(Transform transform, string path, string atlasName, string textureName, bool isSprite=false, bool overrideTexture = false)
	{

		// Objects without a MeshFilter are left untouched and the call does nothing.
		if(transform.GetComponent<MeshFilter>()) {


			if(s_atlasDictionary.ContainsKey(atlasName) && s_atlasDictionary[atlasName].ContainsKey(textureName)) {


				// The image is reloaded only when the path differs from the last one loaded, so
				// alternating between two atlases reloads on every switch.
				if(s_path != path) {
					s_atlasTexture = Resources.Load(path) as Texture2D;
					s_path = path;
				}

				if(overrideTexture) {
					transform.renderer.material.mainTexture = s_atlasTexture;
				}

				

				AtlasTextureInfo textureInfo = s_atlasDictionary[atlasName][textureName];
		
				// Reading mesh gives this object its own mesh instance, so the rewrite does not
				// spread to other objects sharing the mesh asset.
				Mesh msh = transform.GetComponent<MeshFilter>().mesh;
				// The mesh needs at least four vertices, ordered bottom-left, bottom-right,
				// top-left, top-right; any further vertices get zero UVs and positions.
				Vector2[] uvs = new Vector2[msh.vertexCount];

				// V is flipped from the JSON's top-down rows: on a 1024-high atlas, a frame at
				// y=100 with height 50 gives bottom v = 1-150/1024 ≈ 0.854 and top v = 1-100/1024
				// ≈ 0.902.
				uvs[0] = new Vector2(textureInfo.frame.x / s_atlasTexture.width, 1f - (textureInfo.frame.y + textureInfo.frame.height) / s_atlasTexture.height);
				uvs[1] = new Vector2((textureInfo.frame.x + textureInfo.frame.width) / s_atlasTexture.width, 1f - (textureInfo.frame.y + textureInfo.frame.height) / s_atlasTexture.height);
				uvs[2] = new Vector2(textureInfo.frame.x / s_atlasTexture.width, 1f - (textureInfo.frame.y) / s_atlasTexture.height);
				uvs[3] = new Vector2((textureInfo.frame.x + textureInfo.frame.width) / s_atlasTexture.width, 1f - (textureInfo.frame.y) / s_atlasTexture.height);
				
				
				// Vertices are placed relative to the centre of the untrimmed image, so trimmed
				// frames keep their offset. With sourceSize 100x100 and spriteSourceSize
				// (10,20,80,60), vertex 0 is (-(10-50)/100, -(80-50)/100)*1.8 = (0.72, -0.54) and
				// vertex 3 is (-(90-50)/100, -(20-50)/100)*1.8 = (-0.72, 0.54).
				Vector2 centerToPivot = new Vector2(textureInfo.sourceSize.x/2, textureInfo.sourceSize.y/2);
				Vector3[] vertices = new Vector3[msh.vertexCount];
				
				vertices[0] = new Vector3(-(textureInfo.spriteSourceSize.x - centerToPivot.x)/textureInfo.sourceSize.x, -(textureInfo.spriteSourceSize.y + textureInfo.spriteSourceSize.height - centerToPivot.y)/textureInfo.sourceSize.y)*MESH_SCALE_FACTOR;
				vertices[1] = new Vector3(-(textureInfo.spriteSourceSize.x + textureInfo.spriteSourceSize.width - centerToPivot.x)/textureInfo.sourceSize.x, -(textureInfo.spriteSourceSize.y + textureInfo.spriteSourceSize.height - centerToPivot.y)/textureInfo.sourceSize.y)*MESH_SCALE_FACTOR;
				vertices[2] = new Vector3(-(textureInfo.spriteSourceSize.x - centerToPivot.x)/textureInfo.sourceSize.x, -(textureInfo.spriteSourceSize.y - centerToPivot.y)/textureInfo.sourceSize.y)*MESH_SCALE_FACTOR;
				vertices[3] = new Vector3(-(textureInfo.spriteSourceSize.x + textureInfo.spriteSourceSize.width - centerToPivot.x)/textureInfo.sourceSize.x, -(textureInfo.spriteSourceSize.y - centerToPivot.y)/textureInfo.sourceSize.y)*MESH_SCALE_FACTOR;

				msh.uv = uvs;
				msh.vertices = vertices;
			}
			else {
				// Both branches retry with the Void frame of GUIGeneric and force that atlas image
				// onto the material; the retry finds its entry only when SetUp has loaded
				// GUIGeneric, since SetUp gives each atlas a Void entry.
				if(s_atlasDictionary.ContainsKey(atlasName) && !s_atlasDictionary[atlasName].ContainsKey(textureName)) {
					Debug.LogWarning("Error loading textures: " + textureName + " dont exist! Loading Void texture");
					GetUVFromAtlas(transform, "ProjectAssets/Textures/GUI/Atlas/Generic", "GUIGeneric", "Void", false, true);
				}
				else {
					Debug.LogWarning("Error loading textures: " + atlasName + " is " + s_atlasDictionary.ContainsKey(atlasName) + (s_atlasDictionary.ContainsKey(atlasName)?", " + textureName + " is " + (s_atlasDictionary[atlasName].ContainsKey(textureName) ) : string.Empty));
					GetUVFromAtlas(transform, "ProjectAssets/Textures/GUI/Atlas/Generic", "GUIGeneric", "Void", false, true);
				}

				
			}

		}

	}


	/// <summary>
	/// Builds a standalone texture of sourceSize with the frame pasted at its untrimmed position.
	/// With isSprite the key gains the suffix _0, and frames textureName_0 to textureName_3 are
	/// pasted in order onto one canvas; a missing suffix reuses the previous frame's info. Unknown
	/// names fall back to the void texture in Resources.
	/// </summary>
	public static Texture2D GetTextureFromAtlas(string path, string atlasName, string textureName, bool compress = false, bool isSprite = false)
	{
		if(s_atlasDictionary.ContainsKey(atlasName)) {
			if(s_atlasDictionary[atlasName].ContainsKey(textureName + (isSprite?"_0":string.Empty))) {

				// Unlike GetUVFromAtlas, the image is reloaded on every call; s_path is updated so
				// a following UV call on this path skips its reload. GetPixels below needs this
				// image to be readable.
				s_atlasTexture = Resources.Load(path) as Texture2D;
				s_path = path;

				string currentTextureName = textureName + (isSprite?"_0":string.Empty);
				AtlasTextureInfo textureInfo = s_atlasDictionary[atlasName][currentTextureName];
				Texture2D textureToReturn = new Texture2D( (int)textureInfo.sourceSize.x, (int)textureInfo.sourceSize.y, TextureFormat.RGBA32, false);
				// Blanks the canvas with s_baseColors, which SetUp fills, so the area around a
				// trimmed frame stays transparent.
				textureToReturn.SetPixels(0, 0, (int)textureInfo.sourceSize.x, (int)textureInfo.sourceSize.y, s_baseColors);


				for(int i = 0; i < (isSprite?4:1); ++i) {
					if(isSprite) {
						currentTextureName = textureName + (isSprite?"_"+i:string.Empty);
						Debug.Log(currentTextureName);
						if(s_atlasDictionary[atlasName].ContainsKey(currentTextureName)) {
							textureInfo = s_atlasDictionary[atlasName][currentTextureName];
						}
					}

					// Source and destination rows are flipped to Unity's bottom-left origin: on a
					// 1024-high atlas, a frame at y=100 with height 50 is read starting at row
					// 874.
					Color[] pixels = s_atlasTexture.GetPixels((int)textureInfo.frame.x, s_atlasTexture.height - (int)textureInfo.frame.height - (int)textureInfo.frame.y, 
					                                          (int)textureInfo.frame.width, (int)textureInfo.frame.height);
					textureToReturn.SetPixels( (int)textureInfo.spriteSourceSize.x, (int)textureInfo.sourceSize.y - (int)textureInfo.spriteSourceSize.height - (int)textureInfo.spriteSourceSize.y, 
					                          (int)textureInfo.spriteSourceSize.width, (int)textureInfo.spriteSourceSize.height, 
					                          pixels);
				}

				if(compress) {
					textureToReturn.Compress(false);
				}
				// With makeNoLongerReadable set, Apply uploads the pixels and drops the CPU copy,
				// so the result can't be read back with GetPixels.
				textureToReturn.Apply(false, true);
				textureToReturn.name = textureName;

				return textureToReturn;
			}
		}

		Debug.LogWarning("Error loading textures: " + atlasName + " is " + s_atlasDictionary.ContainsKey(atlasName) + (s_atlasDictionary.ContainsKey(atlasName)?", " + textureName + " is " + (s_atlasDictionary[atlasName].ContainsKey(textureName) ) : string.Empty));
		return Resources.Load("ProjectAssets/Textures/Characters/void") as Texture2D;
	}

	/// <summary>
	/// Destroys each texture held in s_atlasTextureList and empties the list.
	/// </summary>
	public static void ClearTextures()
	{
		if(s_atlasTextureList != null) {
			for(int i = 0; i < s_atlasTextureList.Count; ++i) {
				Texture2D.Destroy(s_atlasTextureList[i]);
			}
			s_atlasTextureList.Clear();
		}
	}

	/// <summary>
	/// Each part loads only once: later calls, even with another path, keep the first dictionary
	/// and the first s_baseColors.
	/// </summary>
	public static void SetUp(string path)
	{
		if(s_baseColors == null) {
			s_baseColors = new Color[1024*1024];
			for(int i = 0; i < s_baseColors.Length; ++i) {
				s_baseColors[i] = Color.clear;

			}
		}

		if(s_atlasDictionary == null) {
			s_atlasDictionary = new Dictionary<string, Dictionary<string, AtlasTextureInfo>>();
			// Each TextAsset under path is one atlas, stored under the asset's name.
			Object[] atlasInfoTextAsset = Resources.LoadAll(path, typeof(TextAsset));
			
			if(atlasInfoTextAsset == null) {
				Debug.LogError("Miau! Couldnt find AtlasInfo file in folder: " + path);
			}
			
			foreach(TextAsset atlasInfo in atlasInfoTextAsset) {
				Dictionary<string, AtlasTextureInfo> textureInfoToSave = new Dictionary<string, AtlasTextureInfo>();

				string myText = atlasInfo.text;
				Hashtable ht = myText.hashtableFromJson();
				IDictionary frames = ht["frames"] as IDictionary; 
				
				foreach (DictionaryEntry child in frames) 
				{ 
					IDictionary frame = child.Value as IDictionary; 
					IDictionary FR = frame["frame"] as IDictionary;
					
					int X = int.Parse (FR["x"].ToString());
					int Y = int.Parse (FR["y"].ToString());
					int W = int.Parse (FR["w"].ToString());
					int H = int.Parse (FR["h"].ToString());
					
					IDictionary SSS = frame["spriteSourceSize"] as IDictionary; 
					int sX = int.Parse (SSS["x"].ToString());
					int sY = int.Parse (SSS["y"].ToString());
					int sW = int.Parse (SSS["w"].ToString());
					int sH = int.Parse (SSS["h"].ToString());
					
					IDictionary SS = frame["sourceSize"] as IDictionary; 
					int SSW = int.Parse (SS["w"].ToString());
					int SSH = int.Parse (SS["h"].ToString());
					
					// A missing or non-boolean trimmed or rotated field makes these casts throw.
					bool trimm = (bool) frame["trimmed"];
					bool rotat = (bool) frame["rotated"];
					
					AtlasTextureInfo textureInfo = new AtlasTextureInfo();
					textureInfo.frame = new Rect(X, Y, W, H);
					textureInfo.spriteSourceSize = new Rect(sX, sY, sW, sH);
					textureInfo.sourceSize = new Vector2(SSW, SSH);
					textureInfo.trimmed = trimm;
					textureInfo.rotated = rotat;
				
					string name = child.Key.ToString();
					// Drops the last four characters of the key, so Hero.png becomes Hero; a key
					// shorter than four characters throws, and two keys that end up equal make Add
					// throw.
					name = name.Remove(name.Length-4);
					textureInfoToSave.Add(name, textureInfo);
				}

				// Each atlas gets a 1x1 Void entry at the image's top-left pixel unless its JSON
				// already has one, giving GetUVFromAtlas something to fall back to.
				if(!textureInfoToSave.ContainsKey("Void")) {
					AtlasTextureInfo element = new AtlasTextureInfo();
					element.frame = new Rect(0, 0, 1, 1);
					element.spriteSourceSize = new Rect (0, 0, 1, 1);
					element.sourceSize = new Vector2(1,1);
					element.trimmed = true;
					element.rotated = false;
					string voidName = "Void";
					textureInfoToSave.Add(voidName, element);
				}

				s_atlasDictionary.Add(atlasInfo.name, textureInfoToSave);
			}

			Resources.UnloadUnusedAssets();

		}

	}

}
