/*
 * Spins a pickup around its vertical axis at 180 degrees per second and bobs its local Y between
 * -0.15 and 0.15 at 0.5 units per second; a random starting height and yaw keep copies out of
 * step.
 */
using UnityEngine;

public class PickupFloating : MonoBehaviour
{
	private Transform tr;
	private float currentFloatHeight; 
	private bool goinUp = true;

	void Awake()
	{
		tr = transform;
		currentFloatHeight = Random.Range (-0.15f, 0.15f);
		tr.eulerAngles=new Vector3(tr.eulerAngles.x, Random.Range (-90f, 90f), tr.eulerAngles.z);
	}
	
	void Update () 
	{
		tr.Rotate (new Vector3 (0, 180f * Time.deltaTime, 0));
		// float
		if (goinUp)
		{
			currentFloatHeight = Mathf.Min (0.15f,currentFloatHeight+0.5f*Time.deltaTime);
			if (currentFloatHeight>= 0.15f)
			{
				goinUp = false;
			}
		} else {
			currentFloatHeight = Mathf.Max (-0.15f,currentFloatHeight-0.5f*Time.deltaTime);
			if (currentFloatHeight<= -0.15f)
			{
				goinUp = true;
			}
		}
		
		tr.localPosition = new Vector3 (tr.localPosition.x, currentFloatHeight, tr.localPosition.z);
	}
}
