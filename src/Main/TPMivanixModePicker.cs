/*
 * Wires a button inside a mode popup so that a click passes its Inspector-set DeviceMode, as an
 * int, to the PopUpMivanixMode on a parent object; without that parent, Awake logs and leaves the
 * button unwired.
 */
using UnityEngine;
using Control;

namespace Main
{
    public class TPMivanixModePicker : MonoBehaviour
    {
        [SerializeField] private DeviceMode mode;
        private PopUpMivanixMode popUpMivanixModeScript;

        void Awake()
        {
            popUpMivanixModeScript = GetComponentInParent<PopUpMivanixMode>();
            if (popUpMivanixModeScript == null)
            {
                Debug.LogError("TPMivanixModePicker could not find a PopUpMivanixModeScript on its parent objects. Ensure the script is on the root of your popup prefab.");
                return; 
            }
            GetComponent<UnityEngine.UI.Button>().onClick.AddListener(SelectMode);
        }

        public void SelectMode()
        {
            popUpMivanixModeScript.SelectMivanixMode((int)mode);
        }
    }
}
