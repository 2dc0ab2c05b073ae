using UnityEngine;

/// <summary>
/// Runs the time of day: percentageOfDay goes from 0 to 1 over dayLength seconds, then round again.
/// </summary>
public class DayNight : MonoBehaviour {

    public float dayLength = 240f;
    [HideInInspector]
    public float percentageOfDay;

    void Update(){
        percentageOfDay += Time.deltaTime / dayLength;
        if(percentageOfDay >= 1f){
            percentageOfDay -= 1f;
        }
    }
}
