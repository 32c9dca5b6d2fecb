// Stand-in for the iTween plug-in: MoveTo and Stop only.
using UnityEngine;

public class iTween : MonoBehaviour
{
    Vector3 from, to;
    float duration, elapsed;
    bool moving = true;

    /// <summary>Moves the object to the position over that many seconds.</summary>
    public static void MoveTo(GameObject target, Vector3 position, float time)
    {
        Stop(target);
        iTween tween = target.AddComponent<iTween>();
        tween.from = target.transform.position;
        tween.to = position;
        tween.duration = time;
    }

    public static void Stop(GameObject target)
    {
        foreach (Component c in target.components.ToArray())
            if (c is iTween tween && tween.moving) { tween.moving = false; Destroy(tween); }
    }

    void Update()
    {
        if (!moving) return;
        elapsed += Time.deltaTime;
        transform.position = Vector3.Lerp(from, to, duration <= 0 ? 1 : elapsed / duration);
        if (elapsed >= duration) { moving = false; Destroy(this); }
    }
}
