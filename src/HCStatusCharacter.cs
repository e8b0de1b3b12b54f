/*
 * A HUD panel showing the player's health, XP, name, class, level and six attribute values, where
 * each attribute button spends one skill point to raise that attribute. SetButtonAction routes the
 * Level button to a forced level-up when Settings.s_cheatsActived is set and sends any other
 * button to AddStat, then always refreshes the text through ControllerUpdate. When no skill points
 * remain, attribute buttons are turned off while the Level button stays usable.
 */
using UnityEngine;
using System.Collections.Generic;

public class HCStatusCharacter : HUDController
{
	public	TextMesh Health_Label,
					XP_Label,
					Name_Label,
					Class_Label,
					SkillPoints_Label,
					Points_Label;

	public	ButtonMesh Accuracy_Button,
						Aim_Button,
						Constitution_Button,
						Luck_Button,
						ReloadSpeed_Button,
						Speed_Button,
						Level;

	public override void SetButtonAction(ButtonMesh button)
	{
		base.SetButtonAction(button);
		
		if(Settings.s_cheatsActived && button.name == "Level")
		{
			// Passes exactly the experience still missing for the next level; for example, 100
			// needed with 70 held gives 30. All colliders, including those of disabled attribute
			// buttons, are then enabled again.
			m_player.LevelUp(m_player.GetEXPtoLevelUp(m_player.Level) - m_player.Experience);
			AudioManager.SetAudioPlay(Camera.mainCamera.gameObject, Resources.Load("Audio/SFX/Battle FX/Alarms/LevelUp") as AudioClip);
			
			foreach(ButtonMesh buttonItem in m_buttonMeshList )
			{
				buttonItem.collider.enabled = true;
			}
		}
		else
			AddStat(button);
		
		ControllerUpdate();
	}

	public override void ControllerUpdate()
	{
		base.ControllerUpdate();
		
		// Labels and buttons are matched by GameObject name, so a renamed object keeps stale text.
		foreach( TextMesh t in m_textMeshList )
		{
			switch(t.name)
			{
				case "Health_Label":
					Health_Label.text = "HP " + m_player.Health.ToString();
					break;
				case "Name_Label":
					Name_Label.text = m_player.Name.ToString();
					break;
				case "Class_Label":
					Class_Label.text = m_player.currentClass.ToString();
					break;
				case "XP_Label":
					// Shows current experience over the total needed for the current level, e.g.
					// XP 70 / 100.
					XP_Label.text = string.Format("XP {0} / {1}", m_player.Experience, m_player.GetEXPtoLevelUp(m_player.Level));
					break;
				case "SkillPoints_Label":
					SkillPoints_Label.text = LangText.GetText("LA_SKILL_POINTS");
					break;
				case "Points_Label":
					Points_Label.text = m_player.skillPoints.ToString();
					break;
				default:
					break;	
			}
		}

		foreach( ButtonMesh b in m_buttonMeshList )
		{
			switch(b.name)
			{
				case "Level":
					Level.SetTextArray(new string[]{"LVL " + m_player.Level.ToString()});
					break;
				case "Accuracy_Button":
					b.SetTextArray(new string[]{m_player.Precision.ToString()});
					break;
				case "Aim_Button":
					b.SetTextArray(new string[]{m_player.Aim.ToString()});
					break;
				case "Constitution_Button":
					b.SetTextArray(new string[]{m_player.Constitution.ToString()});
					break;
				case "Luck_Button":
					b.SetTextArray(new string[]{m_player.Luck.ToString()});
					break;
				case "ReloadSpeed_Button":
					b.SetTextArray(new string[]{m_player.Reload.ToString()});
					break;
				case "Speed_Button":
					b.SetTextArray(new string[]{m_player.Speed.ToString()});
					break;	
				default:
					break;
			}
		}
	}
	
	public override void SetActive (bool _value, bool doTransition = true)
	{	
		base.SetActive(_value, doTransition);
		
		// Collider states are set only when the panel is shown without a transition. With
		// skillPoints at 0, every attribute button stops taking clicks while Level stays
		// clickable.
		if(_value && !doTransition)
		{
			if(m_player.skillPoints == 0)
			{
				foreach(ButtonMesh buttonItem in m_buttonMeshList )
				{
					if(buttonItem.name != "Level")
						buttonItem.collider.enabled = false;
				}
			}
			else
			{
				foreach(ButtonMesh buttonItem in m_buttonMeshList )
				{
					buttonItem.collider.enabled = true;
				}
			}
		}
	}

	private void AddStat(ButtonMesh button)
	{
		// Nothing happens without skill points. Each attribute caps at 100: a click below the cap
		// raises it by 1, spends a point, plays the sound and records the new value under the
		// button name, while at the cap the point is kept.
		if(m_player.skillPoints > 0)
		{
			int statValue = 0;
			Dictionary<string, string> data = new Dictionary<string, string>();
			
			switch(button.name)
			{
				case "Accuracy_Button":
					if(m_player.Precision < 100)
					{
						m_player.Precision++;
						statValue = m_player.Precision;
						m_player.skillPoints -= 1;
						AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Alarms/AddStat") as AudioClip, 0.5f, false, 1, false, true);
						
						data.Add(button.name, statValue.ToString());
					}
					break;
				case "Aim_Button":
					if(m_player.Aim < 100)
					{
						m_player.Aim++;
						statValue = m_player.Aim;
						m_player.skillPoints -= 1;
						AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Alarms/AddStat") as AudioClip, 0.5f, false, 1, false, true);
						
						data.Add(button.name, statValue.ToString());
					}
					break;
				case "Constitution_Button":
					if(m_player.Constitution < 100)
					{
						m_player.Constitution++;
						statValue = m_player.Constitution;
						m_player.skillPoints -= 1;
						AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Alarms/AddStat") as AudioClip, 0.5f, false, 1, false, true);
						
						data.Add(button.name, statValue.ToString());
					}
					break;
				case "Luck_Button":
					if(m_player.Luck < 100)
					{
						m_player.Luck++;
						statValue = m_player.Luck;
						m_player.skillPoints -= 1;
						AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Alarms/AddStat") as AudioClip, 0.5f, false, 1, false, true);
						
						data.Add(button.name, statValue.ToString());
					}
					break;
				case "ReloadSpeed_Button":
					if(m_player.Reload < 100)
					{
						m_player.Reload++;
						statValue = m_player.Reload;
						m_player.skillPoints -= 1;
						AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Alarms/AddStat") as AudioClip, 0.5f, false, 1, false, true);
						
						data.Add(button.name, statValue.ToString());
					}
					break;
				case "Speed_Button":
					if(m_player.Speed < 100)
					{
						m_player.Speed++;
						statValue = m_player.Speed;
						m_player.skillPoints -= 1;
						AudioManager.SetAudioPlay(null, Resources.Load("Audio/SFX/Menu FX/Alarms/AddStat") as AudioClip, 0.5f, false, 1, false, true);
						
						data.Add(button.name, statValue.ToString());
					}
					break;	
				default:
					break;
			}
			
			// The event is sent even when no stat changed, in which case the dictionary is empty.
			PluginManager.FlurryEvent("Player Add Stats", data);
			
			// Spending the last point switches every attribute button off through SetActive with
			// the "_Disable" suffix; colliders are not changed here.
			if(m_player.skillPoints == 0)
			{
				foreach(ButtonMesh buttonItem in m_buttonMeshList )
				{
					if(buttonItem.name != "Level")
						buttonItem.SetActive(false, "_Disable");
				}
			}
		}
	}
}
