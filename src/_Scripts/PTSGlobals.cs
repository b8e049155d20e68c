/*
 * Static settings shared across the app: the version text, flags for billing readiness, FPS
 * display, beta and store, and the next level name.
 */
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Security;
using UnityEngine.SocialPlatforms;

public class PTSGlobals
{
    public enum Specials
    {
        HAT = 1
    }

    static string __VERSION = "v1.33";

    public static string PRIVACY_URL = "https://www.iubenda.com/privacy-policy/35351136";

    public static bool BillerReady;
    public static string GooglePlayKey
    {
        get
        {
            return SSTools.GetBase64(GooglePlayTangle.Data());
        }
    }

    public static string VERSION
    {
        // Beta appends the suffix directly after the number, with no space.
        get { return __VERSION + (Beta ? "Beta" : string.Empty); }
    }

    public static string NextLevelName = "Menu";
    public static bool ShowFPS;
    public static bool Force512MB;
    public static bool Beta;
    public static int Special = 0;
    public static bool GooglePlay = true;

    public static bool IsLowMemory()
    {
        // systemMemorySize is in megabytes; a reported 0 counts as not low unless Force512MB is
        // set.
        return Force512MB ||
            (SystemInfo.systemMemorySize > 0 && SystemInfo.systemMemorySize <= 512);
    }
}
