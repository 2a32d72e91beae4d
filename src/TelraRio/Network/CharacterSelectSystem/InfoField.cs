/*
 * Shows one named stat as a label and slider and keeps the parameters it was last given; the
 * maximum is set first so the new value is not clamped to the old one.
 */
using UnityEngine;
using UnityEngine.UI;

namespace TelraRio.Network.CharacterSelectSystem
{
	public class InfoField : MonoBehaviour
	{
		public Text NameText;

		public Slider FieldSlider;

		public InfoFieldParametrs FieldParametrs;

		public void UpdateFieldInfo(InfoFieldParametrs newParametrs)
		{
			FieldParametrs = newParametrs;
			NameText.text = newParametrs.FieldName;
			FieldSlider.maxValue = newParametrs.MaxValue;
			FieldSlider.value = newParametrs.CurrentValue;
		}
	}
}
