using UnityEngine;

/// <summary>
/// Holds no behaviour; its Unity callbacks are empty.
/// </summary>
public class InviteWindowController : MonoBehaviour
{
    void Start()
    {
    }

    void Update()
    {

    }
}
