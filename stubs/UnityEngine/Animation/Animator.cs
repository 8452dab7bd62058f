// Stand-in for UnityEngine.Animator, RuntimeAnimatorController and AnimatorStateInfo (Unity 6 engine
// API), values only: Play records the state asked for; no state machine runs.
using System;
using System.Text;

namespace UnityEngine
{
    /// <summary>An animator controller asset; a blank placeholder here.</summary>
    public class RuntimeAnimatorController : Object
    {
        public RuntimeAnimatorController()
        {
        }
    }

    public struct AnimatorStateInfo
    {
        internal int FullPathHash;

        /// <summary>Hash of "Layer.State", as Animator.StringToHash gives it.</summary>
        public int fullPathHash => FullPathHash;
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController _controller;

        [NonSerialized]
        int _stateHash;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _controller;
            set => _controller = value;
        }

        /// <summary>The engine's name hash: CRC-32 of the UTF-8 bytes, as a signed int.</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                    crc = (crc & 1u) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
            }
            return unchecked((int)~crc);
        }

        /// <summary>Records <paramref name="stateNameHash"/> as the current state; needs a controller, as in the engine.</summary>
        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (_controller == null)
            {
                Debug.LogWarning("Animator is not playing an AnimatorController");
                return;
            }
            _stateHash = stateNameHash;
        }

        /// <summary>The state last played (its hash as given to Play); a placeholder has one layer.</summary>
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
            => new AnimatorStateInfo { FullPathHash = _stateHash };
    }
}
