/*
 * Implements a detachable free-flying camera that the local player can steer around the ship to
 * pick up ship items by crosshair and set where they go. Enter records whether the player's
 * gameplay camera, visor camera and arms are enabled, switches them off, and makes a new camera
 * tagged MainCamera the round's active camera. Exit and TearDownCamera undo this from the recorded
 * flags. Update must run every frame while active: it forces an exit when the player is missing,
 * dead or out of range, then applies mouse look, WASD movement, the 30-unit leash and click
 * handling. A first left click selects an item and a second click places it, unless the player is
 * holding something, which is placed directly.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using GameNetcodeStuff;
using HarmonyLib;
using System;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;
using Object = UnityEngine.Object;

namespace ShipSortNexus
{
    public enum UiLanguage
    {
        Chinese,
        English,
        Japanese,
    }

    public enum BulkCategory
    {
        Tool,
        OneHandScrap,
        TwoHandScrap,
    }

    public sealed class SoulMode
    {
        private readonly NexusPlugin _plugin;
        private GameObject _cameraObject;
        private Camera _camera;
        /// <summary>
        /// Yaw and pitch are kept in degrees and the rotation is rebuilt from them each frame, so
        /// pitch can be clamped without reading Euler angles back.
        /// </summary>
        private float _yaw;
        private float _pitch;
        /// <summary>
        /// Current flight speed, eased toward the configured target rather than set outright.
        /// </summary>
        private float _speed;
        /// <summary>
        /// Unscaled time of entry. Left clicks within 0.45 s of it are ignored.
        /// </summary>
        private float _enteredAt;
        /// <summary>
        /// Item chosen by the first left click and waiting for a target point from the second.
        /// </summary>
        private GrabbableObject _selectedItem;
        /// <summary>
        /// These three flags hold the pre-entry enabled state of the player's cameras and arms, so
        /// Exit puts back exactly what it found.
        /// </summary>
        private bool _savedGameplayCamera;
        private bool _savedVisorCamera;
        private bool _savedArms;
        private bool _active;

        public SoulMode(NexusPlugin plugin)
        {
            _plugin = plugin;
        }

        public bool Active { get { return _active; } }
        public Camera Camera { get { return _camera; } }
        /// <summary>
        /// Returns the world origin when no camera object exists, not the player's position.
        /// </summary>
        public Vector3 Position { get { return _cameraObject != null ? _cameraObject.transform.position : Vector3.zero; } }
        public float Speed { get { return _speed; } }
        public GrabbableObject SelectedItem { get { return _selectedItem; } }

        /// <summary>
        /// Returns true when already active or when entry succeeds. Returns false with no player,
        /// outside ship range, when dead, or on any exception, which is rolled back in the catch.
        /// </summary>
        public bool Enter()
        {
            if (_active)
            {
                return true;
            }

            // The selection is cleared even when entry is refused below.
            _selectedItem = null;
            PlayerControllerB player = _plugin.Player;
            if (player == null)
            {
                return false;
            }
            if (!_plugin.CanUseShipFeatures || !_plugin.IsWithinSoulRange(player.transform.position))
            {
                _plugin.Notify("当前不在飞船范围内，无法进入灵魂模式。", new Color(1f, 0.45f, 0.5f));
                return false;
            }
            if (player.isPlayerDead)
            {
                _plugin.Notify("死亡状态下无法进入灵魂模式。", new Color(1f, 0.45f, 0.5f));
                return false;
            }

            _plugin.CloseMenu();
            try
            {
                // Recorded before anything is disabled. Recording afterwards would save false and
                // leave the player's view off after exit.
                _savedGameplayCamera = player.gameplayCamera != null && player.gameplayCamera.enabled;
                _savedVisorCamera = player.visorCamera != null && player.visorCamera.enabled;
                _savedArms = player.thisPlayerModelArms != null && player.thisPlayerModelArms.enabled;

                _cameraObject = new GameObject("ShipSortNexus_SoulCamera");
                _cameraObject.hideFlags = HideFlags.DontSave;
                _camera = _cameraObject.AddComponent<Camera>();
                // CopyFrom takes over the gameplay camera's settings, so the view starts exactly
                // where the player was looking. Without that camera, the view starts 1.6 units
                // above the player's origin.
                if (player.gameplayCamera != null)
                {
                    _camera.CopyFrom(player.gameplayCamera);
                    _cameraObject.transform.position = player.gameplayCamera.transform.position;
                    _cameraObject.transform.rotation = player.gameplayCamera.transform.rotation;
                }
                else
                {
                    _cameraObject.transform.position = player.transform.position + Vector3.up * 1.6f;
                    _cameraObject.transform.rotation = player.transform.rotation;
                }
                // Tagging it MainCamera lets Unity's Camera.main find this camera while the
                // player's cameras are disabled.
                _camera.depth = 0f;
                _camera.enabled = true;
                _camera.nearClipPlane = 0.05f;
                _camera.farClipPlane = 1000f;
                _camera.clearFlags = CameraClearFlags.Skybox;
                _camera.tag = "MainCamera";

                // Unity reports pitch from 0 to 360. Looking 30° up reads 330, which
                // NormalizeAngle turns into -30 so the ±85 clamp in Update works.
                Vector3 euler = _cameraObject.transform.eulerAngles;
                _pitch = NormalizeAngle(euler.x);
                _yaw = euler.y;
                // The configured speed is floored at 1 so a zero or negative setting still allows
                // movement.
                _speed = Mathf.Max(1f, _plugin.SoulSpeedConfig.Value);

                if (player.gameplayCamera != null)
                {
                    player.gameplayCamera.enabled = false;
                }
                if (player.visorCamera != null)
                {
                    player.visorCamera.enabled = false;
                }
                if (player.thisPlayerModelArms != null)
                {
                    player.thisPlayerModelArms.enabled = false;
                }
                StartOfRound round = _plugin.Round;
                if (round != null)
                {
                    round.activeCamera = _camera;
                }

                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
                _enteredAt = Time.unscaledTime;
                _active = true;
                _plugin.Notify("SOUL LINK ESTABLISHED // 灵魂模式已接入", new Color(0.28f, 1f, 0.78f));
                return true;
            }
            catch (Exception ex)
            {
                // Tears down any half-built camera and restores the recorded flags, so the player
                // is never left without a view.
                NexusPlugin.Log.LogError("Soul mode enter failed: " + ex);
                TearDownCamera();
                if (player != null)
                {
                    if (player.gameplayCamera != null) player.gameplayCamera.enabled = _savedGameplayCamera;
                    if (player.visorCamera != null) player.visorCamera.enabled = _savedVisorCamera;
                    if (player.thisPlayerModelArms != null) player.thisPlayerModelArms.enabled = _savedArms;
                }
                _plugin.Notify("灵魂模式启动失败，请查看日志。", new Color(1f, 0.45f, 0.5f));
                return false;
            }
        }

        /// <summary>
        /// Runs when active or when a camera object is still left over, so stale cameras are
        /// cleaned up too. Marking inactive first stops Update from acting again even if restoring
        /// throws.
        /// </summary>
        public void Exit(string reason)
        {
            if (!_active && _cameraObject == null)
            {
                return;
            }
            _active = false;
            _selectedItem = null;
            PlayerControllerB player = _plugin.Player;

            try
            {
                TearDownCamera();
                if (player != null)
                {
                    if (player.gameplayCamera != null) player.gameplayCamera.enabled = _savedGameplayCamera;
                    if (player.visorCamera != null) player.visorCamera.enabled = _savedVisorCamera;
                    if (player.thisPlayerModelArms != null) player.thisPlayerModelArms.enabled = _savedArms;
                }
                StartOfRound round = _plugin.Round;
                if (round != null && player != null)
                {
                    // Hands rendering back to the player's own camera.
                    round.activeCamera = player.gameplayCamera;
                }
                // The cursor follows the menu: free while the menu is open, locked otherwise.
                if (_plugin.MenuOpen)
                {
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                }
                else
                {
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                }
                // A null or blank reason exits without a notification.
                if (!string.IsNullOrWhiteSpace(reason))
                {
                    _plugin.Notify(reason, new Color(1f, 0.7f, 0.35f));
                }
            }
            catch (Exception ex)
            {
                NexusPlugin.Log.LogWarning("Soul mode exit: " + ex.Message);
            }
        }

        public void Toggle()
        {
            if (_active)
            {
                Exit("SOUL LINK CLOSED // 已返回身体");
            }
            else
            {
                Enter();
            }
        }

        /// <summary>
        /// The validity and range checks run before the menu check. This keeps leaving the ship or
        /// dying able to end soul mode even while the menu pauses input.
        /// </summary>
        public void Update()
        {
            if (!_active)
            {
                return;
            }
            if (_cameraObject == null || _camera == null)
            {
                Exit("SOUL LINK LOST // 已强制返回身体");
                return;
            }
            PlayerControllerB player = _plugin.Player;
            StartOfRound round = _plugin.Round;
            if (player == null || player.isPlayerDead || round == null)
            {
                Exit("信号丢失：已强制返回身体");
                return;
            }
            if (!_plugin.CanUseShipFeatures || !_plugin.IsWithinSoulRange(player.transform.position))
            {
                Exit("已离开飞船范围：灵魂模式强制终止");
                return;
            }

            if (_plugin.MenuOpen)
            {
                return;
            }

            // Re-locked every frame in case something else released the cursor.
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            Mouse mouse = Mouse.current;
            Keyboard keyboard = Keyboard.current;
            if (mouse == null)
            {
                return;
            }

            // With sensitivity 0.5, a mouse delta of 10 px turns the yaw by 10 × 0.5 × 0.12 =
            // 0.6°.
            float sensitivity = Mathf.Clamp(_plugin.SoulSensitivityConfig.Value, 0.01f, 1f);
            Vector2 delta = mouse.delta.ReadValue();
            _yaw += delta.x * sensitivity * 0.12f;
            // Subtracting delta.y makes moving the mouse up look up. The ±85 clamp stops the view
            // from passing straight up or down.
            _pitch = Mathf.Clamp(_pitch - delta.y * sensitivity * 0.12f, -85f, 85f);
            _cameraObject.transform.rotation = Quaternion.Euler(_pitch, _yaw, 0f);

            // Without a keyboard, looking still works, but movement and clicks are skipped.
            if (keyboard == null)
            {
                return;
            }

            Vector3 movement = Vector3.zero;
            // The camera's forward includes pitch, so W flies where the view points. Space and
            // left Ctrl always move along world vertical.
            if (keyboard.wKey.isPressed) movement += _cameraObject.transform.forward;
            if (keyboard.sKey.isPressed) movement -= _cameraObject.transform.forward;
            if (keyboard.dKey.isPressed) movement += _cameraObject.transform.right;
            if (keyboard.aKey.isPressed) movement -= _cameraObject.transform.right;
            if (keyboard.spaceKey.isPressed) movement += Vector3.up;
            if (keyboard.leftCtrlKey.isPressed) movement -= Vector3.up;

            bool boost = keyboard.leftShiftKey.isPressed || keyboard.rightShiftKey.isPressed;
            // The speed changes by at most 18 units per second each second. With a base of 5,
            // shift raises the target to 13, reached in about 0.44 s. Unscaled time keeps flight
            // independent of the game's time scale.
            _speed = Mathf.MoveTowards(_speed, Mathf.Max(1f, _plugin.SoulSpeedConfig.Value) * (boost ? 2.6f : 1f), Time.unscaledDeltaTime * 18f);
            // Normalizing stops diagonals from being faster. The threshold skips a zero vector,
            // for example when W and S cancel out.
            if (movement.sqrMagnitude > 0.0001f)
            {
                movement.Normalize();
                _cameraObject.transform.position += movement * _speed * Time.unscaledDeltaTime;
            }
            // Outside orbit, the camera is held within a 30-unit sphere around ShipCenter. An
            // offset of 40 is pulled back to 30 along the same direction.
            if (!_plugin.IsOrbit)
            {
                Vector3 shipOffset = _cameraObject.transform.position - _plugin.ShipCenter;
                if (shipOffset.magnitude > 30f)
                {
                    _cameraObject.transform.position = _plugin.ShipCenter + shipOffset.normalized * 30f;
                }
            }

            // ReferenceEquals tests the raw reference, while == null uses Unity's check, which is
            // also true for destroyed objects. Together they silently drop a selection that was
            // destroyed, despawned or picked up.
            if (!ReferenceEquals(_selectedItem, null) && (_selectedItem == null || !_selectedItem.IsSpawned || _selectedItem.isHeld))
            {
                ClearSelection(false);
            }
            if (mouse.rightButton.wasPressedThisFrame && _selectedItem != null)
            {
                ClearSelection(true);
            }
            // A held item takes priority and is placed at the crosshair. Otherwise a click selects
            // when nothing is chosen, and places when an item is chosen.
            if (Time.unscaledTime - _enteredAt > 0.45f && mouse.leftButton.wasPressedThisFrame)
            {
                if (_plugin.GetHeldItem() != null)
                {
                    if (_selectedItem != null) ClearSelection(false);
                    _plugin.CaptureHeldAt(CrosshairPoint());
                }
                else if (_selectedItem == null)
                {
                    SelectAtCrosshair();
                }
                else
                {
                    SetSelectedPoint();
                }
            }
        }

        /// <summary>
        /// Casts 100 units against every layer, ignoring triggers. GetComponentInParent finds the
        /// item even when a child collider is hit. Each failed check shows its own notice and
        /// leaves the selection empty.
        /// </summary>
        private void SelectAtCrosshair()
        {
            if (_camera == null)
            {
                return;
            }
            Ray ray = new Ray(_camera.transform.position, _camera.transform.forward);
            RaycastHit hit;
            if (!Physics.Raycast(ray, out hit, 100f, ~0, QueryTriggerInteraction.Ignore))
            {
                _plugin.Notify("准星没有对准物品。", new Color(1f, 0.68f, 0.32f));
                return;
            }
            GrabbableObject item = hit.collider.GetComponentInParent<GrabbableObject>();
            if (item == null || !item.IsSpawned || !_plugin.IsShipItem(item))
            {
                _plugin.Notify("准星中间不是船内可抓取物品。", new Color(1f, 0.68f, 0.32f));
                return;
            }
            if (!_plugin.IsWithinSoulRange(hit.point))
            {
                _plugin.Notify("目标超出地表灵魂范围（30m）。", new Color(1f, 0.68f, 0.32f));
                return;
            }
            _selectedItem = item;
            _plugin.Notify("已选中: " + NexusPlugin.ItemDisplayName(item) + "；左键设置坐标，右键取消。", NexusUI.Mint);
        }

        /// <summary>
        /// The selection is kept when the range check or CaptureItemAtWorld fails, so another click
        /// can retry.
        /// </summary>
        private void SetSelectedPoint()
        {
            if (_selectedItem == null)
            {
                return;
            }
            Vector3 target = CrosshairPoint();
            if (!_plugin.IsWithinSoulRange(target))
            {
                _plugin.Notify("坐标点超出地表灵魂范围（30m）。", new Color(1f, 0.68f, 0.32f));
                return;
            }
            if (_plugin.CaptureItemAtWorld(_selectedItem, target))
            {
                ClearSelection(false);
            }
        }

        public void ClearSelection(bool notify)
        {
            _selectedItem = null;
            if (notify)
            {
                _plugin.Notify("已取消选择。", NexusUI.Amber);
            }
        }

        /// <summary>
        /// Places the camera 3.2 units back from the target along the current line of sight and
        /// 0.55 units up, then aims it at the target. Within 1 unit of the target, the camera's
        /// forward is used as the direction instead. Yaw and pitch are re-derived so the next
        /// Update keeps this view.
        /// </summary>
        public void FocusWorld(Vector3 world)
        {
            if (_cameraObject == null)
            {
                return;
            }
            Vector3 direction = world - _cameraObject.transform.position;
            if (direction.sqrMagnitude < 1f)
            {
                direction = _cameraObject.transform.forward;
            }
            Vector3 position = world - direction.normalized * 3.2f + Vector3.up * 0.55f;
            _cameraObject.transform.position = position;
            Quaternion rotation = Quaternion.LookRotation((world - position).normalized, Vector3.up);
            _cameraObject.transform.rotation = rotation;
            Vector3 euler = rotation.eulerAngles;
            _pitch = NormalizeAngle(euler.x);
            _yaw = euler.y;
        }

        /// <summary>
        /// A hit is lifted 0.02 units along the surface normal so the point sits just off the
        /// surface. A miss gives the point 8 units along the ray. No camera gives the world origin.
        /// </summary>
        public Vector3 CrosshairPoint()
        {
            if (_camera == null)
            {
                return Vector3.zero;
            }
            Ray ray = new Ray(_camera.transform.position, _camera.transform.forward);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 100f, ~0, QueryTriggerInteraction.Ignore))
            {
                return hit.point + hit.normal * 0.02f;
            }
            return ray.GetPoint(8f);
        }

        /// <summary>
        /// Same result as CrosshairPoint, with didHit telling a real surface hit apart from the
        /// 8-unit fallback.
        /// </summary>
        public Vector3 CrosshairPoint(out bool didHit)
        {
            if (_camera == null)
            {
                didHit = false;
                return Vector3.zero;
            }
            Ray ray = new Ray(_camera.transform.position, _camera.transform.forward);
            RaycastHit hit;
            if (Physics.Raycast(ray, out hit, 100f, ~0, QueryTriggerInteraction.Ignore))
            {
                didHit = true;
                return hit.point + hit.normal * 0.02f;
            }
            didHit = false;
            return ray.GetPoint(8f);
        }

        /// <summary>
        /// Object.Destroy takes effect only at the end of the frame, so the camera is first
        /// disabled and untagged. This stops Camera.main from still finding it in the meantime.
        /// </summary>
        private void TearDownCamera()
        {
            if (_cameraObject != null)
            {
                if (_camera != null)
                {
                    _camera.enabled = false;
                    _camera.tag = "Untagged";
                }
                Object.Destroy(_cameraObject);
            }
            _cameraObject = null;
            _camera = null;
        }

        /// <summary>
        /// Maps the 0–360 output of eulerAngles to -180..180. For example, 350 becomes -10 and 90
        /// stays 90.
        /// </summary>
        private static float NormalizeAngle(float angle)
        {
            angle %= 360f;
            if (angle > 180f)
            {
                angle -= 360f;
            }
            return angle;
        }
    }

}
