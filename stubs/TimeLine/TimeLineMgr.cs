// Stand-in for the ELVIVIA TimeLine plug-in's manager (see README.md): the timelines it runs, by
// guid, as coroutines on this component; Remove stops one and forgets it.
using System.Collections.Generic;
using UnityEngine;

namespace ELVIVIA.TimeLine
{
    public class TimeLineMgr : MonoBehaviour
    {
        readonly Dictionary<string, Coroutine> timelines = new Dictionary<string, Coroutine>();

        public void Remove(string guid)
        {
            if (timelines.TryGetValue(guid, out Coroutine running) && running != null) StopCoroutine(running);
            timelines.Remove(guid);
        }
    }
}
