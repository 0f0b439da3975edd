/*
 * Drives game time each frame and formats world time for display. UpdateTime maps the world's
 * pause flag and selected speed onto Unity's time scale and advances world time by the scaled
 * frame time. It also handles the pause key, mutes sound effects while paused and shows a
 * notification when the day count rises. The string helpers and IsNight split a time in seconds
 * into days and hours using Game.Settings.SecondsPerDay. Pause keeps a pause made by the player
 * from being lifted by system calls.
 */
using I2.Loc;
using I2.Loc.SimpleJSON;
using System;
using UnityEngine;

public static class TimeSystem
{
    public static void Init(World world)
    {
        // Copying the loaded day count prevents a new-day notification on the first update.
        world.Time.PreviousDays = world.Time.Days;
        
        SetTimeScale(world, 1);
    }

    public static void UpdateTime(World world)
    {
        Time.timeScale = world.Time.IsPaused ? 0 : world.Time.SelectedTimeScale;
        // Scaling the physics step with the time scale keeps the number of physics steps per real
        // second constant; at speed 4 the step is 0.08 s.
        Time.fixedDeltaTime = 0.02f * Time.timeScale;
        
        world.Time.UnscaledDeltaTime = Time.unscaledDeltaTime;

        // Scaled delta time is used, so world time stops while paused and runs faster at higher
        // speeds. TimeInSeconds is its floor.
        world.Time.Time += Time.deltaTime;
        world.Time.TimeInSeconds = (int)Math.Floor(world.Time.Time);

        // The pause key is ignored while the console is open. A key press counts as manual, so
        // system unpauses cannot undo it.
        if (Game.SceneReferences.Console.IsActive is false && UISystem.GetButton(InputMap.PauseGame).ReleasedThisFrame())
        {
            Pause(world, !IsPaused(world), true);
        }

        world.Time.DeltaTime = Time.deltaTime;

        if (IsPaused(world))
        {
            // A volume of zero ends up at -80 dB through the clamp, since Log10 of 0 is negative
            // infinity.
            GameSettings.Instance.MainMixer.SetFloat("SFXVolume", PercentageToDecibel(0f));
        }
        else
        {
            GameSettings.Instance.MainMixer.SetFloat("SFXVolume", PercentageToDecibel(GameSettings.Instance.SfxVolume));
        }

        // Comparing with last frame's day count gives one notification per rise.
        if (world.Time.Days > world.Time.PreviousDays)
        {
            UISystem.ShowNotification(world, Game.Settings.Notifications.NewDay, "Day", world.Time.Days.ToString());
        }

        world.Time.PreviousDays = world.Time.Days;
    }

    public static string GetDateString(double worldTime)
    {
        // Hours is the hour within the day and days counts whole days. With 600 seconds per day,
        // 1350 seconds is 2.25 days, which gives day 2 and hour 06.
        TimeSpan time = TimeSpan.FromDays(worldTime / Game.Settings.SecondsPerDay);
        int hours = time.Hours;
        int days = (int)Math.Floor(worldTime) / Game.Settings.SecondsPerDay;

        string timeText = LocalizationManager.GetTranslation("Common/Time/TotalTime");

        LocalizationManager.ApplyLocalizationParams(ref timeText, "Hours", hours.ToString("D2"));
        LocalizationManager.ApplyLocalizationParams(ref timeText, "Days", days.ToString("F0"));

        timeText = LocalizationManager.FixRTL_IfNeeded(timeText);

        return $"{timeText}";
    }

    public static string GetTimeString(double worldTime)
    {
        TimeSpan time = TimeSpan.FromDays(worldTime / Game.Settings.SecondsPerDay);
        int hours = time.Hours;
        int days = (int)Math.Floor(worldTime) / Game.Settings.SecondsPerDay;

        string durationText = LocalizationManager.GetTranslation("Common/Time/DurationTime");

        LocalizationManager.ApplyLocalizationParams(ref durationText, "Hours", hours.ToString("D2"));
        LocalizationManager.ApplyLocalizationParams(ref durationText, "Days", days.ToString("F0"));

        durationText = LocalizationManager.FixRTL_IfNeeded(durationText);

        return $"{durationText}";
    }

    /// <summary>
    /// Float version of the double overload, with the same day and hour split.
    /// </summary>
    public static string GetTimeString(float worldTime)
    {
        TimeSpan time = TimeSpan.FromDays(worldTime / Game.Settings.SecondsPerDay);
        int hours = time.Hours;
        int days = Mathf.FloorToInt(worldTime) / Game.Settings.SecondsPerDay;

        string durationText = LocalizationManager.GetTranslation("Common/Time/DurationTime");

        LocalizationManager.ApplyLocalizationParams(ref durationText, "Hours", hours.ToString("D2"));
        LocalizationManager.ApplyLocalizationParams(ref durationText, "Days", days.ToString("F0"));

        durationText = LocalizationManager.FixRTL_IfNeeded(durationText);

        return $"{durationText}";

    }

    public static string GetTimeOfDayString(double worldTime)
    {
        TimeSpan time = TimeSpan.FromDays(worldTime / Game.Settings.SecondsPerDay);
        int hours = time.Hours; // to preserve 24 hour value

        string timeOfDayText = LocalizationManager.GetTranslation("Common/Time/TimeOfDay");

        LocalizationManager.ApplyLocalizationParams(ref timeOfDayText, "Hours", hours.ToString("D2"));

        timeOfDayText = LocalizationManager.FixRTL_IfNeeded(timeOfDayText);

        return $"{timeOfDayText}";
    }

    public static bool IsNight(World world)
    {
        TimeSpan time = TimeSpan.FromDays(world.Time.Time / Game.Settings.SecondsPerDay);
        int hours = time.Hours; // to preserve 24 hour value

        // Night runs from 21:00 through 05:59.
        return hours >= 21 || hours <= 5;
    }

    private static float PercentageToDecibel(float volume)
    {
        // Converts a 0–1 volume to decibels: 1 gives 0 dB and 0.5 about -6 dB, and anything at or
        // near 0 is limited to -80 dB.
        return Mathf.Clamp(20f * Mathf.Log10(volume), -80, 0);
    }

    /// <summary>
    /// Speed cap: 4 normally, or 100 when the debug unlock is set.
    /// </summary>
    public static int GetMaxSpeed()
    {
        if(Game.Data.DebugData.UnlockTimeScale is false)
        {
            return 4;
        }

        return 100;
    }

    public static void SetTimeScale(World world, int scale)
    {
        // Only the upper bound is enforced.
        world.Time.SelectedTimeScale = Mathf.Min(scale, GetMaxSpeed());
    }

    /// <summary>
    /// Pauses or unpauses the game. Pausing while managed by the system (eg. currently fading) will mark this as manual, unpausing will
    /// not be possible until the system releases (pausing manually will win over unpausing from the system).
    /// </summary>
    /// <param name="pause"></param>
    /// <param name="manual"></param>
    public static void Pause(World world, bool pause, bool manual = false)
    {
        if (world == null)
        {
            return;
        }

        // Manual calls skip this check, so a manual pause or unpause always applies. A system
        // pause while already paused returns early and keeps the manual flag.
        if (manual is false)
        {
            if (world.Time.IsPaused == pause || pause is false && world.Time.IsManuallyPaused) // if the pauses state is already the same OR we want to unpause but the user paused it, we do not do anything
            {
                return;
            }
        }

        world.Time.IsPaused = pause;
        // Any applied unpause clears the manual flag, and only a manual pause sets it.
        world.Time.IsManuallyPaused = pause && manual;

        if (pause && Game.SceneReferences.Camera != null) // freeze camera position while paused
        {
            world.CameraMovement.PauseWorldToScreenMatrix = Game.SceneReferences.Camera.projectionMatrix * Game.SceneReferences.Camera.worldToCameraMatrix; // freeze transform using pixel coordinates
        }
    }

    public static bool IsPaused(World world)
    {
        return world.Time.IsPaused;
    }
}
