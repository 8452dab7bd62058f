// Stand-in for UnityEngine's BoundsInt (Unity 6 engine API): only the members the game calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// An integer box of cells: from position (included) to position + size (excluded).
    /// </summary>
    public struct BoundsInt : IEquatable<BoundsInt>
    {
        /// <summary>
        /// An integer box of cells whose min and max take the smaller and larger of position and
        /// position + size, so a negative size still spans the right cells; position (0,0,0) with
        /// size (-2,1,1) gives xMin -2 and xMax 0. Its enumerator starts one step before min on x,
        /// so the first MoveNext lands on min, and it yields nothing when any axis has no cells.
        /// </summary>
        private Vector3Int m_Position;
        private Vector3Int m_Size;

        public BoundsInt(int xMin, int yMin, int zMin, int sizeX, int sizeY, int sizeZ)
        {
            m_Position = new Vector3Int(xMin, yMin, zMin);
            m_Size = new Vector3Int(sizeX, sizeY, sizeZ);
        }

        public BoundsInt(Vector3Int position, Vector3Int size)
        {
            m_Position = position;
            m_Size = size;
        }

        public Vector3Int position
        {
            get => m_Position;
            set => m_Position = value;
        }

        public Vector3Int size
        {
            get => m_Size;
            set => m_Size = value;
        }

        public int x => m_Position.x;
        public int y => m_Position.y;
        public int z => m_Position.z;

        public int xMin => Math.Min(m_Position.x, m_Position.x + m_Size.x);
        public int yMin => Math.Min(m_Position.y, m_Position.y + m_Size.y);
        public int zMin => Math.Min(m_Position.z, m_Position.z + m_Size.z);
        public int xMax => Math.Max(m_Position.x, m_Position.x + m_Size.x);
        public int yMax => Math.Max(m_Position.y, m_Position.y + m_Size.y);
        public int zMax => Math.Max(m_Position.z, m_Position.z + m_Size.z);

        public Vector3Int min => new Vector3Int(xMin, yMin, zMin);
        public Vector3Int max => new Vector3Int(xMax, yMax, zMax);

        /// <summary>Every cell inside, x fastest, then y, then z.</summary>
        public PositionEnumerator allPositionsWithin => new PositionEnumerator(min, max);

        /// <summary>True when the cell lies inside: from min (included) to max (excluded).</summary>
        public bool Contains(Vector3Int position)
        {
            return position.x >= xMin && position.y >= yMin && position.z >= zMin
                && position.x < xMax && position.y < yMax && position.z < zMax;
        }

        public static bool operator ==(BoundsInt lhs, BoundsInt rhs)
        {
            return lhs.m_Position == rhs.m_Position && lhs.m_Size == rhs.m_Size;
        }

        public static bool operator !=(BoundsInt lhs, BoundsInt rhs)
        {
            return !(lhs == rhs);
        }

        public bool Equals(BoundsInt other)
        {
            return m_Position.Equals(other.m_Position) && m_Size.Equals(other.m_Size);
        }

        public override bool Equals(object other)
        {
            return other is BoundsInt bounds && Equals(bounds);
        }

        public override int GetHashCode()
        {
            return m_Position.GetHashCode() ^ (m_Size.GetHashCode() << 2);
        }

        /// <summary>"Position: (x, y, z), Size: (x, y, z)".</summary>
        public override string ToString()
        {
            return "Position: " + m_Position + ", Size: " + m_Size;
        }

        /// <summary>Walks the cells of a box, x fastest, then y, then z; usable in foreach.</summary>
        public struct PositionEnumerator : IEnumerator<Vector3Int>
        {
            private readonly Vector3Int _min;
            private readonly Vector3Int _max;
            private Vector3Int _current;

            public PositionEnumerator(Vector3Int min, Vector3Int max)
            {
                _min = min;
                _current = min;
                _max = max;
                Reset();
            }

            public Vector3Int Current => _current;

            object IEnumerator.Current => Current;

            public PositionEnumerator GetEnumerator()
            {
                return this;
            }

            public bool MoveNext()
            {
                if (_current.z >= _max.z || _current.y >= _max.y)
                {
                    return false;
                }

                _current.x++;
                if (_current.x >= _max.x)
                {
                    _current.x = _min.x;
                    if (_current.x >= _max.x)
                    {
                        return false;
                    }

                    _current.y++;
                    if (_current.y >= _max.y)
                    {
                        _current.y = _min.y;
                        _current.z++;
                        if (_current.z >= _max.z)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }

            public void Reset()
            {
                _current = _min;
                _current.x--;
            }

            public void Dispose()
            {
            }
        }
    }
}
