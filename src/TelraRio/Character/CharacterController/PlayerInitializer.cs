using System.Linq;
using UnityEngine;

namespace TelraRio.Character.CharacterController
{
    /// <summary>
    /// Sets up an avatar with the chosen character and skin items: it wears that character's model with that skin.
    /// </summary>
    public class PlayerInitializer : MonoBehaviour
    {
        public int CharacterItemId;
        public int SkinItemId;

        public virtual void Init(int characterItemId, int skinItemId)
        {
            CharacterItemId = characterItemId;
            SkinItemId = skinItemId;

            // No art: the model is a blank named after the catalogue's character and skin, in place of the last one.
            var human = GetComponent<Human>();
            if (human.rootModel)
                Destroy(human.rootModel);
            human.rootModel = new GameObject(ModelName());
            human.rootModel.transform.SetParent(transform, false);
        }

        /// <summary>
        /// An unknown character is the catalogue's first and a skin not made for it is its first, as the selector shows them.
        /// </summary>
        private string ModelName()
        {
            var stuff = Stuff.Singletone.AllStuff;
            var character = stuff.GetItemById<CharacterStuffItem>(CharacterItemId) ?? stuff.PersonageStuffItems[0];
            var skin = stuff.GetItemById<SkinStuffItem>(SkinItemId);
            if (skin == null || skin.ForCharacter != character.CharacterType)
                skin = stuff.SkinStuffItems.Where(item => item.ForCharacter == character.CharacterType).OrderBy(item => item.MainInfo.exp).FirstOrDefault();
            return skin != null ? character.MainInfo.name + " (" + skin.MainInfo.name + ")" : character.MainInfo.name;
        }
    }
}
