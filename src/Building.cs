/*
 * Asset holding one placeable building's data: display info, money and item costs, prefabs, a
 * footprint Size with a matching tile grid, and an optional combination rule. In the editor,
 * OnValidate keeps Size at least 1×1 and resizes the tile grid to match it. TryCombineWith hands
 * back the result building only when paired with the configured partner.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;
using Sirenix.OdinInspector;
using Sirenix.Serialization;

[CreateAssetMenu(fileName = "Building", menuName = "Buildings/Building")]
public class Building : SerializedScriptableObject
{
    [SerializeField] private string name;
    [SerializeField] private Sprite icon;
    [SerializeField] private BuildingCategory category;

    [SerializeField, TextArea] private string description;
    [SerializeField] private int moneyCost;
    [SerializeField] private List<Cost> itemCosts = new List<Cost>();
    [SerializeField] private bool requiresFloor;
    [SerializeField] private GameObject prefab;
    [SerializeField] private GameObject overlayPrefab;

    [SerializeField] private Building combinationPartner;
    [SerializeField] private Building combinationResult;
    [SerializeField] private Vector2Int size = Vector2Int.one;
    [SerializeField] private BuildingAlignment alignment;

    /// <summary>
    /// Odin's OdinSerialize is used because Unity's own serializer does not store multidimensional
    /// arrays. It is indexed [x, y] with the dimensions of Size.
    /// </summary>
    [OdinSerialize] private TileBase[,] tiles = new TileBase[1, 1];

    public BuildingAlignment Alignment => alignment;
    public bool RequiresFloor => requiresFloor;
    public GameObject Prefab => prefab;
    public GameObject OverlayPrefab => overlayPrefab;
    public Vector2Int Size => size;
    public Sprite Icon => icon;
    public BuildingCategory Category => category;
    public string Description => description;
    public string Name => name;
    public bool HasPrefab => prefab != null;
    public bool HasOverlayPrefab => overlayPrefab != null;
    public int MoneyCost => moneyCost;
    public IReadOnlyList<Cost> ItemCosts => itemCosts;

    /// <summary>
    /// x must be in [0, Size.x) and y in [0, Size.y); the array size follows Size through
    /// ResizeTiles, which runs whenever the asset is validated.
    /// </summary>
    public TileBase GetTile(int x, int y)
    {
        return tiles[x, y];
    }

    public bool TryCombineWith(Building other, out Building result)
    {
        result = null;

        // The rule is one-way. It succeeds only when other is this asset's partner, so
        // a.TryCombineWith(b) can be true while b.TryCombineWith(a) is false unless b also names
        // a.
        if (other == null || combinationPartner != other || combinationResult == null)
            return false;

        result = combinationResult;
        return true;
    }

    void OnValidate()
    {
        ResizeTiles();
    }

    void ResizeTiles()
    {
        // Size is clamped before allocating so that a zero or negative field in the inspector can
        // never produce an empty grid.
        size.x = Mathf.Max(1, size.x);
        size.y = Mathf.Max(1, size.y);

        // Returning when the dimensions already match keeps the existing array and its tiles as
        // they are.
        if (tiles != null && tiles.GetLength(0) == size.x && tiles.GetLength(1) == size.y)
            return;

        TileBase[,] resized = new TileBase[size.x, size.y];

        if (tiles != null)
        {
            // Only the overlap is copied. Shrinking 3×2 to 2×2 drops column x = 2, and growing
            // leaves the new cells null.
            int copyWidth = Mathf.Min(size.x, tiles.GetLength(0));
            int copyHeight = Mathf.Min(size.y, tiles.GetLength(1));

            for (int x = 0; x < copyWidth; x++)
            {
                for (int y = 0; y < copyHeight; y++)
                {
                    resized[x, y] = tiles[x, y];
                }
            }
        }

        tiles = resized;
    }

    [System.Serializable]
    public class Cost
    {
        public Item item;
        public int amount = 1;
    }
}
