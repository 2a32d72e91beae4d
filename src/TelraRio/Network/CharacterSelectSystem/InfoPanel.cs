/*
 * Shows a titled panel with a portrait and one InfoField per parameter set. Each update first
 * returns the previous fields to PoolManager and takes new ones from it.
 */
using TelraRio.GlobalComponent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TelraRio.Network.CharacterSelectSystem
{
	public class InfoPanel : MonoBehaviour
	{
		public Text PanelName;

		public Image PortraitImage;

		public InfoField InfoFieldPrefab;

		public RectTransform PanelContent;

		/// <summary>
		/// Tracks fields taken from the pool so ClearInfoPanel can return them.
		/// </summary>
		private readonly List<InfoField> currentFields = new List<InfoField>();

		public void UpdateInfoPanel(string infoName, Sprite portrait, InfoFieldParametrs[] newInfoFields)
		{
			ClearInfoPanel();
			// Unity's object test skips unassigned or destroyed references, making the name and
			// portrait optional.
			if (PanelName)
			{
				PanelName.text = infoName;
			}
			if (PortraitImage)
			{
				PortraitImage.sprite = portrait;
			}
			foreach (InfoFieldParametrs infoFieldParametrs in newInfoFields)
			{
				InfoField infoField = PoolManager.Instance.GetFromPool(InfoFieldPrefab);
				// Passing false keeps the prefab's local layout instead of its world position.
				infoField.transform.SetParent(PanelContent, false);
				infoField.UpdateFieldInfo(infoFieldParametrs);
				currentFields.Add(infoField);
			}
		}

		public void ClearInfoPanel()
		{
			if (PanelName)
			{
				PanelName.text = string.Empty;
			}
			if (PortraitImage)
			{
				PortraitImage.sprite = null;
			}
			foreach (InfoField currentField in currentFields)
			{
				PoolManager.Instance.ReturnToPool(currentField);
			}
			currentFields.Clear();
		}
	}
}
