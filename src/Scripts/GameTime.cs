using UnityEngine;

// Clock of play time since the game started, in whole seconds, leaving out the time it was paused (ads).
public static class GameTime
{
    static float startTime;
    static float pausedAt;
    static float pausedTotal;
    static bool isPaused;

    public static void StartTimer()
    {
        startTime = Time.realtimeSinceStartup;
        pausedTotal = 0f;
        isPaused = false;
    }

    public static void PauseTimer()
    {
        if (!isPaused)
        {
            isPaused = true;
            pausedAt = Time.realtimeSinceStartup;
        }
    }

    public static void ContinueTimer()
    {
        if (isPaused)
        {
            isPaused = false;
            pausedTotal += Time.realtimeSinceStartup - pausedAt;
        }
    }

    public static int GetTime()
    {
        float now = isPaused ? pausedAt : Time.realtimeSinceStartup;
        return (int)(now - startTime - pausedTotal);
    }
}
