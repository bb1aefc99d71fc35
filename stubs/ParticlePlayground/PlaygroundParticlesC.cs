// Stand-in for Particle Playground's particle system (headless: nothing is drawn; the emission flag is kept, each call logged).
using UnityEngine;

namespace ParticlePlayground
{
    public class PlaygroundParticlesC : MonoBehaviour
    {
        public bool emit;

        // Adds a state whose particles take their positions and colours from the image.
        public static PlaygroundParticlesC Add(PlaygroundParticlesC playgroundParticles, Texture2D image, float scale, Vector3 offset, string stateName, Transform stateTransform)
        {
            Debug.Log("PlaygroundParticlesC.Add " + stateName);
            return playgroundParticles;
        }

        public void Emit(bool setEmission) { emit = setEmission; Debug.Log("PlaygroundParticlesC.Emit " + setEmission); }
    }
}
