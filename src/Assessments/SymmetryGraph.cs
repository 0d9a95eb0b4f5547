/*
 * Shows a left and a right value as two points of one WMG series and labels the graph groups with
 * localized short strings; ClearData empties the series and redraws.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Localization.Tables;

namespace Assessments
{
    public class SymmetryGraph : MonoBehaviour
    {
        [SerializeField] private WMG_Series _series;

        public void ClearData()
        {
            _series.pointValues.Clear();
            this.GetComponent<WMG_Axis_Graph>().Refresh();
        }

        /// <summary>
        /// Left goes at x = 1 and right at x = 2; unlike ClearData, this method does not call
        /// Refresh.
        /// </summary>
        public void FillData(float leftValue, float rightValue)
        {
            WMG_Axis_Graph graph = this.GetComponent<WMG_Axis_Graph>();

            StringTable localizationTable = LocalizationSettings.StringDatabase.GetTable("MivanixLanguagesTable");
            graph.groups[0] = localizationTable.GetEntry("Symmetry_Left_Short").GetLocalizedString();
            graph.groups[1] = localizationTable.GetEntry("Symmetry_Right_Short").GetLocalizedString();

            List<Vector2> listToSave = new List<Vector2>();

            listToSave.Add(new Vector2(1, leftValue));
            listToSave.Add(new Vector2(2, rightValue));

            _series.pointValues.SetList(listToSave);
        }
    }
}
