/*
 * Replays a recorded match by feeding timestamped frames into the room state. BeginPlayback picks
 * a path by room type. Begin unpacks a compressed record from the room data, while
 * BeginEmbattleRecord parses a nested JSON payload and hands setup to DFE. Both fill dataList,
 * stamp startTime and reset index. Update then applies frames in order as they come due until the
 * list runs out, and Quit clears the list to stop playback.
 */
using UnityEngine;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Unity.IO.Compression;

public class GamePlayback : MonoBehaviour 
{

	/// <summary>
	/// Cache filled lazily by the instance getter.
	/// </summary>
	static GamePlayback _instance;

	public Dictionary<string,object>	recordData;
	/// <summary>
	/// Recorded frames, each a JSON object with a "t" offset in seconds; non-null means playback is
	/// active.
	/// </summary>
	List<object> dataList;
	public float startTime;
	/// <summary>
	/// Offset of the last frame, set by both Begin methods; the embattle path adds half a second.
	/// </summary>
	public float durationTime;
	/// <summary>
	/// Position of the next frame to apply; it only moves forward until reset.
	/// </summary>
	int index;

	public static void BeginPlayback(Dictionary<string,object> room_data,int room_type)
	{
		if(instance!=null)
		{
			// Types 100 and above take the embattle record path, and lower ones take the
			// compressed room record.
			if(room_type>=100)
			{
				instance.BeginEmbattleRecord(room_data);
			}
			else
			{
				instance.Begin(room_data);
			}
		}
	}
	public static bool IsPlayback(){
		if(instance==null) return false;
		return instance.dataList!=null;
	}

	public static void Quit()
	{
		if(instance!=null){
			instance.reset();
		}
	}

	public static GamePlayback instance
	{
		get
		{
			// Looks up the scene object on first use and caches it; if none exists it stays null
			// and is looked up again on the next call.
			if( _instance == null )
			{
				_instance = FindObjectOfType(typeof(GamePlayback)) as GamePlayback;
			}
			return _instance;
		}
	}

	public void Begin(Dictionary<string,object> room_data)
	{
		// The record field is base64 text that Decompress turns into the JSON frame array.
		var str = Decompress(System.Convert.ToString(room_data["record"]));
		dataList = DataParser.DeserializeObject<List<object>>(str);
		startTime = Time.time;
		index = 0;

		// The final frame's "t" is taken as the total length of the replay.
		var last = ((JToken)dataList[dataList.Count-1]).ToObject<Dictionary<string, object>>();
		durationTime = (float)(double)last["t"];

		// Room state is cleared and then seeded from room_data before OnJoinRoom runs.
		Singleton<RoomData>.Instance.Reset();
		Singleton<RoomData>.Instance.Update(room_data);

		RoomClient.instance.OnJoinRoom (null);
	}
	public void BeginEmbattleRecord(Dictionary<string,object> room_data)
	{
		var record = room_data["data"].ToString();
		// data is a JSON string whose embattle and record fields are themselves JSON strings,
		// parsed again below; player is read as a list of string lists.
		var dic = DataParser.DeserializeObject<Dictionary<string,object>>(record);
		var embattle = dic["embattle"].ToString();
		var playback = dic["record"].ToString();
		List<List<string>> app_troops = ((JToken)dic["player"]).ToObject<List<List<string>>>();
		dataList = DataParser.DeserializeObject<List<object>>(playback);
		var last = ((JToken)dataList[dataList.Count-1]).ToObject<Dictionary<string, object>>();
		durationTime = (float)(double)last["t"]+0.5f;
		startTime = Time.time;
		index = 0;

		Singleton<RoomData>.Instance.Reset();
		var embattleList = DataParser.DeserializeObject<List<string>>(embattle);
		// The first two embattle entries go to DFE along with the troop lists.
		DFE.instance.StartEmbattleRecord(embattleList[0],embattleList[1],app_troops);
	}

	public static string Decompress( string param )
	{
		string data = string.Empty;
		var bytes = System.Convert.FromBase64String ( param );
		// Skips two leading bytes and the four trailing ones, handing only the middle to the raw
		// deflate decoder; e.g. a 100-byte input decodes bytes 2 to 95.
		var compress = new System.IO.MemoryStream ( bytes, 2, bytes.Length - 6 );
		var extract = new DeflateStream ( compress, CompressionMode.Decompress );
		var read = new System.IO.StreamReader ( extract );
		data = read.ReadToEnd ();
		compress.Close ();
		extract.Close ();
		read.Close ();
		return data;
	}

	/// <summary>
	/// Clearing the list makes IsPlayback false and stops Update.
	/// </summary>
	void reset()
	{
		dataList = null;
		startTime = 0;
		index = 0;
	}

	void Start () {
	
	}

    private dfList<uint> _uint_buffer = dfList<uint>.Obtain();
	// Update is called once per frame
	void Update () {
		if(dataList == null) return;

		if (dataList.Count > 0 && index < dataList.Count) {

			// The current frame is converted from its JToken again on every call until its time
			// comes, so troops is rebuilt on each of those calls.
			var frame = ((JToken)dataList [index]).ToObject<Dictionary<string, object>> ();

			// troops strings become byte arrays in one of three forms: a "b64" prefix followed by
			// base64, pipe-separated numbers, or plain base64.
			if(frame.ContainsKey("troops") && frame["troops"] is string){
				var str = (string)frame["troops"];
				if(str.StartsWith("b64")){
					frame["troops"] = System.Convert.FromBase64String(str.Substring(3));
				} else if(str.Contains("|")){
					//兼容旧的战斗录像
					var arrs = str.Split(new char[]{'|'});
					var mine = arrs[0].Split(new char[]{','});
					var enemy = arrs[1].Split(new char[]{','});
                    _uint_buffer.Clear();
                    _uint_buffer.EnsureCapacity(mine.Length);
                    for(int i=0;i<mine.Length;i++)
                        _uint_buffer.Add(uint.Parse(mine[i]));

					// Copied out because _uint_buffer is cleared and reused for the enemy side.
					dfList<uint> mine_troop = _uint_buffer.Clone();

                    _uint_buffer.Clear();
                    _uint_buffer.EnsureCapacity(enemy.Length);
                    for(int i=0;i<enemy.Length;i++)
                        _uint_buffer.Add(uint.Parse(enemy[i]));

					// Packs each side's numbers as 4-byte values in native byte order with one '|'
					// byte between; e.g. "1,2|3" gives (2+1)*4+1 = 13 bytes with '|' at index 8.
					var bytes = new byte[(mine_troop.Count+_uint_buffer.Count)*4+1];
					var dest = 0;
                    System.Buffer.BlockCopy(mine_troop.Items, 0, bytes, dest, mine_troop.Count*4);
					dest += mine_troop.Count*4;
                    bytes[dest] = (byte)'|';
					dest += 1;
                    System.Buffer.BlockCopy(_uint_buffer.Items, 0, bytes, dest, _uint_buffer.Count*4);
					frame["troops"] = bytes;
				} else {
					frame["troops"] = System.Convert.FromBase64String(str);
				}
			}
				
			var t = (float)(double)frame ["t"];
			
         
			// A frame fires once elapsed time reaches its t. At most one frame is applied per
			// Update, so a backlog drains one per Unity frame.
			if (Time.time - startTime >= t) {

				index += 1;
				// skill frames go to the in-game page, st frames go to RoomData's skill handler,
				// and any other frame is merged into RoomData as a state update.
				if(frame.ContainsKey("skill")){
					IngamePage.Instance.onRoomSkill(System.Convert.ToInt32(frame ["skill"]));
				} else if(frame.ContainsKey("st")){
					Singleton<RoomData>.Instance.OnRoomSkillEntiry(frame["st"]);
				} else {
					Singleton<RoomData>.Instance.Update (frame);
				}
			}
		} 
	}
}
