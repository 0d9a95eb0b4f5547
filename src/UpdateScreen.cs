/*
 * A live readout screen for the board data exposed by Control.LocationPointer.movement. Start
 * wires the offset, center and back buttons and calls InitializeBoard. Each frame it rotates the
 * IMU model by the tilt angles, moves the sphere to the centered position and sizes two bars from
 * paired force sums, while the text labels refresh about every 0.05 seconds. Escape or the back
 * button loads the main menu scene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Globalization;

public class UpdateScreen : MonoBehaviour {

    public GameObject Sphere;
    public GameObject Sum1;
    public GameObject Sum2;
    public Button OffsetButton;
    public Button CenterButton;
    public Button BackButton;

    public Text[] force_Text;
    public Text FS_Text;
    public Text x_Text, y_Text;
    public GameObject IMUobject;
    public Text Angle_x;
    public Text Angle_y;

    float timer;

    // Use this for initialization
    void Start () {
        OffsetButton.onClick.AddListener(Click_offset);
        CenterButton.onClick.AddListener(Click_center);
        BackButton.onClick.AddListener(Click_back);
        Control.LocationPointer.movement.InitializeBoard();
    }
	
	// Update is called once per frame
	void Update () {
        ProcessKeys();
        timer += Time.deltaTime;
        // Text is throttled to roughly twenty updates a second, while the transforms below update
        // every frame; resetting to 0 discards the overshoot past 0.05.
        if (timer > 0.05f)
        {
            timer = 0;
            for(int i=0; i<2; ++i)
                for(int j=0; j<2; ++j)
                {
                    // Index i + 2*j puts force[0,0], force[1,0], force[0,1] and force[1,1] in
                    // labels 0 to 3, so force_Text needs four entries.
                    force_Text[i + 2 * j].text = Control.LocationPointer.movement.force[i,j].ToString("F2", CultureInfo.InvariantCulture) + " N";
                }
            FS_Text.text = Control.LocationPointer.movement.sumForce.ToString("F2", CultureInfo.InvariantCulture) + " N";
            // Positions are multiplied by 100 and labelled cm, so centeredPosition is read as
            // metres. InvariantCulture keeps a dot as the decimal separator on every device.
            x_Text.text = "x: " + (100 * Control.LocationPointer.movement.centeredPosition.x).ToString("F2", CultureInfo.InvariantCulture) + " cm";
            y_Text.text = "y: " + (100 * Control.LocationPointer.movement.centeredPosition.y).ToString("F2", CultureInfo.InvariantCulture) + " cm";
            Angle_x.text = Control.LocationPointer.movement.angleX.ToString("F2", CultureInfo.InvariantCulture) + " °";
            Angle_y.text = Control.LocationPointer.movement.angleY.ToString("F2", CultureInfo.InvariantCulture) + " °";
        }

        // Rotation about X uses angleY, and rotation about Z uses the negated angleX.
        IMUobject.transform.rotation = Quaternion.Euler(Control.LocationPointer.movement.angleY, 0, -Control.LocationPointer.movement.angleX);
        Sphere.transform.position = new Vector3(Control.LocationPointer.movement.centeredPosition.x, Control.LocationPointer.movement.centeredPosition.y, -0.02f);
        // Bar height scales with the pair's force sum over 500 N, and the centre moves by half
        // that change. So a 250 N sum gives scale 0.128 at y -0.064, which keeps the lower end at
        // -0.128 for a one-unit mesh.
        Sum1.transform.position = new Vector3(Sum1.transform.position.x, -0.128f + 0.128f * (Control.LocationPointer.movement.force[0,0] + Control.LocationPointer.movement.force[0,1]) / 500.0f, Sum1.transform.position.z);
        Sum1.transform.localScale = new Vector3(Sum1.transform.localScale.x, 0.256f * (Control.LocationPointer.movement.force[0, 0] + Control.LocationPointer.movement.force[0, 1]) / 500.0f, Sum1.transform.localScale.z);
        Sum2.transform.position = new Vector3(Sum2.transform.position.x, -0.128f +  0.128f * (Control.LocationPointer.movement.force[1, 0] + Control.LocationPointer.movement.force[1, 1]) / 500.0f, Sum2.transform.position.z);
        Sum2.transform.localScale = new Vector3(Sum2.transform.localScale.x, 0.256f * (Control.LocationPointer.movement.force[1, 0] + Control.LocationPointer.movement.force[1, 1]) / 500.0f, Sum2.transform.localScale.z);
    }

    void Click_offset()
    {
        Control.LocationPointer.movement.ResetOffset();
    }
    void Click_center()
    {
        Control.LocationPointer.movement.ResetCenter();
    }
    void Click_back()
    {
        SceneManager.LoadScene(Control.SceneNames.MainMenu);
    }

    void ProcessKeys()
    {
        // Escape, which is also the Android back button in Unity, returns to MainMenu.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            Click_back();
        }
    }
}
