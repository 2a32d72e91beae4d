using UnityEngine;
using UnityEngine.UI;


/// <summary>
/// Empty component with no behaviour yet.
/// </summary>
public class UnboxItem : MonoBehaviour
{

	// Use this for initialization
	void Start () {
		
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
