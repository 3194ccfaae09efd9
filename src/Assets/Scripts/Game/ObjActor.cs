/*
 * Slides an object left at ColorManager's shared speed and can re-enable it along with its sprite
 * children. Active and FixedUpdate rely on the references Awake caches.
 */
using UnityEngine;

namespace Assets.Scripts.Game
{
    public class ObjActor : MonoBehaviour
    {
        [HideInInspector] public Transform _transform;
        [HideInInspector] public GameObject _gameObject;
        public SpriteRenderer[] childSpriteRenderer;
        public PolygonCollider2D[] collids;


        void Awake()
        {
            _transform = transform;
            _gameObject = gameObject;
            // Without the includeInactive flag, only children active at Awake are found, so Active
            // re-enables only those.
            childSpriteRenderer = GetComponentsInChildren<SpriteRenderer>();
            collids = GetComponentsInChildren<PolygonCollider2D>();
        }

        public void Active()
        {
            _gameObject.SetActive(true);
            for (int i = 0; i < childSpriteRenderer.Length; i++)
            {
                childSpriteRenderer[i].gameObject.SetActive(true);
            }
        }

        public void FixedUpdate()
        {
            // Inside FixedUpdate, Time.deltaTime is the fixed step: with speed 5 and a 0.02 second
            // step the object moves 0.1 units per step.
            _transform.Translate(-ColorManager.inst.speed * Time.deltaTime, 0, 0);
        }
    }
}
