/*
 * Builds a fixed level of pieces on a grid from three prefab arrays. Each physics step then pulls
 * a cursor rigidbody toward a target set by the input axes, while that target and the camera creep
 * forward in z. Start caches the cursor rigidbody and the camera's starting z before
 * SetField_Level1 spawns the level, and FixedUpdate relies on both. ResetGame destroys active
 * Obstacle and Enemy objects, rewinds the offset and cursor, and respawns the same level.
 */
using UnityEngine;
using TMPro;

public class ThKnockdown_Main : MonoBehaviour
{
    
    public GameObject game_camera;
    public GameObject cursor;
    private Rigidbody cursorRigid;

    /// <summary>
    /// SetField_Level1 reads indices up to 5 of each array, so each array needs at least six
    /// prefabs.
    /// </summary>
    public GameObject[] objectsPrefabs_Small;
    public GameObject[] objectsPrefabs_Medium;
    public GameObject[] objectsPrefabs_Large;

    public Material red_material;

    /// <summary>
    /// Forward scroll rate in units per second: after 10 s of game time the target and camera have
    /// moved 2.0 in z.
    /// </summary>
    private float game_speed = 0.2f;

    /// <summary>
    /// Forward offset added to the cursor's target z and to the camera z; it only grows until
    /// ResetGame sets it back to 0.
    /// </summary>
    private float game_position_z;
    /// <summary>
    /// Camera z at Start, so the camera sits at this value plus the offset instead of drifting by
    /// accumulated steps.
    /// </summary>
    private float init_cam_position_z;

    private float SIZE_S = 0.05f;
    private float SIZE_M = 0.1f;
    private float SIZE_L = 0.2f;

    // Start is called before the first frame update
    void Start()
    {
        cursorRigid = cursor.GetComponent<Rigidbody>();
        init_cam_position_z = game_camera.transform.position.z;

        SetField_Level1();
    }

    // FixedUpdate is called once per physics step, so the force below acts once per step at any
    // frame rate
    void FixedUpdate()
    {
        // Inside FixedUpdate, Time.deltaTime is the fixed timestep, so the offset grows by
        // game_speed per second of game time.
        game_position_z += game_speed * Time.deltaTime;
        // Pins the cursor height at 0.05 every step, so collisions never lift it or sink it.
        cursor.transform.position = new Vector3(cursor.transform.position.x, 0.05f, cursor.transform.position.z);

        // Target x is the raw horizontal axis, so the cursor's rest x equals the axis value; with
        // axis 0.5 and cursor x 0.2, diff_x is 0.3.
        float diff_x = Input.GetAxis("Horizontal") - cursor.transform.position.x;
        // Target z is the vertical axis plus the scrolling offset, so with no input the cursor is
        // dragged along at the scroll rate.
        float diff_z = Input.GetAxis("Vertical") + game_position_z - cursor.transform.position.z;

        // Spring-damper force of 1000 per unit of distance minus 40 per unit of velocity: diff_x
        // 0.3 at x velocity 1.0 gives 300 - 40 = 260. No vertical force is added, since the height
        // is pinned above.
        cursorRigid.AddForce(new Vector3(1000.0f * diff_x - 40.0f * cursorRigid.linearVelocity.x,
                                        0.0f,
                                        1000.0f * diff_z - 40.0f * cursorRigid.linearVelocity.z));

        game_camera.transform.position = new Vector3(game_camera.transform.position.x, game_camera.transform.position.y, init_cam_position_z + game_position_z);
    }

    /// <summary>
    /// Fills one 0.4 x 0.4 cell at (column, row) with piecesPerSide x piecesPerSide copies of go.
    /// The cell's corner is x = -1.0 + column*0.4, z = 0.2 + row*0.4. Adding size/2 centres each
    /// piece inside its slot. Type 1 makes red "Enemy" objects; any other type keeps the prefab's
    /// material and tag.
    /// </summary>
    void GenerateField(int column, int row, GameObject go, float size, int type)
    {
        float defaultSize = 0.4f;

        // The cast truncates: size 0.05 gives 8, 0.1 gives 4 and 0.2 gives 2, while a size above
        // 0.4 gives 0 and spawns nothing.
        int piecesPerSide = (int)(defaultSize / size);

        for(int i = 0; i < piecesPerSide; i++)
        {
            for(int j = 0; j < piecesPerSide; j++)
            {
                // Example: column 2, row 2, size 0.1, i 1, j 3 gives x = -1.0 + 0.8 + 0.1 + 0.05 =
                // -0.05 and z = 0.2 + 0.8 + 0.3 + 0.05 = 1.35. Column -1 starts at x -1.4 and
                // column 5 at 1.0.
                Vector3 new_position = new Vector3(-1.0f + column*defaultSize + i*size + size/2,go.transform.position.y, 0.2f + row*defaultSize + j*size + size/2);
                GameObject new_object = Instantiate(go, new_position, go.transform.rotation);
                if(type == 1)
                {
                    // Type 1 requires a MeshRenderer on the prefab.
                    new_object.GetComponent<MeshRenderer>().material = red_material;
                    new_object.transform.gameObject.tag = "Enemy";
                }
            }
        }
    }

    /// <summary>
    /// Spawns one piece whose corner, not centre, is at (pos_x, pos_z), so (-1.0, 2.0) with size
    /// 0.2 centres it at (-0.9, 2.1). Type 1 recolours and retags it as GenerateField does.
    /// </summary>
    void GenerateSingle(float pos_x, float pos_z, GameObject go, float size, int type)
    {
        Vector3 new_position = new Vector3(pos_x + size / 2, go.transform.position.y, pos_z + size / 2);
        GameObject new_object = Instantiate(go, new_position, go.transform.rotation);
        if(type == 1)
        {
                new_object.GetComponent<MeshRenderer>().material = red_material;
                new_object.transform.gameObject.tag = "Enemy";
        }
    }

    /// <summary>
    /// Hard-coded layout where grid rows map to corner z = 0.2 + 0.4 * row, so row 2 starts at 1.0
    /// and row 18 at 7.4. The single large pieces sit at z 2.0, 4.0, 6.2, 6.6 and 7.0, between grid
    /// rows.
    /// </summary>
    void SetField_Level1()
    {
        GenerateField(0, 2, objectsPrefabs_Small[1], SIZE_S, 0);
        GenerateField(1, 2, objectsPrefabs_Small[3], SIZE_S, 0);
        GenerateField(2, 2, objectsPrefabs_Medium[3], SIZE_M, 0);
        GenerateField(3, 2, objectsPrefabs_Small[3], SIZE_S, 0);
        GenerateField(4, 2, objectsPrefabs_Small[3], SIZE_S, 1);
        GenerateSingle(-1.0f, 2.0f, objectsPrefabs_Large[0], SIZE_L, 1);
        GenerateSingle(-0.5f, 2.0f, objectsPrefabs_Large[0], SIZE_L, 1);
        GenerateSingle(0.0f, 2.0f, objectsPrefabs_Large[0], SIZE_L, 1);
        GenerateSingle(0.5f, 2.0f, objectsPrefabs_Large[0], SIZE_L, 1);
        GenerateSingle(1.0f, 2.0f, objectsPrefabs_Large[0], SIZE_L, 1);


        GenerateField(0, 6, objectsPrefabs_Medium[0], SIZE_M, 0);
        GenerateField(1, 6, objectsPrefabs_Small[2], SIZE_S, 0);
        GenerateField(2, 6, objectsPrefabs_Medium[0], SIZE_M, 0);
        GenerateField(3, 6, objectsPrefabs_Small[2], SIZE_S, 0);
        GenerateField(4, 6, objectsPrefabs_Medium[0], SIZE_M, 0);

        GenerateField(0, 7, objectsPrefabs_Small[4], SIZE_S, 1);
        GenerateField(1, 7, objectsPrefabs_Medium[5], SIZE_M, 0);
        GenerateField(2, 7, objectsPrefabs_Medium[4], SIZE_M, 0);
        GenerateField(3, 7, objectsPrefabs_Medium[5], SIZE_M, 0);
        GenerateField(4, 7, objectsPrefabs_Small[5], SIZE_S, 1);

        GenerateField(-1, 8, objectsPrefabs_Medium[0], SIZE_M, 0);
        GenerateField(0, 8, objectsPrefabs_Small[0], SIZE_S, 0);
        GenerateField(1, 8, objectsPrefabs_Small[0], SIZE_S, 0);
        GenerateField(2, 8, objectsPrefabs_Medium[0], SIZE_M, 0);
        GenerateField(3, 8, objectsPrefabs_Small[0], SIZE_S, 0);
        GenerateField(4, 8, objectsPrefabs_Small[0], SIZE_S, 0);
        GenerateField(5, 8, objectsPrefabs_Medium[0], SIZE_M, 0);

        GenerateSingle(-1.0f, 4.0f, objectsPrefabs_Large[0], SIZE_L, 1);
        GenerateSingle(-0.5f, 4.0f, objectsPrefabs_Large[1], SIZE_L, 1);
        GenerateSingle(0.0f, 4.0f, objectsPrefabs_Large[2], SIZE_L, 1);
        GenerateSingle(0.5f, 4.0f, objectsPrefabs_Large[3], SIZE_L, 1);
        GenerateSingle(1.0f, 4.0f, objectsPrefabs_Large[4], SIZE_L, 1);

        GenerateField(0, 11, objectsPrefabs_Small[0], SIZE_S, 0);
        GenerateField(1, 11, objectsPrefabs_Small[3], SIZE_S, 1);
        GenerateField(2, 11, objectsPrefabs_Medium[1], SIZE_M, 0);
        GenerateField(3, 11, objectsPrefabs_Small[2], SIZE_S, 1);
        GenerateField(4, 11, objectsPrefabs_Small[0], SIZE_S, 0);

        GenerateField(0, 12, objectsPrefabs_Small[5], SIZE_S, 0);
        GenerateField(1, 12, objectsPrefabs_Small[3], SIZE_S, 0);
        GenerateField(2, 12, objectsPrefabs_Medium[4], SIZE_M, 1);
        GenerateField(3, 12, objectsPrefabs_Small[2], SIZE_S, 0);
        GenerateField(4, 12, objectsPrefabs_Small[5], SIZE_S, 0);

        GenerateField(-1, 14, objectsPrefabs_Small[0], SIZE_S, 0);
        GenerateField(0, 14, objectsPrefabs_Large[0], SIZE_L, 0);
        GenerateField(1, 14, objectsPrefabs_Large[0], SIZE_L, 0);
        GenerateField(2, 14, objectsPrefabs_Small[0], SIZE_S, 0);
        GenerateField(3, 14, objectsPrefabs_Large[0], SIZE_L, 0);
        GenerateField(4, 14, objectsPrefabs_Large[0], SIZE_L, 0);
        GenerateField(5, 14, objectsPrefabs_Small[0], SIZE_S, 0);

        GenerateSingle(-1.0f, 6.2f, objectsPrefabs_Large[2], SIZE_L, 1);
        GenerateSingle(-0.5f, 6.2f, objectsPrefabs_Large[2], SIZE_L, 1);
        GenerateSingle(0.0f, 6.2f, objectsPrefabs_Large[2], SIZE_L, 1);
        GenerateSingle(0.5f, 6.2f, objectsPrefabs_Large[2], SIZE_L, 1);
        GenerateSingle(1.0f, 6.2f, objectsPrefabs_Large[2], SIZE_L, 1);

        GenerateSingle(-0.6f, 6.6f, objectsPrefabs_Large[5], SIZE_L, 1);
        GenerateSingle(-0.2f, 6.6f, objectsPrefabs_Large[5], SIZE_L, 1);
        GenerateSingle(0.2f, 6.6f, objectsPrefabs_Large[5], SIZE_L, 1);
        GenerateSingle(0.6f, 6.6f, objectsPrefabs_Large[5], SIZE_L, 1);

        GenerateSingle(-1.0f, 7.0f, objectsPrefabs_Large[4], SIZE_L, 1);
        GenerateSingle(-0.5f, 7.0f, objectsPrefabs_Large[4], SIZE_L, 1);
        GenerateSingle(0.0f, 7.0f, objectsPrefabs_Large[4], SIZE_L, 1);
        GenerateSingle(0.5f, 7.0f, objectsPrefabs_Large[4], SIZE_L, 1);
        GenerateSingle(1.0f, 7.0f, objectsPrefabs_Large[4], SIZE_L, 1);

        GenerateField(-1, 18, objectsPrefabs_Small[0], SIZE_S, 0);
        GenerateField(0, 18, objectsPrefabs_Small[1], SIZE_S, 0);
        GenerateField(1, 18, objectsPrefabs_Small[0], SIZE_S, 1);
        GenerateField(2, 18, objectsPrefabs_Large[0], SIZE_L, 0);
        GenerateField(3, 18, objectsPrefabs_Small[0], SIZE_S, 1);
        GenerateField(4, 18, objectsPrefabs_Small[1], SIZE_S, 0);
        GenerateField(5, 18, objectsPrefabs_Small[0], SIZE_S, 0);
    }

    /// <summary>
    /// Destroy takes effect after the current frame, so the old pieces still exist when
    /// SetField_Level1 spawns the new ones. The camera is not moved here; the next FixedUpdate
    /// returns it to init_cam_position_z once the offset is 0.
    /// </summary>
    void ResetGame()
    {
        GameObject[] rock = GameObject.FindGameObjectsWithTag("Obstacle");
        for (int i = 0; i < rock.Length; i++)
        {
            Destroy(rock[i]);
        }

        GameObject[] enemy = GameObject.FindGameObjectsWithTag("Enemy");
        for (int i = 0; i < enemy.Length; i++)
        {
            Destroy(enemy[i]);
        }
        
        game_position_z = 0.0f;
        cursor.transform.position = new Vector3(0.0f, 0.05f, 0.0f);
        SetField_Level1();
    }
}
