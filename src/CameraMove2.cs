/*
 * Moves this object with three input axes along directions taken from the cam object's
 * orientation. On R it levels the object's rotation and recenters XR tracking.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.XR;

public class CameraMove2 : MonoBehaviour
{
    public float speed = 1.0f;
    public float angle_speed = 30.0f;

    public GameObject cam;
    private bool vr_mode;

    // Use this for initialization
    void Start()
    {
        if(XRDevice.isPresent){
            vr_mode = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        Vector3 x = new Vector3(1, 0, 0);
        Vector3 y = new Vector3(0, 1, 0);
        Vector3 z = new Vector3(0, 0, 1);

        x = cam.transform.TransformDirection(x);
        y = cam.transform.TransformDirection(y);
        z = cam.transform.TransformDirection(z);

        // Zeroing the vertical part keeps forward motion on the horizontal plane wherever the
        // camera looks.
        z.y = 0;
        transform.localPosition += Input.GetAxis("AxisY") * speed * Time.deltaTime * z;

        x.y = 0;
        transform.localPosition += Input.GetAxis("Axis4") * speed * Time.deltaTime * x;

        // Only the vertical component of the camera's up vector is kept, so Axis5 moves straight
        // up or down.
        y.z = y.x = 0;
        transform.localPosition += Input.GetAxis("Axis5") * speed * Time.deltaTime * y;

        if(Input.GetKeyDown(KeyCode.R)){
            Quaternion q = transform.rotation;
            q.x = q.z = 0;
            transform.rotation = q;
            InputTracking.Recenter();
        }


    }
}
