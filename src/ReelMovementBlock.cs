using UnityEngine;

/// <summary>
/// Holds no state or behaviour; it only exists as a component that can be attached.
/// </summary>
public class ReelMovementBlock : MonoBehaviour
{
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {

    }
}
