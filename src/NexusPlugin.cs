/*
 * Records item placement anchors inside the ship in ship-local coordinates and hands them to the
 * LethalShipSort sorter as a generated Lua layout. Awake binds the config, loads the anchor store,
 * builds the soul camera and menu helpers, applies the Harmony patches and binds a NexusRuntime
 * component on an object kept across scene loads. Each RuntimeUpdate call rescans ship items,
 * reads debounced hotkeys, advances any one-by-one placement run, ticks soul mode and then
 * re-applies the player's input block and cursor state. Capture and move requests are checked
 * against the ship bounds before anything is stored or moved. Applying gathers loose ship items,
 * leaves the local player's held items alone and sorts them in one batch or one per tick. The
 * console and soul mode share one saved copy of the player's move, look and interact flags,
 * restored when both end, when the player changes or on unload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using LethalShipSort;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace ShipSortNexus
{
    /// <summary>
    /// Declares a hard dependency on the ShipSort plugin, so BepInEx loads it first and the
    /// LethalShipSort calls below resolve. All plugin state lives on one instance exposed through
    /// Instance. The anchor store, soul mode and menu objects are created in Awake and given this
    /// instance, so they exist only after Awake has run.
    /// </summary>
    [BepInPlugin(Guid, "ShipSort Nexus | Alex Marin (alexmarin2024)", VersionText)]
    [BepInDependency("baer1.ShipSort")]
    public sealed class NexusPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake and cleared to null by RuntimeDestroy, so static readers must expect null
        /// before load and after unload.
        /// </summary>
        public static NexusPlugin Instance { get; private set; }
        public static ManualLogSource Log { get; private set; }
        /// <summary>
        /// True while the console is open or soul mode is active; false whenever Instance is null,
        /// including after unload.
        /// </summary>
        public static bool BlockGameplayInput => Instance != null && (Instance.MenuOpen || Instance.SoulActive);

        public const string Guid = "cydaro.ShipSortNexus";
        public const string VersionText = "1.4.3";

        /// <summary>
        /// Raised only around the sorter's Sort calls in RunSortBatch and
        /// UpdateSequentialPlacement. It is cleared in finally blocks and in StopSequential, so it
        /// cannot stay set after a sort throws.
        /// </summary>
        internal static bool PreserveHeldDuringSort;
        public ConfigEntry<string> MenuKeyConfig;
        public ConfigEntry<string> SoulKeyConfig;
        public ConfigEntry<string> CaptureKeyConfig;
        public ConfigEntry<string> ApplyKeyConfig;
        public ConfigEntry<float> SoulSpeedConfig;
        public ConfigEntry<float> SoulSensitivityConfig;
        public ConfigEntry<bool> ShowItemMarkersConfig;
        public ConfigEntry<bool> FollowSameTypeConfig;
        public ConfigEntry<int> MaxAnchorsConfig;
        public ConfigEntry<bool> PlacementJitterConfig;
        public ConfigEntry<float> PlacementSpreadConfig;
        public ConfigEntry<float> PlacementRotationConfig;
        public ConfigEntry<bool> SequentialScrapConfig;
        public ConfigEntry<float> SequentialDelayConfig;
        public ConfigEntry<string> LanguageConfig;

        /// <summary>
        /// Refilled at most every 0.6 seconds by ScanItems with the spawned, active items inside
        /// the expanded ship bounds. Between scans it can still hold items that have since moved or
        /// been destroyed.
        /// </summary>
        public readonly List<GrabbableObject> Items = new List<GrabbableObject>();
        public AnchorStore Anchors { get; private set; }
        public SoulMode Soul { get; private set; }
        public NexusMenu Menu { get; private set; }
        public bool MenuOpen { get; private set; }
        public bool SoulActive => Soul != null && Soul.Active;

        private float _nextScan;
        /// <summary>
        /// These are defaults only until Awake replaces them with the parsed config values; each is
        /// parsed again whenever its config entry changes.
        /// </summary>
        private Key _menuKey = Key.F8, _soulKey = Key.F6, _captureKey = Key.F9, _applyKey = Key.F10;
        /// <summary>
        /// Last seen pressed state per key, used by PressedEdge. _escapeHeld is shared by the
        /// menu-close and soul-exit checks, which never both run in one call.
        /// </summary>
        private bool _menuHeld, _soulHeld, _captureHeld, _applyHeld, _escapeHeld;
        /// <summary>
        /// Unscaled time of the last accepted press per key, used by PressedEdge for a 0.28 second
        /// debounce.
        /// </summary>
        private float _menuPressedAt, _soulPressedAt, _capturePressedAt, _applyPressedAt, _escapePressedAt;
        /// <summary>
        /// True once the player's original flags have been copied into _prevMove, _prevLook and
        /// _prevInteract. It keeps later calls from overwriting that copy with already-blocked
        /// values.
        /// </summary>
        private bool _inputBlockSaved;
        private bool _prevMove, _prevLook, _prevInteract;
        /// <summary>
        /// Player whose input flags were last touched, so that a player change or disappearance
        /// restores the right controller.
        /// </summary>
        private PlayerControllerB _lastPlayer;

        // Sequential scrap placement
        private readonly List<GrabbableObject> _sequentialItems = new List<GrabbableObject>();
        private bool _sequentialActive;
        /// <summary>
        /// Unscaled time before which UpdateSequentialPlacement does nothing.
        /// </summary>
        private float _sequentialNext;
        /// <summary>
        /// Index of the next entry in _sequentialItems to examine; entries before it were placed or
        /// skipped.
        /// </summary>
        private int _sequentialIndex;
        /// <summary>
        /// Player, level, day count, cruiser, lights, unlockables and spread settings are
        /// snapshotted in StartSequential, so every step of a run sorts with the same context even
        /// if the config changes mid-run. Only the delay is read again at each step.
        /// </summary>
        private PlayerControllerB _seqPlayer;
        private SelectableLevel _seqLevel;
        private int _seqDays;
        private bool _seqCruiser, _seqLights;
        private UnlockablesList _seqUnlockables;
        private float _seqSpreadRadius, _seqSpreadRotation;
        private bool _seqSpreadEnabled;

        /// <summary>
        /// Toast text, colour and expiry are written by Notify and read through Toast and
        /// ToastColor.
        /// </summary>
        private string _toast = string.Empty;
        private Color _toastColor = Color.white;
        private float _toastUntil;

        /// <summary>
        /// Non-public PlayerControllerB method looked up once in Awake. When the lookup finds
        /// nothing it stays null, and MoveItemToFeet then only places the item locally.
        /// </summary>
        private MethodInfo _placeObjectServerRpc;
        /// <summary>
        /// Host object kept across scene loads. Unity's null check treats a destroyed object as
        /// null, so EnsureRuntimeHost can recreate it.
        /// </summary>
        private GameObject _runtimeObject;
        /// <summary>
        /// Makes RuntimeDestroy run its teardown only once, even though both quit callbacks call
        /// it.
        /// </summary>
        private bool _destroyed;

        public bool IsHost => NetworkManager.Singleton != null && NetworkManager.Singleton.IsHost;
        /// <summary>
        /// Null until a round exists with a local player; most methods below treat that as not
        /// ready.
        /// </summary>
        public PlayerControllerB Player => StartOfRound.Instance != null ? StartOfRound.Instance.localPlayerController : null;
        public StartOfRound Round => StartOfRound.Instance;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            // Each key is stored as an Input System Key name and parsed by ParseKey; a name that
            // cannot be parsed falls back to the matching default.
            MenuKeyConfig = Config.Bind("Keys", "Menu", "F8", "Menu hotkey (Unity Input System Key name, e.g. F8)");
            SoulKeyConfig = Config.Bind("Keys", "Soul", "F6", "Soul mode toggle hotkey");
            CaptureKeyConfig = Config.Bind("Keys", "Capture", "F9", "Capture held item at your feet hotkey");
            ApplyKeyConfig = Config.Bind("Keys", "Apply", "F10", "Apply captured layout hotkey");
            SoulSpeedConfig = Config.Bind("Soul", "Speed", 8f, "Soul camera speed in metres per second");
            SoulSensitivityConfig = Config.Bind("Soul", "Sensitivity", 0.11f, "Soul camera mouse sensitivity");
            ShowItemMarkersConfig = Config.Bind("Soul", "ShowItemMarkers", true, "Draw floating markers for items while in soul mode");
            FollowSameTypeConfig = Config.Bind("Layout", "FollowSameTypeOnCapture", true, "When capturing an anchor, make all items with the same internal name use that first anchor");
            MaxAnchorsConfig = Config.Bind("Layout", "MaxAnchors", 128, "Maximum number of saved anchors");
            PlacementJitterConfig = Config.Bind("Layout", "PlacementJitter", true, "Enable small placement offset and rotation variation");
            PlacementSpreadConfig = Config.Bind("Layout", "PlacementSpread", 0.14f, "Maximum placement offset in metres (0-0.60)");
            PlacementRotationConfig = Config.Bind("Layout", "PlacementRotation", 22f, "Maximum rotation variation in degrees (0-60)");
            SequentialScrapConfig = Config.Bind("Layout", "SequentialScrap", false, "Place all items one by one instead of all at once");
            SequentialDelayConfig = Config.Bind("Layout", "SequentialDelay", 0.14f, "Delay between sequential item placements in seconds");
            // The config accepts only the three listed values. ApplyLanguage maps the value onto
            // NexusLoc.Current now, and again whenever the setting changes.
            LanguageConfig = Config.Bind("Interface", "Language", "中文", new ConfigDescription("Interface language: 中文 / English / 日本語", new AcceptableValueList<string>("中文", "English", "日本語")));
            ApplyLanguage(LanguageConfig.Value);
            LanguageConfig.SettingChanged += (_, __) => ApplyLanguage(LanguageConfig.Value);
            _menuKey = ParseKey(MenuKeyConfig.Value, Key.F8);
            _soulKey = ParseKey(SoulKeyConfig.Value, Key.F6);
            _captureKey = ParseKey(CaptureKeyConfig.Value, Key.F9);
            _applyKey = ParseKey(ApplyKeyConfig.Value, Key.F10);
            MenuKeyConfig.SettingChanged += (_, __) => _menuKey = ParseKey(MenuKeyConfig.Value, Key.F8);
            SoulKeyConfig.SettingChanged += (_, __) => _soulKey = ParseKey(SoulKeyConfig.Value, Key.F6);
            CaptureKeyConfig.SettingChanged += (_, __) => _captureKey = ParseKey(CaptureKeyConfig.Value, Key.F9);
            ApplyKeyConfig.SettingChanged += (_, __) => _applyKey = ParseKey(ApplyKeyConfig.Value, Key.F10);
            // MaxAnchors is read once here and has no change handler, so an edit to it takes
            // effect only at the next start.
            Anchors = new AnchorStore(Path.Combine(Paths.ConfigPath, "ShipSortNexus"), MaxAnchorsConfig.Value);
            Anchors.Load();
            Soul = new SoulMode(this);
            Menu = new NexusMenu(this);
            // If UI init fails, the failure is logged and startup continues.
            try { NexusUI.EnsureInit(); } catch (Exception e) { Log.LogWarning("UI init deferred: " + e.Message); }
            try
            {
                // The lookup and the patching share one try block. If either throws, a warning is
                // logged and the plugin keeps running, possibly without its patches.
                _placeObjectServerRpc = typeof(PlayerControllerB).GetMethod("PlaceObjectServerRpc", BindingFlags.Instance | BindingFlags.NonPublic);
                // Every patch is registered under Guid, so UnpatchAll(Guid) in
                // RuntimeDestroy removes exactly these patches.
                new Harmony(Guid).PatchAll(typeof(NexusPlugin).Assembly);
            }
            catch (Exception e)
            {
                Log.LogWarning("Input guard patch failed: " + e.Message);
            }
            // Each scene load re-checks the runtime host, and application quit triggers the
            // one-time teardown.
            SceneManager.sceneLoaded += OnSceneLoaded;
            Application.quitting += OnApplicationQuitting;
            EnsureRuntimeHost();
            Log.LogInfo("ShipSort Nexus v" + VersionText + " online. Press " + _menuKey + " for the orbital console.");
        }

        /// <summary>
        /// Runs on every scene load so that the runtime host is recreated if it was destroyed along
        /// with a scene.
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            EnsureRuntimeHost();
        }

        private void OnApplicationQuitting()
        {
            RuntimeDestroy();
        }

        /// <summary>
        /// Does nothing while the host object is alive. Otherwise it creates a new object, marks it
        /// to survive scene loads and binds a NexusRuntime component to this plugin.
        /// </summary>
        private void EnsureRuntimeHost()
        {
            if (_runtimeObject != null)
            {
                return;
            }

            _runtimeObject = new GameObject("ShipSortNexus_Runtime");
            DontDestroyOnLoad(_runtimeObject);
            var runtime = _runtimeObject.AddComponent<NexusRuntime>();
            runtime.Bind(this);
        }

        /// <summary>
        /// The order of steps matters. Items are rescanned before hotkeys so that capture and apply
        /// see current state. The menu is closed if its preconditions lapsed after soul mode
        /// ticked. RefreshInputState runs last so the player's flags and the cursor match the final
        /// menu and soul state of this call.
        /// </summary>
        internal void RuntimeUpdate()
        {
            PlayerControllerB player = Player;
            if (player == null)
            {
                // The player has just disappeared: its flags are restored once and the reference
                // is dropped, so later calls skip this block.
                if (_lastPlayer != null)
                {
                    ResetInputBlock();
                    _lastPlayer = null;
                }

                // With no player the console cannot be used and soul mode has no body to return
                // to, so both end here rather than stay up with nothing to close them.
                CloseMenu();
                Soul.Update();
                return;
            }

            // For a new local player, the old player's saved flags go back to the old player and
            // the saved copy is discarded. RefreshInputState then saves the new player's flags.
            if (_lastPlayer != player)
            {
                ResetInputBlock();
                _lastPlayer = player;
            }

            ScanItems();
            HandleHotkeys(player);
            UpdateSequentialPlacement();
            Soul.Update();
            if (MenuOpen && !CanOpenMenu(player))
            {
                CloseMenu();
            }

            RefreshInputState(player);
        }

        /// <summary>
        /// Passes the GUI pass on to the menu once the menu exists.
        /// </summary>
        internal void RuntimeOnGUI()
        {
            if (Menu != null)
            {
                Menu.Draw();
            }
        }

        /// <summary>
        /// Teardown runs in this order: unhook events, leave soul mode, save anchors, restore input
        /// flags, then remove every Harmony patch registered under Guid. Any exception from the
        /// unpatch is swallowed, so it cannot stop Instance being cleared.
        /// </summary>
        internal void RuntimeDestroy()
        {
            if (_destroyed)
            {
                return;
            }

            _destroyed = true;
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Application.quitting -= OnApplicationQuitting;

            if (Soul != null)
            {
                Soul.Exit("ShipSort Nexus unloaded");
            }

            if (Anchors != null)
            {
                Anchors.Save();
            }

            ResetInputBlock();
            try { new Harmony(Guid).UnpatchAll(Guid); } catch { }
            Instance = null;
        }

        /// <summary>
        /// Unity's quit callback. Together with Application.quitting it gives two routes into
        /// RuntimeDestroy, and the _destroyed flag reduces them to one teardown.
        /// </summary>
        private void OnApplicationQuit()
        {
            RuntimeDestroy();
        }

        /// <summary>
        /// Matching ignores case. English, the Japanese label or Japanese select those languages;
        /// any other value, including null, falls back to Chinese.
        /// </summary>
        private static void ApplyLanguage(string value)
        {
            if (string.Equals(value, "English", StringComparison.OrdinalIgnoreCase))
            {
                NexusLoc.Current = UiLanguage.English;
            }
            else if (string.Equals(value, "日本語", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "Japanese", StringComparison.OrdinalIgnoreCase))
            {
                NexusLoc.Current = UiLanguage.Japanese;
            }
            else
            {
                NexusLoc.Current = UiLanguage.Chinese;
            }
        }

        /// <summary>
        /// Cycles Chinese to English to Japanese and back; any value not matched by the first two
        /// cases resets to Chinese. Assigning Value raises SettingChanged, which runs
        /// ApplyLanguage.
        /// </summary>
        public void CycleLanguage()
        {
            switch (LanguageConfig.Value)
            {
                case "中文": LanguageConfig.Value = "English"; break;
                case "English": LanguageConfig.Value = "日本語"; break;
                default: LanguageConfig.Value = "中文"; break;
            }
        }

        /// <summary>
        /// Opens only when the menu is closed and a local player exists. It does not check
        /// CanOpenMenu itself: HandleHotkeys checks it before calling, and RuntimeUpdate closes the
        /// menu later if those conditions fail.
        /// </summary>
        public void OpenMenu() { if (!MenuOpen && Player != null) { Menu.OnOpened(); MenuOpen = true; Log.LogInfo("Console opened. Press F8 again to close."); RefreshInputState(Player); Cursor.lockState = CursorLockMode.None; Cursor.visible = true; } }
        /// <summary>
        /// Relocks and hides the cursor only when soul mode is not running; otherwise the cursor
        /// keeps soul mode's locked state from RefreshInputState.
        /// </summary>
        public void CloseMenu()
        {
            if (!MenuOpen) return;
            MenuOpen = false;
            Log.LogInfo("Console closed.");
            RefreshInputState(Player);
            if (!SoulActive)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
        public void ToggleMenu() { if (MenuOpen) CloseMenu(); else OpenMenu(); }

        /// <summary>
        /// True only between rounds in the ship phase, while the ship is not leaving, players are
        /// not being pulled out and no new game is loading.
        /// </summary>
        public bool IsOrbit
        {
            get
            {
                StartOfRound sor = Round;
                return sor != null && sor.inShipPhase && !sor.shipIsLeaving && !sor.suckingPlayersOutOfShip && !sor.newGameIsLoading;
            }
        }

        /// <summary>
        /// Requires ship bounds, a loaded game and a living local player. Every capture, move and
        /// apply path checks this first.
        /// </summary>
        public bool CanUseShipFeatures
        {
            get
            {
                StartOfRound sor = Round;
                return sor != null && sor.shipBounds != null && !sor.newGameIsLoading && Player != null && !Player.isPlayerDead;
            }
        }

        /// <summary>
        /// Returns default bounds, of zero size at the origin, when the ship bounds are not
        /// available.
        /// </summary>
        public Bounds ShipBounds
        {
            get
            {
                StartOfRound sor = Round;
                return sor != null && sor.shipBounds != null ? sor.shipBounds.bounds : default(Bounds);
            }
        }

        /// <summary>
        /// Prefers the bounds centre, then the ship transform's position, and finally the world
        /// origin.
        /// </summary>
        public Vector3 ShipCenter
        {
            get
            {
                StartOfRound sor = Round;
                if (sor != null && sor.shipBounds != null)
                {
                    return sor.shipBounds.bounds.center;
                }

                Transform t = GetShipTransform();
                return t != null ? t.position : Vector3.zero;
            }
        }

        /// <summary>
        /// Unlimited in orbit and 30 metres otherwise. IsWithinSoulRange compares squared distance
        /// against 900, which is 30 squared.
        /// </summary>
        public float SoulRange => IsOrbit ? float.PositiveInfinity : 30f;

        /// <summary>
        /// Bounds.Expand(2) grows the size by 2 on each axis, which is a 1 metre margin on every
        /// face. With bounds spanning x from -5 to 5, a point at x = 5.8 counts as inside and one
        /// at x = 6.2 does not.
        /// </summary>
        public bool IsInsideShip(Vector3 world)
        {
            if (!CanUseShipFeatures)
            {
                return false;
            }

            Bounds b = ShipBounds;
            b.Expand(2f);
            return b.Contains(world);
        }

        /// <summary>
        /// An item belongs to the ship only by its current position, so items held by players
        /// standing in the ship also count.
        /// </summary>
        public bool IsShipItem(GrabbableObject item)
        {
            if (item == null) { return false; }
            return IsInsideShip(item.transform.position);
        }

        /// <summary>
        /// Measures from ShipCenter. A point 25 m away gives 625, which is within 900, so it is in
        /// range; a point 31 m away gives 961 and is not.
        /// </summary>
        public bool IsWithinSoulRange(Vector3 world)
        {
            if (IsOrbit) { return true; }
            return (world - ShipCenter).sqrMagnitude <= 900f;
        }

        /// <summary>
        /// Refuses while the player is dead, typing in chat, using the terminal or in the quick
        /// menu, and while a new game is loading.
        /// </summary>
        public bool CanOpenMenu(PlayerControllerB player)
        {
            if (player == null || player.isPlayerDead) { return false; }
            if (player.isTypingChat || player.inTerminalMenu) { return false; }
            if (player.quickMenuManager != null && player.quickMenuManager.isMenuOpen) { return false; }
            StartOfRound sor = Round;
            if (sor == null || sor.newGameIsLoading) { return false; }
            return true;
        }

        /// <summary>
        /// Looks up the ship object by its scene path first. When that is absent it falls back to
        /// the round's elevator transform, and returns null if that is missing too.
        /// </summary>
        public Transform GetShipTransform()
        {
            GameObject go = GameObject.Find("/Environment/HangarShip");
            if (go != null) { return go.transform; }
            StartOfRound sor = Round;
            return sor != null && sor.elevatorTransform != null ? sor.elevatorTransform : null;
        }

        /// <summary>
        /// Returns a point 0.28 m ahead of the player on the horizontal plane and 0.035 m above
        /// their position; a player at the origin facing +x gives (0.28, 0.035, 0). A forward
        /// vector that flattens to almost nothing is replaced by world forward, so Normalize never
        /// sees a zero vector.
        /// </summary>
        public Vector3 FeetWorld(PlayerControllerB player)
        {
            Vector3 fwd = player.transform.forward;
            fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.001f) { fwd = Vector3.forward; }
            fwd.Normalize();
            Vector3 p = player.transform.position + fwd * 0.28f;
            p.y = player.transform.position.y + 0.035f;
            return p;
        }

        /// <summary>
        /// Prefers the item in hand. When the hand is empty it returns the first inventory slot
        /// whose item is still flagged as held and held on the server, which can be a pocketed
        /// item.
        /// </summary>
        public GrabbableObject GetHeldItem()
        {
            PlayerControllerB player = Player;
            if (player == null) { return null; }
            if (player.currentlyHeldObjectServer != null) { return player.currentlyHeldObjectServer; }
            if (player.ItemSlots != null)
            {
                for (int i = 0; i < player.ItemSlots.Length; i++)
                {
                    GrabbableObject item = player.ItemSlots[i];
                    if (item != null && item.isHeld && item.heldByPlayerOnServer) { return item; }
                }
            }
            return null;
        }

        /// <summary>
        /// Casts 6 m from the gameplay camera against every layer, ignoring triggers. The nearest
        /// collider decides, so a wall in front of an item yields null rather than the item.
        /// </summary>
        public GrabbableObject GetLookedAtItem()
        {
            PlayerControllerB player = Player;
            if (player == null || player.gameplayCamera == null) { return null; }
            Ray ray = new Ray(player.gameplayCamera.transform.position, player.gameplayCamera.transform.forward);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 6f, ~0, QueryTriggerInteraction.Ignore))
            {
                return hit.collider.GetComponentInParent<GrabbableObject>();
            }
            return null;
        }

        /// <summary>
        /// Returns the held item first, then the looked-at item.
        /// </summary>
        public GrabbableObject GetTargetItem()
        {
            GrabbableObject held = GetHeldItem();
            if (held != null) { return held; }
            return GetLookedAtItem();
        }

        /// <summary>
        /// Uses the sorter's name for the item when that call returns non-blank text without
        /// throwing. Otherwise it uses the game object name without a trailing (Clone), so
        /// Box(Clone) becomes Box. Anchors are matched by this key.
        /// </summary>
        public static string ItemKey(GrabbableObject item)
        {
            if (item == null) { return string.Empty; }
            try
            {
                string n = SortAPI.ItemName(item);
                if (!string.IsNullOrWhiteSpace(n)) { return n; }
            }
            catch { }
            string go = item.gameObject.name;
            if (go.EndsWith("(Clone)", StringComparison.Ordinal)) { go = go.Substring(0, go.Length - 7); }
            return go;
        }

        /// <summary>
        /// A name on the forced tool list wins even over the scrap flag. Otherwise anything without
        /// item properties, or not flagged as scrap, is a tool.
        /// </summary>
        public static bool IsToolItem(GrabbableObject item)
        {
            if (item == null) { return false; }
            if (AnchorStore.IsForcedToolName(ItemKey(item))) { return true; }
            return item.itemProperties == null || !item.itemProperties.isScrap;
        }

        /// <summary>
        /// An item is scrap only when it is not a tool, so a scrap item with a forced tool name is
        /// never scrap.
        /// </summary>
        public static bool IsScrapItem(GrabbableObject item)
        {
            return item != null && !IsToolItem(item) && item.itemProperties != null && item.itemProperties.isScrap;
        }

        /// <summary>
        /// Prefers the item's display name and falls back to ItemKey. The text goes through
        /// ChineseNames only when the interface language is Chinese.
        /// </summary>
        public static string ItemDisplayName(GrabbableObject item)
        {
            if (item == null) { return "Unknown"; }
            if (item.itemProperties != null && !string.IsNullOrWhiteSpace(item.itemProperties.itemName))
            {
                return NexusLoc.Current != UiLanguage.Chinese ? item.itemProperties.itemName : ChineseNames.Translate(item.itemProperties.itemName);
            }
            return NexusLoc.Current != UiLanguage.Chinese ? ItemKey(item) : ChineseNames.Translate(ItemKey(item));
        }

        /// <summary>
        /// Captures the held item at FeetWorld. CaptureHeldAt takes any point for the held item and
        /// CaptureItemAtWorld takes any item; all three end in CaptureItemAt.
        /// </summary>
        public bool CaptureHeldAtFeet()
        {
            PlayerControllerB player = Player;
            GrabbableObject item = GetHeldItem();
            if (player == null || item == null)
            {
                Notify("请先手持一件物品，再捕获脚下锚点。", new Color(1f, 0.68f, 0.32f));
                return false;
            }
            return CaptureItemAt(item, FeetWorld(player));
        }

        public bool CaptureHeldAt(Vector3 worldPosition)
        {
            GrabbableObject item = GetHeldItem();
            if (item == null)
            {
                Notify("灵魂模式下需要手持物品才能捕获准星锚点。", new Color(1f, 0.68f, 0.32f));
                return false;
            }
            return CaptureItemAt(item, worldPosition);
        }

        public bool CaptureItemAtWorld(GrabbableObject item, Vector3 worldPosition)
        {
            if (item == null)
            {
                Notify("没有选中物品。", new Color(1f, 0.68f, 0.32f));
                return false;
            }
            return CaptureItemAt(item, worldPosition);
        }

        /// <summary>
        /// Checks run in order: ship features usable, item inside the ship, target point inside the
        /// ship, ship transform found. The first failure notifies and returns false, leaving the
        /// store unchanged.
        /// </summary>
        private bool CaptureItemAt(GrabbableObject item, Vector3 worldPosition)
        {
            if (!CanUseShipFeatures)
            {
                Notify("当前不在飞船范围内，无法捕获锚点。", new Color(1f, 0.45f, 0.5f));
                return false;
            }
            if (!IsShipItem(item))
            {
                Notify("只能捕获飞船范围内的物品。", new Color(1f, 0.45f, 0.5f));
                return false;
            }
            if (!IsInsideShip(worldPosition))
            {
                Notify("坐标点不在飞船范围内。", new Color(1f, 0.45f, 0.5f));
                return false;
            }
            Transform ship = GetShipTransform();
            if (ship == null)
            {
                Notify("找不到飞船坐标系。", new Color(1f, 0.45f, 0.5f));
                return false;
            }

            // Anchors are kept in ship-local space so they still line up if the ship transform
            // moves between capture and apply.
            Vector3 local = ship.InverseTransformPoint(worldPosition);
            string key = ItemKey(item);

            // With same-type following on, the existing leader for this key, or else the first
            // anchor with the key, is overwritten in place and made leader. Repeated captures of
            // one item type therefore move a single anchor instead of adding new ones.
            if (FollowSameTypeConfig.Value)
            {
                LayoutAnchor byType = Anchors.FindLeader(key);
                if (byType == null) byType = Anchors.FindFirst(key);
                if (byType != null)
                {
                    byType.LocalPosition = local;
                    // Rotation is the local player's body yaw rounded to whole degrees.
                    byType.Rotation = Mathf.RoundToInt(Player.transform.eulerAngles.y);
                    byType.Display = ItemDisplayName(item);
                    byType.Type = item.GetType().Name;
                    byType.CapturedAt = DateTime.UtcNow;
                    Anchors.SetTypeLeader(byType, true);
                    Notify("已更新同类首件: " + byType.PrettyName + " @ " + Fmt(local) + "（所有同类物品使用此点）", new Color(0.28f, 1f, 0.78f));
                    return true;
                }
            }

            // Otherwise, an anchor for the same key that FindNear matches within 0.12 of the new
            // local point is updated instead of adding a near-duplicate.
            LayoutAnchor existing = Anchors.FindNear(key, local, 0.12f);
            if (existing != null)
            {
                existing.LocalPosition = local;
                existing.Rotation = Mathf.RoundToInt(Player.transform.eulerAngles.y);
                existing.Display = ItemDisplayName(item);
                existing.Type = item.GetType().Name;
                existing.CapturedAt = DateTime.UtcNow;
                if (FollowSameTypeConfig.Value) Anchors.SetTypeLeader(existing, true); else Anchors.Save();
                Notify("已更新锚点: " + existing.PrettyName + " #" + (Anchors.IndexOf(existing) + 1) + (FollowSameTypeConfig.Value ? "（同类跟随）" : ""), new Color(0.28f, 1f, 0.78f));
                return true;
            }

            // A new anchor is kept only if the store accepts it. When Add refuses, the current
            // count is reported as the limit and nothing else changes.
            LayoutAnchor anchor = new LayoutAnchor { Key = key, Display = ItemDisplayName(item), Type = item.GetType().Name, LocalPosition = local, Rotation = Mathf.RoundToInt(Player.transform.eulerAngles.y), CapturedAt = DateTime.UtcNow };
            if (!Anchors.Add(anchor))
            {
                Notify("锚点数量已达上限 (" + Anchors.Anchors.Count + ")。请先删除旧锚点。", new Color(1f, 0.45f, 0.5f));
                return false;
            }
            if (FollowSameTypeConfig.Value) { Anchors.SetTypeLeader(anchor, true); }
            Notify("已捕获锚点: " + anchor.PrettyName + " @ " + Fmt(local) + (FollowSameTypeConfig.Value ? "（所有同类物品将使用此点）" : ""), new Color(0.28f, 1f, 0.78f));
            return true;
        }

        /// <summary>
        /// Places a bulk collection point for a whole category. It uses the player's feet with body
        /// yaw, or in soul mode with a camera, the crosshair with camera yaw. The point must lie
        /// inside the ship, and with apply set the layout is applied at once.
        /// </summary>
        public bool SetBulkGroup(BulkCategory category, bool apply)
        {
            PlayerControllerB player = Player;
            Transform ship = GetShipTransform();
            if (player == null || ship == null) { Notify("当前场景尚未就绪。", new Color(1f, 0.45f, 0.5f)); return false; }
            if (!CanUseShipFeatures) { Notify("当前不在飞船范围内，无法设置集中点。", new Color(1f, 0.45f, 0.5f)); return false; }
            Vector3 world = FeetWorld(player);
            int yaw = Mathf.RoundToInt(player.transform.eulerAngles.y);
            if (SoulActive && Soul.Camera != null) { world = Soul.CrosshairPoint(); yaw = Mathf.RoundToInt(Soul.Camera.transform.eulerAngles.y); }
            if (!IsInsideShip(world)) { Notify("集中点必须位于飞船范围内。", new Color(1f, 0.45f, 0.5f)); return false; }
            LayoutAnchor g = new LayoutAnchor { Key = AnchorStore.BulkKey(category), Display = BulkName(category), Type = "GROUP", LocalPosition = ship.InverseTransformPoint(world), Rotation = yaw, CapturedAt = DateTime.UtcNow };
            Anchors.SetGroup(category, g);
            Notify(BulkName(category) + "已设置: " + Fmt(g.LocalPosition), new Color(0.28f, 1f, 0.78f));
            if (apply) { ApplyAnchors(); }
            return true;
        }
        public void ClearBulkGroup(BulkCategory category) { Anchors.ClearGroup(category); Notify(BulkName(category) + "已清除。", NexusUI.Amber); }
        public bool FocusBulkGroup(BulkCategory category) { LayoutAnchor g = Anchors.GetGroup(category); if (g == null) { Notify(BulkName(category) + "尚未设置。", new Color(1f, 0.68f, 0.32f)); return false; } return FocusAnchor(g); }
        /// <summary>
        /// Any category other than the two scrap groups gets the tool group label.
        /// </summary>
        public static string BulkName(BulkCategory category)
        {
            switch (category)
            {
                case BulkCategory.OneHandScrap: return "单手废料集中点";
                case BulkCategory.TwoHandScrap: return "双手废料集中点";
                default: return "工具集中点";
            }
        }
        /// <summary>
        /// Flips the anchor's leader flag and returns the new value; a null anchor returns false
        /// and changes nothing.
        /// </summary>
        public bool ToggleTypeLeader(LayoutAnchor anchor)
        {
            if (anchor == null) { return false; }
            bool next = !anchor.FollowFirst;
            Anchors.SetTypeLeader(anchor, next);
            Notify((next ? "已设为同类首件: " : "已取消同类首件: ") + anchor.PrettyName, NexusUI.Mint);
            return next;
        }

        /// <summary>
        /// Puts the held item down at the player's feet through the game's own discard call.
        /// </summary>
        public bool MoveHeldToFeet()
        {
            PlayerControllerB player = Player;
            GrabbableObject item = GetHeldItem();
            if (player == null || item == null)
            {
                Notify("请先手持一件物品。", new Color(1f, 0.68f, 0.32f)); return false;
            }
            // GetHeldItem can answer with a pocketed item when the hand is empty; the discard below
            // only puts down what is in the hand, so a pocketed item is placed instead.
            if (item != player.currentlyHeldObjectServer) { return MoveItemToFeet(item); }
            if (!CanUseShipFeatures || !IsShipItem(item))
            {
                Notify("只能整理飞船范围内的物品。", new Color(1f, 0.45f, 0.5f)); return false;
            }
            if (!IsInsideShip(FeetWorld(player)))
            {
                Notify("目标点不在飞船范围内。", new Color(1f, 0.45f, 0.5f)); return false;
            }
            try
            {
                // The discard targets the feet point in world space. Any exception is logged with
                // its full stack and reported as a failure toast.
                player.DiscardHeldObject(true, null, FeetWorld(player), false);
                Notify("已将 " + ItemDisplayName(item) + " 放到脚下。", new Color(0.28f, 1f, 0.78f));
                return true;
            }
            catch (Exception e)
            {
                Log.LogWarning("MoveHeldToFeet failed: " + e);
                Notify("放置失败，请查看 BepInEx 日志。", new Color(1f, 0.45f, 0.5f)); return false;
            }
        }

        /// <summary>
        /// Moves a loose or pocketed ship item to the player's feet. It refuses items held by
        /// another player and hands the item in the local hand to MoveHeldToFeet. That hand-off
        /// cannot loop, because MoveHeldToFeet only calls back here for items that are not in the
        /// hand.
        /// </summary>
        public bool MoveItemToFeet(GrabbableObject item)
        {
            PlayerControllerB player = Player;
            if (player == null || item == null) { return false; }
            if (!CanUseShipFeatures || !IsShipItem(item))
            {
                Notify("只能整理飞船范围内的物品。", new Color(1f, 0.45f, 0.5f)); return false;
            }
            if (!IsInsideShip(FeetWorld(player)))
            {
                Notify("目标点不在飞船范围内。", new Color(1f, 0.45f, 0.5f)); return false;
            }
            // An item held by another player is refused. The one in the local player's hand goes
            // through the discard path instead; a pocketed one is placed like a loose item.
            if (item.playerHeldBy != null && item.playerHeldBy != player)
            {
                Notify("该物品正被其他玩家持有。", new Color(1f, 0.68f, 0.32f)); return false;
            }
            if (item == player.currentlyHeldObjectServer)
            {
                return MoveHeldToFeet();
            }

            Transform ship = GetShipTransform();
            if (ship == null)
            {
                Notify("找不到飞船坐标系。", new Color(1f, 0.45f, 0.5f)); return false;
            }
            try
            {
                // The item is first parented to the ship locally at the feet point in ship-local
                // space. Then the non-public server RPC found in Awake is invoked with network
                // references to item and ship and the same local point. The RPC is skipped when
                // the ship has no NetworkObject or the method was not found.
                Vector3 local = ship.InverseTransformPoint(FeetWorld(player));
                player.PlaceGrabbableObject(ship, local, false, item);
                NetworkObject shipNetworkObject = ship.GetComponent<NetworkObject>();
                if (shipNetworkObject != null && _placeObjectServerRpc != null)
                {
                    _placeObjectServerRpc.Invoke(player, new object[] { new NetworkObjectReference(item.NetworkObject), new NetworkObjectReference(shipNetworkObject), local, false });
                }
                Notify("已将 " + ItemDisplayName(item) + " 移到脚下。", new Color(0.28f, 1f, 0.78f));
                return true;
            }
            catch (Exception e)
            {
                Log.LogWarning("MoveItemToFeet failed: " + e);
                Notify("放置失败，请查看 BepInEx 日志。", new Color(1f, 0.45f, 0.5f)); return false;
            }
        }

        /// <summary>
        /// Guards run in order: ship usable, at least one anchor or group, sorter runtime present,
        /// level loaded. It then gathers spawned ship items, lets the sorter filter them, and drops
        /// the item in the local hand and anything else the local player holds.
        /// </summary>
        public bool ApplyAnchors()
        {
            if (!CanUseShipFeatures) { Notify("当前不在飞船范围内，无法应用布局。", new Color(1f, 0.45f, 0.5f)); return false; }
            if (!Anchors.HasAnyLayout) { Notify("还没有捕获任何锚点或集中点。", new Color(1f, 0.68f, 0.32f)); return false; }
            if (LethalShipSort.LethalShipSort.Instance == null) { Notify("未检测到 ShipSort 运行时。", new Color(1f, 0.45f, 0.5f)); return false; }
            PlayerControllerB player = Player;
            StartOfRound sor = Round;
            if (player == null || sor == null || sor.currentLevel == null) { Notify("当前场景尚未就绪。", new Color(1f, 0.45f, 0.5f)); return false; }

            try
            {
                GrabbableObject[] all = UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None)
                    .Where(i => i != null && i.IsSpawned && IsShipItem(i)).ToArray();
                GrabbableObject held = player.currentlyHeldObjectServer;
                GrabbableObject[] state = LethalShipSort.LethalShipSort.FilterItems(all, player).Where(i => i != held && !(i.isHeld && i.playerHeldBy == player)).ToArray();
                if (state.Length == 0)
                {
                    Notify("手中物品已保留，没有其他可整理的物品。", new Color(1f, 0.68f, 0.32f)); return false;
                }

                // Round context passed to the sorter: whether any vehicle exists, whether the ship
                // lights are on, and days left, which is 0 when there is no TimeOfDay.
                bool cruiser = UnityEngine.Object.FindAnyObjectByType<VehicleController>() != null;
                ShipLights lights = UnityEngine.Object.FindFirstObjectByType<ShipLights>();
                bool lightsOn = lights != null && lights.areLightsOn;
                TimeOfDay tod = TimeOfDay.Instance;
                int days = tod != null ? tod.daysUntilDeadline : 0;
                string lua = Anchors.BuildLua(PlacementSpreadConfig.Value, PlacementRotationConfig.Value, PlacementJitterConfig.Value);
                // Counts ship items that did not reach the sort and passes that on as skipped: 20
                // ship items with 17 sortable gives 3.
                uint skipped = (uint)(all.Length - state.Length);

                // Any running one-by-one placement is cancelled first, so two runs never
                // interleave.
                StopSequential();
                if (SequentialScrapConfig.Value)
                {
                    StartSequential(state.ToList(), player, sor, days, cruiser, lightsOn);
                    Notify("开始逐个放置 " + state.Length + " 件物品。", new Color(0.28f, 1f, 0.78f));
                    return true;
                }

                // Batch mode sorts every item in one call with the layout Lua built above.
                RunSortBatch(state, player, sor, days, cruiser, lightsOn, lua, skipped);
                Notify("已下发 " + Anchors.LayoutPointCount + " 个布局点。", new Color(0.28f, 1f, 0.78f));
                return true;
            }
            catch (Exception e)
            {
                Log.LogWarning("ApplyAnchors failed: " + e);
                Notify("应用布局失败: " + e.Message, new Color(1f, 0.45f, 0.5f)); return false;
            }
        }

        /// <summary>
        /// PreserveHeldDuringSort is raised only for the duration of the Sort call and is cleared
        /// even when that call throws.
        /// </summary>
        private void RunSortBatch(GrabbableObject[] items, PlayerControllerB player, StartOfRound sor, int days, bool cruiser, bool lightsOn, string lua, uint skipped)
        {
            PreserveHeldDuringSort = true;
            try { LethalShipSort.LethalShipSort.Sort(items, player, sor.currentLevel, days, cruiser, lightsOn, sor.unlockablesList, lua, "ShipSortNexus.lua", Array.Empty<string>(), skipped, false); }
            finally { PreserveHeldDuringSort = false; }
        }

        /// <summary>
        /// Copies the item list and snapshots round context and spread settings. The first step
        /// waits the configured delay with a 0.05 s minimum, so a delay of 0.01 becomes 0.05.
        /// </summary>
        private void StartSequential(List<GrabbableObject> items, PlayerControllerB player, StartOfRound sor, int days, bool cruiser, bool lightsOn)
        {
            _sequentialItems.Clear();
            _sequentialItems.AddRange(items);
            _sequentialIndex = 0;
            _sequentialNext = Time.unscaledTime + Mathf.Max(0.05f, SequentialDelayConfig.Value);
            _seqPlayer = player;
            _seqLevel = sor.currentLevel;
            _seqDays = days;
            _seqCruiser = cruiser;
            _seqLights = lightsOn;
            _seqUnlockables = sor.unlockablesList;
            _seqSpreadRadius = PlacementSpreadConfig.Value;
            _seqSpreadRotation = PlacementRotationConfig.Value;
            _seqSpreadEnabled = PlacementJitterConfig.Value;
            _sequentialActive = true;
        }

        /// <summary>
        /// Places at most one item per call, once the delay has passed. Destroyed or despawned
        /// entries are skipped first, and the run finishes when none remain or the stored player or
        /// level is gone. The Lua is rebuilt for each item using the already-advanced index, which
        /// is 1 for the first item. Any exception ends the run, and the run ends right after the
        /// last item instead of waiting another delay.
        /// </summary>
        private void UpdateSequentialPlacement()
        {
            if (!_sequentialActive || Time.unscaledTime < _sequentialNext) { return; }
            while (_sequentialIndex < _sequentialItems.Count)
            {
                GrabbableObject candidate = _sequentialItems[_sequentialIndex];
                if (candidate != null && candidate.IsSpawned) { break; }
                _sequentialIndex++;
            }

            if (_sequentialIndex >= _sequentialItems.Count || _seqPlayer == null || _seqLevel == null) { FinishSequential(); return; }

            GrabbableObject item = _sequentialItems[_sequentialIndex++];
            try
            {
                PreserveHeldDuringSort = true;
                try { LethalShipSort.LethalShipSort.Sort(new[] { item }, _seqPlayer, _seqLevel, _seqDays, _seqCruiser, _seqLights, _seqUnlockables, Anchors.BuildLua(_seqSpreadRadius, _seqSpreadRotation, _seqSpreadEnabled, _sequentialIndex), "ShipSortNexus.lua", Array.Empty<string>(), 0, false); }
                finally { PreserveHeldDuringSort = false; }
            }
            catch (Exception e)
            {
                Log.LogWarning("Sequential placement failed: " + e);
                FinishSequential();
                return;
            }

            _sequentialNext = Time.unscaledTime + Mathf.Max(0.05f, SequentialDelayConfig.Value);
            if (_sequentialIndex >= _sequentialItems.Count) { FinishSequential(); }
        }

        /// <summary>
        /// Ends an active run and posts the completion toast; a second call does nothing.
        /// </summary>
        private void FinishSequential()
        {
            if (!_sequentialActive) { return; }
            _sequentialActive = false;
            _sequentialItems.Clear();
            _seqPlayer = null;
            Notify("逐个放置完成。", new Color(0.28f, 1f, 0.78f));
        }

        /// <summary>
        /// Cancels a run silently before a new apply. Unlike FinishSequential it shows no toast,
        /// and it also lowers PreserveHeldDuringSort.
        /// </summary>
        private void StopSequential()
        {
            _sequentialActive = false;
            _sequentialItems.Clear();
            _seqPlayer = null;
            PreserveHeldDuringSort = false;
        }

        /// <summary>
        /// Converts the anchor back to world space with the current ship transform, lifts the view
        /// point 0.35 m and enters soul mode first if needed. Returns false when there is no ship
        /// or anchor, or when soul mode refuses to start.
        /// </summary>
        public bool FocusAnchor(LayoutAnchor anchor)
        {
            Transform ship = GetShipTransform();
            if (ship == null || anchor == null) { return false; }
            Vector3 wp = ship.TransformPoint(anchor.LocalPosition) + Vector3.up * 0.35f;
            if (!SoulActive && !Soul.Enter()) { return false; }
            Soul.FocusWorld(wp);
            return true;
        }
        /// <summary>
        /// Works like FocusAnchor but aims 0.25 m above the item's current position.
        /// </summary>
        public bool FocusItem(GrabbableObject item)
        {
            if (item == null) { return false; }
            if (!SoulActive && !Soul.Enter()) { return false; }
            Soul.FocusWorld(item.transform.position + Vector3.up * 0.25f);
            return true;
        }

        /// <summary>
        /// Runs at most once every 0.6 s, measured in unscaled time, so the interval ignores
        /// timeScale.
        /// </summary>
        private void ScanItems()
        {
            if (Time.unscaledTime < _nextScan) { return; }
            _nextScan = Time.unscaledTime + 0.6f;
            Items.Clear();
            GrabbableObject[] all = UnityEngine.Object.FindObjectsByType<GrabbableObject>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);
            foreach (GrabbableObject item in all)
            {
                if (item != null && item.IsSpawned && IsShipItem(item)) { Items.Add(item); }
            }
        }

        /// <summary>
        /// The menu key is handled first. While the menu is open, Escape only closes it and the
        /// soul, capture and apply keys are ignored. With the menu closed, Escape leaves soul mode
        /// and ends the call, so no other key acts in that call.
        /// </summary>
        private void HandleHotkeys(PlayerControllerB player)
        {
            if (Keyboard.current == null) { return; }
            if (PressedEdge(_menuKey, ref _menuHeld, ref _menuPressedAt))
            {
                if (MenuOpen) { CloseMenu(); }
                else if (CanOpenMenu(player)) { OpenMenu(); }
            }
            if (MenuOpen && PressedEdge(Key.Escape, ref _escapeHeld, ref _escapePressedAt)) { CloseMenu(); return; }
            if (!MenuOpen && SoulActive && PressedEdge(Key.Escape, ref _escapeHeld, ref _escapePressedAt)) { Soul.Exit("SOUL LINK CLOSED // 已返回身体"); return; }
            if (!MenuOpen && PressedEdge(_soulKey, ref _soulHeld, ref _soulPressedAt)) { Soul.Toggle(); }
            if (!MenuOpen && PressedEdge(_captureKey, ref _captureHeld, ref _capturePressedAt)) { CaptureHeldAtFeet(); }
            if (!MenuOpen && PressedEdge(_applyKey, ref _applyHeld, ref _applyPressedAt)) { ApplyAnchors(); }
        }

        /// <summary>
        /// While the console or soul mode is active, the player's original flags are saved once and
        /// all three block flags are forced on; when both end, the saved values are put back. The
        /// cursor is free and visible with the menu open, locked and hidden for soul mode alone,
        /// and left untouched otherwise.
        /// </summary>
        private void RefreshInputState(PlayerControllerB player)
        {
            if (player == null) { return; }
            if (MenuOpen || SoulActive)
            {
                if (!_inputBlockSaved)
                {
                    _prevMove = player.disableMoveInput;
                    _prevLook = player.disableLookInput;
                    _prevInteract = player.disableInteract;
                    _inputBlockSaved = true;
                }
                player.disableMoveInput = true;
                player.disableLookInput = true;
                player.disableInteract = true;
            }
            else if (_inputBlockSaved)
            {
                player.disableMoveInput = _prevMove;
                player.disableLookInput = _prevLook;
                player.disableInteract = _prevInteract;
                _inputBlockSaved = false;
            }

            if (MenuOpen)
            {
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            }
            else if (SoulActive)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }

        /// <summary>
        /// Restores the saved flags to the last player rather than the current one. It always
        /// clears the saved state, so the next block saves fresh values.
        /// </summary>
        private void ResetInputBlock()
        {
            PlayerControllerB player = _lastPlayer;
            if (player != null && _inputBlockSaved)
            {
                player.disableMoveInput = _prevMove;
                player.disableLookInput = _prevLook;
                player.disableInteract = _prevInteract;
            }
            _inputBlockSaved = false;
        }

        /// <summary>
        /// A press counts on a rising edge of isPressed or on wasPressedThisFrame, and it must come
        /// at least 0.28 s after the last accepted press. Presses at 1.00 s and 1.20 s yield only
        /// the first; held is updated even for a rejected press.
        /// </summary>
        private static bool PressedEdge(Key key, ref bool held, ref float lastPressedAt)
        {
            Keyboard k = Keyboard.current;
            if (k == null) { return false; }
            bool now = k[key].isPressed;
            bool edge = (now && !held) || k[key].wasPressedThisFrame;
            held = now;
            if (!edge) { return false; }
            if (Time.unscaledTime - lastPressedAt < 0.28f) { return false; }
            lastPressedAt = Time.unscaledTime;
            return true;
        }

        /// <summary>
        /// Trims the name and parses it ignoring case, so " f9 " gives F9; blank or unknown names
        /// give the fallback.
        /// </summary>
        private static Key ParseKey(string value, Key fallback)
        {
            Key key;
            return !string.IsNullOrWhiteSpace(value) && Enum.TryParse(value.Trim(), true, out key) ? key : fallback;
        }

        /// <summary>
        /// Shows a message for 4.5 s of unscaled time, defaulting to the mint colour, and also
        /// writes it to the log. A null message becomes empty toast text.
        /// </summary>
        public void Notify(string message, Color? color = null)
        {
            _toast = message ?? string.Empty;
            _toastColor = color ?? new Color(0.28f, 1f, 0.78f);
            _toastUntil = Time.unscaledTime + 4.5f;
            if (Log != null) { Log.LogInfo(message); }
        }
        /// <summary>
        /// Returns empty text once the toast has expired.
        /// </summary>
        public string Toast => Time.unscaledTime < _toastUntil ? _toast : string.Empty;
        public Color ToastColor => _toastColor;

        /// <summary>
        /// Formats two decimals per axis: (1.234, 0, -2) gives "1.23, 0.00, -2.00".
        /// </summary>
        public static string Fmt(Vector3 v) { return v.x.ToString("0.00") + ", " + v.y.ToString("0.00") + ", " + v.z.ToString("0.00"); }
    }
}
