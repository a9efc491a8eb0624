/*
 * Turns the camera each frame toward one of several focus transforms; SetFocus picks the target by
 * FocusTarget value and Update eases the rotation toward it.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{
    public Transform[] focusTransforms;
    public float rotationSpeed = 5f;
    public Transform currentTarget;

    void Start()
    {
        currentTarget = focusTransforms[0];
    }

    void Update()
    {
        transform.rotation = Quaternion.Slerp(
            transform.rotation,
            Quaternion.LookRotation(currentTarget.position - transform.position),
            rotationSpeed * Time.deltaTime
        );
    }

    public void SetFocus(FocusTarget target)
    {
        // The enum's integer value indexes focusTransforms, so the array order must match the
        // enum.
        currentTarget = focusTransforms[(int)target];
    }
}
