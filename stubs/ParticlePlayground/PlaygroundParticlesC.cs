// Stand-in for Particle Playground's particle system (headless: nothing is drawn; the states added and the emission flag are kept).
using System.Collections.Generic;
using UnityEngine;

namespace ParticlePlayground
{
    public class ParticleStateC
    {
        public string stateName;
        public Texture2D stateTexture;
        public float stateScale;
        public Vector3 stateOffset;
        public Transform stateTransform;
    }

    public class PlaygroundParticlesC : MonoBehaviour
    {
        public bool emit;
        public List<ParticleStateC> states = new List<ParticleStateC>();

        // Adds a state whose particles take their positions and colours from the image.
        public static PlaygroundParticlesC Add(PlaygroundParticlesC playgroundParticles, Texture2D image, float scale, Vector3 offset, string stateName, Transform stateTransform)
        {
            Debug.Log("PlaygroundParticlesC.Add " + stateName);
            playgroundParticles.states.Add(new ParticleStateC { stateName = stateName, stateTexture = image, stateScale = scale, stateOffset = offset, stateTransform = stateTransform });
            return playgroundParticles;
        }

        public void Emit(bool setEmission) { emit = setEmission; Debug.Log("PlaygroundParticlesC.Emit " + setEmission); }
    }
}
