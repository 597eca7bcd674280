// Stand-in for the game's items (Assembly-CSharp, global namespace): the item definition and the
// grabbable object in the world, with the held state that players and ShipSort read and change.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

/// <summary>The item definition shared by every copy of an item.</summary>
public class Item
{
    public string itemName;
    public bool isScrap;
    public bool twoHanded;
}

public class GrabbableObject : NetworkBehaviour
{
    public Item itemProperties;
    public int scrapValue;
    public bool isHeld;
    public PlayerControllerB playerHeldBy;
    public bool heldByPlayerOnServer;
    /// <summary>Flipped each time the holder uses the item, so a test can see that a click went
    /// through to the game.</summary>
    public bool isBeingUsed;

    /// <summary>In a hand the collider is off, so rays from the holder's camera pass through what it
    /// holds; on the ground it is on again.</summary>
    internal void SetHolder(PlayerControllerB player)
    {
        isHeld = player != null;
        heldByPlayerOnServer = isHeld;
        playerHeldBy = player;
        Collider box = GetComponent<Collider>();
        if (box != null)
        {
            box.enabled = !isHeld;
        }
    }
}
