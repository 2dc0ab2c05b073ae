/*
 * Turns the object 90 degrees about its local z axis every 0.1 seconds, starting at once.
 */
using UnityEngine;

public class RotateRepeatedly : MonoBehaviour {

	void Start () {
        InvokeRepeating("Rotate", 0f, 0.1f);
	}

    void Rotate(){
        transform.Rotate(0, 0, 90);
    }
}
