/*
 * Empty PropertyAttribute with no data, usable as a marker on fields.
 */
using UnityEngine;

public class AudioEffectAttribute : PropertyAttribute { }
