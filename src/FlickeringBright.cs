using UnityEngine;

/// <summary>
/// The tutorials' highlight: an object with a renderer laid just in front of the object it points
/// at, its tint's alpha pulsing until a call with no target clears it. Only one exists at a time.
/// </summary>
public class FlickeringBright : MonoBehaviour
{
    private static FlickeringBright s_flickeringBright = null;
    private float m_speed = 1f;

    /// <summary>
    /// zOffset moves the highlight towards the camera. With follow set it is parented to the
    /// target and moves with it; otherwise it stays where the target was.
    /// </summary>
    public static void SetFlickering(Transform target, float zOffset, float speed = 1f, bool follow = false)
    {
        if (s_flickeringBright != null)
        {
            Destroy(s_flickeringBright.gameObject);
            s_flickeringBright = null;
        }
        if (target == null)
        {
            return;
        }
        GameObject highlight = new GameObject("FlickeringBright");
        highlight.AddComponent<MeshFilter>();
        highlight.AddComponent<MeshRenderer>();
        highlight.layer = target.gameObject.layer;
        s_flickeringBright = highlight.AddComponent<FlickeringBright>();
        s_flickeringBright.m_speed = speed;
        if (follow)
        {
            highlight.transform.parent = target;
            highlight.transform.localPosition = new Vector3(0, 0, zOffset);
            highlight.transform.localRotation = Quaternion.identity;
            highlight.transform.localScale = Vector3.one;
        }
        else
        {
            highlight.transform.position = target.position + new Vector3(0, 0, zOffset);
            highlight.transform.rotation = target.rotation;
            highlight.transform.localScale = target.lossyScale;
        }
    }

    public static FlickeringBright GetFlickeringBright()
    {
        return s_flickeringBright;
    }

    void Update()
    {
        float bright = Mathf.Abs(Mathf.Sin(Time.time * m_speed * Mathf.PI));
        renderer.material.SetColor("_TintColor", new Color(1, 1, 1, bright * 0.5f));
    }
}
