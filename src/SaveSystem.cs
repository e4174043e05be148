using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Saves and loads the game progress
/// </summary>
public static class SaveSystem
{
    /// <summary>
    /// Saves this player's info to a save file
    /// </summary>
    public static void SavePlayer(PlayerData playerData)
    {
        try
        {
            // Declarations
            PlayerData data = new PlayerData(playerData);

            // Serialize the data to the file
            string json = JsonUtility.ToJson(data);
            File.WriteAllText(GetPath(), json);
        }
        catch (System.Exception e)
        {
            PlatformSafeMessage("Failed to save: " + e.Message);
            Debug.LogError("Failed to save: " + e.Message);
        }
    }

    /// <summary>
    /// Loads the player data from the save file
    /// </summary>
    public static PlayerData LoadPlayer()
    {
        try
        {
            string path = GetPath();
          
            if (File.Exists(path))
            {
                string json = File.ReadAllText(path);
                return JsonUtility.FromJson<PlayerData>(json);
            }
        }
        catch (System.Exception e)
        {
            PlatformSafeMessage("Failed to load: " +e.Message);
            Debug.LogError("Failed to load: " +e.Message);
        }
        return null;
    }

    public static string GetPath()
    {
        // Changing this file name orphans existing saves, which then load as null.
        return Application.persistentDataPath + "/bmlegacy2020_02_11.bmd";
    }

    private static void PlatformSafeMessage(string message)
    {
        Debug.Log(message);
    }
}
