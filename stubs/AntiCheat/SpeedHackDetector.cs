// Stand-in for CodeStage Anti-Cheat Toolkit's speed-hack detector: see README.md.
using System;
using System.Diagnostics;
using UnityEngine;

namespace CodeStage.AntiCheat.Detectors
{
    /// <summary>
    /// Once started, and while enabled, measures each interval of the wall clock against how far
    /// Time.unscaledTime ran in it. Game time running faster than the wall clock by more than the
    /// tolerance calls the detection callback once; detection then stops until started again.
    /// Time spent disabled is not counted.
    /// </summary>
    public class SpeedHackDetector : MonoBehaviour
    {
        static SpeedHackDetector instance;

        /// <summary>Wall-clock seconds in each check.</summary>
        public float interval = 1f;
        /// <summary>How much faster than the wall clock game time may run, as a fraction.</summary>
        public float tolerance = 0.2f;

        readonly Stopwatch wallClock = new Stopwatch();
        float gameTimeAtStart;
        Action detectionCallback;

        /// <summary>The scene's detector, made on a new object if the scene has none.</summary>
        public static SpeedHackDetector Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = FindObjectOfType<SpeedHackDetector>();
                    if (instance == null) instance = new GameObject("Speed Hack Detector").AddComponent<SpeedHackDetector>();
                }
                return instance;
            }
        }

        /// <summary>Arms the scene's detector with the callback for a detection, and enables it.</summary>
        public static void StartDetection(Action callback)
        {
            SpeedHackDetector detector = Instance;
            detector.detectionCallback = callback;
            detector.wallClock.Reset();
            detector.enabled = true;
        }

        // Measuring starts at the next frame, in step with the game clock: an enable in the middle
        // of a long frame must not count the rest of that frame as game time run ahead.
        void OnEnable()
        {
            wallClock.Reset();
        }

        void Restart()
        {
            gameTimeAtStart = Time.unscaledTime;
            wallClock.Restart();
        }

        void Update()
        {
            if (detectionCallback == null) return;
            if (!wallClock.IsRunning)
            {
                Restart();
                return;
            }
            double wall = wallClock.Elapsed.TotalSeconds;
            if (wall < interval) return;
            double game = Time.unscaledTime - gameTimeAtStart;
            if (game > wall * (1.0 + tolerance))
            {
                Action callback = detectionCallback;
                detectionCallback = null;
                callback();
                return;
            }
            Restart();
        }
    }
}
