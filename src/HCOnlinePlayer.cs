/*
 * Online version of the player controller. A cached scene lookup returns the single instance,
 * Start polls each end of frame until the online duel manager exists, and the action overrides
 * send shooting, secondary throws, reloads and healing through Photon RPCs. For a player this
 * client owns and that is not a bot, the code broadcasts an RPC and runs the base action. For a
 * remote player, the shoot and heal paths replay the effect locally instead.
 */
using System.Collections;
using UnityEngine;

public class HCOnlinePlayer : HCPlayer
{
    private static HCOnlinePlayer s_HCOnlinePlayer = null;
    
    public static HCOnlinePlayer GetOnlinePlayerController()
    {
        // The scene is searched only while the cache is empty; if none is found, null is returned
        // without caching, so the next call searches again.
        if( s_HCOnlinePlayer == null)
        {
            if( FindSceneObjectsOfType( typeof(HCOnlinePlayer)) == null ||
                FindSceneObjectsOfType( typeof(HCOnlinePlayer)).Length == 0)
            {
                return null;
            }
            s_HCOnlinePlayer = FindSceneObjectsOfType( typeof(HCOnlinePlayer))[0] as HCOnlinePlayer;
        }
        return s_HCOnlinePlayer;
    }
	#region Overriden Methods
	public override void Awake ()
	{
		base.Awake ();
	}
	
	// Use this for initialization
	public override void Start () 
	{
		StartCoroutine(GetOnlineManager());
	}

    private IEnumerator GetOnlineManager()
    {
		yield return new WaitForEndOfFrame(); //if m_manager is linked in non-online scene, want to to return null
		m_manager = OnlineManager.GetOnlineDuelManager();
		if( m_manager == null)
		{
			// If the manager is still missing, a new coroutine waits one more end of frame and
			// retries, repeating until one is found.
			StartCoroutine(GetOnlineManager());
		}

    }
	
	// Update is called once per frame
	public override void LateUpdate () 
	{
		base.LateUpdate ();
	}
	
	#endregion
    
	public override void SetVisible(bool _value)
	{
		HUDController.SetActiveRendererRecursively( transform, _value);
        if( m_player != null)
        {
            // The HUD camera is read again on every call from Player.GetPlayer(true), which is
            // cast to OnlinePlayer.
            OnlinePlayer tempPlayer = Player.GetPlayer(true) as OnlinePlayer;
            m_HUDcamera = tempPlayer.m_OnlineHUDcamera;
            m_HUDcamera.enabled = _value;
        }
        // These buttons are disabled and given their "_Inactive" textures whatever _value is.
        if (m_useSecondary != 0)
        {
            SecondaryWeapon_Button.SetActive(false, "_Disable", true);
            SecondaryWeapon_Button.m_chainButton.SetTextures(SecondaryWeapon_Button.m_chainButton.m_textureName + "_Inactive");
        }
        if (m_useSupport != 0)
        {
            Support_Button.SetActive(false, "_Disable", true);
            Support_Button.m_chainButton.SetTextures(Support_Button.m_chainButton.m_textureName + "_Inactive");
        }
	}

	public override void Shoot(Player player = null)
	{
		player = player != null ? player : m_player;
        Debug.Log(player.Name + " is shooting!");
		if (player.photonView.isMine)
		{
            // On the owning client, a bot player does nothing in this method.
            if (!player.GetComponent<OnlinePlayer>().isBot)
            {
                if (player.CurrentWeapon.GetCurrentAmmo() > 0 && player.CurrentWeapon.Ready)
                {
                    player.photonView.RPC("remoteShoot", PhotonTargets.All, player.CurrentWeapon.transform.rotation);
                    base.Shoot(player);
                }
            }
		}
		else
		{
            // A remote player plays the weapon shot along the weapon's forward ray and the "Shoot"
            // animation, but base.Shoot is not called.
            if (player.CurrentWeapon.GetCurrentAmmo() > 0 && player.CurrentWeapon.Ready)
            {
                player.CurrentWeapon.StartCoroutine(player.CurrentWeapon.Shoot(player, Target, new Ray(player.CurrentWeapon.transform.position, player.CurrentWeapon.transform.forward)));
                player.BodySkin.Play("Shoot");
            }
		}
	}

	public override void ThrowSecondary(Player player = null)
	{
		player = player != null ? player : m_player;
		// Only the owning non-bot client sends the RPC, but base.ThrowSecondary runs for every
		// player.
		if (player.photonView.isMine && !player.GetComponent<OnlinePlayer>().isBot)
		{
			player.photonView.RPC("remoteSecondary", PhotonTargets.All, player.CurrentSecondary.force);
		}
		base.ThrowSecondary (player);
	}
	
	public override IEnumerator Reload (Player player = null)
	{
		player = player != null ? player : m_player;
		// The reload RPC and the base reload start one frame after the call.
		yield return null;
		if (player.photonView.isMine && !player.GetComponent<OnlinePlayer>().isBot)
		{
			player.photonView.RPC("remoteReload", PhotonTargets.All);
		}
		StartCoroutine(base.Reload (player));
	}

    public override void LaunchHealPack(Player player = null)
    {
        player = player != null ? player : m_player;
        Debug.Log(player.Name + " is healing!");
        if (player.photonView.isMine)
        {
            if (!player.GetComponent<OnlinePlayer>().isBot && player.CurrentSupport && player.CurrentSupport.Level > 0)
            {
                player.photonView.RPC("remoteHealing", PhotonTargets.All);
                base.LaunchHealPack(player);
            }
        }
        else
        {
            if (player.CurrentSupport && player.CurrentSupport.Level > 0)
            {
                player.CurrentSupport.UseSupport(player);
                player.isHeal = true;
                // OnRazor is true when the health ratio is at or below 0.25: 25/100 gives true,
                // and 30/100 gives false.
                player.OnRazor = (float)player.CurrentHealth / player.Health > 0.25f ? false : true;
            }
        }
    }

    public override void OnDestroy()
    {
        // Clearing the cache makes the next lookup search the scene again.
        s_HCOnlinePlayer = null;
        base.OnDestroy();
    }
}
