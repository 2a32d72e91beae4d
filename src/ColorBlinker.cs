/*
 * Cycles through colours by the time passed since construction, working out the index anew on each
 * call instead of keeping a counter.
 */
using UnityEngine;

/// <summary>
/// Steps through a list of colours, one every changeDelay seconds.
/// </summary>
public class ColorBlinker
{
    private readonly float changeDelay;
    private readonly Color[] colors;
    private readonly float startTime;

    public ColorBlinker(float changeDelay, Color[] colors)
    {
        this.changeDelay = changeDelay;
        this.colors = colors;
        startTime = Time.time;
    }

    public Color ProceedColor()
    {
        if (colors == null || colors.Length == 0)
            return new Color(0, 0, 0, 0);

        // Example: delay 0.5 with three colours after 1.6 s gives step 3, and 3 % 3 = 0 returns
        // the first colour; a delay of zero or less always gives the first colour.
        var step = changeDelay > 0 ? (int)((Time.time - startTime) / changeDelay) : 0;
        return colors[step % colors.Length];
    }
}
