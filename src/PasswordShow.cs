/*
 * While the pointer hovers this element, the password field shows plain text with rich text off.
 * Leaving restores the masked Password type with rich text on.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class PasswordShow : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField]
    private TMPro.TMP_InputField passwordField;

    public void OnPointerEnter(PointerEventData eventData)
    {
        passwordField.contentType = TMPro.TMP_InputField.ContentType.Standard;
        passwordField.richText = false;

    }

    public void OnPointerExit(PointerEventData eventData)
    {
        passwordField.contentType = TMPro.TMP_InputField.ContentType.Password;
        passwordField.richText = true;

    }
}
