/*
 * A serializable dialogue line: its text, its speaker, a GameObject for the text and a
 * CutsceneAnimation.
 */
using System;
using UnityEngine;

[System.Serializable]
public struct DialogueData
{
	public string dialogue;
	public NPCCutsceneSpeaker speaker;
	public GameObject textDialogue;
	public CutsceneAnimation anim;
}
