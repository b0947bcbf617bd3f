/*
 * Holds the player's preferences, filled with defaults by the constructor and then overwritten by
 * load from a JSON file in the profile folder. load parses the file into a string-keyed dictionary
 * and reads each key in its own try block, so a missing, wrongly typed or unconvertible entry
 * keeps that field's default while the others still load. load ends by calling save, which writes
 * every field back under the same keys. The JSON key names in load and save must match for a value
 * to round-trip.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Topten.JsonKit;
using UnityEngine;

public class Settings
{
    /// <summary>
    /// Recomputed on every access, so it follows the current value of Constants.profileFolder.
    /// </summary>
    private static string settingsFilePath => Path.Join(Constants.profileFolder, "settings.json");

    public NetUid playerId;
    public string playerName;
    public string lastServerAddress;
    public bool disableSteam;

    public bool debugHudPanelOpen;
    public bool vsyncEnabled;

    public float masterVolume;
    public float musicVolume;

    public float moveSpeed;
    public float mouseSensitivity;
    public float fieldOfView;

    public float ambientBrightness;

    public bool limitFramerate;
    public int targetFramerate;

    public bool crouchToggleMode;

    public Settings()
    {
        // A fresh random id on every construction; load replaces it with the stored one, and the
        // save at the end of load stores a newly generated id the first time.
        playerId = new NetUid(Guid.NewGuid());
        playerName = null;
        lastServerAddress = "localhost";

        disableSteam = false;

        // The debug HUD panel defaults to open only when running inside the Unity editor.
        debugHudPanelOpen = Application.isEditor;
        vsyncEnabled = true;

        masterVolume = 1;
        musicVolume = 1;

        moveSpeed = 9f;
        mouseSensitivity = 2f;
        fieldOfView = 60;

        ambientBrightness = 0.3f;

        limitFramerate = false;
        targetFramerate = 60;

        crouchToggleMode = false;
    }

    public void load()
    {
        // Stays empty if the file is missing or fails to parse, so every lookup below throws
        // KeyNotFoundException and each field keeps its default.
        Dictionary<string, object> dict = new Dictionary<string, object>();

        try
        {
            dict = Json.Parse<Dictionary<string, object>>(File.ReadAllText(settingsFilePath));
        }
        catch
        {
            // Ignored.
        }

        try
        {
            playerId = new NetUid((string)dict["playerId"]);
        }
        catch
        {
            // Ignored.
        }

        try
        {
            // A stored JSON null casts to a null string without throwing, so it replaces the
            // default rather than being skipped.
            playerName = (string)dict["playerName"];
        }
        catch
        {
            // Ignored.
        }

        try
        {
            lastServerAddress = (string)dict["lastServerAddress"];
        }
        catch
        {
            // Ignored.
        }

        try
        {
            // An unboxing cast, so it succeeds only if the parser produced a boxed bool; any other
            // type throws and the default stays.
            disableSteam = (bool)dict["disableSteam"];
        }
        catch
        {
            // Ignored.
        }

        try
        {
            debugHudPanelOpen = (bool)dict["debugHudPanelOpen"];
        }
        catch
        {
            // Ignored.
        }

        try
        {
            vsyncEnabled = (bool)dict["vsyncEnabled"];
        }
        catch
        {
            // Ignored.
        }

        try
        {
            // Convert.ToSingle accepts whatever numeric type the parser boxed, for example an
            // integer 1 or a double 0.5, where a direct float cast would throw.
            masterVolume = Convert.ToSingle(dict["masterVolume"]);
        }
        catch
        {
            // Ignored.
        }

        try
        {
            musicVolume = Convert.ToSingle(dict["musicVolume"]);
        }
        catch
        {
            // Ignored.
        }

        try
        {
            moveSpeed = Convert.ToSingle(dict["moveSpeed"]);
        }
        catch
        {
            // Ignored.
        }

        try
        {
            mouseSensitivity = Convert.ToSingle(dict["mouseSensitivity"]);
        }
        catch
        {
            // Ignored.
        }

        try
        {
            fieldOfView = Convert.ToSingle(dict["fieldOfView"]);
        }
        catch
        {
            // Ignored.
        }

        try
        {
            ambientBrightness = Convert.ToSingle(dict["ambientBrightness"]);
        }
        catch
        {
            // Ignored.
        }

        try
        {
            limitFramerate = (bool)dict["limitFramerate"];
        }
        catch
        {
            // Ignored.
        }

        try
        {
            // A fractional stored value is rounded to the nearest even integer, so 59.5 and 60.5
            // both become 60.
            targetFramerate = Convert.ToInt32(dict["targetFramerate"]);
        }
        catch
        {
            // Ignored.
        }

        try
        {
            crouchToggleMode = (bool)dict["crouchToggleMode"];
        }
        catch
        {
            // Ignored.
        }

        // Rewrites the file so it holds every key, including defaults for any that were missing
        // and the current player id.
        save();
    }

    public void save()
    {
        Dictionary<string, object> dict = new Dictionary<string, object>();
        // Stored as text, which load turns back into a NetUid through its string constructor.
        dict["playerId"] = playerId.ToString();
        dict["playerName"] = playerName;
        dict["lastServerAddress"] = lastServerAddress;
        dict["disableSteam"] = disableSteam;

        dict["debugHudPanelOpen"] = debugHudPanelOpen;
        dict["vsyncEnabled"] = vsyncEnabled;

        dict["masterVolume"] = masterVolume;
        dict["musicVolume"] = musicVolume;

        dict["moveSpeed"] = moveSpeed;
        dict["mouseSensitivity"] = mouseSensitivity;
        dict["fieldOfView"] = fieldOfView;

        dict["ambientBrightness"] = ambientBrightness;

        dict["limitFramerate"] = limitFramerate;
        dict["targetFramerate"] = targetFramerate;

        dict["crouchToggleMode"] = crouchToggleMode;

        // Does nothing if the folder exists; errors from this or from writing the file are not
        // caught here.
        Directory.CreateDirectory(Constants.profileFolder);
        File.WriteAllText(settingsFilePath, Json.Format(dict));
    }
}
