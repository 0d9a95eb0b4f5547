/*
 * Shows the logged-in clinician's name, institution and first initial from DBManager's static
 * fields; LogOut asks the menu controller for the previous menu with true, then destroys this
 * object.
 */
using UnityEngine;
using TMPro;

namespace Main
{
    public class ClinicianOverview : MonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI nameSurname;
        [SerializeField] private TextMeshProUGUI institution;
        [SerializeField] private TextMeshProUGUI anagram;

        void Start()
        {
            nameSurname.text = DBManager.name + " " + DBManager.surname;
            institution.text = DBManager.institutionName;
            // Substring(0, 1) would throw on an empty name.
            if(!string.IsNullOrEmpty(DBManager.name))
            {
                anagram.text = DBManager.name.Substring(0, 1);
            }
        }

        public void LogOut()
        {
            Control.LocationPointer.menuController.ButtonPrevousMenu(true);
            Destroy(this.gameObject);
        }
    }
}
