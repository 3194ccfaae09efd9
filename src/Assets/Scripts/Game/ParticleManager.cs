using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Game
{
    /// <summary>
    /// Holds the pool of clear particles of the Main scene. Other scripts reach it through inst.
    /// </summary>
    public class ParticleManager : MonoBehaviour
    {
        public static ParticleManager inst;

        public GameObject clearParticlePrefab;

        public GameObjectPool ClearParticlePool;

        void Awake()
        {
            inst = this;
            ClearParticlePool = new GameObjectPool(clearParticlePrefab, transform);
        }
    }

    /// <summary>
    /// Copies of a prefab: Obtain gives an active one, reusing those that were freed.
    /// </summary>
    public class GameObjectPool
    {
        private readonly GameObject _prefab;
        private readonly Transform _parent;
        private readonly Stack<GameObject> _freed = new Stack<GameObject>();

        public GameObjectPool(GameObject prefab, Transform parent)
        {
            _prefab = prefab;
            _parent = parent;
        }

        public GameObject Obtain()
        {
            if (_freed.Count == 0)
            {
                return GameObject.Instantiate(_prefab, _parent);
            }
            var go = _freed.Pop();
            go.SetActive(true);
            return go;
        }

        public void Free(GameObject go)
        {
            go.SetActive(false);
            _freed.Push(go);
        }
    }
}
