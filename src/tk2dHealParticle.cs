/*
 * Drives a small heal particle effect. Particles spawn in random bursts near the origin, rise at a
 * fixed speed, fade out and change scale over a random lifetime. Update ages and moves the
 * entries, spawns a burst when the timer runs out, then copies each entry into the inherited
 * points array at the same index.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class tk2dHealParticle : tk2dParticleBase
{
    /// <summary>
    /// State of one live particle. It is a struct, so Update writes each changed copy back into the
    /// list.
    /// </summary>
    public struct HealPointData
    {
        public Vector2 localPos;
        public Vector2 speed;
        public float lifeTime;
        public float totalLifeTime;
        public Vector2 startScale;
        public Vector2 endScale;
    }

    private const float CREATE_INTERVAL_MIN = 0.05f;
    private const float CREATE_INTERVAL_MAX = 0.15f;
    private const int CREATE_NUM_MIN = 1;
    private const int CREATE_NUM_MAX = 3;

    private const float LIFE_TIME_MIN = 0.30f;
    private const float LIFE_TIME_MAX = 0.60f;


    private float createTimer;

    private List<HealPointData> dataList = new List<HealPointData>();


    /// <summary>
    /// Randomizes the first spawn delay between 0.05 and 0.15 seconds.
    /// </summary>
    private void Start()
    {
        createTimer = UnityEngine.Random.Range(CREATE_INTERVAL_MIN, CREATE_INTERVAL_MAX);
    }

    protected override void Update()
    {
        // Walks backward so that RemoveAt does not skip the next entry.
        for (int i = dataList.Count - 1; i >= 0; --i)
        {
            var data = dataList[i];
            data.lifeTime -= Time.deltaTime;
            if (data.lifeTime <= 0)
            {
                dataList.RemoveAt(i);
            }
            else
            {
                data.localPos += data.speed * Time.deltaTime;
                dataList[i] = data;
            }
        }

        createTimer -= Time.deltaTime;
        if (createTimer <= 0)
        {
            CreateParticle();
        }

        for (int itr = 0; itr < dataList.Count; ++itr)
        {
            tk2dPartilePoint point = points[itr];
            // The remaining-life fraction runs from 1 to 0, so alpha fades out and scale moves
            // from startScale toward endScale. At half life, alpha is 0.5.
            point.color.a = dataList[itr].lifeTime / dataList[itr].totalLifeTime;
            point.localPos = dataList[itr].localPos;
            point.scale = Vector2.Lerp(dataList[itr].endScale, dataList[itr].startScale,
                dataList[itr].lifeTime / dataList[itr].totalLifeTime);
            points[itr] = point;
        }
    }

    private void CreateParticle()
    {
        // Unity's integer Range excludes its upper bound, so each burst makes one or two
        // particles.
        int createNum = UnityEngine.Random.Range(CREATE_NUM_MIN, CREATE_NUM_MAX);
        for (int i = 0; i < createNum; ++i)
        {
            CreateOne();
        }

        createTimer = UnityEngine.Random.Range(CREATE_INTERVAL_MIN, CREATE_INTERVAL_MAX);
    }

    private void CreateOne()
    {
        // Stops at maxNum, ten live particles.
        if (dataList.Count >= maxNum)
        {
            return;
        }

        HealPointData data;
        // x starts between -0.05 and CREATE_INTERVAL_MIN (0.05), and the particle rises at
        // LIFE_TIME_MIN (0.30) units per second.
        data.localPos = new Vector2(UnityEngine.Random.Range(-0.05f, CREATE_INTERVAL_MIN),
            UnityEngine.Random.Range(-0.01f, 0.02f));
        data.speed = new Vector2(0, LIFE_TIME_MIN);
        data.totalLifeTime = data.lifeTime = UnityEngine.Random.Range(LIFE_TIME_MIN, LIFE_TIME_MAX);
        data.startScale = Vector2.one * UnityEngine.Random.Range(0.9f, 1.0f);
        data.endScale = Vector2.one * UnityEngine.Random.Range(LIFE_TIME_MIN, 5f);
        dataList.Add(data);
    }

    public override int maxNum
    {
        get { return 10; }
    }

    public override int curNum
    {
        get { return dataList.Count; }
    }
}
