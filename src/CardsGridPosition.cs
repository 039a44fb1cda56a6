using UnityEngine;

/// <summary>
/// Where the cards go, position and scale, for one card count in one layout.
/// </summary>
public class CardsGridPosition : MonoBehaviour
{
    public Transform[] positions;
}
