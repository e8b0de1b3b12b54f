/*
 * Serializable pair of a leaderboard name and its score, which defaults to 0.
 */
using System;

[System.Serializable]
public class Leaderboard
{
    public string Name;
    public float Score;

    public Leaderboard( string name, float score = 0 )
    {
        Name = name;
        Score = score;
    }
}
