/*
 * Holds an empty load-time hook for Unity and a 32-bit FNV-1a hash of a string's UTF-16 code
 * units.
 */
namespace Generated {
    using Unity;
    using Unity.Collections.LowLevel.Unsafe;
    using UnityEngine.Scripting;
    
    
    internal class NetworkVariableSerializationHelper {
        
        [UnityEngine.RuntimeInitializeOnLoadMethodAttribute()]
        internal static void InitializeSerialization() {
        }
    }
}
internal sealed class StringHasher {
    internal static uint ComputeStringHash(string s) {
        unchecked {
            
            // 32 Bit implementation of FNV-1a
            const uint Prime = 0x01000193;
            const uint Offset = 0x811C9DC5;
            
            uint i = default(uint);
            // A null string skips the loop and returns 0, while an empty string returns the offset
            // value 0x811C9DC5 unchanged.
            if ((object.ReferenceEquals(s, null) == false)) {
                i = Offset;
                for (int j = 0; (j < s.Length); j = (j + 1)) {
                    i = (((i ^ s[j]) * Prime) 
                                & 4294967295);
                }
            }
            return i;
        }
    }
}
