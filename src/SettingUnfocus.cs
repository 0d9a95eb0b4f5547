/*
 * Closes the parent object, either destroying it or only deactivating it.
 */
using UnityEngine;

public class SettingUnfocus : MonoBehaviour
{ 
    public void CallUnfocus()
    {
        Destroy(transform.parent.gameObject);
    }
    public void CallUnfocusDisable()
    {
        transform.parent.gameObject.SetActive(false);
    }

}
