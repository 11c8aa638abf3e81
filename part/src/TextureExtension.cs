using System.Collections.Generic;
using UnityEngine;

public static class TextureExtension
{
    /// <summary>
    /// Paints the 4-connected area of the start pixel's colour with color. Nothing happens when the
    /// start is outside the texture or already has that colour.
    /// </summary>
    public static void FloodFillArea(this Texture2D texture, int x, int y, Color color)
    {
        int w = texture.width, h = texture.height;
        if (x < 0 || y < 0 || x >= w || y >= h)
        {
            return;
        }
        Color32[] pixels = texture.GetPixels32();
        Color32 from = pixels[y * w + x], to = color;
        if (from.Equals(to))
        {
            return;
        }
        Stack<int> open = new Stack<int>();
        open.Push(y * w + x);
        while (open.Count > 0)
        {
            int i = open.Pop();
            if (!pixels[i].Equals(from))
            {
                continue;
            }
            pixels[i] = to;
            if (i % w > 0) open.Push(i - 1);
            if (i % w < w - 1) open.Push(i + 1);
            if (i >= w) open.Push(i - w);
            if (i < w * (h - 1)) open.Push(i + w);
        }
        texture.SetPixels32(pixels);
    }
}
