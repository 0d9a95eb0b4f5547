using UnityEngine;
using TMPro;
using Main;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

public class UpdateFooterText : MonoBehaviour
{
    public TextMeshProUGUI footerTextComponent;
    
    void Start()
    {
        if (footerTextComponent != null)
        {
            UpdateText();
        }
        else
        {
            Debug.LogError("Footer TextMeshPro component not assigned to UpdateFooterText script!");
        }
    }
    
    void UpdateText()
    {
        string currentYear = System.DateTime.Now.Year.ToString();
        string projectVersion = Application.version;
        string deviceSerial;
        
        // Falls back to "N/A" so the serial line is never blank.
        if(!string.IsNullOrEmpty(DBManager.DeviceMacAddress))
        {
            deviceSerial = DBManager.DeviceMacAddress;
        } else {
            deviceSerial = "N/A";
        }

        // The table is fetched synchronously and its entries are used without null checks.
        StringTable _languageTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
        
        string text =  _languageTable.GetEntry("Footer_Version").GetLocalizedString() + projectVersion + "\n" + 
                       _languageTable.GetEntry("Footer_Serial_Number").GetLocalizedString() + deviceSerial + "\n" + 
                       _languageTable.GetEntry("Footer_Contact_Ellevik").GetLocalizedString() + "\n" +
                       "© " + currentYear + _languageTable.GetEntry("Footer_Ellevik_All_Rights_Reserved").GetLocalizedString();
        
        footerTextComponent.text = text;
    }
}
