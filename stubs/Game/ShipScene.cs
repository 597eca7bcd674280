// Stand-in for the game's ship scene (the SampleSceneRelay scene of Assembly-CSharp): the hangar
// ship with its bounds and floor, the round state in orbit, a host network manager and the local
// player with cameras and four slots. The host and the tests build it and spawn items into it.
using GameNetcodeStuff;
using Unity.Netcode;
using UnityEngine;

public static class ShipScene
{
    /// <summary>The ship stands away from the world origin and turned, so ship-local and world
    /// coordinates differ and a mix-up between them shows.</summary>
    private static readonly Vector3 ShipPosition = new Vector3(10f, 0f, -20f);
    private const float ShipYaw = 90f;
    /// <summary>Ship-local size of the bounds box: x across, y up from the floor, z along.</summary>
    private static readonly Vector3 ShipSize = new Vector3(12f, 6f, 8f);

    public static Transform Ship { get; private set; }
    public static PlayerControllerB Player { get; private set; }

    /// <summary>Builds the scene into the current engine; resetting the engine first is the
    /// caller's part.</summary>
    public static void Build()
    {
        new GameObject("NetworkManager").AddComponent<NetworkManager>();

        var environment = new GameObject("Environment");
        var ship = new GameObject("HangarShip");
        ship.transform.SetParent(environment.transform);
        ship.transform.position = ShipPosition;
        ship.transform.rotation = Quaternion.Euler(0f, ShipYaw, 0f);
        ship.AddComponent<NetworkObject>();
        Ship = ship.transform;

        BoxCollider bounds = Child("ShipBounds", Ship, Vector3.zero).AddComponent<BoxCollider>();
        bounds.isTrigger = true;
        bounds.center = new Vector3(0f, ShipSize.y * 0.5f, 0f);
        bounds.size = ShipSize;
        BoxCollider floor = Child("Floor", Ship, Vector3.zero).AddComponent<BoxCollider>();
        floor.center = new Vector3(0f, -0.1f, 0f);
        floor.size = new Vector3(ShipSize.x, 0.2f, ShipSize.z);
        Child("ShipLights", Ship, Vector3.zero).AddComponent<ShipLights>().areLightsOn = true;

        var systems = new GameObject("Systems");
        StartOfRound round = systems.AddComponent<StartOfRound>();
        round.inShipPhase = true;
        round.shipBounds = bounds;
        round.elevatorTransform = Ship;
        round.currentLevel = new SelectableLevel { PlanetName = "71 Gordion" };
        round.unlockablesList = new UnlockablesList();
        systems.AddComponent<TimeOfDay>().daysUntilDeadline = 3;
        QuickMenuManager quickMenu = new GameObject("QuickMenu").AddComponent<QuickMenuManager>();

        var body = new GameObject("Player");
        body.transform.position = Ship.TransformPoint(Vector3.zero);
        body.transform.rotation = Ship.rotation;
        body.AddComponent<NetworkObject>();
        Player = body.AddComponent<PlayerControllerB>();
        Player.quickMenuManager = quickMenu;
        Player.gameplayCamera = Child("GameplayCamera", body.transform, new Vector3(0f, 1.6f, 0f)).AddComponent<Camera>();
        Player.visorCamera = Child("VisorCamera", Player.gameplayCamera.transform, Vector3.zero).AddComponent<Camera>();
        Player.thisPlayerModelArms = Child("Arms", Player.gameplayCamera.transform, Vector3.zero).AddComponent<SkinnedMeshRenderer>();
        round.localPlayerController = Player;
        round.activeCamera = Player.gameplayCamera;
    }

    /// <summary>True: in orbit (the ship phase); false: landed on a moon.</summary>
    public static void SetOrbit(bool orbit)
    {
        StartOfRound.Instance.inShipPhase = orbit;
    }

    /// <summary>An item lying in the ship at a ship-local point, its box standing on that point.</summary>
    public static GrabbableObject SpawnItem(string name, bool scrap, bool twoHanded, int value, Vector3 shipLocalPosition)
    {
        GameObject go = Child(name, Ship, shipLocalPosition);
        go.AddComponent<NetworkObject>();
        GrabbableObject item = go.AddComponent<GrabbableObject>();
        item.itemProperties = new Item { itemName = name, isScrap = scrap, twoHanded = twoHanded };
        item.scrapValue = value;
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = new Vector3(0f, 0.15f, 0f);
        box.size = new Vector3(0.4f, 0.3f, 0.4f);
        return item;
    }

    /// <summary>Puts the item in the local player's hand (current slot, else the first free one).</summary>
    public static void Give(GrabbableObject item)
    {
        Player.Grab(item);
    }

    private static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = localPosition;
        go.transform.localRotation = Quaternion.identity;
        return go;
    }
}
