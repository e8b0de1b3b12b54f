/*
 * Works out which atlas textures and UV regions show an inventory item on a character, and prices
 * items by tier. The instance GetTexture and GetUV fetch the item's stat Hashtable from
 * ItemSelector.GetItemStats using ID and Level, then pass it to static overloads. Those overloads
 * build three strings from the Hashtable's Premium, Type, SubType and TextureID entries: an atlas
 * folder path, a short atlas key and a sprite name. They branch on editor versus animated view,
 * weapon handling, body or legs half, death state and hair colour. GetUV applies a region to a
 * transform through AtlasResources.GetCharacterUV, and GetTexture collects textures through
 * AtlasResources.GetCharacterTexture; GetUV also appends textureIndex in animated view and may
 * swap to a DefaultID entry.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Item : MonoBehaviour
{
    /// <summary>
    /// Within this class it is applied only in the non-premium branch of GetTierValue, where it
    /// scales level / 75; see the worked prices there.
    /// </summary>
    public const float PREMIUM_CURRENCY_MULTIPLIER = 235.0f;

    public string Name;
    public string Description;
    /// <summary>
    /// Level and ID together select this item's stat Hashtable in the instance GetTexture and
    /// GetUV, and the static GetUV also reads Level from its itemObject argument when it swaps to a
    /// DefaultID entry.
    /// </summary>
    public int Level;
    public int ID;
    public int Value;
    /// <summary>
    /// The texture code builds names from the Hashtable's TextureID entry, not from this field.
    /// </summary>
    public string textureID;
    public int Weight;
    public int UnlockableLevel;
    public bool Hidden;
    /// <summary>
    /// The Premium or Base atlas choice in GetUV and GetTexture comes from the Hashtable's Premium
    /// entry, not from this field.
    /// </summary>
    public bool Premium;

    public bool UnlockableByAchievements;

    /// <summary>
    /// Keys must stay unique in this and the following maps, because a duplicate makes
    /// Dictionary.Add throw during static initialization and every later use of Item then fails;
    /// distinct keys may share a value, as Sword11 and Sword12 both give 50.
    /// </summary>
    private static Dictionary<string, int> weaponColliders = new Dictionary<string, int>()
    {
        {"Sword02", 0},
        {"Sword03",0},
        {"Sword04",0},
        {"Sword05", 0},
        {"Sword06",0},
        {"Sword07",0},
        {"Sword08", 0},
        {"Sword09",0},
        {"Sword10", 48},
        {"Sword11", 50},
        {"Sword13", 51},
        {"Spear08", 52},
        {"Sword12", 50},
        {"Sword15", 9},
        {"Spear10", 45},
        {"Spear13", 4},
    };

    /// <summary>
    /// Every entry here maps to 0. Keys appear both with and without the Weapons/ prefix, for
    /// example Gun_Pistol_White and Weapons/Gun_Pistol_White, so a lookup must use the exact key
    /// form.
    /// </summary>
    private static Dictionary<string, int> weaponProjectiles = new Dictionary<string, int>()
    {
        {"Weapons/Weapon_Crossbow", 0},
        {"Weapons/Weapon_Ballista",0},
        {"Bow_Basic",0},
        {"Bow_Long", 0},
        {"Bow_W4_Composite",0},
        {"Bow_Orc",0},
        {"Gun_Pistol_White", 0},
        {"Weapons/Weapon_War Bow", 0},
        {"Weapons/Weapon_Yumi-_Japanese_Longbow", 0},
        {"Weapons/Weapon_Bow W1_Long Bow", 0},
        {"Weapons/Weapon_Bow W2_War Bow", 0},
        {"Weapons/Gun_Pistol_White", 0},
        {"Weapons/Weapon_Bow W2_Extended_War_Bow", 0},
        {"Weapons/Weapon_Orc_Pickaxe", 0},
        {"Weapons/Gun_Riffle_Black", 0},
        {"Weapons/Gun_Magnum_Blue", 0},
        {"Weapons/Gun_Riffle_Short_Black", 0},
        {"Weapons/Gun_Stem_White", 0},
        {"Weapons/Gun_Winchester_Brown", 0},
        {"Weapons/Gun_Revolver_Black_Finish3", 0},
        {"Weapons/Gun_Pistol_Brown_Peace", 0},
        {"Weapons/Gun_Revolver_White", 0},
        {"Weapons/Gun_Gatling_Green_Finish3", 0},
        {"Weapons/Gun_Stev_Purple_Finish3", 0},
    };

    /// <summary>
    /// Values are shared by several names, such as Spear01, Shovel and Wand all giving 9 and
    /// Weapon_Crossbow and Weapon_Ballista both giving 23, so a value cannot be turned back into
    /// one name.
    /// </summary>
    private static Dictionary<string, int> weaponModels = new Dictionary<string, int>()
    {
        {"Sword02",0},
        {"Sword03",1},
        {"Sword04",2},
        {"Sword05",3},
        {"Sword06",4},
        {"Sword07",5},
        {"Sword08",6},
        {"Sword09",7},
        {"Sword10",8},
        {"Spear01",9},
        {"Shovel",9},
        {"Wand", 9},
        {"Sword11",10},
        {"Sword12",11},
        {"Sword13",12},
        {"Sword15",13},
        {"Spear08",14},
        {"Spear06",17},
        {"Spear10",18},
        {"Bow_Basic",19},
        {"Bow_Long",20},
        {"Bow_W4_Composite",21},
        {"Bow_Orc",22},
        {"Weapon_Crossbow", 23},
        {"Weapon_Ballista",23},
        {"Weapons/Weapon_War Bow", 24},
        {"Weapons/Weapon_Yumi-_Japanese_Longbow", 25},
        {"Weapons/Weapon_Bow W1_Long Bow", 26},
        {"Weapons/Weapon_Bow W2_War Bow", 27},

        {"Weapons/Gun_Pistol_White", 28},

        {"Weapons/Weapon_Bow W2_Extended_War_Bow", 29},
        {"Weapons/Weapon_Orc_Pickaxe", 30},
        {"Weapons/Gun_Riffle_Black", 31},
        {"Weapons/Gun_Magnum_Blue", 32},
        {"Weapons/Gun_Riffle_Short_Black", 33},
        {"Weapons/Gun_Stem_White", 34},
        {"Weapons/Gun_Winchester_Brown", 35},
        {"Weapons/Gun_Revolver_Black_Finish3", 36},
        {"Weapons/Gun_Pistol_Brown_Peace", 37},
        {"Weapons/Gun_Revolver_White", 38},
        {"Weapons/Gun_Gatling_Green_Finish3", 39},
        {"Weapons/Gun_Stev_Purple_Finish3", 40},
    };
    
    /// <summary>
    /// Past Body_20 the values do not simply equal the name's number minus one: Body_22 maps to 20
    /// and Body_21 to 21.
    /// </summary>
    private static Dictionary<string, int> armourModels = new Dictionary<string, int>()
    {
        {"Body_1",0},
        {"Body_2",1},
        {"Body_3",2},
        {"Body_4",3},
        {"Body_5",4},
        {"Body_6",5},
        {"Body_7",6},
        {"Body_8",7},
        {"Body_9",8},
        {"Body_10",9},
        {"Body_11",10},
        {"Body_12",11},
        {"Body_13",12},
        {"Body_14",13},
        {"Body_15",14},
        {"Body_16",15},
        {"Body_17",16},
        {"Body_18",17},
        {"Body_19",18},
        {"Body_20",19},
        {"Body_22",20},
        {"Body_21",21},
        {"Body_23",22},
        {"Body_24",23},
        {"Body_25",24},
        {"Body_26",25},
        {"Body_27",26}
    };

    /// <summary>
    /// Looks up this item's stats by ID and Level and returns the static overload's texture array
    /// unchanged.
    /// </summary>
    public Texture2D[] GetTexture(Character chara, bool isEditor = true, Armour.ArmourType fullArmourType = Armour.ArmourType.Body)
    {
        Hashtable item = ItemSelector.GetItemStats(this.ID, this.Level);

        return GetTexture(item, chara, isEditor, fullArmourType);
    }

    /// <summary>
    /// Stats come from this item's ID and Level, but the UV region is applied to itemObject's
    /// transform, and any DefaultID swap in the static overload uses itemObject.Level, so the two
    /// items may differ.
    /// </summary>
    public void GetUV(Item itemObject, Character chara, bool isEditor = true, bool isDead = false, int textureIndex = 0, Armour.ArmourType fullArmourType = Armour.ArmourType.Body)
    {
        Hashtable item = ItemSelector.GetItemStats(this.ID, this.Level);

        GetUV(itemObject, item, chara, isEditor, isDead, textureIndex, fullArmourType);
    }

    /// <summary>
    /// Assigns the atlas region for one item to itemObject's transform. Type and SubType choose how
    /// the folder path, atlas key and sprite name are built. Only the first-person weapon case
    /// skips GetCharacterUV. An unknown Type or SubType matches no branch, so nothing happens.
    /// </summary>
    static public void GetUV(Item itemObject, Hashtable item, Character chara, bool isEditor = true, bool isDead = false, int textureIndex = 0, Armour.ArmourType fullArmourType = Armour.ArmourType.Body)
    {
        Transform stnsTransform = itemObject.transform;
        // When GetHelmetStatus is false and the character's current helmet passes CheckItem and
        // has m_useDefaultHair set, an item whose stats hold a DefaultID is replaced by that
        // entry's stats at itemObject.Level. Every later name is then built from the replacement.
        bool hasHelmet = TBMaticTM.GetHelmetStatus();
        if (!hasHelmet)
        {
            if (chara.CheckItem(chara.CurrentHelmet))
            {
                if (chara.CurrentHelmet.m_useDefaultHair)
                {
                    if (item.ContainsKey("DefaultID"))
                    {
                        item = ItemSelector.GetItemStats((int)item["DefaultID"], itemObject.Level);
                    }
                }
            }
        }

        string addParentString = string.Empty;
        string posString = string.Empty;
        // Premium must be present as a boxed bool: unboxing a missing entry, which the Hashtable
        // returns as null, throws a NullReferenceException before any path is built.
        string prefix = (bool)item["Premium"] ? "Premium" : "Base";

        string isEditorString = isEditor ? "Editor" : "Anim";
        string defaultPath = "ProjectAssets/Textures/Characters/Player/Atlas/" + ((bool)item["Premium"] ? "Premium" : "Base") + "/";
        // Both names start as the bare TextureID and are extended by each branch. Branches that do
        // not rebuild them, such as Head, Secondary and Face, use these plain forms.
        string indexName = (string)item["TextureID"];
        string deathName = (string)item["TextureID"] + "_Death";
        string smallPath = prefix;
        if ((string)item["Type"] == "Armour")
        {
            addParentString = "ProjectAssets/Textures/Characters/Player/" + prefix + "/Armour/" + (string)item["SubType"];
            posString = "ProjectAssets/Textures/Characters/Player/" + prefix + "/Armour/";
            // Head armour always reads from the Editor folder, even in animated view.
            defaultPath += ((string)item["SubType"] == "Head" ? "Editor" : isEditorString) + "/" + (string)item["Type"];

            switch ((string)item["SubType"])
            {
                case "Body":
                    // smallPath must be built before indexName is overwritten on the next line,
                    // because in animated view it appends the still-bare TextureID. Example: Base,
                    // TextureID 05, animated view gives smallPath BaseArmour05 and defaultPath
                    // .../Atlas/Base/Anim/Armour05.
                    smallPath += (string)item["Type"] + (isEditor == true ? string.Empty : indexName);
                    // Example in animated view with a single-hand weapon and textureIndex 2:
                    // Body05_Anim_1M_2, and deathName 05_Death_Anim_2. In editor view both
                    // suffixes drop to Body05_Editor, and CurrentWeapon is not dereferenced.
                    indexName = (string)item["SubType"] + (string)item["TextureID"] + "_" + isEditorString + (isEditor == true ? string.Empty : chara.CurrentWeapon.Handling == Weapon.WeaponHandling.SingleHand ? "_1M" : "_2M") + (isEditor == true ? string.Empty : "_" + textureIndex);
                    deathName = (string)item["TextureID"] + "_Death_" + isEditorString + (isEditor == true ? string.Empty : "_" + textureIndex);
                    defaultPath += isEditor == true ? string.Empty : (string)item["TextureID"];
                    AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, isDead ? deathName : indexName, !isEditor, true);
                    break;
                case "Legs":
                    smallPath += (string)item["Type"] + (isEditor == true ? string.Empty : indexName);
                    // Legs carry no handling suffix, so a Legs name is the same for one- and
                    // two-handed weapons. Example: Legs05_Anim_2.
                    indexName = (string)item["SubType"] + (string)item["TextureID"] + "_" + isEditorString + (isEditor == true ? string.Empty : "_" + textureIndex);
                    deathName = (string)item["TextureID"] + "_Death_" + isEditorString + (isEditor == true ? string.Empty : "_" + textureIndex);
                    defaultPath += isEditor == true ? string.Empty : (string)item["TextureID"];
                    AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, isDead ? deathName : indexName, !isEditor, true);
                    break;
                case "Head":
                    // No separator is added, so the folder becomes
                    // .../Atlas/Base/Editor/ArmourHead and the key BaseArmourHead.
                    defaultPath += (string)item["SubType"];
                    smallPath += (string)item["Type"] + (string)item["SubType"];
                    // Head ignores isDead and always uses the bare TextureID as the sprite name.
                    AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, indexName, !isEditor, true);
                    break;
                case "FullSuit":
                    smallPath += (string)item["Type"] + (isEditor == true ? string.Empty : indexName);
                    deathName = (string)item["TextureID"] + "_Death_" + isEditorString + (isEditor == true ? string.Empty : "_" + textureIndex);
                    // Example with TextureID 05 and textureIndex 1: animated Legs gives
                    // Legs05_Anim_1, animated Body with a single-hand weapon gives
                    // Body05_Anim_1M_1, and editor view gives FullSuit05_Editor.
                    indexName = ((isEditor == true ? (string)item["SubType"] : fullArmourType == Armour.ArmourType.Body ? "Body" : "Legs")) + (string)item["TextureID"] + "_" + isEditorString + (fullArmourType == Armour.ArmourType.Body ? isEditor == true ? string.Empty : chara.CurrentWeapon.Handling == Weapon.WeaponHandling.SingleHand ? "_1M" : "_2M" : string.Empty) + (isEditor == true ? string.Empty : "_" + textureIndex);
                    defaultPath += isEditor == true ? string.Empty : (string)item["TextureID"];
                    AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, isDead ? deathName : indexName, !isEditor, true);
                    break;
            }
        }

        if ((string)item["Type"] == "Weapon")
        {
            // The first-person case needs a Player component with IsThird false. A character
            // without Player takes the atlas branch.
            if (chara.GetComponent<Player>() && chara.GetComponent<Player>().IsThird == false)
            {
                addParentString = "ProjectAssets/Textures/Characters/Player/" + prefix + "/Weapons/" + "First" + "/" + "Anim" + "/" + (string)item["TextureID"] + "_" + "Anim";
                // Replaces the weapon sprite's texture array with a single texture loaded by path.
                // If Resources.Load finds nothing, that single element is null.
                chara.CurrentWeapon.sprite.texture = new Texture2D[1] { Resources.Load(addParentString) as Texture2D };
            }
            else
            {
                // Example for TextureID 05 in animated view with textureIndex 3: sprite 05_Anim_3,
                // death 05_Death_Anim_3, folder .../Atlas/Base/Anim/Weapon, key BaseWeaponAnim.
                indexName = indexName + "_" + isEditorString + (isEditor == true ? string.Empty : "_" + textureIndex);
                defaultPath += isEditorString + "/" + (string)item["Type"];
                smallPath += (string)item["Type"] + ((isEditor == true ? string.Empty : "Anim"));
                deathName = deathName + "_" + isEditorString + (isEditor == true ? string.Empty : "_" + textureIndex);
                AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, isDead ? deathName : indexName, !isEditor, true);
            }
        }

        // Secondary and Support share the Weapon folder and key but keep the bare names from
        // above. That means 05 or 05_Death, with no view or textureIndex suffix.
        if ((string)item["Type"] == "Secondary" || (string)item["Type"] == "Support")
        {
            defaultPath += isEditorString + "/Weapon";
            smallPath += ("Weapon");
            AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, isDead ? deathName : indexName, !isEditor, true);
        }

        if ((string)item["Type"] == "Accessory")
        {
            addParentString = ("ProjectAssets/Textures/Characters/Player/" + prefix + "/Accesory/");
            posString = ("ProjectAssets/Textures/Characters/Player/" + prefix + "/Accesory/");
            switch ((string)item["SubType"])
            {
                case "Skin":
                    // In animated view the folder and key include the TextureID, for example
                    // .../Atlas/Base/Anim/Skin05 and BaseSkin05. fullArmourType then picks the
                    // body or legs sprite unless isDead selects the death sprite.
                    if (isEditor == false)
                    {
                        defaultPath += isEditorString + "/" + (string)item["SubType"] + indexName;
                        smallPath += (string)item["SubType"] + indexName;
                        deathName = (string)item["TextureID"] + "_Death_" + "Anim" + (isEditor == true ? string.Empty : "_" + textureIndex);
                        // CurrentWeapon is dereferenced here in every animated call, so it must be
                        // set even when the legs sprite is the one chosen.
                        string bodyPath = "Body" + indexName + "_" + isEditorString + (chara.CurrentWeapon.Handling == Weapon.WeaponHandling.SingleHand ? "_1M" : "_2M") + (isEditor == true ? string.Empty : "_" + textureIndex);
                        string legPath = "Legs" + indexName + "_" + isEditorString + (isEditor == true ? string.Empty : "_" + textureIndex);
                        AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, isDead ? deathName : fullArmourType == Armour.ArmourType.Body ? bodyPath : legPath, !isEditor, true);
                    }
                    else
                    {
                        // Editor view uses one sprite per accessory, for example 05_Editor in
                        // folder .../Atlas/Base/Editor/Skin. isDead has no effect here.
                        indexName = indexName + "_" + isEditorString;
                        defaultPath += isEditorString + "/" + (string)item["SubType"];
                        smallPath = smallPath + (string)item["SubType"];
                        AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, indexName, !isEditor, true);
                    }
                    break;
                // Builds its names exactly as Skin does, with the Tatoo SubType in the folder and
                // key.
                case "Tatoo":
                    if (isEditor == false)
                    {

                        defaultPath += isEditorString + "/" + (string)item["SubType"] + indexName;
                        smallPath += (string)item["SubType"] + indexName;
                        deathName = (string)item["TextureID"] + "_Death_" + "Anim" + (isEditor == true ? string.Empty : "_" + textureIndex);
                        string bodyPath = "Body" + indexName + "_" + isEditorString + (chara.CurrentWeapon.Handling == Weapon.WeaponHandling.SingleHand ? "_1M" : "_2M") + (isEditor == true ? string.Empty : "_" + textureIndex);
                        string legPath = "Legs" + indexName + "_" + isEditorString + (isEditor == true ? string.Empty : "_" + textureIndex);
                        AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, isDead ? deathName : fullArmourType == Armour.ArmourType.Body ? bodyPath : legPath, !isEditor, true);
                    }
                    else
                    {
                        indexName = indexName + "_" + isEditorString;
                        defaultPath += isEditorString + "/" + (string)item["SubType"];
                        smallPath = smallPath + (string)item["SubType"];
                        AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, indexName, !isEditor, true);
                    }
                    break;
                case "FacialHair":
                    // The hair colour's ToString text is appended, so each colour needs its own
                    // sprite, such as 05_ followed by that text.
                    indexName = indexName + "_" + chara.currentHairColor.ToString();
                    // Hair and facial hair always read from the Editor folder and ignore isDead.
                    defaultPath += "Editor" + "/" + (string)item["SubType"];
                    smallPath = smallPath + (string)item["SubType"];
                    AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, indexName, !isEditor, true);

                    break;
                case "Hair":
                    indexName = indexName + "_" + chara.currentHairColor.ToString();
                    defaultPath += "Editor" + "/" + (string)item["SubType"];
                    smallPath = smallPath + (string)item["SubType"];
                    AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, indexName, !isEditor, true);
                    break;
                case "Face":
                    defaultPath += "Editor" + "/" + (string)item["SubType"];
                    smallPath = smallPath + (string)item["SubType"];
                    // Face's death sprite is the plain TextureID_Death form, with no view or
                    // textureIndex suffix.
                    AtlasResources.GetCharacterUV(stnsTransform, defaultPath, smallPath, isDead ? deathName : indexName, !isEditor, true);
                    break;
            }
        }
    }

    /// <summary>
    /// Returns the textures for one item. Body, Legs, FullSuit, third-person Weapon and Face give
    /// [normal, death], and Head, first-person Weapon, editor Skin or Tatoo, Hair and FacialHair
    /// give one texture. Secondary or Support give three, and animated Skin or Tatoo give [body,
    /// legs, death]. An unknown Type or SubType returns an empty array. Unlike GetUV it does no
    /// DefaultID swap and appends no textureIndex.
    /// </summary>
    static public Texture2D[] GetTexture(Hashtable item, Character chara, bool isEditor = true, Armour.ArmourType fullArmourType = Armour.ArmourType.Body)
    {
        Texture2D[] textures = new Texture2D[0];
        // Loaded on every call and used both as padding and as the replacement for missing
        // textures. If this load itself fails, nulls stay in the result.
        Texture2D voidTexture = Resources.Load("ProjectAssets/Textures/Characters/void") as Texture2D;
        string addParentString = string.Empty;
        string prefix = (bool)item["Premium"] ? "Premium" : "Base";

        string isEditorString = isEditor ? "Editor" : "Anim";
        string defaultPath = "ProjectAssets/Textures/Characters/Player/Atlas/" + prefix + "/";
        string indexName = (string)item["TextureID"];
        string deathName = (string)item["TextureID"] + "_Death";
        string smallPath = prefix;
        if ((string)item["Type"] == "Armour")
        {
            addParentString = "ProjectAssets/Textures/Characters/Player/" + prefix + "/Armour/" + (string)item["SubType"];
            defaultPath += ((string)item["SubType"] == "Head" ? "Editor" : isEditorString) + "/" + (string)item["Type"];

            switch ((string)item["SubType"])
            {
                case "Body":
                    smallPath += (string)item["Type"] + (isEditor == true ? string.Empty : indexName);
                    indexName = (string)item["SubType"] + (string)item["TextureID"] + "_" + isEditorString + (isEditor == true ? string.Empty : chara.CurrentWeapon.Handling == Weapon.WeaponHandling.SingleHand ? "_1M" : "_2M");
                    deathName = (string)item["TextureID"] + "_Death_" + isEditorString;
                    defaultPath += isEditor == true ? string.Empty : (string)item["TextureID"];
                    // Both entries share one folder and key and differ only in sprite name, for
                    // example Body05_Anim_2M and 05_Death_Anim for a two-handed weapon.
                    textures = new Texture2D[2] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, !isEditor), AtlasResources.GetCharacterTexture(defaultPath, smallPath, deathName, !isEditor, !isEditor) };
                    break;
                case "Legs":
                    smallPath += (string)item["Type"] + (isEditor == true ? string.Empty : indexName);
                    indexName = (string)item["SubType"] + (string)item["TextureID"] + "_" + isEditorString;
                    deathName = (string)item["TextureID"] + "_Death_" + isEditorString;
                    defaultPath += isEditor == true ? string.Empty : (string)item["TextureID"];
                    textures = new Texture2D[2] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, !isEditor), AtlasResources.GetCharacterTexture(defaultPath, smallPath, deathName, !isEditor, !isEditor) };
                    break;
                case "Head":
                    defaultPath += (string)item["SubType"];
                    smallPath += (string)item["Type"] + (string)item["SubType"];
                    // Head yields a single texture, so callers get no death entry for helmets.
                    textures = new Texture2D[1] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, false) };
                    break;
                case "FullSuit":
                    smallPath += (string)item["Type"] + (isEditor == true ? string.Empty : indexName);
                    deathName = (string)item["TextureID"] + "_Death_" + isEditorString;
                    // FullSuit adds the handling suffix only for the Body half. As in GetUV, game
                    // view uses Body or Legs as the name prefix, picked by fullArmourType.
                    indexName = ((isEditor == true ? (string)item["SubType"] : fullArmourType == Armour.ArmourType.Body ? "Body" : "Legs")) + (string)item["TextureID"] + "_" + isEditorString + (fullArmourType == Armour.ArmourType.Body ? isEditor == true ? string.Empty : chara.CurrentWeapon.Handling == Weapon.WeaponHandling.SingleHand ? "_1M" : "_2M" : string.Empty);
                    defaultPath += isEditor == true ? string.Empty : (string)item["TextureID"];
                    textures = new Texture2D[2] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, !isEditor), AtlasResources.GetCharacterTexture(defaultPath, smallPath, deathName, !isEditor, !isEditor) };
                    break;
            }
        }

        if ((string)item["Type"] == "Weapon")
        {
            if (chara.GetComponent<Player>() && chara.GetComponent<Player>().IsThird == false)
            {
                addParentString = "ProjectAssets/Textures/Characters/Player/" + prefix + "/Weapons/First/Anim/" + (string)item["TextureID"] + "_Anim";
                // One texture straight from Resources, outside the atlas. A failed load becomes
                // voidTexture in the final loop.
                textures = new Texture2D[1] { Resources.Load(addParentString) as Texture2D };
            }
            else
            {
                indexName = indexName + "_" + isEditorString;
                defaultPath += isEditorString + "/" + (string)item["Type"];
                smallPath += (string)item["Type"] + (isEditor == true ? string.Empty : "Anim");
                deathName = deathName + "_" + isEditorString;
                textures = new Texture2D[2] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, !isEditor), AtlasResources.GetCharacterTexture(defaultPath, smallPath, deathName, !isEditor, !isEditor) };
            }
        }

        if ((string)item["Type"] == "Secondary" || (string)item["Type"] == "Support")
        {
            defaultPath += isEditorString + "/Weapon";
            smallPath += "Weapon";
            // Padded to three entries with voidTexture so the array has the same length as the
            // animated Skin and Tatoo case.
            textures = new Texture2D[3] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, false), voidTexture, voidTexture };
        }

        if ((string)item["Type"] == "Accessory")
        {
            addParentString = "ProjectAssets/Textures/Characters/Player/" + prefix + "/Accesory/";
            switch ((string)item["SubType"])
            {
                case "Skin":
                    if (isEditor == false)
                    {
                        defaultPath += isEditorString + "/" + (string)item["SubType"] + indexName;
                        smallPath += (string)item["SubType"] + indexName;
                        deathName = (string)item["TextureID"] + "_Death_Anim";
                        string bodyPath = "Body" + indexName + "_" + isEditorString + (chara.CurrentWeapon.Handling == Weapon.WeaponHandling.SingleHand ? "_1M" : "_2M");
                        string legPath = "Legs" + indexName + "_" + isEditorString;
                        // Order is body, legs, death regardless of fullArmourType, which this
                        // branch does not read.
                        textures = new Texture2D[3] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, bodyPath, !isEditor, true), AtlasResources.GetCharacterTexture(defaultPath, smallPath, legPath, !isEditor, true), AtlasResources.GetCharacterTexture(defaultPath, smallPath, deathName, !isEditor, true) };
                    }
                    else
                    {
                        indexName = indexName + "_" + isEditorString;
                        defaultPath += isEditorString + "/" + (string)item["SubType"];
                        smallPath = smallPath + (string)item["SubType"];
                        textures = new Texture2D[1] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, false) };
                    }
                    break;
                case "Tatoo":
                    if (isEditor == false)
                    {
                        defaultPath += isEditorString + "/" + (string)item["SubType"] + indexName;
                        smallPath += (string)item["SubType"] + indexName;
                        deathName = (string)item["TextureID"] + "_Death_Anim";
                        string bodyPath = "Body" + indexName + "_" + isEditorString + (chara.CurrentWeapon.Handling == Weapon.WeaponHandling.SingleHand ? "_1M" : "_2M");
                        string legPath = "Legs" + indexName + "_" + isEditorString;
                        textures = new Texture2D[3] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, bodyPath, !isEditor, true), AtlasResources.GetCharacterTexture(defaultPath, smallPath, legPath, !isEditor, true), AtlasResources.GetCharacterTexture(defaultPath, smallPath, deathName, !isEditor, true) };
                    }
                    else
                    {
                        indexName = indexName + "_" + isEditorString;
                        defaultPath += isEditorString + "/" + (string)item["SubType"];
                        smallPath = smallPath + (string)item["SubType"];
                        textures = new Texture2D[1] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, false) };
                    }
                    break;
                case "FacialHair":
                    indexName = indexName + "_" + chara.currentHairColor.ToString();
                    defaultPath += "Editor" + "/" + (string)item["SubType"];
                    smallPath = smallPath + (string)item["SubType"];
                    textures = new Texture2D[1] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, false) };
                    break;
                case "Hair":
                    indexName = indexName + "_" + chara.currentHairColor.ToString();
                    defaultPath += "Editor" + "/" + (string)item["SubType"];
                    smallPath = smallPath + (string)item["SubType"];
                    textures = new Texture2D[1] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, false) };
                    break;
                case "Face":
                    defaultPath += "Editor" + "/" + (string)item["SubType"];
                    smallPath = smallPath + (string)item["SubType"];
                    // Face returns the bare TextureID and TextureID_Death sprites from the Editor
                    // folder.
                    textures = new Texture2D[2] { AtlasResources.GetCharacterTexture(defaultPath, smallPath, indexName, !isEditor, false), AtlasResources.GetCharacterTexture(defaultPath, smallPath, deathName, !isEditor, false) };
                    break;
            }
        }

        // Every null entry, such as a texture the atlas could not supply, is swapped for
        // voidTexture, so callers can index the array without null checks.
        for (int i = 0; i < textures.Length; i++)
        {
            if (textures[i] == null)
                textures[i] = voidTexture;
        }

        return textures;
    }

    /// <summary>
    /// Prices an item from its tier and level. A premium price falls as level rises, while a
    /// non-premium price rises in proportion to level.
    /// </summary>
    static public int GetTierValue(int Tier, int level, bool premium = false)
    {
        // Premium example, tier 2 at level 30: (100 - 30) / 100 = 0.7, times 125 is 87.5, rounded
        // up to 88. Non-premium example, tier 2 at level 75: 75 / 75 × 235 = 235, times 125 is
        // 29375. A premium level above 100 makes the multiplier negative.
        float multiplier = premium ? (100.0f - level) / 100.0f : level / 75.0f * PREMIUM_CURRENCY_MULTIPLIER;
        float baseValue = 0.0f;
        switch (Tier)
        {
            case 0:
                baseValue = 25.0f;
                break;
            case 1:
                baseValue = 85.0f;
                break;
            case 2:
                baseValue = 125.0f;
                break;
            case 3:
                baseValue = 250.0f;
                break;
            case 4:
                baseValue = 400.0f;
                break;
            case 5:
                baseValue = 800.0f;
                break;
            // Any tier outside 0 to 5 prices at 0, whatever the level.
            default:
                return 0;
        }
        // Rounding is upward, so a small positive product such as 0.2 still costs 1.
        return Mathf.CeilToInt(multiplier * baseValue);
    }
}
