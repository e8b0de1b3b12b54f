/*
 * Holds an item's appearance category and default ID, and looks up its Sprite component on start.
 */
using UnityEngine;

public class Accessory : Item {
    public Sprite sprite;
    public Type CurrentType;
	public int m_defaultID;
	void Start() {
        sprite = gameObject.GetComponent<Sprite>();
    }
    public enum Type{Skin, Tatoo, FacialHair, Hair, Face}
}
