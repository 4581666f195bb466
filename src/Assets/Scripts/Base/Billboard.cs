/*
 * Each frame keeps the object 0.1 units from its parent against its forward axis and aligns it
 * with the main camera's view direction.
 */
using UnityEngine;

namespace Assets.Puzzle.Scripts.Visual.Base
{
	public class Billboard : MonoBehaviour
	{
		private void Update()
		{
		    transform.position = transform.parent.transform.position - transform.forward * 0.1f;
			transform.rotation = Quaternion.LookRotation(Camera.main.transform.forward);
		}
	}
}
