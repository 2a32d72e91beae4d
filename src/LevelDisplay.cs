/*
 * Writes the level, the XP bar and the XP text to whichever of the three UI fields are assigned;
 * unassigned ones are skipped.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelDisplay : MonoBehaviour
{
    public Text LevelText;
    public Slider XpSlider;
    public Text XpText;

    public void UpdateDisplay(int level, float normalizedXp, string xpText)
    {
        if (LevelText)
            LevelText.text = level.ToString();
        if (XpSlider)
            XpSlider.value = normalizedXp;
        if (XpText)
            XpText.text = xpText;
    }
}
