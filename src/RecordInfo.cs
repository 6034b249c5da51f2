/*
 * Plain data holders for one battle record's listing fields and its participants, with each
 * RecordPlayerInfo row kept in players.
 */
using System.Collections.Generic;

/// <summary>
/// 战报信息.
/// </summary>
public class RecordInfo
{
	public int id;
	public string name;
	public int type;
	public int mode;
	public int arena;
	public string address;
	public int terrain;
	public long created;
	public List<RecordPlayerInfo> players;
	public string record;
}

public class RecordPlayerInfo
{
	public string id;
	public string name;
	public string guild;
	public string country;
	public int score;
}
