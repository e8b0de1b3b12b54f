/*
 * A NonPlayer variant that raises itself 2.4 units on start and rolls a weapon plus body and leg
 * armour from ItemSelector at around its own level. It also maps a hit's texture coordinate to a
 * body zone, which picks the damage multiplier, the armour piece that absorbs the hit and any side
 * effects: headshots trigger HUD, voice, sound and stat counters, and right-arm hits disarm.
 */
using UnityEngine;

public class Mutant : NonPlayer {

	public override void Start () 
    {
        base.Start();
        Vector3 tmpPos = transform.localPosition;
        tmpPos.y += 2.4f;
        transform.localPosition = tmpPos;
	}

    /// <summary>
    /// Método que evalúa que points generar por equipamiento
    /// </summary>
    public override void CharacterEquipmentGenerator(bool isRandom = true, bool isThird = true, float power_multiply = 1)
    {
        // Integer Random.Range excludes its upper bound, so this always yields 0; the item level
        // is kept within 1 to 50.
        int wtype = Random.Range(0, 1);
        ItemSelector.GetItem(wtype, Mathf.Clamp(Random.Range(Level + 2, Level - 2), 1, 50), CurrentWeapon);
        CurrentWeapon.SetUpWeapon(power_multiply);

        // Body armour ids come from 26 to 33, and leg armour ids below from 20 to 24.
        wtype = Random.Range(26, 34);
        ItemSelector.GetItem(wtype,  Mathf.Clamp(Random.Range(Level + 2, Level - 2), 1, 50), CurrentBodyArmour);

        wtype = Random.Range(20, 25);
        ItemSelector.GetItem(wtype, Mathf.Clamp(Random.Range(Level + 2, Level - 2), 1, 50), CurrentLegsArmour);

        BodySkin.SetUp();
        LegsSkin.SetUp();
    }

    public override void AnimDeath(bool headshot = false)
    {
        Debug.Log(Name + " is dead");
        if (headshot)
        {
            BodySkin.Play("Headshot");
            LegsSkin.Play("Headshot");
        }
        else
        {
            BodySkin.Play("Death");
            LegsSkin.Play("Death");
        }
    }

    public override int GetDamageArea(Vector2 texCoor, int damage, Weapon.WeaponPenetracion penetration)
    {
        // Zones are circles in texture space tested in order, so where two overlap the earlier one
        // wins; for (0.55, 0.30) the torso, head and both arms miss, and the legs circle matches
        // at distance 0.07 < 0.171.
        int finaldamage = 0;
        Vector2 vheadmin = new Vector2(0.48f, 0.71f);
        Vector2 vtorsomin = new Vector2(0.55f, 0.55f);
        Vector2 vrightarm = new Vector2(0.32f, 0.58f);
        Vector2 vleftarm = new Vector2(0.75f, 0.41f);
        Vector2 vlegs = new Vector2(0.55f, 0.23f);

        if (Vector2.Distance(texCoor, vtorsomin) <= 0.201f)
        {
            // The result is clamped to at least 1 and at most full Health, not CurrentHealth.
            finaldamage = Mathf.Clamp((CurrentBodyArmour) ? CurrentBodyArmour.Absorption(damage, penetration) : damage, 1, Health);
        }
        else if (Vector2.Distance(texCoor, vheadmin) < 0.091f)
        {           
            // Head hits double the damage before the helmet absorbs it.
            finaldamage = Mathf.Clamp((CurrentHelmet) ? CurrentHelmet.Absorption((damage * 2), penetration) : (damage * 2), 1, Health);
            
            Headshoted = true;

            // Proccess headshot flags
            if (gameObject.GetComponent<OnlinePlayer>() || !gameObject.GetComponent<Player>())
            {
                DuelManager.GetDuelManager().m_battlecontroller.SetVisibleHeadshot();
                // Proccessing other aspects
                AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/Dialogues/Events/Headshot") as AudioClip, 1.0f, false, 1.0f, false, false);

                if (Player.GetPlayer(false).aiming)
                {
                    Settings.StatList[16].Value++; //Stat Monster Precision increased
                }
            }

            Object[] headshotSounds = Resources.LoadAll("Audio/SFX/Battle FX/Impacts/NonPlayer/Headshot");
            AudioManager.SetAudioPlay(this.gameObject, headshotSounds[Random.Range(0, headshotSounds.Length-1)] as AudioClip, 1.0f, false, 1.0f, true, false);
            
            // StatList index 2 is bumped only when the list has been filled.
            if( Settings.StatList.Count > 0 )
            {
                Settings.StatList[2].Value++;
            }
        }
        else if (Vector2.Distance(texCoor, vrightarm) < 0.151f)
        {
            finaldamage = Mathf.Clamp((CurrentBodyArmour) ? CurrentBodyArmour.Absorption(Mathf.FloorToInt(damage * 0.8f), penetration) : damage, 1, Health);
            // Right-arm hits also disarm for four seconds.
            StartCoroutine(Incapacitation(4.0f, IncapacitationType.Disarmed));
        }
        else if (Vector2.Distance(texCoor, vleftarm) < 0.121f)
        {
            // left
            finaldamage = Mathf.Clamp((CurrentBodyArmour) ? CurrentBodyArmour.Absorption(Mathf.FloorToInt(damage * 0.8f), penetration) : damage, 1, Health);
        }
        else if (Vector2.Distance(texCoor, vlegs) < 0.171f)
        {
            // leg
            finaldamage = Mathf.Clamp((CurrentLegsArmour) ? CurrentLegsArmour.Absorption(Mathf.FloorToInt(damage * 0.8f), penetration) : damage, 1, Health);
        }
        // A coordinate outside every zone leaves finaldamage at 0, so a miss returns 0 while any
        // zone hit returns at least 1.
        return Mathf.CeilToInt(finaldamage) ;
    }
}
