using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Attached to the sell screen's card type toggles.
/// </summary>
public class SellToggleCardTypeController : MonoBehaviour {

    // Use this for initialization
    void Start () {
	
	}

    // Update is called once per frame
    void Update () {
	
	}
}
