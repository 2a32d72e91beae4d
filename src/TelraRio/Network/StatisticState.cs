/*
 * Per-player kill and death counts keyed by player id, with both dictionaries created empty.
 * AddFrags merges one killer's kill counts per victim: each count is added to the killer's frags
 * and to that victim's deaths.
 */
using System.Collections.Generic;

namespace TelraRio.Network
{
  public class StatisticState : IEncodable
  {
    public Dictionary<int, int> Frags;
    public Dictionary<int, int> Deaths;

    public StatisticState()
    {
      Frags = new Dictionary<int, int>();
      Deaths =new Dictionary<int, int>();
    }

    public void AddFrags(int playerId, Dictionary<int, int> playerFrags)
    {
      // Example: with Frags empty, AddFrags(5, {7:2, 8:1}) gives Frags[5]=3, Deaths[7]=2 and
      // Deaths[8]=1. An empty map adds nothing, not even the killer.
      foreach (var planerFrag in playerFrags)
      {
        int frags;
        // Добавление фрагов убившего
        if (Frags.TryGetValue(playerId, out frags))
        {
          Frags[playerId] = planerFrag.Value + frags;
        }
        else
        {
          Frags.Add(playerId, planerFrag.Value);
        }
          
        // Добавления смерти убитого
        if (Deaths.TryGetValue(planerFrag.Key, out frags))
        {
          Deaths[planerFrag.Key] = planerFrag.Value + frags;
        }
        else
        {
          Deaths.Add(planerFrag.Key, planerFrag.Value);
        }
      }
    }
  }
}
