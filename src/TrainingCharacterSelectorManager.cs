/*
 * Training-scene selector manager whose Start only takes CharacterSelectorBase.Instance, replacing
 * the base setup. A context-menu action copies CharactersInfos from a CharacterSelectorManager on
 * the same object.
 */
using TelraRio.GlobalComponent;
using TelraRio.Network.CharacterSelectSystem;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
public class TrainingCharacterSelectorManager : CharacterSelectorManager
{
    protected override void Start()
    {
        currentCharacterSelector = CharacterSelectorBase.Instance;
    }

    [ContextMenu("CopyLinks")]
    void CopyLinks()
    {
        CharacterSelectorManager characterSelectorManager = GetComponent<CharacterSelectorManager>();
        CharactersInfos = characterSelectorManager.CharactersInfos;
    }
}
