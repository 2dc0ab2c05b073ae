using UnityEngine;

/// <summary>
/// Rolls a wheel about its local x axis with the arrow keys and feeds its spin to a dust trail
/// shader.
/// </summary>
public class ExampleWheelController : MonoBehaviour {

    public float acceleration;
    public Renderer motionVectorRenderer;

    Rigidbody m_Rigidbody;

    void Start () {
        m_Rigidbody = GetComponent<Rigidbody>();
        //The fastest my wheel can go
        m_Rigidbody.maxAngularVelocity = 100f;
    }

    void Update()
    {
        //Handling Input - adding torque in the direction we want to go or stop
        if (Input.GetKey(KeyCode.UpArrow))
        {
            // Negative x torque rolls forward; ForceMode.Acceleration ignores the wheel's mass.
            m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0, 0), ForceMode.Acceleration);
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0, 0), ForceMode.Acceleration);
        }

        //if we have a material with a dust trail shader we will update it base on the speed of the wheel
        var motionVector = -m_Rigidbody.angularVelocity.x / 100f;

        // Dividing by the 100 cap maps full spin to 1, so the clamp to plus or minus 0.25 is
        // reached at 25 rad/s.
        if (motionVectorRenderer)
            motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(motionVector, -.25f, .25f));
    }

    // Have to cache the ids for the renderer update to be fast (no lookups)
    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
}
