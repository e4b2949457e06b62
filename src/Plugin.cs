using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace AlbeRel.ScrubbedTitleScreen
{
    /// <summary>
    /// The plugin BepInEx creates. It binds the settings, patches the game, answers sts reload, owns
    /// the clickable title image, and undoes all of it when destroyed.
    /// </summary>
    [BepInPlugin(Guid, "Scrubbed Title Screen", "1.0.0")]
    internal sealed class Plugin : BaseUnityPlugin
    {
        internal const string Guid = "AlbeRel.ScrubbedTitleScreen";
        private static readonly OptionalPng TitleNormal = new OptionalPng("Title image");
        private static readonly OptionalPng TitleHover = new OptionalPng("Title hover image");
        private static Plugin _instance;
        private static ManualLogSource _log;
        private static Harmony _harmony;
        private static ConfigEntry<string> _imageFile;
        private static ConfigEntry<ScreenAnchor> _imageAnchor;
        private static ConfigEntry<float> _imageX;
        private static ConfigEntry<float> _imageY;
        private static ConfigEntry<float> _imageScale;
        private static GameObject _image;

        /// <summary>
        /// True while sts reload re-reads the config file, so the per-setting handlers leave the
        /// refresh to the reload itself.
        /// </summary>
        internal static bool Reloading { get; private set; }

        internal static string ImageFile => _imageFile?.Value ?? "";

        internal static void Warn(string message) => _log?.LogWarning(message);

        private void Awake()
        {
            _instance = this;
            _log = Logger;
            PresentationSettings.Initialize(Config, QualitySettings.activeColorSpace == ColorSpace.Linear);
            QuickJoin.Initialize(Config);
            _imageFile = PresentationSettings.Bind("Custom title image", "PNG file",
                "Scrubbed_Title_Screen/TitleImage.png",
                "Title screen image. Path from BepInEx/config, or a full path.\nFor a hover image, add _Hover before .png in the same folder. Blank or missing adds a menu entry instead.");
            _imageAnchor = PresentationSettings.Bind("Custom title image", "Anchor", ScreenAnchor.TopCenter,
                "Screen position of the title image. Use Offset X and Y to move it. Join image placement is separate.");
            _imageX = PresentationSettings.Number("Custom title image", "Offset X", 0f,
                -PresentationSettings.OffsetLimit, PresentationSettings.OffsetLimit,
                "UI pixels from the anchor. Positive moves right; negative moves left.");
            _imageY = PresentationSettings.Number("Custom title image", "Offset Y", -40f,
                -PresentationSettings.OffsetLimit, PresentationSettings.OffsetLimit,
                "UI pixels from the anchor. Positive moves up; negative moves down.");
            _imageScale = PresentationSettings.Number("Custom title image", "Scale", 1f, .01f, 10f,
                "PNG size multiplier: 1 = its original dimensions. Hover artwork uses the same size and position.");
            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Plugin).Assembly);
            // Loaded after the game got this far, the patched methods have already run once, so
            // their work is done here.
            ReloadCommand.Register();
            if (FejdStartup.instance) TitleScreenScrubber.Apply(FejdStartup.instance);
            if (Menu.instance) PauseJoinButton.Refresh(Menu.instance);
        }

        /// <summary>
        /// sts reload: re-reads the config file, drops cached files and images, rebuilds what is
        /// shown, and reports both hover sounds.
        /// </summary>
        internal static string Reload()
        {
            Reloading = true;
            try
            {
                _instance.Config.Reload();
            }
            finally
            {
                Reloading = false;
            }
            ProjectChangelog.Reload();
            PresentationSettings.TitleTips.ReloadFile();
            PresentationSettings.JoinTips.ReloadFile();
            PresentationSettings.PauseTips.ReloadFile();
            ConfirmationPresentation.ResetImages();
            ServerPageControls.ResetImages();
            TitleNormal.Invalidate();
            TitleHover.Invalidate();
            FejdStartup startup = FejdStartup.instance;
            RefreshCustomImage(startup);
            TitleBranding.Refresh(startup);
            BottomInformation.RefreshTitle(startup);
            ProjectChangelog.Refresh(startup);
            PauseJoinButton.Refresh(Menu.instance);
            SwitchConfirmation.Refresh(true);
            return "Scrubbed Title Screen reloaded. Title hover sound: " +
                HoverAudioFormat.Describe(PresentationSettings.HoverSoundFile.Value, PresentationSettings.HoverSoundStart.Value) +
                ". Join hover sound: " +
                HoverAudioFormat.Describe(PresentationSettings.JoinHoverSoundFile.Value, PresentationSettings.JoinHoverSoundStart.Value) + ".";
        }

        /// <summary>
        /// Builds or updates the title image on the title menu: the PNG and its hover PNG, the hit
        /// test on visible pixels, the hover sound, the focus frame, and a button that opens the
        /// server page and joins the menu's navigation. Without a loadable PNG the image goes and the
        /// menu entry takes its place.
        /// </summary>
        internal static void RefreshCustomImage(FejdStartup startup, bool forceReloadAudio = true)
        {
            Texture2D normal = startup && startup.m_mainMenu ? TitleNormal.Load(ImageFile, false) : null;
            if (!normal)
            {
                RemoveTitleImage();
                TitlePageButton.Refresh(startup, false);
                return;
            }
            var menu = (RectTransform)startup.m_mainMenu.transform;
            if (!_image || _image.transform.parent != menu)
            {
                RemoveTitleImage();
                // Built inactive so its components wake up configured; first sibling, so the menu
                // draws over it.
                _image = new GameObject("ScrubbedTitleScreen_TitleImage", typeof(RectTransform),
                    typeof(CanvasRenderer), typeof(RawImage), typeof(Button));
                _image.SetActive(false);
                _image.layer = menu.gameObject.layer;
                _image.transform.SetParent(menu, false);
                _image.transform.SetAsFirstSibling();
                Button created = _image.GetComponent<Button>();
                created.onClick.AddListener(ServerPage.FromTitle);
                created.transition = Selectable.Transition.None;
                created.targetGraphic = _image.GetComponent<RawImage>();
                _image.AddComponent<TitleImageRollover>();
                _image.AddComponent<ImageButtonGuard>();
                _image.AddComponent<TitleHoverSound>();
                _image.AddComponent<ArtworkFeedback>();
            }
            // A disabled click action leaves the image decorative: no hover, click or focus.
            bool clickable = PresentationSettings.TitleClickAction.Value != ServerClickAction.Disabled;
            var raw = _image.GetComponent<RawImage>();
            var button = _image.GetComponent<Button>();
            var rollover = _image.GetComponent<TitleImageRollover>();
            raw.raycastTarget = clickable;
            button.interactable = clickable;
            rollover.Configure(raw, normal, TitleHover.Load(TitleImageRollover.CompanionPath(ImageFile), false));
            _image.GetComponent<ImageButtonGuard>().Configure(menu, button, normal, PresentationSettings.TitleHoverPadding.Value);
            _image.GetComponent<ArtworkFeedback>().Configure(button, rollover, true);
            var rect = (RectTransform)_image.transform;
            Vector2 anchor = UiPlacement.Anchor(_imageAnchor.Value);
            rect.anchorMin = rect.anchorMax = rect.pivot = anchor;
            float scale = ArtworkFeedback.FitScale(_imageScale.Value, menu.rect.size, new Vector2(normal.width, normal.height));
            rect.sizeDelta = new Vector2(normal.width * scale, normal.height * scale);
            rect.anchoredPosition = new Vector2(_imageX.Value, _imageY.Value);
            // Configured before activation on the first build, so the sound loads once, on enable.
            _image.GetComponent<TitleHoverSound>().Configure(forceReloadAudio, false);
            _image.SetActive(true);
            TitlePageButton.Refresh(startup, true);
            TitleImageNavigation.Attach(startup, button);
        }

        /// <summary>
        /// Shows or hides the artwork and its clicks. The object itself stays active, because the
        /// ArtworkFeedback on it calls this every frame to bring the image back.
        /// </summary>
        internal static void SetTitleImageVisible(bool artworkVisible, bool titleVisible)
        {
            if (!_image) return;
            _image.GetComponent<RawImage>().enabled = artworkVisible;
            _image.GetComponent<Button>().interactable = titleVisible &&
                PresentationSettings.TitleClickAction.Value != ServerClickAction.Disabled;
        }

        private static void RemoveTitleImage()
        {
            if (!_image) return;
            TitleImageNavigation.Restore();
            _image.SetActive(false);
            Destroy(_image);
            _image = null;
        }

        private void OnDestroy()
        {
            // Patches go first, so nothing the game runs during the teardown reaches the plugin.
            _harmony?.UnpatchAll(Guid);
            _harmony = null;
            // An open server page goes with the plugin, taken out of the popup stack even when buried.
            ServerPage.Disabled();
            ReloadCommand.Dispose();
            QuickJoin.Dispose();
            RemoveTitleImage();
            TitleNormal.Clear();
            TitleHover.Clear();
            TitlePageButton.Destroy();
            BottomInformation.DestroyTitle();
            TitleBranding.Restore();
            TitleScreenScrubber.Restore();
            CrosshairVisibility.Restore();
            ServerPageControls.Dispose();
            ConfirmationPresentation.Dispose();
            ProjectChangelog.Dispose();
            TipTypography.Dispose();
            PresentationSettings.Dispose();
            _instance = null;
            _log = null;
        }
    }
}
