using UnityEngine;

public class BellaVanGameController : MonoBehaviour {
	// Use this for initialization
	public void Start () {
		
	}
	
	// Update is called once per frame
	public void Update () {
		
	}
}
