/*
 * Represents a map territory with an owner faction and character, neighbour links and a type. It
 * colours its HUD element from the owner faction, either at once or with a two-step fade, and can
 * be looked up by name.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Territory : MonoBehaviour {
	public Faction OwnerFaction;
	public Character Owner;
	public Type CurrentType;
	public List<Territory> NearTerritories;
	public string Name;

	/// <summary>
	/// GetTerritory compares against this copied GameObject name.
	/// </summary>
	void Start() {
		Name = name;
	}

	public IEnumerator SetColor(float speed = 1, float alpha = 1, bool isFirst = false){
		Color currentColor = Color.white;
		if(OwnerFaction!=null){
			currentColor = OwnerFaction.FactionColor;
		}
		HUDController.SetColor(transform,currentColor);
		
		yield return new WaitForSeconds(Time.deltaTime);
	}

	/// <summary>
	/// Fades from the current colour to white, then to the faction colour, or to grey at the given
	/// alpha when unowned. Each phase takes about 1/speed seconds, so speed 2 gives roughly half a
	/// second per phase.
	/// </summary>
	public IEnumerator SetConquestColor(float speed = 1, float alpha = 1){
		Color targetColor = new Color(.5f,.5f,.5f,alpha);
		Color currentColor = HUDController.GetColor(transform);
		float t = 0;
		
		if(OwnerFaction!=null){
			targetColor = OwnerFaction.FactionColor;
		}
		
		while(t < 1){
			HUDController.SetColor(transform,Color.Lerp(currentColor,Color.white,t));
			t+= (Time.deltaTime * speed);
			yield return new WaitForSeconds(Time.deltaTime);
		}
		t = 0;
		while(t < 1){
			HUDController.SetColor(transform,Color.Lerp(Color.white,targetColor,t));
			t+= (Time.deltaTime * speed);
			yield return new WaitForSeconds(Time.deltaTime);
		}
	}

	public static Territory GetTerritory(string name){
		foreach (Territory territory in FindObjectsOfType(typeof(Territory))){
			if (territory.Name == name){
				return territory;
			}
		}
		return null;
	}
	
	public enum Type{
		City,
		Desert,
		Village,
		Swamp,
		Forest,
		Industrial
	}
}
