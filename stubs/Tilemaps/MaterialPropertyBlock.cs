// Stand-in for UnityEngine.MaterialPropertyBlock and Shader.PropertyToID (Unity 6 engine API): shader
// values kept by property id, nothing drawn.
using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace UnityEngine
{
    /// <summary>Per-renderer shader values, by property id; arrays are kept as copies.</summary>
    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        /// <summary>The values set so far, by property id (float, float[] or Vector4[]).</summary>
        internal IReadOnlyDictionary<int, object> Values => m_Values;

        public void SetFloat(int nameID, float value)
        {
            m_Values[nameID] = value;
        }

        public void SetFloatArray(int nameID, float[] values)
        {
            m_Values[nameID] = (float[])values.Clone();
        }

        public void SetVectorArray(int nameID, Vector4[] values)
        {
            m_Values[nameID] = (Vector4[])values.Clone();
        }

        internal void CopyFrom(Dictionary<int, object> source)
        {
            m_Values.Clear();
            foreach (KeyValuePair<int, object> pair in source)
                m_Values[pair.Key] = CopyValue(pair.Value);
        }

        internal void CopyTo(Dictionary<int, object> target)
        {
            target.Clear();
            foreach (KeyValuePair<int, object> pair in m_Values)
                target[pair.Key] = CopyValue(pair.Value);
        }

        private static object CopyValue(object value)
        {
            return value is Array array ? array.Clone() : value;
        }
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();

        private Shader()
        {
        }

        /// <summary>The id of a shader property name: the same for the same name all run long.</summary>
        public static int PropertyToID(string name)
        {
            if (!s_Ids.TryGetValue(name, out int id))
            {
                id = s_Ids.Count + 1;
                s_Ids[name] = id;
            }
            return id;
        }
    }
}
