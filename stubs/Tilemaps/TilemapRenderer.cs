// Stand-in for UnityEngine.Tilemaps.TilemapRenderer (Unity 6 2D Tilemap package): draws nothing; keeps
// its sorting values and the shader values set through a MaterialPropertyBlock.
using System;
using System.Collections.Generic;

namespace UnityEngine.Tilemaps
{
    [RequireComponent(typeof(Tilemap))]
    public sealed class TilemapRenderer : Component
    {
        private int m_SortingLayerID;
        private int m_SortingOrder;

        /// <summary>The values of the last SetPropertyBlock, by shader property id.</summary>
        [NonSerialized] private readonly Dictionary<int, object> m_PropertyValues = new Dictionary<int, object>();

        public int sortingLayerID
        {
            get => m_SortingLayerID;
            set => m_SortingLayerID = value;
        }

        public int sortingOrder
        {
            get => m_SortingOrder;
            set => m_SortingOrder = value;
        }

        /// <summary>Replaces the block's values with this renderer's.</summary>
        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyFrom(m_PropertyValues);
        }

        /// <summary>Takes a copy of the block's values (later changes to the block do not reach it).</summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.CopyTo(m_PropertyValues);
        }
    }
}
