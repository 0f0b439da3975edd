/*
 * Builds the graphics-settings page. Choosers are filled from GameSettings.Instance, and
 * ApplySettings writes them back and calls ApplyGraphicSettings. RevertSettings only reselects the
 * stored values and clears the change flags, while ResetToDefaultSettings selects the defaults and
 * applies them at once. GameResolution wraps a Unity Resolution with width-and-height equality and
 * ordering, so the resolution list can be deduplicated and sorted.
 */
using Rewired.Components;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.UI.Components.SettingsDisplay
{
    public class GraphicSettingsPanel : SubSettingsPanel
    {
        public ValueChooser ResolutionChooser;
        public ValueChooser FullscreenChooser;
        public ValueChooser FPSChooser;
        public ValueChooser VSyncChooser;
        public ValueChooser ShadowChooser;
        public ValueChooser AAChooser;
        public ValueChooser TextureChooser;

        public override void Init()
        {
            ResolutionChooser.Init("StartScene/Settings/Graphics/Resolution", GameResolution.GetAllResolutions());
            ShadowChooser.Init("StartScene/Settings/Graphics/Shadows", new List<bool> { true, false });
            AAChooser.Init("StartScene/Settings/Graphics/AntiAliasing", new List<EAntiAliasingMode> { EAntiAliasingMode.Off, EAntiAliasingMode.Normal, EAntiAliasingMode.High });
            FullscreenChooser.Init("StartScene/Settings/Graphics/FullScreen", new List<FullScreenMode> { FullScreenMode.ExclusiveFullScreen, FullScreenMode.FullScreenWindow, FullScreenMode.Windowed });
            TextureChooser.Init("StartScene/Settings/Graphics/TextureQuality", new List<ETextureQuality> { ETextureQuality.Low, ETextureQuality.Medium, ETextureQuality.High });
            // These entries are bools held as object; ApplySettings reads them back with
            // GetSelectedValue<bool>.
            VSyncChooser.Init("StartScene/Settings/Graphics/VSync", new List<object> { true, false });
            // Only width and height are set here; GameResolution equality ignores the other
            // Resolution fields, so this still matches a list entry of the same size.
            Resolution currentRes = new Resolution { height = GameSettings.Instance.ScreenHeight, width = GameSettings.Instance.ScreenWidth };
            FPSChooser.Init("StartScene/Settings/Graphics/MaxFPS", new List<int> { 30, 60, 75, 100, 120, 144, 180, 200, 240 });

            ResolutionChooser.SetSelectedValue(new GameResolution(currentRes));
            FullscreenChooser.SetSelectedValue(GameSettings.Instance.ScreenMode);
            VSyncChooser.SetSelectedValue(GameSettings.Instance.VSync);
            ShadowChooser.SetSelectedValue(GameSettings.Instance.Shadows);
            AAChooser.SetSelectedValue(GameSettings.Instance.AntiAliasingMode);
            FPSChooser.SetSelectedValue(GameSettings.Instance.TargetFPS);
            TextureChooser.SetSelectedValue(GameSettings.Instance.TextureQuality);
            SetupNavigation();
            FirstSelected = ResolutionChooser.gameObject;
        }

        protected override void SetupNavigation()
        {
            // Single column, top to bottom: resolution, full screen, max FPS, VSync, shadows,
            // anti-aliasing, texture quality.
            SetNavigation(ResolutionChooser.gameObject, null, null, null, FullscreenChooser.gameObject);
            SetNavigation(FullscreenChooser.gameObject, null, ResolutionChooser.gameObject, null, FPSChooser.gameObject);
            SetNavigation(FPSChooser.gameObject, null, FullscreenChooser.gameObject, null, VSyncChooser.gameObject);
            SetNavigation(VSyncChooser.gameObject, null, FPSChooser.gameObject, null, ShadowChooser.gameObject);
            SetNavigation(ShadowChooser.gameObject, null, VSyncChooser.gameObject, null, AAChooser.gameObject);
            SetNavigation(AAChooser.gameObject, null, ShadowChooser.gameObject, null, TextureChooser.gameObject);
            SetNavigation(TextureChooser.gameObject, null, AAChooser.gameObject, null, null);
        }

        public override void UpdateUi(World world)
        {FullscreenChooser.UpdateUi();
            VSyncChooser.UpdateUi();
            FPSChooser.UpdateUi();
            ResolutionChooser.UpdateUi();
            ShadowChooser.UpdateUi();
            AAChooser.UpdateUi();
            TextureChooser.UpdateUi();
        }

        public override void ApplySettings()
        {
            // The chosen entry is split back into the separate stored width and height.
            GameResolution r = ResolutionChooser.GetSelectedValue<GameResolution>();
            GameSettings.Instance.ScreenHeight = r.Height;
            GameSettings.Instance.ScreenWidth = r.Width;
            GameSettings.Instance.ScreenMode = FullscreenChooser.GetSelectedValue<FullScreenMode>();
            GameSettings.Instance.VSync = VSyncChooser.GetSelectedValue<bool>();
            GameSettings.Instance.Shadows = ShadowChooser.GetSelectedValue<bool>();
            GameSettings.Instance.AntiAliasingMode = AAChooser.GetSelectedValue<EAntiAliasingMode>();
            GameSettings.Instance.TargetFPS = FPSChooser.GetSelectedValue<int>();
            GameSettings.Instance.TextureQuality = TextureChooser.GetSelectedValue<ETextureQuality>();
            GameSettings.Instance.ApplyGraphicSettings();
        }

        /// <summary>
        /// Reselects what GameSettings.Instance holds now, which is the last applied state, and
        /// clears the change flags. Nothing is re-applied, because those values are already the
        /// ones in effect.
        /// </summary>
        public override void RevertSettings()
        {
            Resolution currentRes = new Resolution { height = GameSettings.Instance.ScreenHeight, width = GameSettings.Instance.ScreenWidth };
            ResolutionChooser.SetSelectedValue(new GameResolution(currentRes));
            FullscreenChooser.SetSelectedValue(GameSettings.Instance.ScreenMode);
            FPSChooser.SetSelectedValue(GameSettings.Instance.TargetFPS);
            VSyncChooser.SetSelectedValue(GameSettings.Instance.VSync);
            AAChooser.SetSelectedValue(GameSettings.Instance.AntiAliasingMode);
            ShadowChooser.SetSelectedValue(GameSettings.Instance.Shadows);
            TextureChooser.SetSelectedValue(GameSettings.Instance.TextureQuality);
            ResetWasChanged();
        }

        public override void ResetToDefaultSettings()
        {
            DefaultSettings defaultSettings = GameSettings.Instance.Default;
            // The default resolution is the screen's current resolution from
            // Screen.currentResolution, not a value from DefaultSettings.
            ResolutionChooser.SetSelectedValue(GameResolution.CurrentResolution);
            FullscreenChooser.SetSelectedValue(defaultSettings.ScreenMode);
            VSyncChooser.SetSelectedValue(defaultSettings.VSync);
            FPSChooser.SetSelectedValue(defaultSettings.TargetFPS);
            AAChooser.SetSelectedValue(defaultSettings.AntiAliasingMode);
            ShadowChooser.SetSelectedValue(defaultSettings.Shadows);
            TextureChooser.SetSelectedValue(defaultSettings.TextureQuality);
            // Defaults are applied immediately, and the flags are cleared afterwards so the page
            // no longer reports a change.
            ApplySettings();
            ResetWasChanged();
        }

        public override bool WasChanged()
        {
            return ResolutionChooser.WasChanged()
                   || FullscreenChooser.WasChanged()
                   || VSyncChooser.WasChanged()
                   || AAChooser.WasChanged()
                   || FPSChooser.WasChanged()
                   || TextureChooser.WasChanged()
                   || ShadowChooser.WasChanged();
        }

        public override void ResetWasChanged()
        {
            ResolutionChooser.ResetChanged();
            FullscreenChooser.ResetChanged();
            VSyncChooser.ResetChanged();
            AAChooser.ResetChanged();
            ShadowChooser.ResetChanged();
            FPSChooser.ResetChanged();
            TextureChooser.ResetChanged();
        }
    }

    public struct GameResolution : IEquatable<GameResolution>, IComparable<GameResolution>
    {
        public int Width;
        public int Height;
        private readonly Resolution _res;

        public GameResolution(Resolution res)
        {
            Width = res.width;
            Height = res.height;
            _res = res;
        }

        /// <summary>
        /// Only width and height count, so 1920 x 1080 reported at two refresh rates gives two
        /// equal values, and GetAllResolutions keeps just one of them.
        /// </summary>
        public bool Equals(GameResolution other)
        {
            return Width == other.Width && Height == other.Height;
        }

        /// <summary>
        /// Orders by width first, then height; for example 1280 x 1024 sorts before 1920 x 1080,
        /// which sorts before 1920 x 1200.
        /// </summary>
        public int CompareTo(GameResolution other)
        {
            int widthCompare = Width.CompareTo(other.Width);
            if (widthCompare != 0)
            {
                return widthCompare;
            }
            return Height.CompareTo(other.Height);
        }

        public override bool Equals(object obj)
        {
            // Values of any other type, including a bare Unity Resolution, never compare equal.
            if (obj is GameResolution)
            {
                GameResolution r = (GameResolution) obj;
                return Equals(r);
            }
            return false;
        }

        /// <summary>
        /// Gives text such as "1920 x 1080".
        /// </summary>
        public override string ToString()
        {
            return Width + " x " + Height;
        }

        public static GameResolution CurrentResolution
        {
            get
            {
                return new GameResolution(Screen.currentResolution);
            }
        }

        /// <summary>
        /// The stored size is added first, then each resolution the screen reports, unless an equal
        /// width and height is already in the list. The final sort places the stored size by width
        /// and then height among the others.
        /// </summary>
        public static List<GameResolution> GetAllResolutions()
        {
            List<GameResolution> list = new List<GameResolution>();

            // Add custom Resolution from GameSettings to the list
            Resolution customResolution = new Resolution { height = GameSettings.Instance.ScreenHeight, width = GameSettings.Instance.ScreenWidth };
            list.Add(new GameResolution(customResolution));

            foreach (var res in Screen.resolutions)
            {
                GameResolution giR = new GameResolution(res);
                if (!list.Contains(giR))
                {
                    list.Add(giR);
                }
            }
            list.Sort();
            return list;
        }
    }
}
