/*
 * Represents a scene faction with its conquered territories, inventory, logo, colour and turn
 * data. Its static helpers assign a logo and colour from the faction name and find a faction by
 * name.
 */
using UnityEngine;
using System.Collections.Generic;

public class Faction : MonoBehaviour {
	public List<Territory> ConquestTerritories = new List<Territory>();
	// Each entry is {item id, amount, colour hash}.
	public List<int[]> Inventory = new List<int[]>();
	public string Name;
	public Texture2D Logo;
	public Color FactionColor;
	public int TurnIndex;
	public Character Boss;
	public bool Turn;

	/// <summary>
	/// Names containing "Player" keep their current logo. Any name missing from the switch falls to
	/// the default and gets blue.
	/// </summary>
	public static void SetFactionColor(Faction fac){
		if(!fac.Name.Contains("Player")){
			fac.Logo = Resources.Load("ProjectAssets/Textures/GUI/HUD/Oddland/Faction/" + fac.Name) as Texture2D;
		}
		switch(fac.Name){
		case "DesertWalkers":
			fac.FactionColor = Color.yellow;
			break;
		case "NewWestMayhem":
			fac.FactionColor = Color.green;
			break;
		case "MotoRiders":
			fac.FactionColor = Color.cyan;
			break;
		case "BlackWidows":
			fac.FactionColor = Color.magenta;
			break;
		case "AngryPostmen":
			fac.FactionColor = Color.red;
			break;
		default:
			fac.FactionColor = Color.blue;
			break;
		}
	}
	
	/// <summary>
	/// Returns the first scene faction whose Name matches exactly, or null when none does.
	/// </summary>
	public static Faction GetFaction(string name){
		foreach(Faction faction in FindSceneObjectsOfType(typeof(Faction))){
			if(faction.Name == name){
				return faction;
			}
		}
		return null;
	}
}
