/*
 * Runs frame-based delayed callbacks and forwards Unity's Update, LateUpdate and quit messages as
 * events. Each frame, TimeTrigger raises OnUpdate, ticks every Timer by the frame time, then drops
 * the timers that reached zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Game.Timer
{
    public class TimeTrigger : MonoSingleton<TimeTrigger>
    {
        private List<Timer> timerList = new List<Timer>();

        public event Action OnUpdate;
        public event Action OnLateUpdate;
        public event Action OnQuit;

        public void InsertTimer(Timer timer)
        {
            timerList.Add(timer);
        }

        public void RemoveTimer(Timer timer)
        {
            timerList.Remove(timer);
        }

        void Update()
        {
            if (OnUpdate != null) OnUpdate();

            // Ticking a copy lets callbacks insert or remove timers. A timer removed during this
            // loop is still ticked this frame, and one inserted during it waits until the next
            // frame.
            foreach (var item in timerList.ToArray())
            {
                item.Update();
            }

            // Walking backward keeps the remaining indices valid while dead timers are removed.
            for (int i = timerList.Count - 1; i >= 0; i--)
            {
                var item = timerList[i];
                if (item.IsDead)
                {
                    timerList.Remove(item);
                }
            }
        }

        void LateUpdate()
        {
            if (OnLateUpdate != null) OnLateUpdate();
        }

        void OnApplicationQuit()
        {
            if (OnQuit != null) OnQuit();
        }
    }


    public class Timer
    {
        float _delaySec;     // 延时执行
        Action _callback;

        public Timer(float delay, Action callback)
        {
            _delaySec = delay;
            _callback = callback;
        }

        public bool IsDead
        {
            get
            {
                // A delay of zero or less starts dead: it is removed on the next frame without its
                // callback ever running.
                return _delaySec <= 0;
            }
        }

        public void Update()
        {
            if (_delaySec > 0)
            {
                _delaySec -= Time.deltaTime;

                // Fires once, on the frame that crosses zero: a 0.5 second delay at 0.02 seconds
                // per frame fires on the 25th frame.
                if (_delaySec <= 0)
                {
                    if (_callback != null) _callback();
                }
            }
        }
    }
}
