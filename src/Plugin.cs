/*
 * Entry point for the BepInEx plugin. Awake publishes the instance and logger, detects Airport
 * Remixed, binds config, starts localization and networking, applies every Harmony patch in the
 * assembly and subscribes to scene loads. Log and config are assigned before the first CasinoLog
 * call, so that message uses the configured level. Unity's Update and OnGUI are forwarded to the
 * NPC dialog and toast code.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using PeakCasino.Layout;
using PeakCasino.Localization;
using PeakCasino.Net;
using UnityEngine.SceneManagement;

namespace PeakCasino
{
    /// <summary>
    /// BepInEx entry point. Airport Remixed is an optional soft dependency; the mod also runs alone.
    /// </summary>
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(AirportRemixedGuid, BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.evvivo.peakcasino";
        public const string PluginName = "PEAK CASINO";
        public const string PluginVersion = "1.0.0";
        /// <summary>Suffix for the displayed version; empty for the standard build.</summary>
        public const string VersionLabel = "";
        /// <summary>Displayed version (assembly version + VersionLabel).</summary>
        public static string DisplayVersion => string.IsNullOrEmpty(VersionLabel)
            ? PluginVersion : PluginVersion + " " + VersionLabel;
        public const string AirportRemixedGuid = "telvedex.Airport_Remixed";

        /// <summary>
        /// Null until Awake; CasinoLog checks this for null before writing.
        /// </summary>
        internal static BepInEx.Logging.ManualLogSource Log { get; private set; } = null!;
        internal static Plugin Instance { get; private set; } = null!;
        internal static bool AirportRemixed { get; private set; }

        internal static ConfigEntry<CasinoLogLevel> LogLevel { get; private set; } = null!;
        internal static ConfigEntry<float> SoundVolume { get; private set; } = null!;
        internal static ConfigEntry<float> AttractVolume { get; private set; } = null!;
        internal static ConfigEntry<bool> PeakShader { get; private set; } = null!;

        internal static ConfigEntry<float> BettingSeconds { get; private set; } = null!;
        internal static ConfigEntry<float> TurnSeconds { get; private set; } = null!;
        internal static ConfigEntry<int> MaxChipsPerRound { get; private set; } = null!;

        private void Awake()
        {
            Instance = this;
            Log = base.Logger;
            // Detected by looking up the GUID among loaded plugins; the soft dependency lets the
            // mod run when it is absent.
            AirportRemixed = Chainloader.PluginInfos.ContainsKey(AirportRemixedGuid);

            InitializeConfig();

            CasinoLog.Info(PluginName + " " + DisplayVersion + " geladen. Airport Remixed: " + (AirportRemixed ? "ja" : "nein") + ".");

            Loc.Initialize();
            CasinoNet.Register();

            try
            {
                // PatchAll applies every HarmonyPatch class in this assembly. On failure the error
                // is logged and the plugin keeps running without them.
                new Harmony(PluginGuid).PatchAll(typeof(Plugin).Assembly);
            }
            catch (System.Exception ex)
            {
                CasinoLog.Error("[Plugin] Harmony-Patches fehlgeschlagen: " + ex);
            }

            SceneManager.sceneLoaded += OnSceneLoaded;
        }

        private void InitializeConfig()
        {
            LogLevel = Config.Bind("Logging", "LogLevel", CasinoLogLevel.Info,
                "Wie gespraechig der Mod im BepInEx-Log ist.");
            // Multiplier used by CasinoAudio.Play, limited to the range 0 to 2.
            SoundVolume = Config.Bind("Audio", "Volume", 1.0f,
                new ConfigDescription("Lautstaerke der Spiele, zusaetzlich zu Master- und SFX-Regler. 0 = stumm.",
                    new AcceptableValueRange<float>(0f, 2f)));
            AttractVolume = Config.Bind("Audio", "AttractVolume", 0.6f,
                new ConfigDescription("Lockmelodie der Automaten im Leerlauf, zusaetzlich zu Audio.Volume. 0 = aus.",
                    new AcceptableValueRange<float>(0f, 2f)));
            PeakShader = Config.Bind("Visuals", "PeakShader", true,
                "Spiele im Spiel-Look (Shader W/Peak_Standard). Aus = glattes URP-Material.");
            BettingSeconds = Config.Bind("Tables", "BettingSeconds", 15f,
                new ConfigDescription("Roulette und Blackjack: Sekunden zum Setzen, bevor die Runde beginnt.",
                    new AcceptableValueRange<float>(5f, 60f)));
            TurnSeconds = Config.Bind("Tables", "TurnSeconds", 20f,
                new ConfigDescription("Blackjack: Bedenkzeit je Zug.", new AcceptableValueRange<float>(5f, 60f)));
            // Integer cap on table chips per player and round, limited to the range 1 to 100.
            MaxChipsPerRound = Config.Bind("Tables", "MaxChipsPerRound", 20,
                new ConfigDescription("Hoechstens so viele Tisch-Chips je Spieler und Runde.",
                    new AcceptableValueRange<int>(1, 100)));
        }

        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            try
            {
                // Additive loads are ignored; only a full scene replacement rebuilds the casino
                // and shop.
                if (mode != LoadSceneMode.Single)
                {
                    return;
                }
                CasinoLog.Info("[Plugin] Szene '" + scene.name + "' geladen.");
                // Localization is refreshed before the builder and shop, which run after it.
                Loc.Refresh();
                CasinoBuilder.OnSceneLoaded(scene.name);
                Economy.Shop.OnSceneLoaded(scene.name);
            }
            catch (System.Exception ex)
            {
                CasinoLog.Error("[Plugin] Fehler in OnSceneLoaded: " + ex);
            }
        }

        private void Update()
        {
            Npcs.NpcDialog.Update();
        }

        private void OnGUI()
        {
            Npcs.NpcDialog.OnGUI();
            Economy.Toast.OnGUI();
        }

        private void OnDestroy()
        {
            // Unsubscribes so the destroyed plugin's handler is no longer called on later loads.
            SceneManager.sceneLoaded -= OnSceneLoaded;
        }
    }
}
