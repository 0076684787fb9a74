using UnityEngine;
using UnityEngine.UI;

public class FadeIn : MonoBehaviour
{
    private Image image;
    float fade_time = 1.0f;
    float time;

    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
        image.color = new Color(0,0,0,1.0f);
        time = 0;
        GameSystem.flag_fading = true;
    }

    // Update is called once per frame
    void Update()
    {
        // Alpha drops linearly from 1 to 0 over fade_time, e.g. 0.75 at 0.25 s. flag_fading blocks
        // selection in mitayo until it ends.
        time += Time.deltaTime;
        if(time < fade_time){
            image.color = new Color(0,0,0,1.0f - (time / fade_time));
        }else if(GameSystem.flag_fading == true){
            GameSystem.flag_fading = false;
            image.color = new Color(0,0,0,0.0f);
            gameObject.SetActive(false);    //オブジェクト非表示
        }
    }
}
