/*
 * Boosts one character stat by Points percent of that stat, with the kind of boost chosen by
 * CurrentType.
 */
using UnityEngine;

public class Support : Item 
{
	public enum Type{Speed, Health, Accuracy}

	public enum Class{Small, Big}
	
	public Type CurrentType = new Type();
	public Class CurrentClass = new Class();
	public int Points;
	public int Time;
	
	public void UseSupport(Character chara)
	{
		switch(CurrentType)
		{
			case Type.Speed:
				chara.Speed = Mathf.Clamp((int)(chara.Speed*(Points/100f))+chara.Speed,Points,100);
				break;
	
			case Type.Health:
				// For example, Health 200, Points 25 and CurrentHealth 100 give 50+100=150,
				// clamped between Points and Health.
				chara.CurrentHealth = Mathf.Clamp((int)(chara.Health*(Points/100f))+chara.CurrentHealth,Points,chara.Health);
				break;
	
			case Type.Accuracy:
				chara.Precision = Mathf.Clamp((int)(chara.Precision*((float)Points/(float)100))+chara.Precision,Points,100);
				break;
		}
	}
}
