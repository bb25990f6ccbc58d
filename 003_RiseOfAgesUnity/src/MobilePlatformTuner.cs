/*
 * Switches the game to a lower-cost quality profile once per run, right after the first scene
 * loads. The profile applies on mobile platforms, when the launch arguments contain the
 * mobile-profile flag (compared case-insensitively), or when the screen is at most 1366 by 800, so
 * a 1280 by 720 desktop window qualifies but 1920 by 1080 does not. _applied stops repeat
 * application, and a call that finds the profile not needed changes nothing, so a later
 * EnsureApplied call can still apply it.
 */
using UnityEngine;

namespace RiseOfAges.Unity
{
    public static class MobilePlatformTuner
    {
        private const string MobileProfileArg = "--riseofages-mobile-profile";
        private static bool _applied;

        public static bool UseMobileProfile
        {
            get
            {
                return Application.isMobilePlatform || HasCommandLineArg(MobileProfileArg) ||
                       (Screen.width > 0 && Screen.width <= 1366 && Screen.height > 0 && Screen.height <= 800);
            }
        }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        public static void EnsureApplied()
        {
            if (_applied || !UseMobileProfile)
            {
                return;
            }

            _applied = true;
            // vSync must be off or it overrides targetFrameRate; the mipmap limit of 1 skips the
            // top mip level, halving texture width and height.
            QualitySettings.vSyncCount = 0;
            QualitySettings.pixelLightCount = 1;
            QualitySettings.shadows = ShadowQuality.HardOnly;
            QualitySettings.shadowResolution = ShadowResolution.Low;
            QualitySettings.shadowCascades = 1;
            QualitySettings.shadowDistance = 28f;
            QualitySettings.antiAliasing = 0;
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
            QualitySettings.realtimeReflectionProbes = false;
            QualitySettings.softParticles = false;
            QualitySettings.lodBias = 0.75f;
            QualitySettings.globalTextureMipmapLimit = 1;
            Application.targetFrameRate = 60;
            Application.runInBackground = true;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
        }

        private static bool HasCommandLineArg(string arg)
        {
            string[] args = System.Environment.GetCommandLineArgs();
            for (int i = 0; i < args.Length; i++)
            {
                if (string.Equals(args[i], arg, System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
