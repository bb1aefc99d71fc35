/*
 * Inspector data for one help marker: anchor object, text key, panel position and shape.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class HelpBoxItemComponents
{
    public GameObject objectToParentTo;
    public string helpBoxTextKey;
    public HelpBoxTextBoxSimplePosition helpBoxTextPos;
    public HelpBoxTextBoxShape helpBoxTextShape;
}
