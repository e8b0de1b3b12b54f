using System;

[System.Serializable]
public class Statistic
{
    public int ID;
    public string Name;
    public float Value;
    public bool Hidden;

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
