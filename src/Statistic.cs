using System;

[System.Serializable]
public class Statistic
{
    public int ID;
    public string Name;
    public float Value;
    public bool Hidden;

    // Keys of Settings.StatList named in code. The list holds no premium-money entry.
    public enum Names { MONEY_PREM = 25 }

    /// <summary>
    /// Arguments come as name then id. The value starts at 0 and the entry is visible unless hidden
    /// is passed.
    /// </summary>
    public Statistic( string name, int id, float _value = 0, bool hidden = false )
    {
        Name = name;
        Value = _value;
        ID = id;
        Hidden = hidden;
    }
}
