/*
 * Sets mipMapBias on textures gathered from the scene's renderers (optional), the listed materials
 * and the listed textures. ApplyBias clears the processed set and walks those sources in that
 * order, and BiasTexture skips nulls and already-seen textures, so a texture shared by several
 * materials is written once per call. Start runs it once; later calls re-apply the current
 * mipBias.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Applies a mip bias to textures, either on the listed materials and textures or
/// on every renderer in the scene. Each texture is biased once per call.
/// Negative values select sharper, higher-resolution mips.
/// </summary>
public class MipBiasApplier : MonoBehaviour
{
    [Header("What to affect")]
    [Tooltip("Bias every texture on every renderer in the scene at startup. Handy for a quick test; for shipping, prefer the explicit lists below.")]
    public bool applyToAllRenderers = false;

    [Tooltip("Negative sharpens. Try -0.5 to -1.0. Too negative reintroduces shimmer.")]
    [Range(-3f, 0f)]
    public float mipBias = -0.75f;

    [Tooltip("Materials whose textures should be biased (e.g. your triplanar cave material).")]
    public List<Material> materials = new List<Material>();

    [Tooltip("Individual textures to bias directly.")]
    public List<Texture> textures = new List<Texture>();

    /// <summary>
    /// Cleared at the start of each ApplyBias, so a repeat call writes every texture again.
    /// </summary>
    readonly HashSet<Texture> _processed = new HashSet<Texture>();

    void Start() => ApplyBias();

    public void ApplyBias()
    {
        _processed.Clear();

        if (applyToAllRenderers)
        {
            var renderers = FindObjectsByType<Renderer>(FindObjectsSortMode.None);
            foreach (var r in renderers)
                foreach (var m in r.sharedMaterials)
                    BiasMaterialTextures(m);
        }

        foreach (var m in materials)
            BiasMaterialTextures(m);

        foreach (var t in textures)
            BiasTexture(t);
    }

    private void BiasMaterialTextures(Material m)
    {
        if (m == null) return;
        // Covers every texture property the shader declares; empty slots yield null and are
        // skipped.
        var ids = m.GetTexturePropertyNameIDs();
        foreach (var id in ids)
            BiasTexture(m.GetTexture(id));
    }

    private void BiasTexture(Texture tex)
    {
        if (tex == null || _processed.Contains(tex)) return;
        tex.mipMapBias = mipBias;
        _processed.Add(tex);
    }
}
