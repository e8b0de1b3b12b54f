/*
 * Provides the base for HUD panels built from child meshes. Start runs SetUp, which caches the
 * player, collects child ButtonMesh and TextMesh components and calls the ControllerUpdate hook
 * that subclasses override. SetActive shows or hides a panel by fading the alpha of every vertex
 * colour and TextMesh material under it. Renderers are enabled before a fade in and disabled after
 * a fade out to zero. Static helpers read and write vertex colours, vertex positions and renderer
 * state on one transform or a whole subtree, and m_fading and m_moving report running fade and
 * move coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class HUDController : Photon.MonoBehaviour {
    public bool m_active = true;
    bool m_fading = false;
    bool m_moving = false;
    public Player m_player;
    static bool s_oldBMManagerState = false;
    public enum m_FadingType
    {
        IN,
        OUT,
        PINGPONG,
    }
    /// <summary>
    /// Holds the descendants found by FillListsRecursively; subclass SetButtonAction overrides
    /// match a pressed button against this list.
    /// </summary>
    internal List<ButtonMesh> m_buttonMeshList = new List<ButtonMesh>();
    internal List<TextMesh> m_textMeshList = new List<TextMesh>();
    public bool GetFading() { return m_fading; }
    public void SetFading() { m_fading = true; }
    public bool GetMoving() { return m_moving; }
    public virtual void Awake() { }
    public virtual void Start() {
        SetUp();
    }
    public virtual void SetUp()
    {
        m_player = Player.GetPlayer();
        FillListsRecursively(this.transform);
        StartCoroutine(SetTextures());
        ControllerUpdate();
    }
    public virtual IEnumerator SetTextures()
    {
        yield return 0;
    }
    public virtual void SetButtonAction(ButtonMesh button) { }
    public virtual void ControllerUpdate() { }
    public virtual void ControllerStart() { }
    public virtual void SetActive(bool _value, bool doTransition = true) {
        // Hiding clears m_active at once. Showing with a transition waits half of this time, 0.25
        // s, then calls the virtual SetActive(true, false), so overrides run again.
        float transitionTime = 0.5f;
        if (!_value) {
            m_active = false;
            // The int 0 binds to the loop overload: no loops, 0.5 s, speed 1 and LimitMin 0. The
            // fade therefore ends by disabling renderers, buttons and scroll lists.
            StartCoroutine(Fade(m_FadingType.OUT, 0, transitionTime, 1, 0));
        }
        else if (_value) {
            if(doTransition)
                {
                    StartCoroutine(WaitForFade(transitionTime / 2f));
                }else
                {
                    m_active = true;
                    StartCoroutine(Fade(m_FadingType.IN, 0, transitionTime, 1, 0));
                    // The lists are rebuilt before ControllerUpdate, so the override sees the
                    // current children.
                    UpdateLists(transform);
                     ControllerUpdate();
                }
        }
    }
    public virtual IEnumerator WaitForFade(float time = 0.5f)
    {
        yield return new WaitForSeconds(time);
        SetActive(true, false);
    }
    /// <summary>
    /// Eases toward the target by lerping from the current position each frame with t = elapsed
    /// time × speed, so the steps shrink near the end. Once elapsed time passes 0.7 s, it snaps
    /// position and scale and sets the counter to 1 to leave the loop. With speed 2, t reaches 1 at
    /// 0.5 s.
    /// </summary>
    public IEnumerator TransformToPosition(Transform transform, Vector3 position, Vector3 scale, float speed = 1)
    {
        float _time = 0;
        m_moving = true;
        while (_time < 0.9f)
        {
            if (scale != transform.localScale)
            {
                transform.localScale = Vector3.Lerp(transform.localScale, scale, _time * speed);
            }
            transform.position = Vector3.Lerp(transform.position, position, _time * speed);
            _time += Time.deltaTime;
            yield return 0;
            if (_time > 0.7f)
            {
                _time = 1;
                transform.position = Vector3.Lerp(transform.position, position, _time);
                transform.localScale = scale;
            }
        }
        m_moving = false;
    }
    /// <summary>
    /// Returns after one frame while the move keeps running in its own coroutine, so yielding on
    /// this does not wait for arrival; poll GetMoving instead.
    /// </summary>
    public IEnumerator TransformToPosition(Transform transform, Vector3 position, float speed = 1)
    {
        StartCoroutine(TransformToPosition(transform, position, transform.localScale, speed));
        yield return 0;
    }
    /// <summary>
    /// Uses the same easing in local space, but each step waits WaitForSeconds(Time.deltaTime).
    /// Only the position is snapped at 0.7 s; the scale stays where the last lerp left it.
    /// </summary>
    public IEnumerator TransformToLocalPosition(Transform transform, Vector3 localPosition, Vector3 scale, float speed = 1)
    {
        float _time = 0;
        m_moving = true;
        while (_time < 1)
        {
            if (scale != transform.localScale)
            {
                transform.localScale = Vector3.Lerp(transform.localScale, scale, _time * speed);
            }
            transform.localPosition = Vector3.Lerp(transform.localPosition, localPosition, _time * speed);
            _time += Time.deltaTime;
            yield return new WaitForSeconds(Time.deltaTime);
            if (_time > 0.7f)
            {
                _time = 1;
                transform.localPosition = Vector3.Lerp(transform.localPosition, localPosition, _time);
            }
        }
        m_moving = false;
    }
    public IEnumerator Fade(Transform root, m_FadingType ft, int loop = 0, float time = 1, float speed = 1, float LimitMin = 0, float LimitMax = 1, string property = "_TintColor")
    {
        StartCoroutine(Fade(root, ft, false, loop, time, speed,LimitMin,LimitMax, property));
        yield return 0;
    }
    /// <summary>
    /// Each frame adds the Time.time elapsed since the previous frame, scaled by speed, until the
    /// counter reaches time. It applies the subtree fade with the percent from
    /// HCOptions.getPercentCurrent. A speed at or below 0 becomes 1, and a time at or below 0
    /// becomes 0.01 s.
    /// </summary>
    public IEnumerator Fade(Transform root, m_FadingType ft, bool overrideAlpha,int loop = 0, float time = 1, float speed = 1, float LimitMin = 0, float LimitMax = 1, string property = "_TintColor")
    {
        m_fading = true;
        float timeCounter = 0;
        float baseTime = Time.time;
        float alpha = ft == m_FadingType.OUT ? LimitMin : LimitMax;
        float percent = 0;
        float baseAlpha = (int)ft == (int)m_FadingType.IN ? LimitMin : LimitMax;
        speed = speed > 0 ? speed : 1;
        time = time > 0 ? time : 0.01f;
        if ((int)ft == (int)m_FadingType.IN)
        {
            // Renderers are enabled first so a fade in is visible from its first frame.
            SetActiveRendererRecursively(root, true);
        }
        timeCounter = 0;
        while (timeCounter < time)
        {
            yield return 0;
            float timeDelta = Time.time - baseTime;
            baseTime = Time.time;
            timeCounter += timeDelta * speed;
            percent = HCOptions.getPercentCurrent(0, time, timeCounter);
            SetFadeChildRecursively(root, ft, overrideAlpha, percent, LimitMax,LimitMin, property);
        }
        if (loop == 0)
        {
            // Only the final leg is forced to percent 1, so it lands exactly on the end alpha.
            SetFadeChildRecursively(root, ft, overrideAlpha, 1f, LimitMax,LimitMin, property);
        }
        // alpha holds LimitMin for a fade out, so renderers are disabled only when the fade goes
        // down to 0.
        if (ft == m_FadingType.OUT && alpha == 0)
            SetActiveRendererRecursively(root, false);
        m_fading = false;
        if (loop != 0)
        {
            // Alternates the direction and restarts with one loop fewer, while -1 repeats forever;
            // loop 2 starting IN runs IN, OUT, IN. The restart goes through the overload without
            // overrideAlpha, so later legs use false.
            ft = (int)ft == (int)m_FadingType.IN ? m_FadingType.OUT : m_FadingType.IN;
            StartCoroutine(Fade(root, ft, loop == -1 ? -1 : loop - 1, time, speed,LimitMin,LimitMax, property));
        }
    }
    public IEnumerator Fade(m_FadingType ft, int loop = 0, float time = 1, float speed = 1, float LimitMin = 0, float LimitMax = 1, string property = "_TintColor")
    {
        StartCoroutine(Fade(transform, ft, loop, time, speed,LimitMin,LimitMax, property));
        yield return 0;
    }
    public IEnumerator Fade(m_FadingType ft,bool overrideAlpha = false ,int loop = 0, float time = 1, float speed = 1, float LimitMin = 0, float LimitMax = 1, string property = "_TintColor")
    {
        StartCoroutine(Fade(transform, ft,overrideAlpha ,loop, time, speed, LimitMin, LimitMax, property));
        yield return 0;
    }
    internal void UpdateLists(Transform root)
    {
        m_buttonMeshList.Clear();
        m_textMeshList.Clear();
        FillListsRecursively(root);
    }
    /// <summary>
    /// For each vertex, keeps the colour and sets alpha to percent for IN or 1 - percent for OUT,
    /// clamped. Unless overrideAlpha is set, the current alpha bounds the result, so a fade out
    /// never raises alpha and a fade in never lowers it. For example, fading OUT from 0.5 gives 0.5
    /// at percent 0.3 (0.7 clamped) and 0.4 at percent 0.6.
    /// </summary>
    public static Transform SetFadeChildRecursively(Transform root, m_FadingType ft, bool overrideAlpha= false, float percent = 1, float LimitMax = 1, float LimitMin = 0, string property = "_TintColor")
    {
        if (root.GetComponent<MeshFilter>() != null)
        {
            // MeshFilter.mesh gives this object its own mesh instance, so the shared mesh asset is
            // not edited.
            Mesh mesh = root.GetComponent<MeshFilter>().mesh;
            Color[] colors = new Color[mesh.vertexCount];
            for (int i = 0; i < colors.Length; i++)
            {
                Color previousColor = mesh.colors.GetLength(0) > i ? mesh.colors[i] : Color.white;
                float alphaMax = ft == m_FadingType.OUT && !overrideAlpha ? previousColor.a : LimitMax;
                float alphaMin = (int)ft == (int)m_FadingType.IN && !overrideAlpha ? previousColor.a : LimitMin;
                float alpha = Mathf.Clamp(ft == m_FadingType.OUT ? 1-percent : percent, alphaMin, alphaMax);
                    colors[i] = new Color(previousColor.r, previousColor.g, previousColor.b, alpha);
            }
            mesh.colors = colors;
        }

        if (root.GetComponent<TextMesh>() != null)
        {

            // The material's _Color is used when present, otherwise _TintColor. Its alpha is
            // clamped the same way as the vertex alpha above.
            Material _m = root.GetComponent<TextMesh>().renderer.material;
            bool hasColorProp = _m.HasProperty("_Color") ? true : false;
            Color previousColor = hasColorProp ? _m.color : _m.GetColor("_TintColor");
            float alphaMax = ft == m_FadingType.OUT && !overrideAlpha ? previousColor.a : LimitMax;
            float alphaMin = (int)ft == (int)m_FadingType.IN && !overrideAlpha ? previousColor.a : LimitMin;
            float alpha = Mathf.Clamp(ft == m_FadingType.OUT ? 1 - percent : percent, alphaMin, alphaMax);
            Color color = new Color(previousColor.r, previousColor.g, previousColor.b, alpha);
            if(hasColorProp) 
            _m.color = color;
            else
            _m.SetColor("_TintColor", color);
        }
        for (int i = 0; i < root.childCount; i++)
        {
            SetFadeChildRecursively(root.GetChild(i), ft, overrideAlpha, percent, LimitMax,LimitMin, property);
        }

        return root;
    }
    /// <summary>
    /// Multiplies local scales component by component up to the root, ignoring rotation. A child at
    /// (2, 1, 1) under a parent at (0.5, 0.5, 1) gives (1, 0.5, 1).
    /// </summary>
    public static Vector3 GetScaleForParents(Transform transform)
    {
        Vector3 scale = transform.localScale;
        if (transform.parent)
        {
            Vector3 baseScale = GetScaleForParents(transform.parent.transform);
            scale.x = scale.x * baseScale.x;
            scale.y = scale.y * baseScale.y;
            scale.z = scale.z * baseScale.z;
            return scale;
        }
        else
            return scale;
    }
    /// <summary>
    /// Changes vertex alpha only; TextMesh materials in the subtree keep their colour.
    /// </summary>
    public static Transform SetAlphaChildRecursively(Transform root, float alpha, string property = "_TintColor")
    {
        SetAlpha(root, alpha);
        for (int i = 0; i < root.childCount; i++)
        {
            SetAlphaChildRecursively(root.GetChild(i), alpha, property);
        }

        return root;
    }
    /// <summary>
    /// Acts on root only, not on its children.
    /// </summary>
    public static void SetColor(Transform root, Color color, bool keepAlpha= false)
    {
        if (root.GetComponent<MeshFilter>() != null)
        {
            Mesh mesh = root.GetComponent<MeshFilter>().mesh;
            Color[] colors = new Color[mesh.vertexCount];
            for (int i = 0; i < colors.Length; i++)
            {
                if(keepAlpha)
                {
                    // keepAlpha reads existing vertex colours; vertices without one are treated
                    // as white.
                    Color previousColor = mesh.colors.GetLength(0) > i ? mesh.colors[i] : Color.white;
                    colors[i] = new Color(color.r,color.g,color.b,previousColor.a);
                }else
                colors[i] = color;
            }
            
            mesh.colors = colors;
        }
    }
    public static Color GetColor(Transform root)
    {
        Color color = Color.white;
        if (root.GetComponent<MeshFilter>() != null)
        {
            Mesh mesh = root.GetComponent<MeshFilter>().mesh;
            // Returns the first vertex colour only, white when there is no MeshFilter or no
            // vertex colour.
            color =  mesh.colors.GetLength(0) > 0 ? mesh.colors[0] : color;
        }
        return color;
    }
    public static void SetAlpha(Transform root, float alpha)
    {
        if (root.GetComponent<MeshFilter>() != null)
        {
            Mesh mesh = root.GetComponent<MeshFilter>().mesh;
            Color[] colors = new Color[mesh.vertexCount];
            for (int i = 0; i < colors.Length; i++)
            {
                Color previousColor = mesh.colors.GetLength(0) > i ? mesh.colors[i] : Color.white;
                colors[i] = new Color(previousColor.r, previousColor.g, previousColor.b, alpha);
                
            }

            mesh.colors = colors;
        }
    }
    /// <summary>
    /// Expects a quad whose vertices 0 and 1 share an edge at y0, and moves vertices 2 and 3 to y0
    /// × (1 - 2 × percent). With y0 = 0.5, percent 0 gives 0.5 (no height), 0.5 gives 0 and 1 gives
    /// -0.5 (full height). Only the first four vertices are copied.
    /// </summary>
    public static void ProgressBar(Transform transform, float percent)
    {
        if (transform.GetComponent<MeshFilter>() != null)
        {
            Mesh mesh = transform.GetComponent<MeshFilter>().mesh;
            Vector3[] vertices = new Vector3[mesh.vertexCount];
            vertices[0] = mesh.vertices[0];
            vertices[1] = mesh.vertices[1];
            vertices[2] = new Vector3(mesh.vertices[2].x, -mesh.vertices[0].y, mesh.vertices[2].z);
            vertices[3] = new Vector3(mesh.vertices[3].x, -mesh.vertices[1].y, mesh.vertices[3].z);
            vertices[2] = new Vector3(mesh.vertices[2].x, mesh.vertices[0].y + mesh.vertices[0].y * -2 * percent, mesh.vertices[2].z);
            vertices[3] = new Vector3(mesh.vertices[3].x, mesh.vertices[1].y + mesh.vertices[1].y * -2 * percent, mesh.vertices[3].z);
            mesh.vertices = vertices;
        }
    }
    /// <summary>
    /// Walks the descendants depth first, not root itself. A child with both components is listed
    /// only as a button. It appends without clearing, so use UpdateLists to refresh.
    /// </summary>
    internal void FillListsRecursively(Transform root)
    {
        for (int i = 0; i < root.childCount; i++)
        {
            if (root.GetChild(i).GetComponent<ButtonMesh>())
            {
                m_buttonMeshList.Add(root.GetChild(i).GetComponent<ButtonMesh>());
            }else if (root.GetChild(i).GetComponent<TextMesh>())
            {
                m_textMeshList.Add(root.GetChild(i).GetComponent<TextMesh>());
            }
            FillListsRecursively(root.GetChild(i));
        }
    }
    /// <summary>
    /// Applies the same on or off state to the MeshRenderer, ButtonMesh and ScrollList of root and
    /// every descendant, and returns root.
    /// </summary>
    public static Transform SetActiveRendererRecursively(Transform root, bool _value)
    {
        if (root.GetComponent<MeshRenderer>())
        {
            root.GetComponent<MeshRenderer>().enabled =  _value;
        }
        if (root.GetComponent<ButtonMesh>())
        {
            root.GetComponent<ButtonMesh>().SetActive(_value);
        }
        if (root.GetComponent<ScrollList>())
        {
            root.GetComponent<ScrollList>().SetActive(_value);
        }
        for (int i = 0; i < root.childCount; i++)
        {
            SetActiveRendererRecursively(root.GetChild(i), _value);
        }
        return root;
    }
}
