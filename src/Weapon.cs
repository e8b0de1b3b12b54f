/*
 * Models a firearm whose ammo and damage come from its class and stats. SetUpWeapon fills AmmoMax,
 * Ammo and Damage. Shoot is a coroutine gated by Ready and Shooting: it sets nextFire and clears
 * Ready, and FixedUpdate re-arms Ready once firing stops and nextFire has passed. Each trace goes
 * through ShootAccuracy for spread and RayTraceShoot, which spends one round and applies damage. A
 * player's shots and hits are counted in the stat lists.
 */
using UnityEngine;
using System.Collections;

public class Weapon : Item 
{
		/// <summary>
		/// While a player is aiming, the delay between shots is multiplied by this value.
		/// </summary>
		const float FIRE_RATE_BULLET_TIME = 2.0f;
		public enum WeaponClass{Gun, Sub, Shotgun, Rifle, Sniper}
		public enum WeaponType{Auto, Semi, Once}
		/// <summary>
		/// These explicit values are passed to DealDamage on obstacles and characters.
		/// </summary>
		public enum WeaponPenetracion{High = 3, Medium = 2, Low = 1}
		public enum WeaponHandling{TwoHands, SingleHand}
	
	public bool Ready=true;
	public int ReloadSpeed;
	public int Accuracy;
	public int Power;
	public int AmmoCapacity;
	public int FireRate;
	public int Range;
	public int CriticPercent;
	public WeaponPenetracion Penetration = new WeaponPenetracion();
	public WeaponType Type = new WeaponType();
	public WeaponClass Class = new WeaponClass();
	public WeaponHandling Handling = new WeaponHandling();

	public Sprite sprite;
	public float nextFire;
	public bool Shooting = false;
	public bool m_liveAmmo = true;
	public int Damage;
	public int AmmoMax;
	public int Ammo;
	
	AudioClip	ShootSound,
				ReloadSound,
				EmptySound;	

	/// <summary>
	/// Clamped to 0..1 and added to the damage of the next trace only. Every RayTraceShoot call
	/// resets it to 0, even when there is no ammo.
	/// </summary>
	private float m_damagePlusPercent;
	private Trail m_trail;

	void Start()
	{
		if(Application.loadedLevelName == "Battle" || Application.loadedLevelName == "Online")
		{
			sprite = gameObject.GetComponent<Sprite>();                            
			SetSound();
			WeaponAmmo();

			GameObject new_trail = Instantiate(Resources.Load("ProjectAssets/Prefabs/Trails/Trail")) as GameObject;
			m_trail = new_trail.GetComponent<Trail>(); 
      
		}

	}

	void FixedUpdate()
	{
		if(!Shooting && Time.time>nextFire)
		{
			// Re-arms the weapon once firing has stopped and the cooldown time has passed.
			Ready = true;
		}
	}

	public void SetMaxAmmo(int max)
	{
		AmmoMax = max;
		Ammo = max;
	}

	public int GetCurrentAmmo()
	{
		return Ammo;
	}

	public int GetMaxAmmo()
	{
		return AmmoMax;
	}

	public int GetDamage()
	{
		return Damage;
	}

	public void SetDamagePlus(float percent)
	{
		m_damagePlusPercent = Mathf.Clamp01(percent);
	}
	
	public IEnumerator Shoot(Character chara, Character target, Ray ray)
	{
		bool impact = false;
		// Live ammo needs Ready and not Shooting; the other branch fires without the gate or
		// spread.
		if(m_liveAmmo)
		{
			if(!Shooting && Ready)
			{
				ray = ShootAccuracy(chara,target,ray);
				
				// Recoil falls from 3 at Accuracy 0 to 0 at 100. The delay falls from 1 s to 0.05
				// s as FireRate rises; for example, FireRate 50 gives 0.525 s.
				float recoil_factor = Mathf.Lerp(3,0,((float)Accuracy/(float)100));
				float firerate_factor = Mathf.Lerp(1f,0.05f,((float)FireRate/(float)100));
				Player player = null;
				if(chara.GetComponent<Player>())
				{
					player = chara.GetComponent<Player>();
				}
				if(player !=null)
				{
					// For players the delay is scaled by timeScale and doubled while aiming. For
					// example, 0.525 at timeScale 0.5 while aiming stays 0.525.
					nextFire = Time.time + (firerate_factor*Time.timeScale) * (chara.aiming? FIRE_RATE_BULLET_TIME : 1.0f);
				}
				else
				{
					nextFire = Time.time+firerate_factor;
				}			
				int shoots = 0;
				int accuracyShoots = 0;
				Shooting = true;
				Ready = false;				
				// Auto fires one trace and frees Shooting at once. Semi fires three traces 0.1 s
				// apart, and the remaining type fires one. Both of those then wait 0.2 s and, for
				// a player, until the player stops shooting.
				if(Type == WeaponType.Auto)
				{					
					impact = RayTraceShoot(chara,target,ray);
					accuracyShoots += impact? 1 : 0;
					shoots ++;
					Shooting = false;
					if(player !=null)
					{
						player.m_playercontroller.currentRecoil = new Vector2(0,recoil_factor);
						player.m_playercontroller.ControllerUpdate();
						AudioManager.SetAudioPlay(gameObject,EmptySound,1f,false,0.5f,true,true);
					}
				} // Si es automatica, la ejecución de la corroutina termina al terminar la accion de disparar.
				else
				{
					if(Type==WeaponType.Semi)
					{
						while(shoots!=3)
						{  		
							impact = RayTraceShoot(chara,target,ray);
							if(player !=null)
							{
								player.m_playercontroller.currentRecoil = new Vector2(0,recoil_factor);
								player.m_playercontroller.ControllerUpdate();
								AudioManager.SetAudioPlay(gameObject,EmptySound,1f,false,0.5f,true,true);
							}
							yield return new WaitForSeconds(0.1f);
							accuracyShoots += impact? 1 : 0;
							shoots ++;
						}
					}
					else
					{
						impact = RayTraceShoot(chara,target,ray);
						accuracyShoots += impact? 1 : 0;
						shoots ++;
						if(player !=null)
						{
							player.m_playercontroller.currentRecoil = new Vector2(0,recoil_factor);
							player.m_playercontroller.ControllerUpdate();
							AudioManager.SetAudioPlay(gameObject,EmptySound,1f,false,0.5f,true,true);
						}
					}
					yield return new WaitForSeconds(0.2f);
					if(player !=null)
					{
						while(player.shooting)
						{
							yield return null;
						}
						Shooting = false;
					}
					else
					{
						Shooting = false;
					}               					
				}

				// Counts only a player's shots, in the online list if a duel manager exists,
				// otherwise outside the tutorial. Hits are added only when the last trace hit.
				if(Settings.StatList.Count>0 && player !=null)
				{
					if(OnlineManager.GetOnlineDuelManager())
					{              
						Settings.StatOnlineList[5].Value += shoots;

						if(impact)
						{
							Settings.StatOnlineList[6].Value += accuracyShoots;
						}
					}
					else if(DuelManager.s_eventMode!=HCMap.EventMode.Tutorial)
					{
						Settings.StatList[3].Value += shoots;
						if(impact)
						{
							Settings.StatList[24].Value += accuracyShoots;
						}        
					}							
				} 
			}
		}
		else
		{
			Player player = null;
			if(chara.GetComponent<Player>())
			{
				player = chara.GetComponent<Player>();
			}
			int shoots = 0;
			Shooting = true;			
			// Ready is cleared here but nextFire keeps its old value, so FixedUpdate can re-arm as
			// soon as Shooting is false.
			Ready = false;
			if(Type == WeaponType.Auto)
			{					
				impact = RayTraceShoot(chara,target,ray);					
				Shooting = false;
			} // Si es automatica, la ejecución de la corroutina termina al terminar la accion de disparar.
			else
			{
				if(Type==WeaponType.Semi)
				{
					while(shoots!=3)
					{  		
						impact = RayTraceShoot(chara,target,ray);						
						yield return new WaitForSeconds(0.1f);						
						shoots ++;
					}
				}
				else
				{
					impact = RayTraceShoot(chara,target,ray);
				}
				yield return new WaitForSeconds(0.2f);
				if(player !=null)
				{
					while(player.shooting)
					{
						yield return null;
					}
					Shooting = false;
				}
				else
				{
					Shooting = false;
				}               					
			}
		}		
	}
	
	public void Reload()
	{
		if(ReloadSound)
		{
			AudioManager.SetAudioPlay(gameObject,ReloadSound,1f,false);	
		}
		Ammo = AmmoMax;
	}
	
	public void SetUpWeapon(float ownerlevel_plus=1)
	{
		SetSound();
		// Ammo comes first, then damage; ownerlevel_plus multiplies the final damage.
		this.AmmoMax = WeaponAmmo();
		this.Ammo = AmmoMax;
		this.Damage = WeaponDamage(ownerlevel_plus);
	}	
	
	private int WeaponDamage(float ownerlevel_plus=1)
	{ 
		float highRange = GetMaxDamage();
		// The level bonus falls from 10 at Level 0 to 0 at Level 50 and stays 0 above that. For
		// example, a Rifle (cap 175) with Power 60 and Level 10 gets 105+8=113.
		int levelDamage = Mathf.FloorToInt(Mathf.Lerp(10.0f,0.0f,Level/50.0f)); 
		int damage = Mathf.FloorToInt(Mathf.Lerp(1f,highRange,((float)Power/(float)100))); 					

		return Mathf.CeilToInt(Mathf.Clamp(damage+levelDamage,1.0f,highRange)*ownerlevel_plus);
	}

	int GetMaxDamage()
	{
		// The class scales a base of 350: Gun 210, Rifle 175, Shotgun 280, Sniper 350, Sub 140.
		float highRange = 350.0f;
		switch(Class)
		{
			case WeaponClass.Gun: highRange *= 0.6f; break;
			case WeaponClass.Rifle: highRange *=0.5f;break;
			case WeaponClass.Shotgun: highRange *= 0.8f;break;
			case WeaponClass.Sniper: highRange *= 1.0f;break;
			case WeaponClass.Sub: highRange *= 0.4f;break;
		}
		return Mathf.CeilToInt( highRange );
	}
	
	private void SetSound()
	{
		// Shoot and reload clips come from the Premium or Base folder by textureID; the shell clip
		// is shared.
		ShootSound = Resources.Load("Audio/SFX/Weapons/"+(Premium?"Premium":"Base")+"/"+textureID+"_Shoot") as AudioClip;
		ReloadSound = Resources.Load("Audio/SFX/Weapons/"+(Premium?"Premium":"Base")+"/"+textureID+"_Reload") as AudioClip;
		EmptySound = Resources.Load("Audio/SFX/Weapons/Common/Shell") as AudioClip;
	}
	
	private int WeaponAmmo()
	{			
		int result = 0;
		int highRange = 0;
		switch(Class)
		{
			case WeaponClass.Gun:
				highRange =18;
				// AmmoCapacity percent of the class cap, clamped to the class floor. For example,
				// Gun 50 gives 9, and Rifle 10 gives 4.5, clamped to 8.
				result = Mathf.CeilToInt(Mathf.Clamp((AmmoCapacity/100f)*highRange,6,18));//Ecuacion empeorada
				break;
			
			case WeaponClass.Rifle:
				highRange = 45;
				result = Mathf.CeilToInt(Mathf.Clamp((AmmoCapacity/100f)*highRange,8,45));//Ecuacion empeorada
				break;
			
			case WeaponClass.Shotgun:
				highRange = 12;
				result = Mathf.CeilToInt(Mathf.Clamp((AmmoCapacity/100f)*highRange,2,12));
				break;
			
			case WeaponClass.Sniper:
				highRange = 10;
				result = Mathf.CeilToInt(Mathf.Clamp((AmmoCapacity/100f)*highRange,1,10));
				break;

			case WeaponClass.Sub:
				highRange = 50;
				result = Mathf.CeilToInt(Mathf.Clamp((AmmoCapacity/100f)*highRange,10,50));
				break;	
		}			
		return result;	
	}
	
	private Ray ShootAccuracy(Character chara,Character target, Ray ray)
	{
		if(target)
		{
			float max_rect = 3;
			// The spread radius is 1 minus the mean of weapon Accuracy and shooter Precision; for
			// example, 60 and 80 give 0.3. It grows with target distance and is 0 at Range 100.
			float radio = 1-(((float)chara.CurrentWeapon.Accuracy/100)+((float)chara.Precision/100))/2;

			float dist = (1f-((float)Range/100f))*(Vector3.Distance(chara.transform.position,target.transform.position)/100);

			// The z offset equals ray.direction.z, so the sum's z part doubles before Ray
			// normalizes the direction.
			Vector3 dir =new Vector3(UnityEngine.Random.Range(-radio,radio)*max_rect*dist,UnityEngine.Random.Range(-radio,radio)*max_rect*dist,ray.direction.z);				
			if (chara.GetComponent<Player>() || chara.GetComponent<NonPlayer>().m_imABoss) 
			{
				// Random.Range over ints gives 1..99 here, so players and bosses get spread only
				// on 5 of the 99 values.
				if(UnityEngine.Random.Range(1,100)>5)
				{
					return ray;
				}
			}
			return new Ray(ray.origin,ray.direction+dir);	
		}
		return ray;
	}
	
	private bool RayTraceShoot(Character shooter,Character target, Ray ray)
	{
		bool result = false;
		// With no ammo, nothing fires and the result is false.
		if(Ammo > 0)
		{
			Ammo--;
			if(m_trail != null)
			{
				m_trail.SetUp(ray.origin, Quaternion.LookRotation(ray.direction));
			}
			if(m_liveAmmo)
			{
				if (Physics.RaycastAll(ray).Length > 0)
				{	
					RaycastHit[] decals = Physics.RaycastAll(ray);			
					// RaycastAll does not order its hits, so they are sorted by distance.
					System.Array.Sort(decals, (a, b) => a.distance.CompareTo(b.distance));
					// Hits are walked nearest first; the first obstacle absorbs the shot and
					// stops the loop, while characters do not stop it.
					foreach(RaycastHit decal in decals)
					{ 	
						if (decal.collider.GetComponent<Obstacle>()) 
						{
							Obstacle new_obs = decal.collider.GetComponent<Obstacle>();
							new_obs.DealDamage(Damage,decal.textureCoord,Penetration);
							break;
						} 
						else if(decal.collider.GetComponent<Character>())
						{
							// Counts as an impact even when the character is already dead.
							result = true;
							Character chara = decal.collider.GetComponent<Character>();
							if(!chara.IsDie)
							{ 							
								// Random.Range(0,100) gives 0..99, so a crit happens when the roll
								// is below CriticPercent and adds 1.2 to 1.5 times Damage. The
								// base part varies by ±10%.
								int critDamagePlus = Mathf.CeilToInt((UnityEngine.Random.Range(0,100)<CriticPercent? UnityEngine.Random.Range(1.5f,1.2f)*Damage:0.0f));
								int damage_percent_plus = Mathf.CeilToInt(m_damagePlusPercent*Damage);
								//Apply ramdom damager
								int applyDamage = chara.DealDamage((int)(Damage*UnityEngine.Random.Range(0.9f,1.1f)) + critDamagePlus + damage_percent_plus ,decal.textureCoord, Penetration);
								
								if (shooter.GetComponent<Player>())
								{
									// Bullet time is the applied damage over the class maximum,
									// plus 1. For example, 105 on a Rifle gives 1.6.
									shooter.GetComponent<Player>().m_playercontroller.SetBulletTime((float)applyDamage/(float)GetMaxDamage() + 1.0f);
								}
							}
							
						}
						if(decal.collider.GetComponent<Bottle>())
						{
							result = true;
							Bottle new_bottle = decal.collider.GetComponent<Bottle>();
							new_bottle.isHit = true;
						}
					}                     
				}
			}
			
			if(ShootSound)
			{
				AudioManager.SetAudioPlay(gameObject,ShootSound,1f,false,1,true);	
			}
		}
		
		m_damagePlusPercent = 0;
		return result;
	}	
}
