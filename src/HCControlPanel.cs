/*
 * Drives a sliding control panel in the character HUD and the buttons on it, which cycle hair
 * colour, hide or show the helmet and worn gear, open the tutorial popup and zoom the player
 * model. Start places the panel at its start position and hooks its drag events, which
 * MoveControlPanel and MoveControlPanelHandler use to snap the panel shut or back open; OnDestroy
 * removes the same handlers. SetButtonAction routes each tap by button name, and a tap that misses
 * the registered buttons slides the panel back to its start. The helmet, wear and zoom toggles
 * each keep a bool that flips on every press.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HCControlPanel : HUDController
{
    #region Variables

    /// <summary>
    /// Slide distance along local x between the start position and the end position where the panel
    /// is parked with its renderer off; with the start x of 26.7 the end x is 20.7.
    /// </summary>
    private const float DISTANCE_TO_DO_VISIBLE_CONTROL_PANEL = 6.0f;
    
    public ButtonMesh ControlPanel_Button;
    public ButtonMesh HairColor_Button;
    public ButtonMesh Helmet_Button;
    public ButtonMesh Info_Button;
    public ButtonMesh Wear_Button;
    public ButtonMesh Zoom_Button;

    private bool m_changeHelmet;
    private bool m_changeWear;
    private bool m_changeZoom;
    private Vector3 m_ControlPanelStartPosition;
    private Vector3 m_ControlPanelEndPosition;
    /// <summary>
    /// Set while a tap hit one of this controller's buttons, so that tap does not also reset the
    /// panel; cleared at the end of every SetButtonAction call.
    /// </summary>
    private bool m_hitControlPanel;
    /// <summary>
    /// Handle of the running zoom transition, kept so DealZoom can stop it before it starts
    /// another.
    /// </summary>
    private IEnumerator m_zoomCoroutine;
    #endregion
    #region Methods

    public override void Start() 
    {
        base.Start();

        m_changeHelmet = false;
        m_changeWear = false;
        m_changeZoom = false;

        // Runs after base.Start and before any drag can happen, since it also subscribes the drag
        // handlers.
        StartControlPanelValues();
    }

    public void OnDestroy()
    {
        // Removes exactly the two handlers added in StartControlPanelValues, so a destroyed
        // controller stops receiving drag callbacks.
        ControlPanel_Button.EndDragHandler -= MoveControlPanelHandler;
        ControlPanel_Button.FirstDragHandler -= LaunchMoveControlPanelHandler;
    }

    public override void SetButtonAction(ButtonMesh button)
    {
        if(button != null)
        {
            base.SetButtonAction(button);

            // Only buttons registered in m_buttonMeshList count as a hit; any other button falls
            // through to the panel reset below.
            if (m_buttonMeshList.Contains(button))
            {
                m_hitControlPanel = true;
                foreach(ButtonMesh localButton in m_buttonMeshList)
                {
                    if(button == localButton)
                    {
                        switch(button.name)
                        {
                            case "ControlPanel_Button":
                                // Tapping the panel toggles it: while its renderer is visible it
                                // moves to the end position and hides, otherwise it returns to the
                                // start position.
                                if(ControlPanel_Button.renderer.isVisible)
                                {
                                    SetControlPanelEndPosition();
                                }
                                else
                                {
                                    SetControlPanelPosition();
                                }
                            break;

                            case "HairColor_Button":
                                HairColorVisibility();
                            break;

                            case "Helmet_Button":
                               HelmetVisibility();
                            break;

                            case "Info_Button":
                                LaunchInfo();
                            break;

                            case "Wear_Button":
                                WearVisibility();
                            break;

                            case "Zoom_Button":
                                ChangeZoom();
                            break;
                        }
                        break;
                    }
                }
            }

            if (!m_hitControlPanel)
            {
                SetControlPanelPosition();
            }
        }
        else
        {
            SetControlPanelPosition();
        }

        // Reset so the next call starts with no hit recorded.
        m_hitControlPanel = false;
    }

    public override void ControllerUpdate()
    {
        // The texture name is built from the hair colour enum name, so each HairColor value needs
        // a matching Circulo_Hair_ texture.
        HairColor_Button.SetTextures("Circulo_Hair_" + m_player.currentHairColor.ToString());
    }

    public void SetModes(HCManager.ModeState mode)
    {
        // Only the creation, map, options and save modes hide the panel, and StatusCharacter is
        // the only case passing true as SetVisible's first argument; the other four character
        // modes leave the panel as it is.
        switch(mode)
        {
            case HCManager.ModeState.CreateCharacter:
                ControlPanel_Button.SetVisible(false, false, true);
            break;

            case HCManager.ModeState.Map:
                // Map also puts the panel back at its start x before hiding it, so it sits at its
                // start position when shown again.
                ControlPanel_Button.transform.localPosition = m_ControlPanelStartPosition;
                ControlPanel_Button.SetVisible(false, false, true);
            break;

            case HCManager.ModeState.Options:
                ControlPanel_Button.SetVisible(false, false, true);
            break;

            case HCManager.ModeState.SaveGameData:
                ControlPanel_Button.SetVisible(false, false, true);
            break;

            case HCManager.ModeState.StatusCharacter:
                ControlPanel_Button.SetVisible(true, false, true);
            break;

            case HCManager.ModeState.InventoryCharacter:
            break;

            case HCManager.ModeState.OnlineCharacter:
            break;

            case HCManager.ModeState.StatsCharacter:
            break;

            case HCManager.ModeState.StoreCharacter:
            break;
        }
    }

    private void StartControlPanelValues()
    {
        // A start x of 26.7 minus the 6.0 slide gives an end x of 20.7; these two become the drag
        // clamp, so the panel can only be dragged between x 20.7 and 26.7.
        m_ControlPanelStartPosition = new Vector3(26.7f, 0.0f, 0.0f);
        ControlPanel_Button.transform.localPosition = m_ControlPanelStartPosition;

        m_ControlPanelEndPosition = m_ControlPanelStartPosition;
        m_ControlPanelEndPosition.x -= DISTANCE_TO_DO_VISIBLE_CONTROL_PANEL;

        ControlPanel_Button.m_dragObjectMinVector = m_ControlPanelEndPosition;
        ControlPanel_Button.m_dragObjectMaxVector = m_ControlPanelStartPosition;

        ControlPanel_Button.EndDragHandler += MoveControlPanelHandler;
        ControlPanel_Button.FirstDragHandler += LaunchMoveControlPanelHandler;
    }

    private void SetControlPanelPosition()
    {
        // Moves the panel only in the five character modes; in any other mode the call does
        // nothing.
        if(HCManager.s_currentMenuMode == HCManager.ModeState.InventoryCharacter ||
            HCManager.s_currentMenuMode == HCManager.ModeState.OnlineCharacter || HCManager.s_currentMenuMode == HCManager.ModeState.StoreCharacter ||
            HCManager.s_currentMenuMode == HCManager.ModeState.StatsCharacter || HCManager.s_currentMenuMode == HCManager.ModeState.StatusCharacter)
        {
            ControlPanel_Button.transform.localPosition = m_ControlPanelStartPosition;
            ControlPanel_Button.renderer.enabled = true;
        }
    }

    private void SetControlPanelEndPosition()
    {
        // Same mode guard as SetControlPanelPosition; here the panel is parked at the end position
        // with its renderer off.
        if(HCManager.s_currentMenuMode == HCManager.ModeState.InventoryCharacter ||
            HCManager.s_currentMenuMode == HCManager.ModeState.OnlineCharacter || HCManager.s_currentMenuMode == HCManager.ModeState.StoreCharacter ||
            HCManager.s_currentMenuMode == HCManager.ModeState.StatsCharacter || HCManager.s_currentMenuMode == HCManager.ModeState.StatusCharacter)
        {
            ControlPanel_Button.transform.localPosition = m_ControlPanelEndPosition;
            ControlPanel_Button.renderer.enabled = false;
        }
    }

    private void LaunchMoveControlPanelHandler(ButtonMesh button)
    {
        // Started on the first drag event; the coroutine polls the drag until it ends.
        StartCoroutine(MoveControlPanel());
    }

    private IEnumerator MoveControlPanel()
    {
        while(ControlPanel_Button.getDrag())
        {
            Vector3 actualControlPanelPosition = ControlPanel_Button.transform.localPosition;
            
            // Snaps shut once dragged the full distance: x at or below 20.7 ends the drag, parks
            // the panel at 20.7 and turns its renderer off. For example x 20.5 gives −6.2 and
            // snaps, while x 22 gives −4.7 and keeps dragging.
            if(actualControlPanelPosition.x - m_ControlPanelStartPosition.x <= -DISTANCE_TO_DO_VISIBLE_CONTROL_PANEL)
            {
                ControlPanel_Button.SetDrag(false);
                ControlPanel_Button.transform.localPosition = m_ControlPanelEndPosition;
                ControlPanel_Button.renderer.enabled = false;
            }
            // Waits one frame per check; the loop ends when getDrag turns false, either from the
            // user letting go or from the SetDrag call above.
            yield return null;
        }
    }

    private void MoveControlPanelHandler(ButtonMesh button)
    {
        // On release, a panel dragged less than the full distance and still rendered springs back
        // to the start x; one that MoveControlPanel already snapped shut has its renderer off and
        // stays where it is.
        if (ControlPanel_Button.transform.localPosition.x - m_ControlPanelStartPosition.x > -DISTANCE_TO_DO_VISIBLE_CONTROL_PANEL &&
           ControlPanel_Button.renderer.enabled)
        {
            ControlPanel_Button.transform.localPosition = m_ControlPanelStartPosition;
        }
    }

    private void HairColorVisibility()
    {
        // Cycles the shared player's hair colour through HCCreateCharacter, then refreshes this
        // button's texture from the new colour.
        HCCreateCharacter.SwitchHairColor(true);
        ControllerUpdate();
    }

    private void HelmetVisibility()
    {
        // The texture is picked from the state before DealHelmet flips it.
        if (m_changeHelmet)
            Helmet_Button.SetTextures("Quit_Helmet_OFF");
        else
            Helmet_Button.SetTextures("Set_Helmet_OFF");

        DealHelmet();
    }

    private void LaunchInfo()
    {
        // Opens the tutorial popup as a coroutine run by this controller.
        StartCoroutine(Popup.Tutorial(false));
    }

    private void WearVisibility()
    {
        if (m_changeWear)
            Wear_Button.SetTextures("Quit_Armor_OFF");
        else
            Wear_Button.SetTextures("Set_Armor_OFF");

        DealWear();
    }

    private void ChangeZoom()
    {
        if (m_changeZoom)
        {
            // m_changeZoom true means the view is zoomed in, so this press zooms out.
            Zoom_Button.SetTextures("Lupa+_OFF");
        }
        else
        {
            Zoom_Button.SetTextures("Lupa-_OFF");
        }

        DealZoom();
    }

    private void DealHelmet()
    {
        AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Equip") as AudioClip, 0.5f, false, 1.0f, false, true);

        // Flips the flag; true means the helmet is now hidden.
        m_changeHelmet = !m_changeHelmet ? true : false;

        if (!m_changeHelmet)
        {
            // Helmet shown again: reapplies the stats of the player's current helmet ID and level
            // to the placeholder before blending.
            TBMaticTM.GetCharPlaceHolder().SetTexture(false, ItemSelector.GetItemStats(m_player.CurrentHelmet.ID, m_player.CurrentHelmet.Level, null), true, false);
            
            StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, false, false, 512));
        }
        else
        {
            // Helmet hidden: points its UVs at the Void entry of the generic atlas. Both branches
            // then rebuild the blended player texture.
            AtlasResources.UVLoad(TBMaticTM.GetCharPlaceHolder().CurrentHelmet.transform, "Void", AtlasResources.AtlasType.Generic, false);

            StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, false, false, 512));
        }
    }

    private void DealWear()
    {
        AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/Equip") as AudioClip, 0.5f, false, 1.0f, false, true);

        // True means the five gear slots below are now hidden.
        m_changeWear = !m_changeWear ? true : false;

        Character charPlaceHolder = TBMaticTM.GetCharPlaceHolder();

        if(!m_changeWear)
        {
            // Reapplies each slot from the player's current item IDs and levels, in body, legs,
            // secondary, support and weapon order, then reblends.
            charPlaceHolder.SetTexture(false, ItemSelector.GetItemStats(m_player.CurrentBodyArmour.ID, m_player.CurrentBodyArmour.Level, null), true, false);
            charPlaceHolder.SetTexture(false, ItemSelector.GetItemStats(m_player.CurrentLegsArmour.ID, m_player.CurrentLegsArmour.Level, null), true, false);
            charPlaceHolder.SetTexture(false, ItemSelector.GetItemStats(m_player.CurrentSecondary.ID, m_player.CurrentSecondary.Level, null), true, false);
            charPlaceHolder.SetTexture(false, ItemSelector.GetItemStats(m_player.CurrentSupport.ID, m_player.CurrentSupport.Level, null), true, false);
            charPlaceHolder.SetTexture(false, ItemSelector.GetItemStats(m_player.CurrentWeapon.ID, m_player.CurrentWeapon.Level, null), true, false);
            
            StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, false, false, 512));
        }
        else
        {
            // Blanks the same five slots on the placeholder with the Void atlas entry.
            AtlasResources.UVLoad(charPlaceHolder.CurrentBodyArmour.transform, "Void", AtlasResources.AtlasType.Generic, false);
            AtlasResources.UVLoad(charPlaceHolder.CurrentLegsArmour.transform, "Void", AtlasResources.AtlasType.Generic, false);
            AtlasResources.UVLoad(charPlaceHolder.CurrentSecondary.transform, "Void", AtlasResources.AtlasType.Generic, false);
            AtlasResources.UVLoad(charPlaceHolder.CurrentSupport.transform, "Void", AtlasResources.AtlasType.Generic, false);
            AtlasResources.UVLoad(charPlaceHolder.CurrentWeapon.transform, "Void", AtlasResources.AtlasType.Generic, false);

            StartCoroutine(TBMaticTM.BlendTextures(m_player, m_player, false, false, 512));
        }
    }

    private void DealZoom()
    {
        // Stops any zoom transition already running, so two TransformToPosition coroutines never
        // fight over the player transform. Other coroutines on this controller keep running.
        if (m_zoomCoroutine != null)
            StopCoroutine(m_zoomCoroutine);

        if(m_changeZoom)
        {
            m_changeZoom = false;
            // Zooming out moves the player back to HCManager's start position at NORMAL_SCALE.
            m_zoomCoroutine = TransformToPosition(m_player.transform, HCManager.s_charStartPosition, Vector3.one * HCManager.NORMAL_SCALE, 1.0f);
            StartCoroutine(m_zoomCoroutine);
            AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/ZoomOut") as AudioClip, 0.5f, false, 1.0f, false, true);
        }
        else
        {
            m_changeZoom = true;
            // Zooming in moves the player to the zoom position at ZOOMED_SCALE; the flag flips
            // before the coroutine starts, so a quick second press reverses the move.
            m_zoomCoroutine = TransformToPosition(m_player.transform, HCManager.s_charZoomPosition, Vector3.one * HCManager.ZOOMED_SCALE, 1.0f);
            StartCoroutine(m_zoomCoroutine);
            AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Buttons/ZoomIn") as AudioClip, 0.5f, false, 1.0f, false, true);
        }
    }
    #endregion
}
