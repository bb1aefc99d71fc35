/*
 * A serializable cutscene record that pairs a name and a Cutscene id with an ordered array of
 * DialogueData entries.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct CutsceneData
{
	public string cutsceneName;
	public Cutscene cutsceneId;
	public DialogueData[] dialogues;
}
