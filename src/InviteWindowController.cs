using UnityEngine;

/// <summary>
/// Holds no behaviour; the constructor and Unity callbacks are all empty.
/// </summary>
public class InviteWindowController : MonoBehaviour
{
    public InviteWindowController()
    {
    }

    void Start()
    {
    }

    void Update()
    {

    }
}
