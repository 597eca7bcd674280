// Stand-in for the game's player controller (Assembly-CSharp, GameNetcodeStuff.PlayerControllerB):
// the state the plugin reads, four item slots, placing and dropping items, and the input handlers
// that the plugin's Harmony guard skips while the console or soul mode is up.
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.InputSystem;

namespace GameNetcodeStuff
{
    public class PlayerControllerB : NetworkBehaviour
    {
        /// <summary>Where a held item sits, local to the player: in front of the chest.</summary>
        internal static readonly Vector3 HandPosition = new Vector3(0.25f, 1.1f, 0.35f);

        public bool isPlayerDead;
        public bool isTypingChat;
        public bool inTerminalMenu;
        public QuickMenuManager quickMenuManager;
        public bool disableMoveInput;
        public bool disableLookInput;
        public bool disableInteract;
        public Camera gameplayCamera;
        public Camera visorCamera;
        public SkinnedMeshRenderer thisPlayerModelArms;
        public GrabbableObject currentlyHeldObjectServer;
        public GrabbableObject[] ItemSlots = new GrabbableObject[4];
        public int currentItemSlot;
        public bool isJumping;
        public bool isCrouching;

        /// <summary>The game's input actions call the handlers; here the player polls the devices.
        /// They run whatever the disable* flags say, as the game's do: only the plugin's patch
        /// stops them.</summary>
        private void Update()
        {
            Mouse mouse = Mouse.current;
            Keyboard keyboard = Keyboard.current;
            if (mouse != null && mouse.leftButton.wasPressedThisFrame)
            {
                ActivateItem_performed();
            }
            if (mouse != null && mouse.scroll.ReadValue().y != 0f)
            {
                ScrollMouse_performed();
            }
            if (keyboard != null && keyboard.spaceKey.wasPressedThisFrame)
            {
                Jump_performed();
            }
            if (keyboard != null && keyboard.leftCtrlKey.wasPressedThisFrame)
            {
                Crouch_performed();
            }
        }

        // The handlers are kept out of line so a Harmony prefix on them cannot be bypassed.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActivateItem_performed()
        {
            if (currentlyHeldObjectServer != null)
            {
                currentlyHeldObjectServer.isBeingUsed = !currentlyHeldObjectServer.isBeingUsed;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ScrollMouse_performed()
        {
            float wheel = Mouse.current != null ? Mouse.current.scroll.ReadValue().y : 0f;
            if (wheel == 0f)
            {
                return;
            }
            // The item left behind stays in its slot, still held (pocketed), as in the game.
            int step = wheel > 0f ? 1 : -1;
            currentItemSlot = (currentItemSlot + step + ItemSlots.Length) % ItemSlots.Length;
            currentlyHeldObjectServer = ItemSlots[currentItemSlot];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Jump_performed()
        {
            isJumping = true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Crouch_performed()
        {
            isCrouching = !isCrouching;
        }

        /// <summary>Parents the item to parentObject at positionOffset (local to it), out of any
        /// hand, back on the ground with its collider on.</summary>
        public void PlaceGrabbableObject(Transform parentObject, Vector3 positionOffset, bool matchRotationOfParent, GrabbableObject placeObject)
        {
            Release(placeObject);
            placeObject.transform.SetParent(parentObject);
            placeObject.transform.localPosition = positionOffset;
            if (matchRotationOfParent)
            {
                placeObject.transform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>The host's side of a placement that a client asked for.</summary>
        private void PlaceObjectServerRpc(NetworkObjectReference grabbableObject, NetworkObjectReference parentObject, Vector3 placePositionOffset, bool matchRotationOfParent)
        {
            if (!grabbableObject.TryGet(out NetworkObject itemObject) || !parentObject.TryGet(out NetworkObject parent))
            {
                return;
            }
            GrabbableObject item = itemObject.GetComponent<GrabbableObject>();
            if (item != null)
            {
                PlaceGrabbableObject(parent.transform, placePositionOffset, matchRotationOfParent, item);
            }
        }

        /// <summary>Puts the held item down: at placePosition (world, or local to parentObjectTo)
        /// when placeObject, else at the feet.</summary>
        public void DiscardHeldObject(bool placeObject = false, NetworkObject parentObjectTo = null, Vector3 placePosition = default, bool matchRotationOfParent = true)
        {
            GrabbableObject item = currentlyHeldObjectServer;
            if (item == null)
            {
                return;
            }
            if (placeObject && parentObjectTo != null)
            {
                PlaceGrabbableObject(parentObjectTo.transform, placePosition, matchRotationOfParent, item);
            }
            else
            {
                DropAt(item, placeObject ? placePosition : transform.position);
            }
        }

        /// <summary>Empties every slot onto the floor at the player's feet.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DropAllHeldItems()
        {
            // A copy, because each drop empties its slot.
            foreach (GrabbableObject item in (GrabbableObject[])ItemSlots.Clone())
            {
                if (item != null)
                {
                    DropAt(item, transform.position);
                }
            }
            currentlyHeldObjectServer = null;
        }

        /// <summary>As in the game, an item let go inside the ship belongs to the ship, so it moves
        /// with it; elsewhere it lies loose in the scene.</summary>
        private void DropAt(GrabbableObject item, Vector3 world)
        {
            Release(item);
            StartOfRound round = StartOfRound.Instance;
            bool inShip = round != null && round.shipBounds != null && round.elevatorTransform != null && round.shipBounds.bounds.Contains(world);
            item.transform.SetParent(inShip ? round.elevatorTransform : null);
            item.transform.position = world;
        }

        /// <summary>Takes the item out of this player's hand and slots and out of its holder's.</summary>
        private void Release(GrabbableObject item)
        {
            PlayerControllerB holder = item.playerHeldBy;
            EmptySlotsOf(item);
            if (holder != null && holder != this)
            {
                holder.EmptySlotsOf(item);
            }
            item.SetHolder(null);
        }

        private void EmptySlotsOf(GrabbableObject item)
        {
            for (int i = 0; i < ItemSlots.Length; i++)
            {
                if (ItemSlots[i] == item)
                {
                    ItemSlots[i] = null;
                }
            }
            if (currentlyHeldObjectServer == item)
            {
                currentlyHeldObjectServer = null;
            }
        }

        /// <summary>Picks the item up into the current slot, or the first free one, and holds it.
        /// The scene builder's Give is the only caller: the game's grab is not needed here.</summary>
        internal void Grab(GrabbableObject item)
        {
            Release(item);
            int slot = ItemSlots[currentItemSlot] == null ? currentItemSlot : System.Array.FindIndex(ItemSlots, s => s == null);
            if (slot < 0)
            {
                throw new System.InvalidOperationException("Every item slot is full.");
            }
            ItemSlots[slot] = item;
            currentItemSlot = slot;
            currentlyHeldObjectServer = item;
            item.SetHolder(this);
            item.transform.SetParent(transform);
            item.transform.localPosition = HandPosition;
            item.transform.localRotation = Quaternion.identity;
        }
    }
}
