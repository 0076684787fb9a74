/*
 * One selectable picture. Gazing at it or clicking it grows it toward zoom1, and once gaze time
 * passes threshold1 it jumps to zoom2 and plays its sound. It then either logs the selection or
 * asks GameSystem to reload with its command list. Settings are copied from Condition's statics at
 * Start, so changes on the settings screen reach only items built afterwards. While
 * GameSystem.flag_fading is set, only the wait countdown runs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Tobii.Gaming;


public class mitayo : MonoBehaviour, IPointerDownHandler
{
    private GazeAware gaze;
    private AudioSource asrc;
    private bool flag;
    private float gazetime;
    float gazetime2;

    public float threshold1 = 0.5f;
    public float threshold2 = 0.5f;
    public float zoom1 = 1.1f;
    public float zoom2 = 1.25f;
    public string command = "";
    public string picture = "";
    public string sound = "";
    public float wait_next = 2.0f;

    bool click_flag;

    public bool flag_command;

    GameObject gamesystem;

    public float wait;

    // Start is called before the first frame update
    void Start()
    {
	    gaze = GetComponent<GazeAware>();
        asrc = GetComponent<AudioSource>();
        flag = false;
        click_flag = false;
        gazetime = 0;

        gamesystem = GameObject.Find("GameSystem");

        threshold1 = Condition.threshold1;
        threshold2 = Condition.threshold2;
        zoom1 = Condition.zoom1;
        zoom2 = Condition.zoom2;
        wait_next = Condition.wait_next;
    }

    // Update is called once per frame
    void Update()
    {
        float deltaTime = Time.deltaTime;

        //  waiting
        //
        if(wait > 0){
            wait -= deltaTime;
            gazetime = 0;
            if(wait < 0){
                wait = 0;
            }
        }

        // The wait countdown above runs even during the fade, so the two delays overlap.
        if(GameSystem.flag_fading == true)return;

        //  gaze or click
        //
        if(gaze.HasGazeFocus==true || click_flag==true){
            gazetime += deltaTime;

            //  select
            //
            if((flag==false) && (gazetime>threshold1) && (wait<=0)){
                transform.localScale = new Vector3(zoom2, zoom2, 1.0f); //拡大実行
                asrc.Play();            //  sound
                Debug.Log("GazeFocus!");
                flag = true;
                // Setting gazetime to threshold2 means that once gaze leaves, it decays for
                // threshold2 seconds before the item shrinks back.
                gazetime = threshold2;
                gazetime2 = 0;

                // wait next
                wait = wait_next;

                // call reload
                if(flag_command == true){
                    gamesystem.GetComponent<GameSystem>().Reload(command);
                }else{
                    GameSystem.output_data("select", picture, sound);
                }

            }else if(flag==true){
                //  set threshold2
                gazetime = threshold2;

                // While selected, gazetime2 counts time under gaze or click. After another
                // threshold1 seconds the item resets and click_flag clears, so until then a click
                // behaves as held gaze.
                gazetime2+=deltaTime;
                if(gazetime2 > threshold1){
                    gazetime=gazetime2=0;
                    transform.localScale = new Vector3(1.0f,1.0f,1.0f); //縮小実行
                    transform.position = new Vector3(transform.position.x, transform.position.y, 0.0f);
                    flag = false;
                    click_flag = false;
                }
            }

        }else{
            gazetime -= deltaTime;
            if(gazetime<0){
                gazetime=0;
            }
            // gazetime is clamped to exactly 0 just above, so this equality is reached once the
            // decay finishes.
            if(flag==true && gazetime==0){
                transform.localScale = new Vector3(1.0f,1.0f,1.0f); //縮小実行
                transform.position = new Vector3(transform.position.x, transform.position.y, 0.0f);
                flag = false;
            }
        }

        //  zoom
        //
        if(flag==false && gazetime>0 && wait<=0){
            float val;
            float val2;
            // Before selection, the scale rises linearly with gaze time and z moves up to 0.01
            // into the negative. With threshold1 0.5, zoom1 1.2 and 0.25 s of gaze, the scale is
            // 1.1 and z is -0.005.
            val = (gazetime / threshold1) * 0.01f;
            val2 = (gazetime / threshold1) * (zoom1 - 1) + 1;
            transform.position = new Vector3(transform.position.x, transform.position.y, -val);
            transform.localScale = new Vector3(val2,val2,1.0f);
        }
    }

    /// <summary>
    /// A pointer press only sets click_flag; Update then treats the item as gazed until the
    /// selected state times out.
    /// </summary>
    public void OnPointerDown(PointerEventData data)
    {
        Debug.Log("OnPointerDown() called.");

        //  click
        //
        click_flag = true;
    }
}
