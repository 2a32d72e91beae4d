/*
 * Fades an Image between a colour and its transparent copy as a transform's x scale shrinks. Init
 * must run before Blend does anything.
 */
using UnityEngine;
using UnityEngine.UI;


public class AlphaBlendFx
{
    private Color alpha;
    private Color normal;
    private float range;
    private Image blandImage;
    private Transform scaled;
    private bool isInit;

    public void Init(Image blend, Color normalColor, float scaleRange, Transform scaledElement)
    {
        alpha = new Color(normalColor.r, normalColor.g, normalColor.b, 0);
        normal = normalColor;
        range = scaleRange;
        this.blandImage = blend;
        this.scaled = scaledElement;
        this.isInit = true;
    } 

    public void Blend()
    {
        if (!isInit)
            return;
        if (null == blandImage)
            return;
        // The factor is 1-(1-scale)/range. With range 0.2, scale 1 gives 1 (transparent) and scale
        // 0.8 gives 0 (the normal colour). Lerp clamps anything beyond that.
        blandImage.color = Color.Lerp(normal, alpha, 1 - ((1 - scaled.localScale.x) / range));
    }
}
