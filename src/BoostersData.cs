using System.Collections.Generic;

/// <summary>
/// The player's boosters, kept as JSON in the PlayFab user data key "boostersData".
/// </summary>
public class BoostersData
{
    public List<Booster> boosters = new List<Booster>();

    public int Amount()
    {
        int total = 0;
        for (int i = 0; i < boosters.Count; i++)
        {
            total += boosters[i].count;
        }
        return total;
    }
}
