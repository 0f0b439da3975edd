/*
 * Supplies worker names, preferring recent chat nicknames that no worker uses yet and otherwise
 * choosing with even odds between female and male lists loaded once from settings text.
 */
using System.Linq;
using MSLib.Linq;
using UnityEngine;

public static class NameSystem
{
    public static string[] FemaleNames;
    public static string[] MaleNames;

    static NameSystem()
    {
        // Splitting on both CR and LF and dropping empty entries handles either line ending,
        // giving one name per line.
        FemaleNames = Game.Settings.FemaleNameList.text.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
        MaleNames = Game.Settings.MaleNameList.text.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);
    }

    public static string GetRandomName(World world)
    {
        if (GameSettings.Instance.TwitchViewerNames && TwitchManager.Instance.IsAuthenticated())
        {
            // Only the last 10 messages are checked, and the first unused nickname wins.
            foreach (var chatterName in TwitchManager.Instance.GetLastChatMessages(10).Select(m => m.Nickname))
            {
                if (world.Workers.Values.All(worker => worker.Name != chatterName))
                {
                    return chatterName;
                }
            }
        }
        if (Random.value < 0.5f)
        {
            return FemaleNames.RandomElement();
        }
        else
        {
            return MaleNames.RandomElement();
        }
    }
}
