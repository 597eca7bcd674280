/*
 * Unity component that forwards its per-frame Update and OnGUI callbacks to a bound NexusPlugin,
 * doing nothing until Bind supplies one.
 */
using UnityEngine;

namespace ShipSortNexus;

public sealed class NexusRuntime : MonoBehaviour
{
    private NexusPlugin _plugin;

    public void Bind(NexusPlugin plugin)
    {
        _plugin = plugin;
    }

    private void Update()
    {
        if (_plugin != null)
        {
            _plugin.RuntimeUpdate();
        }
    }

    private void OnGUI()
    {
        if (_plugin != null)
        {
            _plugin.RuntimeOnGUI();
        }
    }
}
