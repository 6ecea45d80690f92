using UnityEngine;

public class CubeRotator : MonoBehaviour
{
	private Transform cube;

	public float speed = 15f;		// control cube rotation speed
	private bool shouldRotate = true;	// cube initially rotating

	void Start()
	{
		cube = GetComponent<Transform>();
	}

	void Update()
	{
		// rotate cube around the z-axis according to the speed
		if( shouldRotate )
		{
			cube.Rotate( Vector3.forward, Time.deltaTime * speed );
		}
	}

	public void togglePauseRotation()
	{
		Debug.Log ( "toggle pause" );
		shouldRotate = !shouldRotate;
	}
}
