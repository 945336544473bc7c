// Stands in for the TextureScale script (a community texture resizer): resizes a texture in place, each new pixel
// blended from the four source pixels around it.
using UnityEngine;

public static class TextureScale
{
    public static void Bilinear(Texture2D tex, int newWidth, int newHeight)
    {
        Color[] source = tex.GetPixels();
        int width = tex.width, height = tex.height;
        float ratioX = newWidth > 1 ? (width - 1f) / (newWidth - 1) : 0f;
        float ratioY = newHeight > 1 ? (height - 1f) / (newHeight - 1) : 0f;
        Color[] result = new Color[newWidth * newHeight];
        for (int y = 0; y < newHeight; y++)
        {
            float sy = y * ratioY;
            int y0 = (int)sy, y1 = Mathf.Min(y0 + 1, height - 1);
            for (int x = 0; x < newWidth; x++)
            {
                float sx = x * ratioX;
                int x0 = (int)sx, x1 = Mathf.Min(x0 + 1, width - 1);
                Color bottom = Color.Lerp(source[y0 * width + x0], source[y0 * width + x1], sx - x0);
                Color top = Color.Lerp(source[y1 * width + x0], source[y1 * width + x1], sx - x0);
                result[y * newWidth + x] = Color.Lerp(bottom, top, sy - y0);
            }
        }
        tex.Resize(newWidth, newHeight);
        tex.SetPixels(result);
        tex.Apply();
    }
}
