/*
 * Static relay for tile-destruction notifications: callers raise either event through its method
 * with a tilemap and cell, and every current subscriber receives them.
 */
using System;
using UnityEngine;
using UnityEngine.Tilemaps;

public static class DiggingEvents
{
    public static event Action<Tilemap, Vector3Int> TileDestroyed;
    public static event Action<Tilemap, Vector3Int> TileDestructionParticlesRequested;

    public static void NotifyTileDestroyed(Tilemap tilemap, Vector3Int cell)
    {
        TileDestroyed?.Invoke(tilemap, cell);
    }

    public static void RequestTileDestructionParticles(Tilemap tilemap, Vector3Int cell)
    {
        TileDestructionParticlesRequested?.Invoke(tilemap, cell);
    }

    /// <summary>
    /// Clearing subscribers at subsystem registration stops handlers from an earlier play session
    /// from lingering when domain reload is skipped.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void Reset()
    {
        TileDestroyed = null;
        TileDestructionParticlesRequested = null;
    }
}
