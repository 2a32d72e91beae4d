/*
 * Holds the UI references for one case entry: logo, title and description.
 */
using UnityEngine;
using UnityEngine.UI;

public class CaseItem : MonoBehaviour {

	public Image Logo;
	public Text TitleLable;
	public Text Description;
}
