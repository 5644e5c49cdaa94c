using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Renders the coloured world through the transparent cockpit aperture only.
/// The original solid dash and faceplate remain untouched above/around it.
/// </summary>
public sealed class RashCockpitUnderlay : MonoBehaviour
{
    Camera source;
    Camera extension;
    RenderTexture texture;
    RawImage image;
    bool visible;

    public void Initialize(Camera camera, RawImage roadView)
    {
        source = camera;
        GameObject imageObject = new GameObject("World behind cockpit",
            typeof(RectTransform), typeof(RawImage));
        imageObject.transform.SetParent(roadView.transform.parent, false);
        // Set as first sibling so it draws beneath the dash and faceplate images.
        imageObject.transform.SetAsFirstSibling();
        image = imageObject.GetComponent<RawImage>();
        image.raycastTarget = false;
        image.rectTransform.anchorMin = Vector2.zero;
        // Covers the bottom 360/1120 of the parent's height, the band behind the aperture.
        image.rectTransform.anchorMax = new Vector2(1f, 360f / 1120f);
        image.rectTransform.offsetMin = image.rectTransform.offsetMax = Vector2.zero;
        // Native resolution of the cockpit aperture, in the exact 796:144 shape,
        // so every camera pixel is carried to the screen without resampling blur.
        texture = new RenderTexture(796, 144, 16, RenderTextureFormat.ARGB32)
        {
            filterMode = FilterMode.Point,
            antiAliasing = 1
        };
        texture.Create();
        image.texture = texture;

        GameObject extensionObject = new GameObject("Cockpit cutout camera");
        extension = extensionObject.AddComponent<Camera>();
        Refresh();
    }

    public void SetVisible(bool value)
    {
        visible = value;
        if (image) image.enabled = value;
        if (extension) extension.enabled = value;
    }

    public void Refresh()
    {
        if (!source || !extension) return;
        // CopyFrom also copies the source target texture and enabled state, so both are set again
        // on the following lines.
        extension.CopyFrom(source);
        extension.targetTexture = texture;
        // Just below the source depth, so this camera renders before the source camera every
        // frame.
        extension.depth = source.depth - 0.1f;
        extension.transform.SetPositionAndRotation(
            source.transform.position, source.transform.rotation);
        Matrix4x4 cutout = Matrix4x4.identity;
        // Scales clip-space y by 28/9 and shifts it by 19/9 of w, so only the bottom 360/1120 band of
        // the source view fills the texture.
        cutout.m11 = 28f / 9f;
        cutout.m13 = 19f / 9f;
        // The cutout multiplies on the left so it acts on clip coordinates after the source
        // projection.
        extension.projectionMatrix = cutout * source.projectionMatrix;
        extension.enabled = visible;
    }

    /// <summary>
    /// Called each frame so the copy follows the source camera's moves and projection changes.
    /// </summary>
    void LateUpdate() { Refresh(); }

    void OnDestroy()
    {
        if (extension) Destroy(extension.gameObject);
        if (image) Destroy(image.gameObject);
        if (texture)
        {
            texture.Release();
            Destroy(texture);
        }
    }
}
