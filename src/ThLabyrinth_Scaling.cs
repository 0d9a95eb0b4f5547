using UnityEngine;

public class ThLabyrinth_Scaling : MonoBehaviour
{
    public float initScale;
    public float deltaScale;
    private float new_scale;

    // Update is called once per frame
    void Update()
    {
        //if hand is scale factor of 0 then player is not on map, skip scaling calculation
        if(this.transform.localScale.x > 0){
            // Pulses between initScale - deltaScale and initScale + deltaScale, with a period of π
            // seconds.
            new_scale = initScale + deltaScale * Mathf.Sin(2.0f * Time.time);
            this.transform.localScale = new Vector3(new_scale,new_scale,new_scale);
        }
    }
}
