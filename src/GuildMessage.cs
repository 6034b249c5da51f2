using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// A guild message; type (tp) 0 is a chat (msg), 1 an ask for chips of the hero chip, 23 a gift
/// packet that num members can claim once each. The sender is pn with hero ph at level hlv and
/// skill level slv.
/// </summary>
[Serializable]
public class GuildMessage
{
    // One claim of a gift packet, by a member like the sender's fields.
    [Serializable]
    public class Claim
    {
        public int ph;
        public int hlv;
        public int slv;
        public string pn;
        [JsonConverter(typeof(DateTimeConverter))]
        public DateTime rt;
    }

    public int id;
    public int tp;
    public int ph;
    public int hlv;
    public int slv;
    public string pn;
    public string msg;
    public int chip;
    // Reward of one claim, as "key|amount#key|amount".
    public string bonus;
    public int num;
    // Claims by player id.
    public Dictionary<int, Claim> rec = new Dictionary<int, Claim>();
    // Created and last updated.
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime ca;
    [JsonConverter(typeof(DateTimeConverter))]
    public DateTime up;
}
