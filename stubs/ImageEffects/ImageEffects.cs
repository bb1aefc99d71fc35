// Stand-in for the camera image effects Blur and BloomPro (headless: nothing is drawn; enabled and values are kept).
using UnityEngine;

public class Blur : MonoBehaviour
{
    public float blurSize;
}

public class BloomPro : MonoBehaviour { }

namespace UnityStandardAssets.ImageEffects
{
    // Standard Assets' image effects: MapBarController imports the namespace and uses none of them.
    public class PostEffectsBase : MonoBehaviour { }
}
