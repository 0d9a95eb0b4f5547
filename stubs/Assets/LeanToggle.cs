// Stand-in for the Lean GUI asset's toggle: an on/off state (no transitions are drawn).
using UnityEngine;

namespace Lean.Gui
{
    public class LeanToggle : MonoBehaviour
    {
        [SerializeField] private bool on;

        public bool On
        {
            get => on;
            set => on = value;
        }
    }
}
