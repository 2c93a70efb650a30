/*
 * Persists AppSettings as indented JSON in the app's persistent data folder through a lazily
 * created singleton that loads the file on first access. After loading, volume is clamped to 0..1
 * and scale to minScale..maxScale, so a stored 3.0 becomes 1.2 and 0.1 becomes 0.5.
 */
using System.IO;
using UnityEngine;

[System.Serializable]
public class AppSettings
{
    public AnimationState animationState;
    public float scale = 1f;
    public float volume = 1f;
    public bool idleVoiceEnabled = true;
    public bool signalVoiceEnabled = true;
    public bool mouseFollowEnabled = true;
    public bool randomVideoEnabled = true;
    public bool shadowEnabled = true;
    public bool moveAnimationEnabled = true;
}

public class SaveManager
{
    private static SaveManager _instance;

    public static SaveManager instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new SaveManager();
            }

            return _instance;
        }
    }

    public AppSettings settings { get; private set; }
    public float minScale => 0.5f;
    public float maxScale => 1.2f;

    private string _path;
    private string path
    {
        get
        {
            if (_path == null)
            {
                _path = Path.Combine(Application.persistentDataPath, "appsettings.json");
            }

            return _path;
        }
    }

    private SaveManager()
    {
        // Loading in the constructor means settings is never null once instance has been read.
        settings = LoadSettings();
    }
    
    public void SaveSettings(AppSettings in_settings)
    {
        // The held reference is replaced first, so later reads of settings return what was just
        // saved.
        settings = in_settings;

        string json = JsonUtility.ToJson(settings, true);
        // The whole file is rewritten with the current values on every save.
        File.WriteAllText(path, json);
    }

    public AppSettings LoadSettings()
    {
        if (File.Exists(path))
        {
            string json = File.ReadAllText(path);
            try
            {
                // A malformed or empty file falls back to defaults instead of throwing.
                settings = JsonUtility.FromJson<AppSettings>(json) ?? new AppSettings();
            }
            catch
            {
                settings = new AppSettings();
            }
        }
        else
        {
            settings = new AppSettings();
        }

        settings.volume = Mathf.Clamp01(settings.volume);
        settings.scale = Mathf.Clamp(settings.scale, minScale, maxScale);

        return settings;
    }
}
