// Stand-in for the game's round and ship state (Assembly-CSharp, global namespace): StartOfRound,
// TimeOfDay, the ship lights, the cruiser, the pause menu and the level and unlockable data.
using System.Runtime.CompilerServices;
using GameNetcodeStuff;
using UnityEngine;
using UnityEngine.InputSystem;

public class SelectableLevel
{
    public string PlanetName;
}

public class UnlockablesList
{
}

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance { get; private set; }

    /// <summary>True in orbit; false once the ship has landed.</summary>
    public bool inShipPhase;
    public bool shipIsLeaving;
    public bool suckingPlayersOutOfShip;
    public bool newGameIsLoading;
    public PlayerControllerB localPlayerController;
    public Collider shipBounds;
    public Transform elevatorTransform;
    public SelectableLevel currentLevel;
    public UnlockablesList unlockablesList;
    public Camera activeCamera;

    private void Awake()
    {
        Instance = this;
    }
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance { get; private set; }

    public int daysUntilDeadline;

    private void Awake()
    {
        Instance = this;
    }
}

public class ShipLights : MonoBehaviour
{
    public bool areLightsOn;
}

/// <summary>The company cruiser; the plugin only asks whether one exists.</summary>
public class VehicleController : MonoBehaviour
{
}

public class QuickMenuManager : MonoBehaviour
{
    public bool isMenuOpen;

    private void Update()
    {
        Keyboard keyboard = Keyboard.current;
        if (keyboard != null && keyboard.escapeKey.wasPressedThisFrame)
        {
            OpenQuickMenu();
        }
    }

    /// <summary>Kept out of line so the plugin's Harmony prefix on it is always reached.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenQuickMenu()
    {
        isMenuOpen = true;
    }
}
