/*
 * When clicked, shows the stats of a RangedWeapon under this object in the selector's
 * CharacterInfoPanel, or asks the selector to refresh its panel when none is found.
 */
using TelraRio.Weapon;
using UnityEngine;

namespace TelraRio.Network.CharacterSelectSystem
{
	public class InteractableInfoObject : MonoBehaviour
	{
		private RangedWeapon childWeapon;

		private void OnMouseDown()
		{
			// A cached weapon moved out from under this object is dropped, so the search below
			// finds the current child.
			if (childWeapon && !childWeapon.transform.IsChildOf(base.transform))
			{
				childWeapon = null;
			}
			if (!childWeapon)
			{
				childWeapon = GetComponentInChildren<RangedWeapon>();
			}
			if (childWeapon == null)
			{
				CharacterSelectorBase.Instance.UpdateInfoPanel();
			}
			else if (CharacterSelectorBase.Instance.CharacterInfoPanel)
			{
				CharacterSelectorBase.Instance.CharacterInfoPanel.UpdateInfoPanel(childWeapon.Name, childWeapon.image, InfoFieldParametrs.RangedWeaponToInfoFieldParametrs(childWeapon));
			}
		}
	}
}
