using UnityEngine;

/// <summary>
/// Texture helpers used by sharing.
/// </summary>
public static class TextureExtensions
{
    /// <summary>
    /// A new texture of the given size, sampled bilinearly from the source (e.g. a share thumbnail).
    /// </summary>
    public static Texture2D SizeTextureBilinear(this Texture2D source, Vector2 size)
    {
        int width = Mathf.Max(1, (int)size.x);
        int height = Mathf.Max(1, (int)size.y);
        var pixels = new Color[width * height];
        for (int y = 0; y < height; y++)
        {
            for (int x = 0; x < width; x++)
            {
                pixels[y * width + x] = source.GetPixelBilinear((x + 0.5f) / width, (y + 0.5f) / height);
            }
        }
        var result = new Texture2D(width, height);
        result.SetPixels(pixels);
        result.Apply();
        return result;
    }
}
