/*
 * Scrolls two ground pieces left every frame at ColorManager.inst.speed, moving each piece ahead
 * of the other once it passes x = -29.
 */
using UnityEngine;

public class GroundMove : MonoBehaviour
{

    public Transform ground1Transform;

    public Transform ground2Transform;

    private float restX;

	// Use this for initialization
	void Start ()
    {
        // Vector3.Distance is a 3D distance, so the pieces should differ only in x. Example: 20
        // apart gives 40, and a piece at -29 jumps to 11.
        restX = Vector3.Distance(ground1Transform.position, ground2Transform.position)*2;
	}
	
	// Update is called once per frame
	void Update ()
    {
        Move(ground1Transform);
        Move(ground2Transform);
	}

    void Move(Transform trans)
    {
        // Needs ColorManager.inst, which its Awake sets.
        trans.Translate(-Assets.Scripts.Game.ColorManager.inst.speed * Time.deltaTime, 0, 0);
        
        if (trans.position.x <= -29.0f)
        {
            
            Vector3 pos = trans.position;
            pos.x += restX;
            trans.position = pos;
        }
    }

  

}
