/*
 * An empty component that adds no fields or behaviour.
 */
using UnityEngine;

namespace Assessments
{
    public class AssessmentSettings : MonoBehaviour
    {
    }
}
