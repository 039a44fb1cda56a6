/*
 * Marks the object's position with a wire sphere of radius in the Scene view.
 */
using UnityEngine;
public class WireGizmo : MonoBehaviour
{
    public float radius = .1f;
    
    void OnDrawGizmos()
    {
        Gizmos.DrawWireSphere(transform.position, radius);        
    }
}
