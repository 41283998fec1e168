// Stand-in for Quantum Console (QFSW.QC): the console's singleton and whether it is open. No commands are run.
using UnityEngine;

namespace QFSW.QC
{
    public class QuantumConsole : MonoBehaviour
    {
        public static QuantumConsole Instance { get; private set; }
        public bool IsActive { get; private set; }

        void Awake() { if (Instance == null) Instance = this; }
        void OnDestroy() { if (Instance == this) Instance = null; }

        public void Activate() => IsActive = true;
        public void Deactivate() => IsActive = false;
    }
}

namespace QFSW.QC.Actions
{
    // The game imports this namespace but uses none of its types.
    internal static class NamespaceAnchor { }
}

namespace QFSW.QC.Utilities
{
    // The game imports this namespace but uses none of its types.
    internal static class NamespaceAnchor { }
}
