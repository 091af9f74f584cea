using UnityEngine;

public class Rotate : MonoBehaviour 
{
	private Vector3 angle;
	
	void Start()
	{
		angle = this.transform.eulerAngles;
	}
	// Update is called once per frame
	void Update () 
	{
		// Spins 100 degrees per second about Y, so about 1.67 degrees a frame at 60 fps.
		angle.y += Time.deltaTime * 100;
		this.transform.eulerAngles = angle;
	}
}
