// Stand-in for Sirenix.OdinInspector.SerializedScriptableObject (Odin Inspector): a ScriptableObject
// whose [OdinSerialize] fields are kept too (the Serializer stand-in reads and copies them).
using UnityEngine;

namespace Sirenix.OdinInspector
{
    public abstract class SerializedScriptableObject : ScriptableObject
    {
    }
}
