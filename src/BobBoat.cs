/*
 * Bobs a boat while its mesh is visible, driving its z position and all three rotation angles from
 * Perlin noise sampled along Time.time.
 */
using UnityEngine;

public class BobBoat : MonoBehaviour
{
    public MeshRenderer boatMesh;
    float heightScale = .5f;

    void Update()
    {
        if(boatMesh.isVisible)
        {
            float heightY = heightScale * Mathf.PerlinNoise(Time.time, 0);
            Vector3 newPosi = transform.position;
            newPosi.z = heightY;
            transform.position = newPosi;
            Vector3 newRot = transform.eulerAngles; 
            // Angles are five times the z offset, so a .4 offset tilts each axis by 2 degrees.
            heightY *= 5;
            newRot.x = heightY; 
            newRot.y = heightY; 
            newRot.z = heightY;
            transform.eulerAngles = newRot;
        }
    }
}
