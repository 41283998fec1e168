// Stand-in for UIParticle (Coffee.UIExtensions): a UI graphic that plays the particle systems under it; keeps what is set.
using UnityEngine;
using UnityEngine.UI;

namespace Coffee.UIExtensions
{
    public class UIParticle : MaskableGraphic
    {
        [SerializeField] Vector3 m_Scale3D = new Vector3(10f, 10f, 10f);
        public float scale { get => m_Scale3D.x; set => m_Scale3D = new Vector3(value, value, value); }
        /// <summary>Stand-in readout: Play was called since the last Stop.</summary>
        public bool isPlaying { get; private set; }

        public void Play() { isPlaying = true; foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.Play(false); }
        public void Stop() { isPlaying = false; foreach (var ps in GetComponentsInChildren<ParticleSystem>(true)) ps.Stop(false); }
    }
}
