/*
 * A destructible cover object whose health scales with level. Hits subtract raw damage unless the
 * object is immortal; once destroyed, it swaps to its wrecked model, emits particles and clears
 * the player's hidden flag.
 */
using UnityEngine;

public class Obstacle : Character {

    public Player player = null;
    public Transform m_destroyedObject = null;
    public ParticleEmitter m_particles = null;
    public bool Inmortal = false;

    public string destroyedPath = string.Empty;

    public override void Start()
    {
        base.Start();
        player = Player.GetPlayer(false);
    }

    public void ObstacleSetUp( string path, int level = 0, bool isInmortal = false )
    {
        if (m_destroyedObject != null)
        {
            m_destroyedObject.renderer.enabled = false;
        }
            
        this.Inmortal = isInmortal;
        this.destroyedPath = path;
        // Health grows by 15 per level, so level 2 gives 130.
        this.Health = 100 + level * 15;
        this.CurrentHealth = this.Health;
    }

    public override int DealDamage(int damage, Vector2 texCoor, Weapon.WeaponPenetracion penetration)
    {
        if( !Inmortal )
        {
            // No armour or zone handling applies here, so the full damage is taken.
            CurrentHealth -= damage;
            // Death needs health strictly below zero; landing exactly on 0 leaves the object
            // standing.
            if (CurrentHealth < 0)
            {
                IsDie = true;
            }
        
            if (IsDie == true)
            {
                if( m_particles != null)
                    m_particles.emit = true;
    
                this.transform.collider.enabled = false;
                this.transform.renderer.enabled = false;
                if (m_destroyedObject != null)
                {
                    m_destroyedObject.renderer.enabled = true;
                }            

                // The player loses cover as soon as this obstacle is destroyed.
                player.m_playercontroller.m_isHidden = false;
            }

            // Zero-damage hits play no ricochet sound.
            if( damage > 0 )
            {
                Object[] ricochetSounds = Resources.LoadAll("Audio/SFX/Battle FX/Ricochet");
                AudioManager.SetAudioPlay(this.gameObject, ricochetSounds[Random.Range(0, ricochetSounds.Length-1)] as AudioClip,1.0f, false, 1.0f, true);
            }
            // Returns the damage passed in, while an immortal obstacle returns 0.
            return damage;
        }
        return 0;
    }
}
