using FairyGUI;
using UnityEngine;

namespace Assets.Scripts.Game
{
    /// <summary>
    /// A clear particle that frees itself back to ParticleManager's pool once it has played.
    /// </summary>
    public class ParticleAutoFreePools : MonoBehaviour
    {
        private ParticleSystem _particle;

        void Awake()
        {
            _particle = GetComponent<ParticleSystem>();
        }

        public void SetColorPlay(Color color)
        {
            _particle.startColor = color;
            _particle.Play();
            Timers.inst.Add(_particle.duration, 1, (param) => ParticleManager.inst.ClearParticlePool.Free(gameObject));
        }
    }
}
