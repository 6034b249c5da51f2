/*
 * Static helpers shared by UI, battle and text code. Battle queries read the live team lists on
 * DFE.instance (teamA when isLeft is true, teamB otherwise), skip bosses and dead troops, and
 * usually pick the foremost troop by x: the largest x on teamA, the smallest on teamB.
 * FindFirstTroopInRangeOutRange switches to integer coordinates scaled by FloatToFixed when
 * DFE.FRAME_SYNC_ENABLE is set, and otherwise falls back to its float twin. Most remaining methods
 * stand alone: string checks and masking, Deflate compression with Base64 wrappers, time and
 * number formatting, NGUI markup filtering, and localized skill-effect text. FindTroopsAround and
 * GetLegalString reuse static scratch state across calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CodeStage.AntiCheat.ObscuredTypes;

public class MyUtils
{
	/// <summary>
	/// Pulses a widget by scaling it to 1.2 and tinting it red over 0.15 s. Each tween's finish
	/// callback then starts a second 0.15 s tween back to scale 1 and white. Scale and color are
	/// reset first, so repeated calls start from the same base. go must carry a UIWidget. With
	/// autoFadeout, alpha is reset to 1 and a 2 s fade to 0 starts after a 3 s delay.
	/// </summary>
	public static void Bob(GameObject go, bool autoFadeout = false)
	{
		go.transform.localScale = Vector3.one;
		TweenScale tScale = TweenScale.Begin(go, 0.15f, Vector3.one * 1.2f);
		tScale.AddOnFinished(() =>
		                     {
			tScale = TweenScale.Begin(go, 0.15f, Vector3.one);
		});

		go.GetComponent<UIWidget>().color = Color.white;
		TweenColor tColor = TweenColor.Begin(go, 0.15f, Color.red);
		tColor.AddOnFinished(() =>
		                     {
			tColor = TweenColor.Begin(go, 0.15f, Color.white);
		});

		if (autoFadeout)
		{
			go.GetComponent<UIWidget>().alpha = 1f;
			TweenAlpha tAlpha = TweenAlpha.Begin(go, 2f, 0f, 0f);
			tAlpha.delay = 3f;
		}
	}

	public static bool IsEmail(string input)
	{
		string mobileRegex = @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$";
		return System.Text.RegularExpressions.Regex.IsMatch(input, mobileRegex);
	}

	/// <summary>
	/// Matches exactly eleven digits whose first digit is 1, with no spaces, signs or separators.
	/// </summary>
	public static bool IsChinesePhone(string input)
	{
		string mobileRegex = @"^1\d{10}$";
		return System.Text.RegularExpressions.Regex.IsMatch(input, mobileRegex);
	}

	public static bool IsPhone(string input)
	{
		// Any run of four or more digits passes; a leading '+' or separators fail.
		string mobileRegex = @"^\d{4,}$";
		return System.Text.RegularExpressions.Regex.IsMatch(input, mobileRegex);
	}

	public static bool IsInt(string value)
	{
		// A match does not mean int.Parse will succeed. "", a lone "+" or "-", and digit runs too
		// long for int all match.
		return System.Text.RegularExpressions.Regex.IsMatch(value, @"^[+-]?\d*$");
	}

	public static string Encrypt(string data)
	{
		return data;
	}

	/// <summary>
	/// Produces 32 lowercase hex characters from the MD5 of the UTF-8 bytes.
	/// </summary>
	public static string GetMD5(string sDataIn)
	{
		System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider(); 
		byte[] bytValue, bytHash; 
		bytValue = System.Text.Encoding.UTF8.GetBytes(sDataIn); 
		bytHash = md5.ComputeHash(bytValue); 
		md5.Clear(); 
		string sTemp = string.Empty; 
		for (int i = 0; i < bytHash.Length; i++) { 
			// The "X" format drops leading zeros, so padding keeps every byte two characters wide;
			// for example, 0x0A becomes "A", then "0A", then "0a" after ToLower.
			sTemp += bytHash[i].ToString("X").PadLeft(2, '0'); 
		}
		return sTemp.ToLower();
	}

	public static void PlayTweens(UITweener[] tweens)
	{
		for (int i = 0; i < tweens.Length; i++)
		{
			UITweener tween = tweens[i];
			// Resetting first lets a tween that already finished replay from its start, not from
			// its end state.
			tween.ResetToBeginning();
			tween.PlayForward();
		}
	}

	/// <summary>
	/// Shows only the largest nonzero unit, plus minutes beside hours. For example, 1 day 5 h gives
	/// "day-before" with 1, and 2 h 30 min gives "hour-min-before" with 2 and 30. Spans under a
	/// minute, and negative spans, fall to "just-now".
	/// </summary>
	public static string GetTimeIntervalString(TimeSpan span)
	{
		string ret;
		if (span.Days > 0)
		{
			ret = Localization.Format("day-before", span.Days);
		}
		else if (span.Hours > 0)
		{
			ret = Localization.Format("hour-min-before", span.Hours, span.Minutes);
		}
		else if (span.Minutes > 0)
		{
			ret = Localization.Format("min-before", span.Minutes);
		}
		else
		{
			ret = Localization.Get("just-now");
		}
		return ret;
	}

	public static string FormatTimeSpan(TimeSpan span)
	{
		// Hours come from TotalHours, so spans past a day keep counting: 1 day 2:03:04 prints
		// "26:03:04". Minutes and seconds are the span's components.
		return string.Format("{0}:{1:d2}:{2:d2}", Mathf.FloorToInt((float)span.TotalHours), Mathf.FloorToInt((float)span.Minutes), Mathf.FloorToInt((float)span.Seconds));
	}

	/// <summary>
	/// Splits a second count into h:mm:ss by peeling off whole hours, then whole minutes. For
	/// 3725.7, hour = 1 leaves 125.7, minute = 2 leaves 5.7, and second = 5, giving "1:02:05".
	/// </summary>
	public static string FormatTime(float time)
	{
		int hour = Mathf.FloorToInt(time / 3600f);
		time -= 3600f * hour;
		int minute = Mathf.FloorToInt(time / 60f);
		time -= 60f * minute;
		int second = Mathf.FloorToInt(time);
		return string.Format("{0}:{1:d2}:{2:d2}", hour, minute, second);
	}

	public static string GetGuildPermissionString(GuildMember.Permission permission)
	{
		// The key uses the enum's numeric value, so renumbering Permission changes which text is
		// shown.
		return Localization.Get(string.Format("guild-permission-{0}", (int)permission));
	}

	public static int CompareDateString(string lDate, string rDate)
	{
		// DateTime.Parse uses the current culture and throws on unparseable input.
		DateTime lTime = DateTime.Parse(lDate);
		DateTime rTime = DateTime.Parse(rDate);

		if (lTime < rTime)
		{
			return -1;
		}
		else if (lTime > rTime)
		{
			return 1;
		}
		else
		{
			return 0;
		}
	}

	/// <summary>
	/// Scratch list returned by FindTroopsAround and cleared on each of its calls, so a caller must
	/// copy the result before calling it again.
	/// </summary>
	static List<Troop> _temp_troop_list = new List<Troop>();
	/// <summary>
	/// Checks only the foremost troop. If that one is out of range, the method returns null even
	/// when another troop is inside the range.
	/// </summary>
	public static Troop FindFirstTroopInRange(bool isLeft, Troop origin, float range)
	{
		Troop ret = FindFirstTroop(isLeft);
		if (ret == null)
			return null;
		
		// Compares squared distances to avoid a square root. Origin (0,0), troop (3,4) and range 5
		// give 25 <= 25, so the troop is in range.
		if ((origin._x - ret._x) * (origin._x - ret._x) + (origin._y - ret._y) * (origin._y - ret._y) <= range * range)
			return ret;
		else
			return null;
	}

	/// <summary>
	/// Keeps troops within range of origin and not closer than innerR to attack, then picks the
	/// foremost of those by x.
	/// </summary>
	public static Troop FindFirstTroopInRangeOutRangeOld(bool isLeft, Troop origin, float range, Attack attack, float innerR)
	{
		Troop ret = null;
		List<Troop> list = isLeft ? DFE.instance.teamA : DFE.instance.teamB;
		float dis2 = range * range;
		float innerR2 = innerR * innerR;
		int count = list.Count;
		if (isLeft)
		{
			// Starting at MinValue lets the first qualifying troop win, and later ones replace it
			// only with a strictly larger x, so ties keep the earlier list entry.
			float x = float.MinValue;
			for (int i = 0; i < count; i++)
			{
				Troop target = list[i];
				if (target.isBoss || !target.isAlive)
					continue;

				float d2 = (origin._x - target._x) * (origin._x - target._x) + (origin._y - target._y) * (origin._y - target._y);
				float t2 = (attack._x - target._x) * (attack._x - target._x) + (attack._y - target._y) * (attack._y - target._y);
				// Both bounds are inclusive: a troop exactly range from origin, or exactly innerR
				// from attack, is kept.
				if(dis2 < d2 || t2 < innerR2)
					continue;
				
				if (target._x > x)
				{
					x = target._x;
					ret = target;
				}
			}
		}
		else
		{
			float x = float.MaxValue;
			for (int i = 0; i < count; i++)
			{
				Troop target = list[i];
				if (target.isBoss || !target.isAlive)
					continue;
				
				float d2 = (origin._x - target._x) * (origin._x - target._x) + (origin._y - target._y) * (origin._y - target._y);
				float t2 = (attack._x - target._x) * (attack._x - target._x) + (attack._y - target._y) * (attack._y - target._y);
				if(dis2 < d2 || t2 < innerR2)
					continue;

				if (target._x < x)
				{
					x = target._x;
					ret = target;
				}
			}
		}
		return ret;
	}
	
	public static Troop FindFirstTroopInRangeOutRange(bool isLeft, Troop origin, float range, Attack attack, float innerR)
	{
		// When frame sync is on, the same filter runs on integer fixed-point coordinates instead
		// of floats.
		if(!DFE.FRAME_SYNC_ENABLE)
			return FindFirstTroopInRangeOutRangeOld(isLeft, origin, range, attack, innerR);
		
		Troop ret = null;
		List<Troop> list = isLeft ? DFE.instance.teamA : DFE.instance.teamB;
		// FloatToFixed scales by 1000 and rounds up, so range 1.5 becomes 1500 and dis2 becomes
		// 2,250,000. These are compared with squared differences of _fixedX and _fixedY.
		int rangeFixed = MyUtils.FloatToFixed(range);
		int innerRFixed = FloatToFixed(innerR);
		int dis2 = rangeFixed * rangeFixed;
		int innerR2 = innerRFixed * innerRFixed;
		int count = list.Count;
		if (isLeft)
		{
			int x = int.MinValue;
			for (int i = 0; i < count; i++)
			{
				Troop target = list[i];
				if (target.isBoss || !target.isAlive)
					continue;
				
				float d2 = (origin._fixedX - target._fixedX) * (origin._fixedX - target._fixedX) + (origin._fixedY - target._fixedY) * (origin._fixedY - target._fixedY);
				float t2 = (attack._fixedX - target._fixedX) * (attack._fixedX - target._fixedX) + (attack._fixedY - target._fixedY) * (attack._fixedY - target._fixedY);
				if(dis2 < d2 || t2 < innerR2)
					continue;
				
				if (target._fixedX > x)
				{
					x = target._fixedX;
					ret = target;
				}
			}
		}
		else
		{
			int x = int.MaxValue;
			for (int i = 0; i < count; i++)
			{
				Troop target = list[i];
				if (target.isBoss || !target.isAlive)
					continue;
				
				float d2 = (origin._fixedX - target._fixedX) * (origin._fixedX - target._fixedX) + (origin._fixedY - target._fixedY) * (origin._fixedY - target._fixedY);
				float t2 = (attack._fixedX - target._fixedX) * (attack._fixedX - target._fixedX) + (attack._fixedY - target._fixedY) * (attack._fixedY - target._fixedY);
				if (dis2 < d2 || t2 < innerR2)
					continue;
				
				if (target._fixedX < x)
				{
					x = target._fixedX;
					ret = target;
				}
			}
		}
		return ret;
	}
	
	/// <summary>
	/// Returns the first troop in list order, not the nearest, that lies within range of attack and
	/// whose direction from attack is within about 8 degrees (cosine above 0.99) of direction.
	/// </summary>
	public static Troop FindFrontTroop(bool isLeft, Attack attack, Vector3 direction, float range)
	{
		List<Troop> list = isLeft ? DFE.instance.teamA : DFE.instance.teamB;
		direction.Normalize();
		int count = list.Count;
		Vector3 targetDir = Vector3.zero;
		for (int i = 0; i < count; i++)
		{
			Troop target = list[i];
			if (target.isBoss || !target.isAlive)
				continue;
			// The range test is Manhattan distance in x and y and ignores z, while the angle test
			// below includes z.
			if (Mathf.Abs(attack._x - target._x) + Mathf.Abs(attack._y - target._y) > range)
				continue;
			targetDir.x = target._x - attack._x;
			targetDir.y = target._y - attack._y;
			targetDir.z = target.z - attack.z;
			// If the target sits exactly at attack's position, Unity normalizes it to zero, the
			// dot product is 0 and the troop is skipped.
			targetDir.Normalize();
			float dot = Vector3.Dot(targetDir, direction);
			if (dot > 0.99f)
			{
				return target;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns null when the list holds no living non-boss troop.
	/// </summary>
	public static Troop FindFirstTroop(bool isLeft)
	{
		Troop ret = null;
		List<Troop> list = isLeft ? DFE.instance.teamA : DFE.instance.teamB;

		int count = list.Count;
		if (isLeft)
		{
			float x = float.MinValue;
			for (int i = 0; i < count; i++)
			{
				Troop target = list[i];
				if (target.isBoss || !target.isAlive)
					continue;
				
				if (target._x > x)
				{
					x = target._x;
					ret = target;
				}
			}
		}
		else
		{
			float x = float.MaxValue;
			for (int i = 0; i < count; i++)
			{
				Troop target = list[i];
				if (target.isBoss || !target.isAlive)
					continue;
				
				if (target._x < x)
				{
					x = target._x;
					ret = target;
				}
			}
		}
		return ret;
	}


	/// <summary>
	/// Goes from UTF-8 to raw Deflate to Base64; DecompressStringFromBase64String reverses each
	/// step.
	/// </summary>
	public static string CompressStringToBase64String(string str)
	{
		return Convert.ToBase64String(CompressString(str));
	}

	public static string DecompressStringFromBase64String(string base64Str)
	{
		return DecompressString(Convert.FromBase64String(base64Str));
	}

	public static byte[] CompressString(string str)
	{
		return CompressBytes(System.Text.Encoding.UTF8.GetBytes(str));
	}

	public static byte[] CompressBytes(byte[] str)
	{
		using (System.IO.MemoryStream sorceStream = new System.IO.MemoryStream(str)) {
			sorceStream.Position = 0;
			System.IO.MemoryStream destStream = new System.IO.MemoryStream();
			// leaveOpen keeps destStream usable after the compressor is disposed. Disposing
			// flushes the last compressed block, so ToArray must come after this using block.
			using (Unity.IO.Compression.DeflateStream compressor = new Unity.IO.Compression.DeflateStream(destStream, Unity.IO.Compression.CompressionMode.Compress, true)) {
				byte[] buffer = new byte[1024];
				int size;
				while ((size = sorceStream.Read(buffer, 0, buffer.Length)) > 0) {
					compressor.Write(buffer, 0, size);
				}
			}
			return destStream.ToArray();
		}
	}

	public static string DecompressString(byte[] str)
	{
		return System.Text.Encoding.UTF8.GetString(DecompressBytes(str));
	}
	
	public static byte[] DecompressBytes(byte[] str)
	{
		using (System.IO.MemoryStream sorceStream = new System.IO.MemoryStream(str)) {
			sorceStream.Position = 0;
			System.IO.MemoryStream destStream = new System.IO.MemoryStream();
			// Reads the decompressed output in 1 KB chunks into destStream until Read returns 0.
			using (Unity.IO.Compression.DeflateStream decompressor = new Unity.IO.Compression.DeflateStream(sorceStream, Unity.IO.Compression.CompressionMode.Decompress, true)) {
				byte[] buffer = new byte[1024];
				int size;
				while ((size = decompressor.Read(buffer, 0, buffer.Length)) > 0) {
					destStream.Write(buffer, 0, size);
				}
			}
			return destStream.ToArray();
		}
	}

	/// <summary>
	/// Collects troops inside an axis-aligned box centred on (centerX, centerY) with full widths
	/// rangeX and rangeY. Center (10,0) and rangeX 4 allow x in (8,12). Edges are exclusive.
	/// </summary>
	public static List<Troop> FindTroopsAround(bool isLeft, float centerX, float centerY, float rangeX, float rangeY)
	{
		_temp_troop_list.Clear();
		List<Troop> list = isLeft ? DFE.instance.teamA : DFE.instance.teamB;

		float leftX = centerX - 0.5f * rangeX;
		float rightX = centerX + 0.5f * rangeX;
		float upY = centerY + 0.5f * rangeY;
		float bottomY = centerY - 0.5f * rangeY;
		int count = list.Count;
		for (int i = 0; i < count; i++)
		{
			Troop target = list[i];
			if (target.isBoss || !target.isAlive)
				continue;
			
			if (target._x > leftX && target._x < rightX && target._y > bottomY && target._y < upY)
			{
				_temp_troop_list.Add(target);
			}
		}
		return _temp_troop_list;
	}

	/// <summary>
	/// reColor matches six-hex-digit tags in brackets, reShort one-letter bracket tags from the set
	/// biudm, and reIcon listed names in parentheses; all ignore case.
	/// </summary>
	static System.Text.RegularExpressions.Regex reColor = new System.Text.RegularExpressions.Regex(@"\[[0123456789abcdef]{6}\]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
	static System.Text.RegularExpressions.Regex reShort = new System.Text.RegularExpressions.Regex(@"\[[biudm]\]", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
	static System.Text.RegularExpressions.Regex reIcon = new System.Text.RegularExpressions.Regex(@"\((v|g|c|dgold|dexp|exp|income|money|population|score|chip|sig|gly|send|dust|e|chip2)\)", System.Text.RegularExpressions.RegexOptions.IgnoreCase);

	public static bool CheckBBCode(string data)
	{
		if (reColor.IsMatch(data) || reShort.IsMatch(data) || reIcon.IsMatch(data))
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Drops every span from '[' through the next ']' regardless of its content. An unclosed '['
	/// and the rest of the text are kept. "a[ff0000]b[c" gives "ab[c". In "[[x]]", the inner '[' is
	/// swallowed and the final ']' survives.
	/// </summary>
	public static string ClearSuspectedBBCode(string data)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		char[] chars = data.ToCharArray();
		int pos = 0;
		bool concat = false;
		for (int i = 0; i < chars.Length; i++)
		{
			char c = chars[i];
			if (concat)
			{
				if (c == ']')
				{
					pos = i;
					concat = false;
				}
			}
			else
			{
				if (c == '[')
				{
					pos = i;
					concat = true;
				}
				else
				{
					sb.Append(c);
				}
			}
		}

		if (concat)
		{
			sb.Append(data.Substring(pos));
		}

		return sb.ToString();
	}

	/// <summary>
	/// Shuffles in place by swapping each position with a random index drawn from the whole list;
	/// Random.Range's integer upper bound is exclusive.
	/// </summary>
	public static void ListRandom(List<int> myList)
	{
		for (int i = 0; i < myList.Count; i++)
		{
			int r = UnityEngine.Random.Range(0, myList.Count);
			int tmp = myList[i];
			myList[i] = myList[r];
			myList[r] = tmp;
		}
	}

	static string[] _roman_alpha = new string[]{"Ⅰ", "Ⅱ", "Ⅲ", "Ⅳ", "Ⅴ", "Ⅵ", "Ⅶ", "Ⅷ", "Ⅸ", "Ⅹ", "Ⅺ", "Ⅻ"};
	/// <summary>
	/// Maps 1–12 to single Unicode Roman numeral characters; anything else returns "?".
	/// </summary>
	public static string Arabit2Roman(int num)
	{
		if (num < 1 || num > _roman_alpha.Length)
			return "?";
		return _roman_alpha[num - 1];
	}

	public static string NicknameFormat(string nickname)
	{
		if (string.IsNullOrEmpty(nickname))
			return string.Empty;

		var format = nickname.Replace("\n", string.Empty);
		format = format.Replace("\r", string.Empty);
		return format;
	}

	/// <summary>
	/// Keeps the first and last character around four stars: "Tom" gives "T****m", a single
	/// character gives it followed by "****", and "" gives "****".
	/// </summary>
	public static string NicknameHide(string nickname)
	{
		string head = nickname.Length > 0 ? nickname.Substring(0, 1) : string.Empty;
		string tail = nickname.Length > 1 ? nickname.Substring(nickname.Length - 1) : string.Empty;
		return string.Format("{0}****{1}", head, tail);
	}

	public static string[] quality_colors = new string[]{"[FFFFFF]", "[49B449]", "[51F8FF]", "[B483E1]", "[FFBD2B]"};
	public static string GetQualityDisplay(int level)
	{
		// The format string uses only argument {2}, so the output is the localized
		// "item_quality_<level>" text. The other lookups still run, and quality_colors[level - 1]
		// throws for a level outside 1–5.
		string ret = string.Format("{2}", Localization.Get("item_quality"), quality_colors[level - 1], Localization.Get("item_quality_" + level.ToString()));
		return ret;
	}

	/// <summary>
	/// Snaps values within 0.0001 of an integer to it; otherwise rounds to two decimals. So 2.99997
	/// gives 3 and 1.2345 gives 1.23.
	/// </summary>
	public static float GetNoErrorFloatDisplay(float f)
	{
		int ceil = Mathf.CeilToInt(f);
		int floor = Mathf.FloorToInt(f);
		if (ceil - f < 0.0001f)
			return ceil;
		if (f - floor < 0.0001f)
			return floor;
		f = Mathf.Round(f * 100f) / 100f;
		return f;
	}

	public static long Sec2Tick(float secs)
	{
		// A TimeSpan tick is 100 ns, so 1.5 s becomes 15,000,000 ticks.
		return (long)(secs * 1e+07f);
	}

	/// <summary>
	/// Reads the first six characters as RRGGBB and ignores the rest; alpha stays 1 from black. All
	/// three pairs are parsed before any channel is set, so a short or unparseable code returns
	/// plain black. "FF8000" gives roughly (1, 0.502, 0).
	/// </summary>
	public static Color GetColorFromCode(string colorCode)
	{
		Color ret = Color.black;
		if (colorCode.Length < 6)
			return ret;
		string red = colorCode.Substring(0, 2);
		string green = colorCode.Substring(2, 2);
		string blue = colorCode.Substring(4, 2);

		try
		{
			int r = int.Parse(red, System.Globalization.NumberStyles.HexNumber);
			int g = int.Parse(green, System.Globalization.NumberStyles.HexNumber);
			int b = int.Parse(blue, System.Globalization.NumberStyles.HexNumber);
			ret.r = Mathf.Clamp(r / 255.0f, 0.0f, 1.0f);
			ret.g = Mathf.Clamp(g / 255.0f, 0.0f, 1.0f);
			ret.b = Mathf.Clamp(b / 255.0f, 0.0f, 1.0f);
		}
		catch {}
		return ret;
	}

	public static Color GetColor(int r, int g, int b, int a = 255)
	{
		// No clamping, so inputs outside 0–255 give components outside 0–1.
		return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
	}

	public static string HidePhoneString(string phone)
	{
		if (phone.Length < 6)
			return "***********";
		
		// Keeps three characters at each end: an 11-digit number shows its first three, "*****",
		// then its last three.
		return phone.Substring(0, 3) + "*****" + phone.Substring(phone.Length - 3);
	}

	public static string HideEmailString(string email)
	{
		int at = email.IndexOf('@');
		if (at < 0)
			return "****@*.*";
		if (at < 2)
			return "****" + email.Substring(at);
		if (at < 4)
			return email.Substring(0, 1) + "****" + email.Substring(at);
		return email.Substring(0, 2) + "****" + email.Substring(at - 2);
	}

	/// <summary>
	/// Lower-cases two-letter codes, e.g. "CN" gives "cn_32". Empty input, "zz" and longer names
	/// give "unknow_32"; a single character passes through.
	/// </summary>
	public static string GetCountrySprite(string countryName)
	{
		if(string.IsNullOrEmpty(countryName))
		{
			countryName = "unknow";
		}
		else
		{
			countryName = countryName.ToLower();
			if(countryName.Equals("zz") || countryName.Length > 2)
				countryName = "unknow";
		}
		
		return countryName + "_32";
	}

	/// <summary>
	/// Returns null unless checkTime is at least 10 minutes after baseTime. Otherwise the format
	/// depends on the server's Now: full date in a different year, month-day when only the day
	/// differs, and time only on the same day.
	/// </summary>
	public static string CheckTimeInfo(DateTime checkTime, DateTime baseTime)
	{
		if(baseTime >= checkTime)
			return null;
		if((checkTime - baseTime).TotalMinutes < 10)
			return null;
		DateTime localTime = Singleton<ServerData>.Instance.Now;
		if(checkTime.Year != localTime.Year)
		{
			return checkTime.ToString("yyyy-MM-dd HH:mm");
		}
		else if(checkTime.DayOfYear != localTime.DayOfYear)
		{
			return checkTime.ToString("MM-dd HH:mm");
		}
		else
		{
			return checkTime.ToString("HH:mm");
		}
	}

	/// <summary>
	/// Types 5 and 6 count as both heavy and lite; 1–2 are heavy only and 3–4 lite only, see
	/// isGlyphsToLite.
	/// </summary>
	public static bool isGlyphsToHeavy(int antiType)
	{
		if(antiType == 1 ||
		   antiType == 2 ||
		   antiType == 5 ||
		   antiType == 6)
			return true;
		return false;
	}

	public static bool isGlyphsToLite(int antiType)
	{
		if(antiType == 3 ||
		   antiType == 4 ||
		   antiType == 5 ||
		   antiType == 6)
			return true;
		return false;
	}

	/// <summary>
	/// Scratch arguments that GetLegalString passes by ref to NGUIText.ParseSymbol; their values
	/// are ignored and carry over between calls.
	/// </summary>
	static BetterList<Color> _temp_colors = new BetterList<Color>();
	static bool _temp_premultiply = false;
	static int _temp_sub = 0;
	static bool _temp_bold = false;
	static bool _temp_italic = false;
	static bool _temp_underline = false;
	static bool _temp_strike = false;
	static bool _temp_ignoreColor = false;

	public static string GetResourceDisplay(string data)
	{
		string ret = data;
		if (data.Contains("|"))
		{
			int split = data.IndexOf("|");
			// Splits at the first '|' only: "gold|100" gives "(gold)100", the parenthesized form
			// reIcon looks for.
			ret = string.Format("({0}){1}", data.Substring(0, split), data.Substring(split + 1));
		}
		return ret;
	}

	/// <summary>
	/// Higher glyph levels get higher frame numbers: 12 gives frame 3, and 0 or below gives frame
	/// 1.
	/// </summary>
	public static string GetTroopFrame(int glyphsLv)
	{
		if(glyphsLv >= 30)
			return "icon_frame_s_7";
		if(glyphsLv >= 25)
			return "icon_frame_s_6";
		if(glyphsLv >= 20)
			return "icon_frame_s_5";
		if(glyphsLv >= 15)
			return "icon_frame_s_4";
		if(glyphsLv >= 10)
			return "icon_frame_s_3";
		if(glyphsLv >= 1)
			return "icon_frame_s_2";
		return "icon_frame_s_1";
	}

	public static void MoveAway(MonoBehaviour unused)
	{
		unused.gameObject.SetActive(false);
	}

	/// <summary>
	/// Returns a copy in which NGUI markup, font symbols and, optionally, characters missing from
	/// the font become '*'. Characters in exceptChars pass through first, and control characters
	/// are dropped.
	/// </summary>
	public static string GetLegalString(string value, UIFont font, bool banNoGlyph = true, string exceptChars = "")
	{
		if (string.IsNullOrEmpty(value))
			return string.Empty;
		if (font == null)
			return string.Empty;

		string text = value;
		// Sets NGUIText's static font, which GetSymbol and GetGlyph consult; it is left set after
		// return.
		NGUIText.bitmapFont = font;
		int length = text.Length;
		string result = string.Empty;
		for (int i = 0; i < length; i++)
		{
			char c = text[i];
			if (exceptChars.Contains(c.ToString()))
			{
				result += c;
				continue;
			}
			if (c == '\n' || c < ' ')
				continue;

			if (NGUIText.ParseSymbol(text, ref i, _temp_colors, _temp_premultiply, ref _temp_sub, ref _temp_bold, ref _temp_italic, ref _temp_underline, ref _temp_strike, ref _temp_ignoreColor))
			{
				// ParseSymbol advances i past the tag it consumed. The decrement offsets the
				// loop's increment, so scanning resumes on the next character.
				i--;
				result += '*';
				continue;
			}

			BMSymbol symbol = NGUIText.GetSymbol(text, i, length);
			if (symbol != null)
			{
				// A symbol spans several characters, so skip all of them and emit a single '*'.
				i += symbol.length - 1;
				result += '*';
				continue;
			}

			if (banNoGlyph && NGUIText.GetGlyph(c, 65, 1f) == null)
			{
				result += '*';
				continue;
			}
			result += c;
		}
		return result;
	}

	/// <summary>
	/// Rounds to decimalNum places: 3.14159 with 2 uses mul 100, giving 314 and then 3.14.
	/// decimalNum &lt;= 0 rounds to an integer.
	/// </summary>
	public static float GetFloatFormat(float value, int decimalNum)
	{
		if(decimalNum <= 0)
			return Mathf.RoundToInt(value);
		float mul = Mathf.Pow(10, decimalNum);
		return Mathf.RoundToInt(value * mul) / mul;
	}

	public static string GetEffectDesc(HeroSkillBase.SkillType type, float value, string targetString, string targetColorCode = "", string valueColorCode = "")
	{
		return _getEffectDesc(type, value, targetString, targetColorCode, valueColorCode, false);
	}

	public static string GetDetailEffectDesc(HeroSkillBase.SkillType type, float value, string targetString, string targetColorCode = "", string valueColorCode = "")
	{
		return _getEffectDesc(type, value, targetString, targetColorCode, valueColorCode, true);
	}

	/// <summary>
	/// Chooses a localization key and value text by effect type. Flat types show the raw value to
	/// three decimals. Fraction-stored types are scaled by 100, so Multiply_HP 0.25 shows "25%".
	/// Increase_Critical, the hero, dodge, hit and anti-crit types, and, unlike the other Multiply
	/// cases, Multiply_Move_Speed show the value unscaled with '%'.
	/// </summary>
	private static string _getEffectDesc(HeroSkillBase.SkillType type, float value, string targetString, string targetColorCode, string valueColorCode, bool isDetail)
	{
		string description = string.Empty;
		string target = string.Empty;
		string valueString = string.Empty;
		switch(type)
		{
		case HeroSkillBase.SkillType.Increase_HP:
		case HeroSkillBase.SkillType.Increase_ATK_To_Lite:
		case HeroSkillBase.SkillType.Increase_ATK_To_Heavy:
		case HeroSkillBase.SkillType.Increase_ATK_Range:
		case HeroSkillBase.SkillType.Increase_ATK_Speed:
		case HeroSkillBase.SkillType.Increase_Move_Speed:
		case HeroSkillBase.SkillType.Increase_Income:
		case HeroSkillBase.SkillType.Decrease_Cost:
		case HeroSkillBase.SkillType.Decrease_Population:
		case HeroSkillBase.SkillType.Heal:
		case HeroSkillBase.SkillType.Decrease_Hurt_Value:
		case HeroSkillBase.SkillType.Increase_Damage_Lite_Value:
		case HeroSkillBase.SkillType.Increase_Damage_Heavy_Value:
		case HeroSkillBase.SkillType.Increase_ATK:
		case HeroSkillBase.SkillType.Increase_Armor:
			description = string.Format("skill_des_{0}", (int)type);
			valueString = string.Format("{0}", MyUtils.GetFloatFormat(value, 3));
			break;
		case HeroSkillBase.SkillType.Increase_Critical:
			description = string.Format("skill_des_{0}", (int)type);
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value, 3));
			break;
		case HeroSkillBase.SkillType.Increase_Damage_Value:
			description = string.Format("skill_des_{0}", (int)type);
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value * 100f, 2));
			break;
		case HeroSkillBase.SkillType.Multiply_HP:
			description = "skill_des_101";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value * 100f, 2));
			break;
		case HeroSkillBase.SkillType.Multiply_ATK_To_Lite:
			description = "skill_des_102";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value * 100f, 2));
			break;
		case HeroSkillBase.SkillType.Multiply_ATK_To_Heavy:
			description = "skill_des_103";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value * 100f, 2));
			break;
		case HeroSkillBase.SkillType.Multiply_Move_Speed:
			description = "skill_des_106";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value, 3));
			break;
		case HeroSkillBase.SkillType.Multiply_ATK_Range:
			description = "skill_des_104";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value * 100f, 2));
			break;
		case HeroSkillBase.SkillType.Multiply_ATK_Speed:
			description = "skill_des_105";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value * 100f, 2));
			break;
		case HeroSkillBase.SkillType.Increase_Damage_To_Hero:
			description = "skill_des_207";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value, 2));
			break;
		case HeroSkillBase.SkillType.Decrease_Damage_To_Hero:
			description = "skill_des_208";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value, 2));
			break;
		case HeroSkillBase.SkillType.Increase_Dodge:
			description = "skill_des_118";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value, 2));
			break;
		case HeroSkillBase.SkillType.Increase_Hit:
			description = "skill_des_119";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value, 2));
			break;
		case HeroSkillBase.SkillType.Increase_Anti_Cri:
			description = "skill_des_120";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value, 2));
			break;
		case HeroSkillBase.SkillType.Increase_Anti_Cri_Damage:
			description = "skill_des_121";
			valueString = string.Format("{0}%", MyUtils.GetFloatFormat(value, 2));
			break;
		}
		if(isDetail)
			description = description.Replace("skill_des", "skill_detail_des");

		if (targetString.Equals("all"))
		{
			target = Localization.Get("skill_target_all");
		}
		else if(targetString.Equals("hero"))
		{
			target = Localization.Get("skill_target_hero");
		}
		else if(targetString.Contains("anti"))
		{
			// "antiN" names anti-type N; Int32.Parse throws if what is left after removing "anti"
			// is not an integer.
			string antiStr = targetString.Replace("anti", string.Empty);
			int anti = System.Int32.Parse(antiStr);
			target = Localization.Format("skill_target_anti_type", Localization.Get(string.Format("anti-type-{0}", anti)));
		}
		else 
			target = "  ";

		// Wraps the text in an NGUI color tag only when a code is given.
		target = string.IsNullOrEmpty(targetColorCode) ? target : string.Format("[{0}]{1}[-]", targetColorCode, target);
		valueString = string.IsNullOrEmpty(valueColorCode) ? valueString : string.Format("[{0}]{1}[-]", valueColorCode, valueString);
		// The localized pattern receives the target as {0} and the value as {1}.
		return Localization.Format(description, target, valueString);
	}

	/// <summary>
	/// Uses the same target syntax as _getEffectDesc: "all", "hero" and "antiN" return Grid's
	/// lists, with N counted from 1. Any other string is parsed as an int array into a new list,
	/// and null is returned if parsing fails.
	/// </summary>
	public static List<ObscuredInt> GetEffectTargetList(string target)
	{
		if (target.Equals("all"))
		{
			return Grid.troopAll;
		} 
		else if(target.Equals("hero"))
		{
			return Grid.heroAll;
		}
		else if(target.Contains("anti"))
		{
			string antiStr = target.Replace("anti", string.Empty);
			int anti = System.Int32.Parse(antiStr);
			return Grid.antiTypeAll[anti - 1];
		}
		else
		{
			try
			{
				List<ObscuredInt> temp = new List<ObscuredInt>();
				int[] li = DataParser.DeserializeObject<int[]>(target);
				foreach (int l in li)
				{
					temp.Add(l);
				}
				return temp;
			}
			catch
			{
			}
		}
		return null;
	}

	/// <summary>
	/// Walks up from fromTrans and returns the ancestor directly under root, or fromTrans itself if
	/// its parent is root. If root is not an ancestor, the topmost transform is returned.
	/// </summary>
	public static Transform FindUIRootNode(Transform root, Transform fromTrans)
	{
		Transform parentTrans = fromTrans;
		while(parentTrans.parent != null)
		{
			if(parentTrans.parent == root)
				break;
			parentTrans = parentTrans.parent;
		}
		return parentTrans;
	}

	public static bool IsTopView(string rootName)
	{
		// The top popup, when any is open, counts as the top view ahead of the current page.
		if(MyPage.root.popups.Count > 0)
		{
			MyPage top = MyPage.root.popups.Peek();
			return top.name.Equals(rootName);
		}
		else if(MyPage.root.currentPage != null)
		{
			return MyPage.root.currentPage.name.Equals(rootName);
		}
		return false;
	}

	/// <summary>
	/// Sums values per key from "key|value" items joined by '#': "gold|100#exp|5#gold|20" gives
	/// gold 120 and exp 5. Items without '|' are skipped, and an unparseable value adds 0.
	/// </summary>
	public static Dictionary<string, int> GetRewardDic(string data)
	{
		Dictionary<string, int> reward = new Dictionary<string, int>();
		string[] items = data.Split('#');
		foreach(string item in items)
		{
			if(!item.Contains("|"))
				continue;
			
			string[] kv = item.Split('|');
			string key = kv[0];
			int value;
			int.TryParse(kv[1], out value);
			if(reward.ContainsKey(key))
			{
				reward[key] = reward[key] + value;
			}
			else
			{
				reward[key] = value;
			}
		}
		return reward;
	}
	
	public static int FloatToFixed(float v)
	{
		// Scales by 1000 and rounds up: 1.2345 gives 1235, and -1.2345 gives -1234.
		return Mathf.CeilToInt(v * 1000f);
	}

	public static float FixedToFloat(int v)
	{
		// Divides without rounding, so 1235 gives 1.235.
		return v / 1000f;
	}
}
