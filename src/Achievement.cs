/*
 * Holds one achievement's name, the statistic ID and value it requires, its progress, whether it
 * is done and its coin reward, and picks its icon texture from Resources by name and completion.
 * SetDone marks it complete and reports it to the platform.
 */
using System;
using UnityEngine;

[System.Serializable]
public class Achievement
{
    public string m_name;
    public int m_requiredStatID;
    public int m_requiredStatValue;
    public float m_progression;
    public bool m_isDone;
    public int m_achievementCoins;

    // Keys of Settings.AchivementList named in code. The list holds no coins entry.
    public enum Names { COINS = 17 }

    public Achievement( string name, int requiredstatID, int statvalue, bool done = false, float progression = 0, int achievementscoins = 50 )
    {
        m_name = name;
        m_requiredStatID = requiredstatID;
        m_requiredStatValue = statvalue;
        m_isDone = done; 
        m_progression = progression; 
        m_achievementCoins = achievementscoins;
    }

    public Texture2D GetAchievementLogo()
    {
        // Progress below 100 loads the name plus "_OFF" texture, and 100 or more (SetDone sets
        // exactly 100) loads the "_ON" one. Both come from the same Enable folder. A missing asset
        // yields null through the as cast.
        if ( m_progression < 100f )
        {
            return Resources.Load( "ProjectAssets/Textures/GUI/HUD/Character/Statistics/Achievements/Enable/" + m_name + "_OFF" ) as Texture2D;
        }

        return Resources.Load( "ProjectAssets/Textures/GUI/HUD/Character/Statistics/Achievements/Enable/" + m_name + "_ON" ) as Texture2D;
    }

    public void SetDone()
    {
        m_progression = 100f;
        m_isDone = true;
        Platform.GetPlatform().SetAchievement( ID.GetID( m_name) );
    }
}
