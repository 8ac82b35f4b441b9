/*
 * Holds one player's rank, id, kill count and nickname as fields.
 */
using UnityEngine;

public class Ranking
{
	public int    ranking = 0;
	public int    id = 0;
	public int	   killcount = 0;
	public string nickname = null;
}
