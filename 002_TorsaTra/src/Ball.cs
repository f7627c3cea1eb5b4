using UnityEngine;

/// <summary>
/// Handles physics based on <see cref="Rigidbody"/> component.
/// </summary>
[RequireComponent(typeof(Rigidbody))]
[RequireComponent(typeof(SphereCollider))]
public class Ball : MonoBehaviour {
    [Tooltip("The gravity acting on the ball")]
    public float gravity = 9;
    public Rigidbody Rigidbody { get; set; }
    public SphereCollider SphereCollider { get; set; }

    private void Awake() {
        Rigidbody = GetComponent<Rigidbody>();
        SphereCollider = GetComponent<SphereCollider>();

        // Force the use of a specific gravity.
        Physics.gravity = new Vector3 (0, -gravity, 0);
    }

    /// <summary>
    /// Stop the ball from moving.
    /// </summary>
    public void Stop() {
        Rigidbody.angularVelocity = Vector3.zero;
        Rigidbody.linearVelocity = Vector3.zero;
    }
    
    /// <summary>
    /// Launches the ball under control of a <see cref="Rigidbody"/>
    /// component.
    /// </summary>
    /// <param name="power">Power of the kick.</param>
    /// <param name="final">Final position of the ball.</param>
    public void Launch (float power, Vector3 final) {
        Vector3 begin = Position;
        Vector3 toGo = final - begin;
        Vector3 l = toGo;
        l.y = 0;
        // We compute the final velocity (of the ball) depending on the 
        // desired power.
        float planTime = l.magnitude / power;
        l = l.normalized * l.magnitude / planTime;

        Vector3 vx = l;
        // Vertical speed that covers the height difference in planTime under this gravity: y =
        // vy*t - g*t^2/2.
        vx.y = toGo.y / planTime + 0.5f * gravity * planTime;

        Rigidbody.linearVelocity = vx;
    }

    public void Instance_OnBallLaunch(float power, Vector3 target)
    {
        Launch(power, target);
    }

    public Quaternion Rotation {
        get { return this.transform.rotation; }
        set { this.transform.rotation = value; }
    }

    public Vector3 Position {
        get { return this.transform.position; }
        set { this.transform.position = value; }
    }
}
