using UnityEngine;

/// <summary>
/// Values shared between the menu and the match scenes.
/// </summary>
public static class GameSettings
{
    // Set when joining or playing fails; ConnectMenu shows the menu again while it is not empty.
    public static string errorText = string.Empty;

    public static GUIStyle createRoomOptionsStyle = new GUIStyle();

    // Money and prices are kept as cnst minus the amount, so the plain amount is never stored.
    public static int cnst = 7919000;
}
