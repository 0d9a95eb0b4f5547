using UnityEngine;

public class ThShark_Rotate : MonoBehaviour
{
    float old_pos;
    float rotation;
    float timer = 0;
    float MAX_ROT = 4; //max rotation angle in degrees 
    // Start is called before the first frame update
    void Start()
    {
        old_pos = this.transform.position.y;
    }

    // Update is called once per frame
    void Update()
    {
        // Every 0.1 s the tilt is set from the vertical movement in that window, at 200 degrees
        // per unit. For example, rising 0.01 gives 2°.
        timer += Time.deltaTime;
        if(timer > 0.1f){ //rotate actions
            rotation = 200*(this.transform.position.y - old_pos);
            // Clamped to ±4° so fast vertical moves do not flip the sprite.
            if(rotation > MAX_ROT){
                rotation = MAX_ROT;
            }
            else if(rotation < -MAX_ROT){
                rotation = -1 * MAX_ROT;
            }
            this.transform.rotation = Quaternion.Euler (this.transform.rotation.eulerAngles.x , this.transform.rotation.eulerAngles.y , rotation);
            old_pos = this.transform.position.y;
            timer = 0;
        }
    }
}
