/*
 * Bakes a character's equipped items into square textures by dressing placeholder characters,
 * rendering them through a dedicated camera into a temporary render texture and copying the pixels
 * into a per-character Texture2D. Callers reach the scene instance through static accessors.
 * BlendTextures serialises renders through the shared m_isRendering flag, yielding until an
 * earlier blend has finished. Start stores the camera's culling mask and clear flags and then
 * blanks both, so the camera draws nothing except inside DoTheMagic, which restores the mask just
 * around its Render call. Results are cached per source character in three slots and mirrored into
 * the array returned by ReturnOutput; ClearCharacter and ClearAllCharacters drop those caches and
 * reset the placeholders.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TBMaticTM : MonoBehaviour {

	/// <summary>
	/// When set, OnGUI draws the first two render planes on screen.
	/// </summary>
	public bool m_testingBattleMode;
	/// <summary>
	/// Cached scene instance used by every static accessor; filled on the first lookup.
	/// </summary>
	private static TBMaticTM s_textureBlenderMaticTM=null;
	public NonPlayer m_testingEnemyPrefab;
	public Camera m_textureBlenderMaticTM_Camera;
	public Character m_charPlaceholder;
	/// <summary>
	/// Placeholders dressed by AnimatedMagic, one per frame position; entries 0 to 3 get distinct
	/// quadrant signs, and any further entries keep the (1,1) signs.
	/// </summary>
	public Character[] m_animCharPlacerholder;
	/// <summary>
	/// Latest output per slot: 0 holds the body sheet, 1 the legs sheet and 2 the sheet that
	/// BlendTextures hands to both skins. Entries reference the cached Texture2D objects, so their
	/// contents change whenever that character is rendered again.
	/// </summary>
	private Texture[] m_textureBlenderMaticTM_RenderPlanes= new Texture[3];
	public Transform m_DeathPoint;
	public bool m_isRendering;
	/// <summary>
	/// While true, StaticMagic leaves the helmet out; set through SetHelmet.
	/// </summary>
	private bool m_dealHelmet;
	/// <summary>
	/// While true, StaticMagic leaves out legs armour, body armour, secondary and support items;
	/// set through SetBody.
	/// </summary>
	private bool m_dealWear; 
	private Texture2D Void;
	
	/// <summary>
	/// Culling mask captured in Start; applied only for the duration of each Render call.
	/// </summary>
	private LayerMask m_startMask;

	/// <summary>
	/// Clear flags captured in Start; put back by BlendTextures for the length of a blend.
	/// </summary>
	private CameraClearFlags m_startFlags;
	
	/// <summary>
	/// Per source character, three cached textures indexed like the render planes, reused on later
	/// renders so the same objects are overwritten rather than reallocated.
	/// </summary>
	private Dictionary<Character, UnityEngine.Texture2D[]> characterDictionary = new Dictionary<Character, UnityEngine.Texture2D[]>();
	
	
	public void OnGUI()
	{
		if(m_testingBattleMode)
		{
			if(m_textureBlenderMaticTM_RenderPlanes[0]!=null)
			{
				GUI.Label(new Rect(0,0,512,512), m_textureBlenderMaticTM_RenderPlanes[0]);
			}
            // Drawn in the same rectangle as plane 0, so the legs sheet covers the body sheet.
            if(m_textureBlenderMaticTM_RenderPlanes[1]!=null)
            {
                GUI.Label(new Rect(0,0,512,512), m_textureBlenderMaticTM_RenderPlanes[1]);
            }
		}
	}


	/// <summary>
	/// Returns the live render-plane array of the scene instance.
	/// </summary>
	public static Texture[] GetTBMaticTMoutput()
	{
		TBMaticTM TM = GetTBMaticTM();
		return TM.ReturnOutput();
	}
	
	public static TBMaticTM GetTBMaticTM()
	{
		// Takes the first instance found among scene objects and caches it, so later calls skip
		// the search; at least one TBMaticTM must exist in the scene.
		if(s_textureBlenderMaticTM==null){
            s_textureBlenderMaticTM = (TBMaticTM)GameObject.FindSceneObjectsOfType(typeof(TBMaticTM))[0];
        }
        return s_textureBlenderMaticTM;
	}

    public static bool GetHelmetStatus()
    {
        TBMaticTM tm = GetTBMaticTM();
        return tm.m_dealHelmet;
    }
    /// <summary>
    /// The value is stored directly as the helmet-skip flag, so passing true makes StaticMagic
    /// leave the helmet out.
    /// </summary>
    public static void SetHelmet(bool isVisible)
    {
        TBMaticTM tm = GetTBMaticTM();
        tm.m_dealHelmet = isVisible;
    }
    /// <summary>
    /// The value is stored directly as the wear-skip flag, so passing true makes StaticMagic leave
    /// the armour, secondary and support items out.
    /// </summary>
    public static void SetBody(bool isVisible)
    {
        TBMaticTM tm = GetTBMaticTM();
        tm.m_dealWear = isVisible;
    }

	public static bool IsRendering()
	{
		TBMaticTM tm = GetTBMaticTM();
		return tm.m_isRendering;
	}

    public static Character GetCharPlaceHolder()
    {
        TBMaticTM TMinstance = GetTBMaticTM();
        return TMinstance.m_charPlaceholder;
    }
    public static void ClearChar(Character character)
    {
        TBMaticTM TMinstance = GetTBMaticTM();
        TMinstance.ClearCharacter(character);
    }
    public static void ClearAllChars()
    {
        TBMaticTM TMinstance = GetTBMaticTM();
        TMinstance.ClearAllCharacters();
    }
    
    /// <summary>
    /// After the initial wait nothing else yields, so the whole blend completes within one frame.
    /// The default 0512 is decimal 512, since C# has no octal literals.
    /// </summary>
    public static IEnumerator BlendTextures(Character character, Character outputChar,bool reloadData = true, bool isAnimated = false, int resolution = 0512)
    { 
        while(IsRendering()) yield return null;
		
		TBMaticTM TBMaticTM_instance = GetTBMaticTM();
		
		// Claimed before any rendering and released at the end, so overlapping BlendTextures
		// coroutines run one after another.
		TBMaticTM_instance.m_isRendering = true;
        TBMaticTM_instance.m_textureBlenderMaticTM_Camera.clearFlags = TBMaticTM_instance.m_startFlags;

        if (isAnimated)
        {
            // Renders slots 0, 1 and 2 in turn; each call dresses the animated placeholders for
            // that slot and reads back one sheet.
            for (var i = 0; i < 3; i++)
            {
                TBMaticTM_instance.DoTheMagic(character, reloadData, true, i, resolution);
            }


            // Each skin's sprite gets its own sheet first and the shared slot 2 sheet second;
            // SetUp then rebuilds its clips and material from these textures.
            outputChar.BodySkin.texture = new Texture[]
            {TBMaticTM_instance.ReturnOutput()[0], TBMaticTM_instance.ReturnOutput()[2]};
            outputChar.BodySkin.SetUp();
            outputChar.LegsSkin.texture = new Texture[]
            {TBMaticTM_instance.ReturnOutput()[1], TBMaticTM_instance.ReturnOutput()[2]};
            outputChar.LegsSkin.SetUp();
        }
        else
        {
            TBMaticTM_instance.DoTheMagic(character, reloadData, false, 0, resolution);
            // Static output uses slot 0 only, set as the main texture of the output character's
            // renderer.
            outputChar.transform.renderer.material.mainTexture = TBMaticTM_instance.ReturnOutput() [0];
        }

		// Blanks the clear flags again so the camera clears nothing between blends.
		TBMaticTM_instance.m_textureBlenderMaticTM_Camera.clearFlags = CameraClearFlags.Nothing;
		TBMaticTM_instance.m_isRendering = false;
    }

    public virtual void Start()
    {
        Void = Resources.Load("ProjectAssets/Textures/Characters/void") as Texture2D;
        // Captures the camera settings, then zeroes the culling mask and clear flags so the camera
        // draws nothing outside DoTheMagic.
        m_startMask = m_textureBlenderMaticTM_Camera.cullingMask;
        m_startFlags = m_textureBlenderMaticTM_Camera.clearFlags;
        m_textureBlenderMaticTM_Camera.cullingMask = 0;
        m_textureBlenderMaticTM_Camera.clearFlags = CameraClearFlags.Nothing;
    }

    /// <summary>
    /// Resets both skip flags, drops every cached texture and resets the placeholders when a level
    /// loads, then re-enables this object's renderers.
    /// </summary>
    public void OnLevelWasLoaded(int levelIndex)
    {
        m_dealWear = false;
        m_dealHelmet = false;
        ClearAllCharacters();
        HUDController.SetActiveRendererRecursively(transform, true);
    }

    /// <summary>
    /// Always returns true. With reloadData false the placeholders keep their current props and
    /// hair colour and are simply rendered again.
    /// </summary>
    public virtual bool DoTheMagic(Character character, bool reloadData = true, bool isAnimated = false, int index = 0, int resolution = 0512)
    {
        var targetCharacter = m_charPlaceholder;
        // IsThird, and on reload the hair colour, are copied onto the static placeholder even when
        // the animated placeholders are the ones being dressed.
        targetCharacter.IsThird = character.IsThird;

        if (!characterDictionary.ContainsKey(character) )
        {

            characterDictionary.Add(character, new Texture2D[3]);
        }

        // Reuses this character's texture for the slot when one exists; otherwise allocates a
        // square ARGB32 texture without mipmaps at the requested resolution.
        Texture2D loadTexture = characterDictionary[character][index] == null
            ? new Texture2D(resolution, resolution, TextureFormat.ARGB32, false)
            : characterDictionary[character][index];

       
        RenderTexture targetTexture = RenderTexture.GetTemporary(resolution, resolution, 0, RenderTextureFormat.ARGB32);

        
        // ReadPixels reads from the active render texture, so this target has to be active before
        // the copy below.
        RenderTexture.active = targetTexture;
	    
        //Set the targetTexture path
        m_textureBlenderMaticTM_Camera.targetTexture = targetTexture;

		
        // Published before it is filled; the pixels are copied into the same object below, so
        // ReturnOutput shows the finished sheet once this call returns.
        m_textureBlenderMaticTM_RenderPlanes[index] = loadTexture;

        if (reloadData)
	    {
            targetCharacter.currentHairColor = character.currentHairColor;

	        if (isAnimated)
	        {
                AnimatedMagic(character, index);
	        }
	        else
	        {
	            
	            StaticMagic(character);
	        }
	    }
        // The stored culling mask is enabled only around this Render call and zeroed again
        // straight after.
        m_textureBlenderMaticTM_Camera.cullingMask = (int)m_startMask;
            m_textureBlenderMaticTM_Camera.Render();
            // Copies the full square from the active render texture into the Texture2D; Apply
            // uploads the changed pixels.
            loadTexture.ReadPixels(new Rect(0, 0, resolution, resolution), 0, 0, false);
            loadTexture.Apply();
            m_textureBlenderMaticTM_Camera.cullingMask = 0;

        // Stores the texture in the cache, for example as slot 1 of a newly seen character after a
        // legs render.
        characterDictionary[character][index] = loadTexture;
        RenderTexture.ReleaseTemporary(targetTexture);

        return true;
    }


    /// <summary>
    /// Dresses only the static placeholder: every Item under it is first reset to the Void UV with
    /// x and y zeroed and rotation cleared, so parts of an earlier character do not remain, then
    /// each slot that passes CheckItem takes the source character's UV.
    /// </summary>
    public virtual void StaticMagic(Character character)
    {
		var targetCharacter = m_charPlaceholder;
        foreach (var prop in targetCharacter.GetComponentsInChildren<Item>())
        {
            AtlasResources.UVLoad(prop.transform, "Void", AtlasResources.AtlasType.Generic, false);
            prop.transform.localPosition = new Vector3(0f, 0f, prop.transform.localPosition.z);
            prop.transform.localRotation = Quaternion.identity;
        }
        if (targetCharacter.CheckItem(character.CurrentFace))
            character.CurrentFace.GetUV(targetCharacter.CurrentFace, character);
        if (targetCharacter.CheckItem(character.CurrentHair))
            character.CurrentHair.GetUV(targetCharacter.CurrentHair, character);
        if (targetCharacter.CheckItem(character.CurrentFacialhair))
            character.CurrentFacialhair.GetUV(targetCharacter.CurrentFacialhair, character);
        if (targetCharacter.CheckItem(character.CurrentWeapon))
            character.CurrentWeapon.GetUV(targetCharacter.CurrentWeapon, character);
        // Legs armour, body armour, secondary and support are all skipped while m_dealWear is set.
        if (targetCharacter.CheckItem(character.CurrentLegsArmour) && !m_dealWear)
            character.CurrentLegsArmour.GetUV(targetCharacter.CurrentLegsArmour, character, true, false, 0, character.CurrentLegsArmour.Type);
        if (targetCharacter.CheckItem(character.CurrentHelmet) && !m_dealHelmet)
        {
            character.CurrentHelmet.GetUV(targetCharacter.CurrentHelmet, character);
            // With m_useDefaultHair set, hair is applied a second time after the helmet.
            if (character.CurrentHelmet.m_useDefaultHair && targetCharacter.CheckItem(character.CurrentHair))
                character.CurrentHair.GetUV(targetCharacter.CurrentHair, character);
        }
        if (targetCharacter.CheckItem(character.CurrentBodyArmour) && !m_dealWear)
            character.CurrentBodyArmour.GetUV(targetCharacter.CurrentBodyArmour, character, true, false, 0, character.CurrentBodyArmour.Type);
        if (targetCharacter.CheckItem(character.CurrentSecondary) && !m_dealWear)
            character.CurrentSecondary.GetUV(targetCharacter.CurrentSecondary, character);
        if (targetCharacter.CheckItem(character.CurrentSupport) && !m_dealWear)
            character.CurrentSupport.GetUV(targetCharacter.CurrentSupport, character);
        if (targetCharacter.CheckItem(character.CurrentSkin))
            character.CurrentSkin.GetUV(targetCharacter.CurrentSkin, character);
        if (targetCharacter.CheckItem(character.CurrentTatoo))
            character.CurrentTatoo.GetUV(targetCharacter.CurrentTatoo, character);

    }
    /// <summary>
    /// Dresses every animated placeholder for one output slot; the placeholder's position i is
    /// passed to GetUV as the frame and also chooses the quadrant its parts are moved to.
    /// </summary>
    public virtual void AnimatedMagic(Character character, int index = 0)
    {
	    var targetCharacter = m_animCharPlacerholder[0];
        for (var i = 0; i < m_animCharPlacerholder.Length; i++)
        {
            targetCharacter = m_animCharPlacerholder[i];
            targetCharacter.IsThird = character.IsThird;
            targetCharacter.currentHairColor = character.currentHairColor; 
            foreach (var prop in targetCharacter.GetComponentsInChildren<Item>())
            {
                AtlasResources.UVLoad(prop.transform, "Void", AtlasResources.AtlasType.Generic, false);
                prop.transform.localPosition = new Vector3(0f, 0f, prop.transform.localPosition.z);
                prop.transform.localRotation = Quaternion.identity;
            }

            // Quadrant signs per placeholder: 0 gives (-1,-1), 1 gives (1,-1), 2 gives (-1,1), 3
            // gives (1,1). Trace: for i = 1 the weapon lands at (0.9, -0.9, 0.012).
            var posmod = Vector2.one;
            switch (i)
            {
                case 0:
                    posmod = new Vector2(-1f, -1f);
                    break;
                case 1:
                    posmod = new Vector2(1f, -1f);
                    break;
                case 2:
                    posmod = new Vector2(-1f, 1f);
                    break;
                case 3:
                    posmod = new Vector2(1f, 1f);
                    break;
            }

            // index selects the sheet being built: 0 body, 1 legs, 2 shared; any other value
            // leaves only the reset props.
            switch (index)
            {
                // Head parts sit at (0, -0.2) on every placeholder, while weapon, body armour,
                // skin and tattoo move into the quadrant. Each layer has its own z, from 0.001 for
                // skin to 0.012 for the weapon, keeping them at separate depths.
                case 0:
                    if (targetCharacter.CheckItem(character.CurrentFace))
                    {
                        character.CurrentFace.GetUV(targetCharacter.CurrentFace, character);
                        targetCharacter.CurrentFace.transform.localPosition = new Vector3(0f, -0.2f, 0.005f);
                    }
                    if (targetCharacter.CheckItem(character.CurrentHair))
                    {
                        character.CurrentHair.GetUV(targetCharacter.CurrentHair, character);
                        targetCharacter.CurrentHair.transform.localPosition = new Vector3(0f, -0.2f, 0.009f);
                    }
                    if (targetCharacter.CheckItem(character.CurrentFacialhair))
                    {
                        character.CurrentFacialhair.GetUV(targetCharacter.CurrentFacialhair, character);
                        targetCharacter.CurrentFacialhair.transform.localPosition = new Vector3(0f, -0.2f, 0.008f);
                    }
                    if (targetCharacter.CheckItem(character.CurrentWeapon))
                    {
                        character
                            .CurrentWeapon.GetUV(targetCharacter.CurrentWeapon, character,false,false,i);
                        targetCharacter.CurrentWeapon.transform.localPosition = new Vector3(.9f*posmod.x, .9f*posmod.y, 0.012f);
                    }

                    if (targetCharacter.CheckItem(character.CurrentHelmet))
                    {
                        character.CurrentHelmet.GetUV(targetCharacter.CurrentHelmet, character);
                        targetCharacter.CurrentHelmet.transform.localPosition = new Vector3(0f, -0.2f, 0.011f);
                    }
                    if (targetCharacter.CheckItem(character.CurrentBodyArmour))
                    {
                        character.CurrentBodyArmour.GetUV(targetCharacter.CurrentBodyArmour, character, false, false, i);
                        targetCharacter.CurrentBodyArmour.transform.localPosition = new Vector3(.9f*posmod.x, 0.9f*posmod.y, 0.007f);
                    }
					if (targetCharacter.CheckItem(character.CurrentSkin))
					{
					    character.CurrentSkin.GetUV(targetCharacter.CurrentSkin, character, false, false, i);
					    targetCharacter.CurrentSkin.transform.localPosition = new Vector3(.9f * posmod.x, 0.9f * posmod.y, 0.001f);
					}
                    if (targetCharacter.CheckItem(character.CurrentTatoo))
                    {
                        character.CurrentTatoo.GetUV(targetCharacter.CurrentTatoo, character, false, false, i);
                        targetCharacter.CurrentTatoo.transform.localPosition = new Vector3(.9f * posmod.x, 0.9f * posmod.y, 0.004f);
                    }
                    
					break;
                case 1:

                    // Blanks the upper-body parts through their transforms without CheckItem, so
                    // each placeholder needs all of these items present.
                    AtlasResources.UVLoad(targetCharacter.CurrentFace.transform, "Void", AtlasResources.AtlasType.Generic, false);
                    AtlasResources.UVLoad(targetCharacter.CurrentHair.transform, "Void", AtlasResources.AtlasType.Generic, false);
                    AtlasResources.UVLoad(targetCharacter.CurrentFacialhair.transform, "Void", AtlasResources.AtlasType.Generic, false);
                    AtlasResources.UVLoad(targetCharacter.CurrentWeapon.transform, "Void", AtlasResources.AtlasType.Generic, false);
                    AtlasResources.UVLoad(targetCharacter.CurrentHelmet.transform, "Void", AtlasResources.AtlasType.Generic, false);
                    AtlasResources.UVLoad(targetCharacter.CurrentBodyArmour.transform, "Void", AtlasResources.AtlasType.Generic, false);
                    // Legs armour, skin and tattoo pass the Legs type so their lower-body UVs are
                    // taken.
                    if (targetCharacter.CheckItem(character.CurrentLegsArmour))
                    {
                        character.CurrentLegsArmour.GetUV(targetCharacter.CurrentLegsArmour, character, false, false, i,
                            Armour.ArmourType.Legs);
                        targetCharacter.CurrentLegsArmour.transform.localPosition = new Vector3(.9f * posmod.x, .9f * posmod.y, 0.005f);
                    }
					if (targetCharacter.CheckItem(character.CurrentSkin))
					{
                        character.CurrentSkin.GetUV(targetCharacter.CurrentSkin, character, false, false, i, Armour.ArmourType.Legs);
					    targetCharacter.CurrentSkin.transform.localPosition = new Vector3(.9f * posmod.x, .9f * posmod.y, 0.001f);
					}
                    if (targetCharacter.CheckItem(character.CurrentTatoo))
                    {
                        character.CurrentTatoo.GetUV(targetCharacter.CurrentTatoo, character, false, false, i, Armour.ArmourType.Legs);
                        targetCharacter.CurrentTatoo.transform.localPosition = new Vector3(.9f * posmod.x, .9f * posmod.y, 0.004f);
                    }

                    break;
                case 2:
                    // Head parts appear only on placeholder 0, at (.24, .25) times its signs, i.e.
                    // (-0.24, -0.25), turned to m_DeathPoint's local rotation.
                    if (targetCharacter.CheckItem(character.CurrentFace) && i == 0)
                        character.CurrentFace.GetUV(targetCharacter.CurrentFace, character, false, true);
                    if (targetCharacter.CheckItem(character.CurrentHair) && i == 0)
                    {
                        character.CurrentHair.GetUV(targetCharacter.CurrentHair, character);
                        targetCharacter.CurrentHair.transform.localPosition = new Vector3(.24f*posmod.x, 0.25f*posmod.y, 0.009f);
                        targetCharacter.CurrentHair.transform.localRotation = m_DeathPoint.localRotation;
                    }
                    if (targetCharacter.CheckItem(character.CurrentFacialhair) && i == 0)
                    {
                        character.CurrentFacialhair.GetUV(targetCharacter.CurrentFacialhair, character);
                        targetCharacter.CurrentFacialhair.transform.localPosition = new Vector3(.24f*posmod.x, .25f*posmod.y, 0.008f);
                        targetCharacter.CurrentFacialhair.transform.localRotation = m_DeathPoint.localRotation;
                    }
                    // Weapon and body armour appear on placeholders 0 and 1; legs armour appears
                    // on every other placeholder.
                    if (targetCharacter.CheckItem(character.CurrentWeapon) && i != 2 && i != 3)
                        {
                        character.CurrentWeapon.GetUV(targetCharacter.CurrentWeapon, character, false, true);
                        targetCharacter.CurrentWeapon.transform.localPosition = new Vector3(.9f*posmod.x, .9f*posmod.y, 0.012f);
                    }
					if (targetCharacter.CheckItem(character.CurrentHelmet) && i == 0)
					{
					    character.CurrentHelmet.GetUV(targetCharacter.CurrentHelmet, character);
					    targetCharacter.CurrentHelmet.transform.localPosition = new Vector3(.24f * posmod.x, .25f * posmod.y, 0.011f);
                        targetCharacter.CurrentHelmet.transform.localRotation = m_DeathPoint.localRotation;
					}
					if (targetCharacter.CheckItem(character.CurrentBodyArmour) && i != 2 && i != 3)
					{
                        character.CurrentBodyArmour.GetUV(targetCharacter.CurrentBodyArmour, character, false, true, i);
					    targetCharacter.CurrentBodyArmour.transform.localPosition = new Vector3(.9f * posmod.x, .9f * posmod.y, 0.007f); ;
					}
					if (targetCharacter.CheckItem(character.CurrentLegsArmour) && i != 0 && i != 1)
					{
                        character.CurrentLegsArmour.GetUV(targetCharacter.CurrentLegsArmour, character, false, true, i, Armour.ArmourType.Legs);
					    targetCharacter.CurrentLegsArmour.transform.localPosition = new Vector3(.9f * posmod.x, .9f * posmod.y, 0.005f);
					}
                    if (targetCharacter.CheckItem(character.CurrentSkin))
                    {
                        // Skin and tattoo appear on every placeholder, taking Legs UVs for 2 and 3
                        // and Body UVs otherwise.
                        character.CurrentSkin.GetUV(targetCharacter.CurrentSkin, character, false,true, i, i == 2 || i == 3 ? Armour.ArmourType.Legs : Armour.ArmourType.Body);
						targetCharacter.CurrentSkin.transform.localPosition = new Vector3(.9f * posmod.x, .9f * posmod.y, 0.001f);
                    }
                    if (targetCharacter.CheckItem(character.CurrentTatoo))
                    {
                        character.CurrentTatoo.GetUV(targetCharacter.CurrentTatoo, character, false, true, i, i == 2 || i == 3 ? Armour.ArmourType.Legs : Armour.ArmourType.Body);
                        targetCharacter.CurrentTatoo.transform.localPosition = new Vector3(.9f * posmod.x, .9f * posmod.y, 0.004f);
                    }
					break;
            }

        }
    }

    public void ClearAllCharacters()
    {
        // Keys are copied first because ClearCharacter removes entries, and removing from a
        // Dictionary while enumerating it throws.
        List<Character> charList = new List<Character>(characterDictionary.Keys);
        foreach (var character in charList)
        {
            ClearCharacter(character);
        }
        ClearPlaceHolder();
    }

    public void ClearCharacter(Character character)
    {
        // Only tracked characters are cleared: their slots are nulled and the entry removed before
        // Resources.UnloadUnusedAssets is asked to unload assets nothing references.
        if (characterDictionary.ContainsKey(character) && character != null)
        {
            for (int i = 0; i < characterDictionary[character].Length; i++)
            {
                characterDictionary[character][i] = null;
            }
            characterDictionary.Remove(character);
            Resources.UnloadUnusedAssets();
        }
    }

    public void ClearPlaceHolder()
    {
        var targetCharacter = m_charPlaceholder;
        // Starts at -1 so the first pass resets the static placeholder; each pass then moves on to
        // the next animated one. With three animated placeholders this resets four characters.
        for (int i = -1; i < m_animCharPlacerholder.Length; i++)
        {
            foreach (var prop in targetCharacter.GetComponentsInChildren<Item>())
            {
                AtlasResources.UVLoad(prop.transform, "Void", AtlasResources.AtlasType.Generic, false);
                prop.transform.localPosition = new Vector3(0f, 0f, prop.transform.localPosition.z);
                prop.transform.localRotation = Quaternion.identity;
                // Also resets the tint to white, which the dressing methods leave unchanged.
                HUDController.SetColor(prop.transform, Color.white);
            }
            if (i < m_animCharPlacerholder.Length - 1)
                targetCharacter = m_animCharPlacerholder[i + 1];
        }
        
    }

    public bool CompressTexture(int index)
    {
        // The slot must already hold a rendered Texture2D. Compress(false) uses the lower-quality
        // compression, and the method always returns true.
        var texture = m_textureBlenderMaticTM_RenderPlanes[index] as Texture2D;
        texture.Compress(false);
        return true;
    }

    /// <summary>
    /// Returns the array itself, so any reference a caller keeps reflects later renders.
    /// </summary>
    public Texture[] ReturnOutput()
    {
        return m_textureBlenderMaticTM_RenderPlanes;
    }
}
