using UnityEngine;

/// <summary>
/// Shorthands for the yield instructions the coroutines wait on.
/// </summary>
public static class WaitFor {

    public static readonly WaitForEndOfFrame EndOfFrame = new WaitForEndOfFrame();

    public static WaitForSeconds Seconds(float seconds){
        return new WaitForSeconds(seconds);
    }
}
