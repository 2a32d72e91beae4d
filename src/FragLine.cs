using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One scoreboard row.
/// </summary>
public class FragLine : MonoBehaviour
{
    public Text Index;
    public Text NameText;
    public Text FragText;
    public Text DeathText;
    public Image BackImage;
}
