/*
 * Runs a throwable secondary item from aim to effect. While the parabolic path preview is shown,
 * DrawSecondary keeps writing the aimed impulse into force. Throw then places the projectile,
 * pushes it and starts StartSetUp, which polls until timeToExplode runs out or an explosion
 * happens, warning nearby NonPlayer enemies along the way. Explode applies damage, a stun or
 * blindness according to CurrentEffect, then hides the projectile so it can be reused. EndSetUp
 * holds launched true for fireRate more seconds.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Secondary : Item 
{
	public enum ThrowingType{Linear, Parabolic}
	public enum EffectType{Damage, Flash, Smoke}
	
	/// <summary>
	/// The default value is Damage, the first member, and it selects the branch Explode runs.
	/// </summary>
	public EffectType CurrentEffect = new EffectType();
	public ThrowingType CurrentType = new ThrowingType();

	public ParabolicMovement parabolicPath;
	/// <summary>
	/// Created by the first Throw and kept afterwards; Explode hides and freezes it instead of
	/// destroying it.
	/// </summary>
	public GameObject _3Dobject; // Object to Throw.
	public Vector3 startposition = new Vector3();
	public Vector3 offsetposition = new Vector3();
	/// <summary>
	/// Impulse applied by Throw; parabolic throws use the last value DrawSecondary wrote, and
	/// linear throws overwrite it.
	/// </summary>
	public Vector3 force = new Vector3();

	public float angle;
	public float startSpeed;
	public int Range;
	public int damage;
	/// <summary>
	/// Seconds, compared against the deltaTime summed in StartSetUp.
	/// </summary>
	public int timeToExplode;
	public int fireRate;
	public float fadingTime;
	public bool launched; //Acceder Cada vez que use el arma o respawn
	/// <summary>
	/// StartSetUp turns this on for linear throws, so the first collision the detector reports sets
	/// off the explosion.
	/// </summary>
	public bool OntouchDestroy=false;
	public bool generatesExplosion = false;

	/// <summary>
	/// Ends the StartSetUp loop and keeps EndSetUp from exploding a second time.
	/// </summary>
	private bool exploded;
	/// <summary>
	/// Attached to the projectile by Throw; StartSetUp and Explode read it, so Throw has to run
	/// first.
	/// </summary>
	private CollisionDetector detector;
	private Quaternion initRotation = new Quaternion();

	public float m_multiplier = 5f;
	/// <summary>
	/// When false, the Damage effect deals no damage but still spawns its explosion visuals.
	/// </summary>
	public bool m_liveAmmo = true;

	void Start () 
	{                                
		// The ParabolicMovement component is added only in the Battle and Online scenes.
		if(Application.loadedLevelName == "Battle" || Application.loadedLevelName == "Online")
		{
			if(!gameObject.GetComponent<ParabolicMovement>())
			{
				gameObject.AddComponent<ParabolicMovement>();
			}

		}
	}

	void Update()
	{
		if(parabolicPath && parabolicPath.showPath)
		{
			// While the preview is visible, the launch point follows the holder plus the offset.
			startposition = transform.position+offsetposition;
		}

		if(launched && CurrentType == ThrowingType.Linear)
		{
			// Linear projectiles spin 15 degrees per frame about their local x axis while
			// launched.
			_3Dobject.transform.Rotate(Vector3.right,15);
		}
	}

	public IEnumerator StartSetUp()
	{
		launched = true;
		exploded = false;

		if(CurrentType == ThrowingType.Linear)
		{
			OntouchDestroy = true;
		}
		else
		{
			// Fixes the final preview and clears showPath, which also ends the loop in
			// DrawSecondary.
			if(parabolicPath !=null)
			{
			   parabolicPath.SimulatePath();
			   parabolicPath.DrawPath(false);
			   parabolicPath.showPath = false;
			}
		}
		
		float time = 0;

		// Time grows by one deltaTime per pass. For example, timeToExplode 3 at 60 fps gives about
		// 180 passes.
		while(time<timeToExplode && exploded == false)
		{
			if(_3Dobject)
			{
				// Check detonate
				if(detector.collision_detected && OntouchDestroy)
				{
					// This sets exploded, so the loop stops after this pass; the enemy warning
					// below still runs once more.
					Explode();
				}

				// Check if any enemy is in the range
				foreach(NonPlayer enemy in FindSceneObjectsOfType(typeof(NonPlayer)))
				{
					float dist = Vector3.Distance(_3Dobject.transform.position,enemy.transform.position);

					if(dist < Range && !enemy.m_evading)
					{
						enemy.StartCoroutine(enemy.MoveToPosition(true));
					}

				}
			}


			time += Time.deltaTime;
			yield return new WaitForSeconds(Time.deltaTime);
		}

		// Reached on timeout or after an explosion; EndSetUp explodes only in the first case.
		StartCoroutine(EndSetUp());
	}

	public IEnumerator EndSetUp()
	{
		if(!exploded)
		{
			Explode();
		}

		yield return new WaitForSeconds(fireRate);

		launched = false;
	}

	public void Throw()
	{
		startposition = transform.position+offsetposition;
		if(_3Dobject == null)
		{
			// Loads the prefab by textureID; it stays kinematic until it is positioned.
			_3Dobject = Instantiate(Resources.Load("ProjectAssets/Prefabs/BattleScene/Props/Secondary/"+textureID),startposition,transform.rotation)as GameObject;
			_3Dobject.rigidbody.isKinematic = true;	
			detector = _3Dobject.AddComponent<CollisionDetector>();
		}

		_3Dobject.transform.position = startposition; 
		_3Dobject.transform.rotation = transform.rotation;
		_3Dobject.renderer.enabled = true;
		_3Dobject.rigidbody.isKinematic = false;
		// StartCoroutine runs StartSetUp up to its first yield right here, before the impulse is
		// applied.
		StartCoroutine(StartSetUp());

		if(CurrentType == ThrowingType.Linear)
		{
			// Linear magnitude is startSpeed*m_multiplier*2; for example, 4*5*2 gives 40 along the
			// camera's forward direction.
			force = Camera.mainCamera.transform.forward*startSpeed*m_multiplier*2f;
		}
		
		_3Dobject.rigidbody.AddForce(force,ForceMode.Impulse);   
	}
	
	public void Explode()
	{
		exploded =true;
		List<Character> CharactersInScene = new List<Character>();

		// Collects only active characters that carry no Obstacle component.
		foreach(Character chara in FindSceneObjectsOfType(typeof(Character)))
		{
			if(!chara.GetComponent<Obstacle>() && chara.Active)
			{
				CharactersInScene.Add(chara);
			}
		}

		switch(CurrentEffect)
		{
			case EffectType.Damage:
				if(m_liveAmmo)
				{
					foreach(Character chara1 in CharactersInScene)
					{
						float distance = (Vector3.Distance(_3Dobject.transform.position,chara1.transform.position));
						// Takes damage percent of the target's max Health and scales it by
						// 1-distance/Range, clamped to 0.5..1, then rounds up and clamps to
						// 1..999. For example, damage 50, Health 200, distance 2 and Range 8 give
						// 0.5*200*0.75=75. Anyone at or beyond Range gets the 0.5 factor.
						int damageToApply = Mathf.Clamp(Mathf.CeilToInt((damage/100f)*chara1.Health*Mathf.Clamp(1f-(distance/Range),0.5f,1f)),1,999);

						if(CurrentType == ThrowingType.Parabolic)
						{
							// DealDamage runs before CurrentHealth is read. StatList[15] goes up
							// when the returned value exceeds the health left after the hit.
							if(distance<Range && chara1.DealDamage(damageToApply,new Vector2(0.5f,0.6f),Weapon.WeaponPenetracion.High) > chara1.CurrentHealth)
							{                                                             
								Settings.StatList[15].Value++;
							}
						}
						else
						{
							// Linear throws hurt only the character whose collider belongs to the
							// parent of the object the projectile touched.
							if(detector.collision != null && detector.collision.transform.parent !=null)
							{
								if(detector.collision.transform.parent.GetComponent<Character>())
								{
									Collider collide_cara = detector.collision.transform.parent.GetComponent<Character>().collider;

									if(collide_cara == chara1.collider)
									{
										chara1.DealDamage(damageToApply,new Vector2(0.5f,0.6f),Weapon.WeaponPenetracion.High);  
									}
								}                              
							}
						}         																				   
					}
				}

				// Spawns the textureID explosion prefab, a flat decal and a random clip from the
				// explosion folder.
				if(generatesExplosion)
				{
					Instantiate(Resources.Load("ProjectAssets/Prefabs/BattleScene/Props/Secondary/"+textureID+"_exp"),_3Dobject.transform.position,_3Dobject.transform.rotation);
					Instantiate(Resources.Load("ProjectAssets/Prefabs/BattleScene/Props/Decal",typeof(GameObject)),_3Dobject.transform.position,Quaternion.AngleAxis(90,Vector3.right));
					Object[] rndClip = Resources.LoadAll("Audio/SFX/Weapons/Secondary/Explosion");
					AudioManager.SetAudioPlay(gameObject,rndClip[Random.Range(0,rndClip.Length)]as AudioClip,1f,false,1f,true);

				}
			break;

			case EffectType.Flash:
				Instantiate(Resources.Load("ProjectAssets/Prefabs/BattleScene/Props/Secondary/"+textureID+"_fls"),_3Dobject.transform.position,_3Dobject.transform.rotation);
				Instantiate(Resources.Load("ProjectAssets/Prefabs/BattleScene/Props/Decal",typeof(GameObject)),_3Dobject.transform.position,Quaternion.AngleAxis(90,Vector3.right));

				foreach(Character chara1 in CharactersInScene)
				{
					float distance = (Vector3.Distance(_3Dobject.transform.position,chara1.transform.position));

					if(distance < Range)
					{
						// Characters closer than Range are stunned for 2 seconds.
						chara1.StartCoroutine(chara1.Incapacitation(2.0f,Character.IncapacitationType.Stunned));
					}
				}
				AudioManager.SetAudioPlay(Camera.mainCamera.gameObject,Resources.Load("Audio/SFX/Weapons/Secondary/Flash/Flash_FX_01")as AudioClip,1f,false);
				break;

			case EffectType.Smoke:		
				StartCoroutine(ControlSmoke());

				foreach(Character chara1 in CharactersInScene)
				{
					float distance = (Vector3.Distance(_3Dobject.transform.position,chara1.transform.position));
				
					if(distance < Range)
					{
						// Characters closer than Range are blinded for 8 seconds.
						chara1.StartCoroutine(chara1.Incapacitation(8f,Character.IncapacitationType.Blind));
					}
				}
				break;
		}

		// Readies the projectile for the next Throw; clearing the flag keeps an old contact from
		// setting off the next flight.
		_3Dobject.renderer.enabled = false;
		_3Dobject.rigidbody.isKinematic = true;
		detector.collision_detected = false;
	}

	IEnumerator ControlSmoke()
	{
		GameObject smokeParticle = Instantiate(Resources.Load("ProjectAssets/Prefabs/BattleScene/Props/Secondary/"+textureID+"_smk",typeof(GameObject)),_3Dobject.transform.position,_3Dobject.transform.rotation)as GameObject;

		yield return new WaitForSeconds(5);
		
		// Emission stops after 5 seconds; the particle object itself stays in place.
		smokeParticle.GetComponent<ParticleEmitter>().emit = false;
	}

	public IEnumerator DrawSecondary()
	{
		if(!launched)
		{	
			parabolicPath.DrawPath(true);
			// Speed starts at startSpeed*m_multiplier and grows by 0.3 per pass until the force
			// reaches twice that. For example, 4 and 5 go from 20 to about 40 in 67 passes.
			float speed = startSpeed*m_multiplier;
			Vector3 throwForce = Vector3.zero;
            while(parabolicPath.showPath)
			{
				if(throwForce.magnitude < (startSpeed*2f*m_multiplier))
				{
					speed+=0.3f;
				}
				// The forward and up directions are perpendicular, so the force's magnitude equals
				// speed, with the angle giving its split.
				throwForce = Camera.mainCamera.transform.forward*(CalculateSpeed(speed,angle).x) + Camera.mainCamera.transform.up*(CalculateSpeed(speed,angle).y);
				force = throwForce;
				yield return new WaitForSeconds(Time.deltaTime);
			}
		}
	}

	public IEnumerator SmokeFading()
	{
		// Clears launched after fadingTime seconds.
		yield return new WaitForSeconds(fadingTime);

		launched = false;
	}

	public void OnDrawGizmos()
	{
		Gizmos.color =Color.blue;

		if(_3Dobject)
		{
			// Shows the effect radius around the projectile in the editor.
			Gizmos.DrawWireSphere(_3Dobject.transform.position,Range);
		}
	}

	public static Vector2 CalculateSpeed(float speed, float angle)
	{
		// Splits speed into a horizontal cos part and a vertical sin part. For example, 10 at 30
		// degrees gives about (8.66, 5).
		angle*=Mathf.Deg2Rad;

		Vector2 result = new Vector2();

		float sin = Mathf.Sin(angle);
		float cos = Mathf.Cos(angle);

		result = new Vector2(cos,sin);
		result *=speed;

		return result;
	}
}
