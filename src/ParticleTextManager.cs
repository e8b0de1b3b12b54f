using System.Xml.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleTextManager : MonoBehaviour {

	int Nums = 50;
	
	List<ParticleText> Particles = new List<ParticleText>();
	
	// Use this for initialization
	void Start () {
		// The pool is built once; when all 50 are busy, further requests are dropped.
		for(int i = 0; i < Nums;i++)
		{
			ParticleText P = new GameObject("particletext").AddComponent<ParticleText>();
			Particles.Add(P);
		}	
	}
	
	public static void SetText(Transform parent, string text, float time, bool damage, Texture2D texture = null, bool OnFinishDestroy = false, Character.IncapacitationType incapacitationType = Character.IncapacitationType.None)
	{
		// Uses the first manager found in the scene, so one must exist.
		ParticleTextManager PTM = FindSceneObjectsOfType(typeof(ParticleTextManager))[0] as ParticleTextManager;
		ParticleText PT = PTM.GetIdleParticle();
		if(PT != null)
		{
			PT.SetUp("Action",damage);
			PT.transform.position = parent.transform.position +new Vector3(0,6,-5);
			if(texture!=null)
			{
				// Blind and Stunned share the same spot above the target; other types sit offset
				// to one side.
				switch (incapacitationType) {
                case Character.IncapacitationType.Blind:
                    PT.transform.position = parent.transform.position + new Vector3(0, 10);
                    break;
                case Character.IncapacitationType.Disarmed:
                    PT.transform.position = parent.transform.position + new Vector3(-5, 9.5f);
                    break;
                case Character.IncapacitationType.Stunned:
                    PT.transform.position = parent.transform.position + new Vector3(0, 10);
                    break;
                default:
                    PT.transform.position = parent.transform.position + new Vector3(4.5f, 8.5f);
                    break;
                }
				PT.StartCoroutine(PT.Icon(texture, parent, OnFinishDestroy, 30, time));
			}else{
				PT.transform.position = parent.transform.position + new Vector3(0,6,-5);
				// Damage numbers use Fall, other text uses the slower Floating.
				if(damage)PT.StartCoroutine(PT.Fall(text,.5f, 1, time));
				else PT.StartCoroutine(PT.Floating(text,.5f, .2f, time));
			}
		}
	}

	/// <summary>
	/// Returns the first idle object in list order, or null when none is free.
	/// </summary>
	private ParticleText GetIdleParticle()
	{
		ParticleText P = null;
		for(int i = 0; i < Particles.Count;i++)
		{
			if(Particles[i].Idle)
			{
				P = Particles[i];
				break;
			}
		}
		return P;
	}
	
	
}
