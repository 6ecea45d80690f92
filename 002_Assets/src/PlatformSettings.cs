using System;
using System.IO;
using System.Collections;
using UnityEngine;

// Merges platform settings from the asset, or the cloud, at runtime
public class PlatformSettings
{
    /// <summary>
    /// The values of this enum are never read by the code shown here.
    /// </summary>
    public enum Generation
    {
        Unknown,
        Unsupported,
        iOS_3rdGenPhone,
        iOS_4thGenPhone,
        iOS_1stGenTablet,
        iOS_5thGenPhone,
        iOS_2ndGenTablet,
        iOS_3rdGenTablet,
        iOS_6thGenPhone
    }
    
    public enum Resolution
    {
        Low,
        Medium,
        High,
        ExtraHigh
    }

    public enum ShaderLod
    {
        /// <summary>
        /// These values are assigned directly to Shader.globalMaximumLOD, so each one is a shader
        /// LOD threshold, not an index.
        /// </summary>
        Low = 150,
        Medium = 200,
        High = 250
    }

    public enum ParticleDetail
    {
        Low,
        Medium,
        High
    }

    static readonly string c_platformSettingsURL = "http://www.settings-host.example/slingshotsettings_android.txt";
    
    /// <summary>
    /// Init sets this on its first call. Every public entry point calls Init, so callers need not
    /// agree on which of them runs first.
    /// </summary>
    static bool s_init;
    static bool s_constantExtraction;
    static int s_maxBackbufferPixels;
    /// <summary>
    /// This is the native size, recorded before ApplyResolution changes the screen. All scaling and
    /// the resolution bucket are based on it.
    /// </summary>
    static int s_originalWidth;
    static int s_originalHeight;
    static int s_settingsVersion;
    static int s_width;
    static int s_height;

    static ParticleDetail s_particleEffects = ParticleDetail.High;
    static bool s_enableLightShafts = true;
    static bool s_enableClouds = true;

    static WWW s_www;
    
    public static bool ConstantExtraction
    {
        get { return s_constantExtraction; }
    }

    public static bool EnableLightShafts
    {
        get { return s_enableLightShafts; }
    }
    
    public static bool EnableClouds
    {
        get { return s_enableClouds; }
    }
    
    public static ParticleDetail ParticleEffects
    {
        get { return s_particleEffects; }
    }

    public static int SettingsVersion
    {
        get { return s_settingsVersion; }
    }

    public static Resolution NativeResolution
    {
        get
        {
            // The bands are exclusive at their lower bound. For example, a width of 1280 is High
            // and 1281 is ExtraHigh.
            if (s_originalWidth > 1280)
                return Resolution.ExtraHigh;
            else if (s_originalWidth > 800)
                return Resolution.High;
            else if (s_originalWidth > 480)
                return Resolution.Medium;
            else
                return Resolution.Low;
        }
    }

    // This needs to happen extremely early in loading to make sure cloud fetch is started before
    // quality settings are read in Awake() methods
    public static void Init()
    {
        if (s_init)
            return;
        s_init = true;

        // This must be read before any SetResolution call, or the scaling in ApplyResolution would
        // compound on an already reduced size.
        s_originalWidth = Screen.width;
        s_originalHeight = Screen.height;

        Debug.Log("Device: " + SystemInfo.deviceModel
            + ", GPU: " + SystemInfo.graphicsDeviceName
            + ", GPU Vendor: " + SystemInfo.graphicsDeviceVendor);

        // Load and apply the most recent platform settings
        // In highest to lowest priority order:
        // - Settings_override.txt json overrides
        // - Fetch latest settings from URL
        // - Loaded cached fetched overrides (from last run)
        // - Load default settings from resources folder (json)
        bool loadDefaults = true;

        // Load overriden settings from file if present
        if (File.Exists(OverrideSettingsPath))
        {
            Debug.Log("Loading override platform settings");
            ParseAndApplySettings(File.ReadAllText(OverrideSettingsPath));
            // This replaces whatever version the override file itself declared.
            s_settingsVersion = -1; // -1 is special, it means these are an in-test overrides
            loadDefaults = false;
        }
        else
        {
            // Trigger download of latest settings file, but default to loading the cached version in the meantime
            // This means that, by the time we reveal the main menu, we can apply the latest settings
            s_www = new WWW(c_platformSettingsURL);
        
            // Load cached last downloaded settings if present
            if (File.Exists(PersistentSettingsPath))
            {
                Debug.Log("Loading cached live platform settings");
                ParseAndApplySettings(File.ReadAllText(PersistentSettingsPath));
                loadDefaults = false;
            }
        }
        
        if (loadDefaults)
        {
            Debug.Log("Loading default platform settings");
            TextAsset textAsset = Resources.Load(ResourceSettingsPath) as TextAsset;
            if (textAsset != null)
            {
                ParseAndApplySettings(textAsset.text);
            }
            Resources.UnloadAsset(textAsset);
        }
    }
    
    // These platform settings occur far later, so native options menu don't overwrite these values
    public static void ApplyResolution()
    {
        Init();

        // Apply resolution setting
        if (s_maxBackbufferPixels != 0)
        {
            int w = s_originalWidth, h = s_originalHeight;

            // Find an eighth scale that gives us the closed to our max backbuffer pixels size
            int scaleInv;
            // This tries 8/8 down to 2/8 and keeps the largest scale whose area fits. If none
            // fits, the loop ends at 1/8 without testing it. For example, 1920x1080 with a budget
            // of 1,000,000 gives 2,073,600, 1,587,600 and 1,166,400, then 810,000 at 5/8, which
            // becomes 1200x675.
            for (scaleInv = 8; scaleInv != 1; --scaleInv)
            {
                // Multiplying before dividing keeps the precision. 1920*1080*64 is still well
                // inside int range.
                int pixels = w * h * scaleInv * scaleInv / 64;
                if (pixels <= s_maxBackbufferPixels)
                    break;
            }

            Screen.SetResolution(w * scaleInv / 8, h * scaleInv / 8, true);
        }
        else if (s_width > 0 && s_height > 0)
        {
            Screen.SetResolution(s_width, s_height, true);
        }
    }
    
    // Default integration of downloaded settings, this needs to happen later in loading
    // because the particle systems reads these settings and only reads them at load time
    public static void ApplySettings()
    {
        Init();

        // While the request is still running, s_www is kept so a later call can pick it up. After
        // completion it is dropped whether or not it failed, so there is no retry and the previous
        // cache stays.
        if (s_www != null && s_www.isDone)
        {
            if (s_www.error == null)
            {
                Debug.Log("Retrieved live platform settings");
                string text = s_www.text;

                // Parse the newly downloaded settings
                ParseAndApplySettings(text);

                // Cache the downloaded settings for the next run
                File.WriteAllText(PersistentSettingsPath, text);
            }
            s_www = null;
        }
    }

    /// <summary>
    /// Each call starts again from the defaults below, so sources are not layered. Any key absent
    /// from the new text returns to its default. Even text that is not valid JSON still applies
    /// these defaults.
    /// </summary>
    static void ParseAndApplySettings(string text)
    {
        // platformSettings section
        Hashtable newSettings = new Hashtable();
        // The boxed type of each default decides which JSON value types ParseSettings accepts for
        // that key. Ints must stay int and enums must stay their enum type.
        newSettings["antiAliasing"] = 0;
        newSettings["frameRate"] = 0;
        newSettings["shaderLod"] = ShaderLod.High; // high by default so circles don't look busted
        newSettings["particleEffects"] = ParticleDetail.High;
        newSettings["clouds"] = true;
        newSettings["trailShadows"] = true;
        newSettings["windSnow"] = true;
        newSettings["nightLightEffects"] = true;
        newSettings["grappleSteam"] = true;
        newSettings["lightShafts"] = true;
        newSettings["constantExtraction"] = false;
        newSettings["maxBackbufferPixels"] = 0;
        newSettings["disableSimd"] = false;
        newSettings["frameRateSmoothing"] = false;
        newSettings["width"] = 0;
        newSettings["height"] = 0;
        ParseSettings(newSettings, text);
        // A frame rate of zero or below means vsync on with no target. A positive value turns
        // vsync off and caps at that rate, for example 30.
        int frameRate = (int)newSettings["frameRate"];
        QualitySettings.vSyncCount = (frameRate > 0) ? 0 : 1;
        Application.targetFrameRate = (frameRate > 0) ? frameRate : -1;
        ScreenSettings.AntiAliasingMode = (int)newSettings["antiAliasing"];
        Shader.globalMaximumLOD = (int)newSettings["shaderLod"];
        s_particleEffects = (ParticleDetail)(int)newSettings["particleEffects"];
        s_enableClouds = (bool)newSettings["clouds"];
        VehicleVisuals.s_renderTrailShadows = (bool)newSettings["trailShadows"];
        WindSnow.s_windSnowEnabled = (bool)newSettings["windSnow"];
        StaticLightFlare.s_staticLightFlaresEnabled = (bool)newSettings["nightLightEffects"];
        StaticSpotlightFan.s_staticSpotlightFansEnabled = (bool)newSettings["nightLightEffects"];
        LightAttachment.s_lightAttachmentsEnabled = (bool)newSettings["nightLightEffects"];
        GrappleSteamRenderer.s_enabled = (bool)newSettings["grappleSteam"];
        s_enableLightShafts = (bool)newSettings["lightShafts"];
        s_constantExtraction = (bool)newSettings["constantExtraction"];
        s_maxBackbufferPixels = (int)newSettings["maxBackbufferPixels"];
        Platform.DisableSimd = (bool)newSettings["disableSimd"];
        TimeManager.EnableSmoothing = (bool)newSettings["frameRateSmoothing"];
        s_width = (int)newSettings["width"];
        s_height = (int)newSettings["height"];

        // These globals are read by boulder, but could be read by any other script for a platform specific setting
        Shader.EnableKeyword(ConstantExtraction ? "ENABLE_CONSTANT_EXTRACTION" : "DISABLE_CONSTANT_EXTRACTION");
        Shader.DisableKeyword(ConstantExtraction ? "DISABLE_CONSTANT_EXTRACTION" : "ENABLE_CONSTANT_EXTRACTION");

        ScreenSettings.Apply();
    }

    // Parse JSON simply
    static void ParseSettings(Hashtable newSettings, string text)
    {
        string graphicsDeviceName = SystemInfo.graphicsDeviceName;
        // The suffix and everything after it are cut off, so match tables compare against the
        // underlying GPU name.
        int chainfire3DIndex = graphicsDeviceName.IndexOf(" / Chainfire3D");
        if (chainfire3DIndex >= 0)
            graphicsDeviceName = graphicsDeviceName.Substring(0, chainfire3DIndex);

        // Current device identifiers, values are left at default if not put into their match condition
        // Note, any missing values means a platform setting with that constraint will never match (unless default match-all)
        Hashtable deviceIdentifiers = new Hashtable();
        deviceIdentifiers["device"] = SystemInfo.deviceModel.ToLower();
        deviceIdentifiers["gpu"] = graphicsDeviceName.ToLower();
        deviceIdentifiers["gpuVendor"] = SystemInfo.graphicsDeviceVendor.ToLower();
        deviceIdentifiers["resolution"] = NativeResolution.ToString().ToLower();
        deviceIdentifiers["iPhoneGeneration"] = string.Empty;
            
        Hashtable decoded = MiniJSON.jsonDecode(text) as Hashtable;
        if (decoded == null)
        {
            Debug.Log("Error parsing slingshotsettings JSON: " + MiniJSON.getLastErrorSnippet());
            return;
        }

        // MiniJSON returns numbers as double, so the value is unboxed as double before being
        // truncated to int. A missing version gives -1.
        s_settingsVersion = decoded.ContainsKey("version") ? (int)(double)decoded["version"] : -1;
        
        ArrayList platformSettingsList = decoded["platformSettings"] as ArrayList;
        if (platformSettingsList == null)
        {
            Debug.Log("Bad platformSettings list");
            return;
        }

        // Iterate over list of platform overrides
        foreach (object platformSettingsObject in platformSettingsList)
        {
            Hashtable platformSettings = platformSettingsObject as Hashtable;
            ArrayList matches;
            Hashtable settings;
            if (platformSettings == null ||
                (matches = platformSettings["match"] as ArrayList) == null ||
                (settings = platformSettings["settings"] as Hashtable) == null)
            {
                Debug.Log("Bad platformSettings entry");
                continue;
            }

            // Find an exact match amongst the deviceIdentifiers
            bool exactMatch = false;
            // The tables in "match" are alternatives, and all keys inside one table must match. An
            // empty table counts as a match because 0 equals 0, which gives a match-all entry.
            foreach (object matchTableObject in matches)
            {
                Hashtable matchTable = matchTableObject as Hashtable;
                if (matchTable == null)
                {
                    Debug.Log("Bad platformSettings match table");
                    continue;
                }

                int matchCount = 0;
                foreach (object key in matchTable.Keys)
                {
                    // An unknown key stops the count short, so that table can never match.
                    if (!deviceIdentifiers.ContainsKey(key))
                    {
                        Debug.Log("Bad match key '" + key.ToString() + "'"); break;
                    }
                    // Only the config side is lowercased here; the device identifiers were
                    // lowercased when they were stored.
                    if (matchTable[key].ToString().ToLower() == deviceIdentifiers[key].ToString())
                        matchCount++;
                }

                if (matchCount == matchTable.Keys.Count)
                {
                    Debug.Log("Matched: " + MiniJSON.jsonEncode(matchTable));
                    exactMatch = true;
                    break;
                }
            }

            if (exactMatch)
            {
                // Apply settings to defaults
                foreach (object key in settings.Keys)
                {
                    // Only accept settings that already defined (so this doesn't have to be code strippable)
                    if (!newSettings.ContainsKey(key))
                    {
                        Debug.Log("Unknown settings key '" + key.ToString() + "'");
                        continue;
                    }

                    object overriddenValue = settings[key];
                    // The default's type is the reference type. JSON values of other types are
                    // converted only in the two cases below.
                    Type oldType = newSettings[key].GetType();
                    Type newType = overriddenValue.GetType();
                    if (newType != oldType)
                    {
                        // If the only JSON type incompatibility is int->float (which
                        // is the parse result of a non-decimal number) then cast that
                        // locally into an int
                        if (oldType.IsEnum)
                        {
                            // It's acceptible to store an enum as a string, so convert the parsed
                            // string object into an instance of the enum's type
                            overriddenValue = Enum.Parse(oldType, overriddenValue.ToString(), true);
                        }
                        else if (oldType == typeof(int) && newType == typeof(double))
                        {
                            // This truncates, so 2.7 becomes 2.
                            overriddenValue = (int)(double)overriddenValue;
                        }
                    }

                    // If this can't be cast, it's something unexpected
                    if (overriddenValue.GetType() != oldType)
                    {
                        Debug.Log("Bad type for '" + key + ": " + overriddenValue);
                        continue;
                    }

                    if (exactMatch)
                        newSettings[key] = overriddenValue;
                }
            }
        }

    }

    static string PersistentSettingsPath
    {
        get { return Application.persistentDataPath + "/slingshotsettings.txt"; }
    }

    static string OverrideSettingsPath
    {
        get
        {
            // Off Android the Java bridge throws. The empty path makes File.Exists return false,
            // so no override is loaded.
            try
            {
                using (AndroidJavaClass environment = new AndroidJavaClass("android.os.Environment"))
                {
                    using (AndroidJavaObject file = environment.CallStatic<AndroidJavaObject>("getExternalStorageDirectory"))
                    {
                        return file.Call<string>("getAbsolutePath") + "/slingshotoverrides.txt";
                    }
                }
            }
            catch
            {
                return string.Empty;
            }
        }
    }

    static string ResourceSettingsPath
    {
        get
        {
            // This is a Resources path, so it has no folder prefix and no extension.
            return "slingshotsettings_android";
        }
    }
}
