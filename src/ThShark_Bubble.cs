/*
 * Raises its object at 0.1 units per second and destroys it once it is more than 0.2 above its
 * start, after about two seconds.
 */
using UnityEngine;

public class ThShark_Bubble : MonoBehaviour
{
    float BUBBLE_SPEED = 0.1f;
    private float initPos;

    void Start()
    {
        initPos = this.transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        this.transform.position += new Vector3(0f, Time.deltaTime*BUBBLE_SPEED, 0f);
        if(this.transform.position.y > initPos + 0.2f){
            Destroy(this.gameObject);
        }
    }
}
