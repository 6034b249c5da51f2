using UnityEngine;

namespace Game.GTime
{
    /// <summary>
    /// Compares how fast a game's time passes here with the server's game time. A device clock that
    /// runs much faster than the server's (a speed hack) is caught as cheating.
    /// </summary>
    public class GameTimeMgr : Singleton<GameTimeMgr>
    {
        // Seconds the device may run ahead, and how much faster it may run, before it is caught.
        private const float TOLERANCE = 30f;
        private const float MAX_RATE = 1.5f;

        private bool _started;
        private float _localStart;
        private int _serverStart;

        /// <summary>
        /// Forgets the game's times; the next CheckTime starts the comparison.
        /// </summary>
        public void Reset()
        {
            _started = false;
        }

        /// <summary>
        /// Takes the server's game time, in milliseconds.
        /// </summary>
        public void CheckTime(int serverGameTime)
        {
            float local = Time.realtimeSinceStartup;
            if (!_started)
            {
                _started = true;
                _localStart = local;
                _serverStart = serverGameTime;
                return;
            }
            float localElapsed = local - _localStart;
            float serverElapsed = (serverGameTime - _serverStart) * 0.001f;
            if (localElapsed > serverElapsed + TOLERANCE && localElapsed > serverElapsed * MAX_RATE)
            {
                _started = false;
                SpeedHackDectecting.CatchCheater();
            }
        }
    }
}
