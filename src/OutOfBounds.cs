/*
 * Sets the end position of a Player-tagged object entering this trigger to a fixed point.
 */
using UnityEngine;

public class OutOfBounds : MonoBehaviour {

    Vector3 originPoint = new Vector3(18f, -11f, 0);

    void OnTriggerEnter(Collider other){
        if(other.tag == "Player"){
            other.GetComponent<Sokoban.PlayerController>().endPosition = originPoint;
        }
    }
}
