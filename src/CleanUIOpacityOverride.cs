/*
 * Abstract component base that only exposes a settable opacity value.
 */
using UnityEngine;

public abstract class CleanUIOpacityOverride : MonoBehaviour
{
    public float OpacityOverride { get; set; }
}
