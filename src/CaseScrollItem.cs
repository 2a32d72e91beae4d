/*
 * UI references for one case entry in a scroll list, with an Id that other code sets.
 */
using UnityEngine;
using UnityEngine.UI;

public class CaseScrollItem : MonoBehaviour
{
    public int Id { get; set; }

    public Text Lable;
    public Text Description;
    public Text Price;
    public Image MainImage;
    public Image FxImage;
}
