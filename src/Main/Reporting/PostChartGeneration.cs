using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Main.Reporting
{
    /// <summary>
    /// Hides the chart's "DataRect" child and/or scrolls the parent ScrollRect to its right end
    /// after a chart is built. Each behaviour is switched on in the inspector.
    /// </summary>
    public class PostChartGeneration : MonoBehaviour
    {
        [SerializeField]
        private bool _enableDataRectDeactivation;
        [SerializeField]
        private bool _enableScrollTillEnd;

        /// <summary>
        /// Once set, this stays true, so Update keeps calling DataRectDisabler every frame. That
        /// covers the case where the chart child does not exist yet.
        /// </summary>
        private bool _disableDataRect;
        private GameObject _dataRectObject;

        private void Awake()
        {
            PostGenerationDelay();
        }

        public void PostGenerationDelay()
        {
            if (_enableDataRectDeactivation)
            { 
            //Deactivate Data Rect
                _disableDataRect = true;
                DataRectDisabler();
            }
            if (_enableScrollTillEnd)
            { 
            // Scroll Chart Till End
                ScrollChartTillEnd();
            }
        }

        private void Update()
        {
            //Deactive DataRect after first frame
            DataRectDisabler();
        }

        private void DataRectDisabler()
        {
            if (_disableDataRect)
            {
                //Running till DataRect is deactivated after formation of chart.
                if ((_dataRectObject == null || _dataRectObject.activeSelf))
                {
                    // Only the first child is searched. The result is cached, so the lookup runs
                    // until it finds something.
                    if (_dataRectObject == null && transform.childCount > 0)
                    {
                            _dataRectObject = transform.GetChild(0).Find("DataRect")?.gameObject;
                    }
                    if (_dataRectObject != null && _dataRectObject.activeSelf)
                    {
                        //Deactivate the DataRect
                        _dataRectObject.SetActive(false);
                    }
                }
            }
        }

        private void ScrollChartTillEnd()
        {
            var scrollRect = transform.parent.GetComponent<ScrollRect>();
            // A horizontal position of 1 is the right end of the ScrollRect. Nothing happens if
            // the parent has no ScrollRect.
            if (scrollRect != null)
            {
                // Scroll the chart till the end
                scrollRect.horizontalNormalizedPosition = 1f;
            }
        }
    }
}
