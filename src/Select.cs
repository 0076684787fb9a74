/*
 * Fades this object's renderer in while the parent's GazeAware has gaze focus, and out otherwise.
 * Each frame the material color moves 10% of the way toward opaque or transparent white, so the
 * fade speed follows the frame rate.
 */
using UnityEngine;
using UnityEngine.Events;
using Tobii.Gaming;

public class Select : MonoBehaviour
{
    private Renderer rend;
    private GazeAware gaze;

    // Start is called before the first frame update
    void Start()
    {
        rend = GetComponent<Renderer>();
        if(rend){
            rend.enabled = true;
        }

        gaze = GetComponentInParent<GazeAware>();

    }

    // Update is called once per frame
    void Update()
    {
        if(rend){
            if(gaze.HasGazeFocus==true){
                Color now = rend.material.color;
                rend.material.color = Color.Lerp(now, new Color(1.0f,1.0f,1.0f,1.0f), 0.1f);
            }else{
                Color now = rend.material.color;
                rend.material.color = Color.Lerp(now, new Color(1.0f,1.0f,1.0f,0.0f), 0.1f);
            }
        }

    }
}
