/*
 * Shows the foot-placement guide for the chosen assessment and passes the operator's back or
 * continue choice to the parent AssessmentUI. ShowPositioning first hides every guide object, then
 * turns on only the board and overlays that match the assessment type. Stabilometry picks its
 * overlay from the pose and leg stored in the element's parameters. Height-based types pick a feet
 * size from the element's height. Because everything is hidden first, calling ShowPositioning for
 * another assessment leaves no overlay from the previous one visible.
 */
using Control;
using UnityEngine;
using UnityEngine.UI;

namespace Assessments
{
    public class AssessmentPositioning : MonoBehaviour
    {
        /// <summary>
        /// Guide images and labels switched on and off by the methods below. Each of the twelve
        /// must be assigned in the inspector, because HideAllBoards calls SetActive on all of them
        /// and an unassigned one makes the call throw.
        /// </summary>
        [SerializeField] private GameObject boardImage;
        [SerializeField] private GameObject smallFeet;
        [SerializeField] private GameObject mediumFeet;
        [SerializeField] private GameObject largeFeet;
        [SerializeField] private GameObject leftFoot;
        [SerializeField] private GameObject rightFoot;
        [SerializeField] private GameObject anklesTouching;
        [SerializeField] private GameObject relaxedImage;
        [SerializeField] private GameObject tandemBoardImage;
        [SerializeField] private GameObject rightFront;
        [SerializeField] private GameObject leftFront;
        [SerializeField] private GameObject relaxedText;
        public void 	ShowPositioning(AssessmentElement assessmentData)
        {
            HideAllBoards();

            switch (assessmentData.type)
            {
                case AssessmentType.Stabilometry:
                    // parameters[0] is read as the pose and parameters[1] as the leg, and both are
                    // cast straight to the enums, so the element must store them in that order.
                    showCorrectStabilometryImage((StabilometryPoseType)assessmentData.parameters[0], (LegType)assessmentData.parameters[1]);
                    break;
                case AssessmentType.LimitsOfStability:
                    placementBasedOnLines(assessmentData);
                    break;
                case AssessmentType.mCTSIB:
                    boardImage.SetActive(true);
                    anklesTouching.SetActive(true);
                    break;
                case AssessmentType.Symmetry:
                    placementBasedOnLines(assessmentData);
                    break;
                case AssessmentType.Stepping:
                    relaxedPlacement();
                    break;
                case AssessmentType.FiveTimesSitToStand:
                    placementBasedOnLines(assessmentData);
                    break;
                case AssessmentType.ROMCOP:
                    relaxedPlacement();
                    break;
                default:
                    // An unknown type logs an error and leaves every guide hidden, since
                    // HideAllBoards has already run.
                    Debug.LogError($"Type {assessmentData.type} is not defined");
                    break;
            }
        }

        /// <summary>
        /// Used by both Stepping and ROMCOP: the plain board with the relaxed-stance image and its
        /// text.
        /// </summary>
        private void relaxedPlacement() {
            relaxedText.SetActive(true);
            boardImage.SetActive(true);
            relaxedImage.SetActive(true);
        }

        private void showCorrectStabilometryImage (StabilometryPoseType poseType, LegType legType)
        {
            switch (poseType)
            {
            case StabilometryPoseType.BothLegs:
                boardImage.SetActive(true);
                anklesTouching.SetActive(true);
                break;
            case StabilometryPoseType.Tandem:
                tandemBoardImage.SetActive(true);
                // Any leg value other than Left, including an unexpected one, shows the
                // right-front overlay.
                if (legType == LegType.Left)
                    leftFront.SetActive (true);
                else
                    rightFront.SetActive (true);
                break;
            case StabilometryPoseType.OneLeg:
                boardImage.SetActive(true);
                if (legType == LegType.Left)
                    leftFoot.SetActive (true);
                else
                    rightFoot.SetActive (true);
                break;
            default:
                // An unknown pose logs an error and shows no board at all.
                Debug.LogError($"{poseType} is not a valid number.");
                break;
            }
        }

        /// <summary>
        /// Picks one of three foot sizes from the element's height: below 160 is small, 160 up to
        /// and including 180 is medium, and above 180 is large. For example, 175 gives medium and
        /// 180.5 gives large.
        /// </summary>
        private void placementBasedOnLines(AssessmentElement assessmentData)
        {
            float height = assessmentData.GetHeight();
            boardImage.SetActive(true);
            if (height < 160)
            {
                smallFeet.SetActive(true);
            }
            else if (height <= 180)
            {
                mediumFeet.SetActive(true);
            }
            else
            {
                largeFeet.SetActive(true);
            }
        }

        public void ButtonBack()
        {

            // Both buttons need this object to sit under an AssessmentUI. Without one,
            // GetComponentInParent returns null and the call throws.
            gameObject.transform.GetComponentInParent<AssessmentUI>().ShowSettings();
        }

        public void ButtonContinue()
        {
            gameObject.transform.GetComponentInParent<AssessmentUI>().StartAssessment();
        }

        private void HideAllBoards()
        {
            boardImage.SetActive(false);
            smallFeet.SetActive(false);
            mediumFeet.SetActive(false);
            largeFeet.SetActive(false);
            leftFoot.SetActive(false);
            rightFoot.SetActive(false);
            anklesTouching.SetActive(false);
            relaxedImage.SetActive(false);
            tandemBoardImage.SetActive(false);
            rightFront.SetActive(false);
            leftFront.SetActive(false);
            relaxedText.SetActive(false);
        }
    }
}
