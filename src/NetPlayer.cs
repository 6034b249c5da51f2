using UnityEngine;

/// <summary>
/// A room player's resources as the server last sent them, with how long ago that was: Refresh
/// takes the server's values, Update ages them by the frame's time.
/// </summary>
public class NetPlayer
{
    public int playerUserId;
    public int money;
    public float income;
    public int population;
    public float sinceRefresh;

    public void Refresh(int playerUserId, int money, float income, int population)
    {
        this.playerUserId = playerUserId;
        this.money = money;
        this.income = income;
        this.population = population;
        sinceRefresh = 0f;
    }

    public void Update()
    {
        sinceRefresh += Time.deltaTime;
    }
}
