/*
 * Spins the object about its local axes at Speed degrees per second, 20 around Y by default,
 * scaled by frame time.
 */
using UnityEngine;

public class RotateTransform : MonoBehaviour
{
    private Transform thisTransform;
    public Vector3 Speed = new Vector3(0, 20, 0);
    
    void Start()
    {
        thisTransform = transform;
    }

    // Update is called once per frame
    void Update()
    {
        var rot = Quaternion.Euler(Speed * Time.deltaTime);
        thisTransform.localRotation *= rot;
    }
}
