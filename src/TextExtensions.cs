using UnityEngine;
using UnityEngine.UI;

public static class TextExtensions {

    public static void SetAlpha(this Text text, float alpha)
    {
        // Color is a struct, so it is copied, changed and assigned back.
        Color color = text.color;
        color.a = alpha;
        text.color = color;
    }

    public static float GetAlpha(this Text text)
    {
        return text.color.a;
    }
}
