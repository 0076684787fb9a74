// Stand-in for the Tobii eye tracker (Tobii.Gaming), not the real one: whoever plays the eye
// tracker (the host in example/) sets HasGazeFocus.
namespace Tobii.Gaming
{
    public class GazeAware : UnityEngine.MonoBehaviour
    {
        public bool HasGazeFocus { get; set; }
    }
}
