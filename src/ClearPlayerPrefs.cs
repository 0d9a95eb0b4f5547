/*
 * Offers one public method that erases every PlayerPrefs key and value.
 */
using UnityEngine;

public class ClearPlayerPrefs : MonoBehaviour
{
    public void DleteAll()
    {
        PlayerPrefs.DeleteAll();
    }
}
