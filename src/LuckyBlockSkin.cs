/*
 * Covers a GameObject with a textured cube sized to its rendered bounds, added as a child named by
 * SKIN_NAME. Apply measures the object and then builds the child from a cube mesh, a Standard
 * material and a PNG texture. Each of these is created once and cached in static fields for all
 * later calls. Loading the texture needs LuckyBlockPlugin.Instance to be set, because the PNG is
 * read from the plugin's own folder.
 */
using System.IO;
using UnityEngine;

internal static class LuckyBlockSkin
{
    private const string SKIN_NAME = "LuckyBlockSkin";
    private static Texture2D _tex;
    private static Material _mat;
    private static Mesh _cubeMesh;

    // Shared by local and multiplayer — decoupled from any NetworkedEvent.
    internal static void Apply(GameObject valuable, float scale = 1f)
    {
        if (valuable == null) return;
        // A repeat call on the same object finds the existing child and returns, so the skin is
        // added at most once.
        if (valuable.transform.Find(SKIN_NAME) != null) return;
        Material mat = GetMaterial();
        Mesh mesh = GetCubeMesh();
        if (mat == null || mesh == null) return;

        Bounds b = ComputeBounds(valuable);
        // The largest axis plus 5% gives a cube that covers the object; bounds of 0.4×0.6×0.3 give
        // 0.63, which is clamped to 0.2–1 and then multiplied by scale.
        float worldSize = Mathf.Max(b.size.x, b.size.y, b.size.z) * 1.05f;
        if (worldSize <= 0.001f) worldSize = 0.5f;
        worldSize = Mathf.Clamp(worldSize, 0.2f, 1f) * scale;

        var skinGo = new GameObject(SKIN_NAME);
        skinGo.transform.SetParent(valuable.transform, false);
        skinGo.transform.localRotation = Quaternion.identity;
        // Position is set in world space after parenting, so the cube centres on the bounds rather
        // than on the object's pivot.
        skinGo.transform.position = b.center;
        Vector3 parentScale = valuable.transform.lossyScale;
        // Dividing by the parent's lossy scale cancels it out, so the cube's world size equals
        // worldSize; the 0.0001 floor avoids division by zero.
        skinGo.transform.localScale = new Vector3(
            worldSize / Mathf.Max(0.0001f, parentScale.x),
            worldSize / Mathf.Max(0.0001f, parentScale.y),
            worldSize / Mathf.Max(0.0001f, parentScale.z));

        skinGo.AddComponent<MeshFilter>().sharedMesh = mesh;
        var r = skinGo.AddComponent<MeshRenderer>();
        r.sharedMaterial = mat;
    }

    private static Bounds ComputeBounds(GameObject go)
    {
        Bounds b = new Bounds();
        bool first = false;
        var rends = go.GetComponentsInChildren<Renderer>();
        foreach (var r in rends)
        {
            if (r == null) continue;
            // An existing skin is skipped so it cannot enlarge the measured bounds.
            if (r.gameObject.name == SKIN_NAME) continue;
            if (!(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
            if (!first)
            {
                b = r.bounds;
                first = true;
            }
            else
            {
                b.Encapsulate(r.bounds);
            }
        }
        // With no mesh renderers, a 0.5 m box at the object's position is used.
        if (!first)
            b = new Bounds(go.transform.position, Vector3.one * 0.5f);
        return b;
    }

    private static Mesh GetCubeMesh()
    {
        if (_cubeMesh != null) return _cubeMesh;
        // The mesh is taken from a temporary primitive that is then destroyed; only its shared
        // mesh is kept.
        var src = GameObject.CreatePrimitive(PrimitiveType.Cube);
        _cubeMesh = src.GetComponent<MeshFilter>().sharedMesh;
        Object.Destroy(src);
        return _cubeMesh;
    }

    private static Material GetMaterial()
    {
        if (_mat != null) return _mat;
        var tex = GetTexture();
        var sh = Shader.Find("Standard");
        // Without the Standard shader no material is built and Apply adds nothing; _mat stays
        // null, so the next call tries again.
        if (sh == null) return null;
        _mat = new Material(sh)
        {
            name = "LuckyBlockMat",
            mainTexture = tex
        };
        _mat.SetFloat("_Glossiness", 0.1f);
        _mat.SetFloat("_Metallic", 0f);
        // Uniform emission + uniform light = no face reads as shadow-darkened.
        _mat.EnableKeyword("_EMISSION");
        _mat.SetColor("_EmissionColor", new Color(0.30f, 0.24f, 0f));
        if (tex != null) _mat.SetTexture("_EmissionMap", tex);
        return _mat;
    }

    private static Texture2D GetTexture()
    {
        if (_tex != null) return _tex;
        // The 2×2 texture is cached even when the file is missing, so the error logs once and
        // later blocks stay untextured.
        _tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
        string path = Path.Combine(
            Path.GetDirectoryName(LuckyBlockPlugin.Instance.Info.Location),
            "lucky_block.png");
        if (File.Exists(path))
        {
            _tex.LoadImage(File.ReadAllBytes(path));
            _tex.filterMode = FilterMode.Point;   // crisp pixel art
            _tex.wrapMode = TextureWrapMode.Clamp;
            _tex.Apply();
        }
        else
        {
            Debug.LogError($"[LuckyBlock] Skin texture not found at '{path}'. Block will be untextured.");
        }
        return _tex;
    }
}
