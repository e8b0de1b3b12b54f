/*
 * Sets up each networked player object around its child OnlinePlayer. Copies owned by another
 * client become third-person views without camera or live ammo. On network instantiation it waits,
 * then starts equipment creation. When another client leaves, it closes the room and either hands
 * that client's character to a bot or sends doRetry false. On destroy it takes the player out of
 * OnlineManager's shared list.
 */
using System.Collections;
using UnityEngine;

public class NetworkPlayerScript : Photon.MonoBehaviour
{
    private OnlinePlayer mpPlayer;
    private Weapon weapon_Third;
    public Weapon weapon_First;
    private AudioListener listener;
    public GameObject m_Head;
    
    private void Awake()
    {
        mpPlayer = GetComponentInChildren<OnlinePlayer>();

        if ( photonView.isMine )
        {
            
        }
        else
        {
            // Only copies of another client's player get here: they show in third person, and
            // their camera and camera effects are switched off or destroyed so the local player's
            // view is the only one.
            mpPlayer.IsThird = true;

            mpPlayer.m_mainCamera.enabled = false;
            Destroy( mpPlayer.m_cameraBloom );
            Destroy( mpPlayer.m_cameraListener );

            mpPlayer.CurrentWeapon.m_liveAmmo = false;
            if ( mpPlayer.CurrentSecondary != null )
            {
                mpPlayer.CurrentSecondary.m_liveAmmo = false;
            }
        }

        // The view ID is appended so each networked instance gets a distinct object name, which
        // the OnDestroy log also prints.
        gameObject.name = gameObject.name + photonView.viewID.ID;
    }

    private void Start()
    {

    }

    public IEnumerator SendStats()
    {
        if ( !photonView.isMine )
        {
            // Remote copies poll every frame until an OnlineManager exists in the scene, because
            // GetOnlineDuelManager returns null before then.
            while ( OnlineManager.GetOnlineDuelManager() == null )
            {
                yield return new WaitForEndOfFrame();
            }
        }

        while ( mpPlayer == null )
        {
            yield return null;
        }

        mpPlayer.StartCoroutine( mpPlayer.CreateEquipment() );
    }

    private void OnPhotonInstantiate( PhotonMessageInfo info )
    {
        StartCoroutine( SendStats() );
    }

    void OnPhotonPlayerDisconnected( PhotonPlayer player )
    {
        PhotonNetwork.room.open = false;

        // This reacts only on the copy owned by another client, and only when the player who left
        // is not the local one. Before game over, the departed player's character is turned into a
        // bot. After game over, the others are told not to retry.
        if ( !player.isLocal && !mpPlayer.photonView.isMine )
        {
            if ( !OnlineManager.GetGameOverStatus() )
            {
                mpPlayer.ActivateBot( true );
                OnlineManager.s_hasBot = true;
            }
            else
            {
                mpPlayer.photonView.RPC( "doRetry", PhotonTargets.OthersBuffered, false );
            }

        }
    }

    void OnDestroy()
    {
        OnlineManager.RemovePlayer( mpPlayer );
        Debug.Log( "noooooouuuuuuuuuuu! " + this.gameObject.name + " " + mpPlayer.Name + " (" + photonView.viewID.ID + ")" );
    }
}
