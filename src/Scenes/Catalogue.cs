using Assets.Network.DataServer;
using TelraRio.Character;

namespace Scenes
{
    /// <summary>
    /// The store catalogue as the inspector sets it on Stuff: the characters (ids 1..4) and four skins for each (ids
    /// 5..20, cheapest first); the data server's info replaces the names, prices and experience.
    /// </summary>
    public static class Catalogue
    {
        private static readonly int[] SkinExp = { 0, 50, 150, 300 };

        public static void AddCharactersAndSkins(Stuff stuff)
        {
            if (stuff.AllStuff.PersonageStuffItems.Length > 0)
            {
                return;
            }
            var types = (CharacterType[])System.Enum.GetValues(typeof(CharacterType));
            stuff.AllStuff.PersonageStuffItems = new CharacterStuffItem[types.Length];
            stuff.AllStuff.SkinStuffItems = new SkinStuffItem[types.Length * SkinExp.Length];
            for (int i = 0; i < types.Length; i++)
            {
                stuff.AllStuff.PersonageStuffItems[i] = new CharacterStuffItem
                {
                    CharacterType = types[i],
                    MainInfo = new StuffType { id = i + 1, name = types[i].ToString() }
                };
                for (int j = 0; j < SkinExp.Length; j++)
                {
                    stuff.AllStuff.SkinStuffItems[i * SkinExp.Length + j] = new SkinStuffItem
                    {
                        ForCharacter = types[i],
                        MainInfo = new StuffType { id = types.Length + 1 + i * SkinExp.Length + j, name = "Skin " + (i + 1) + "-" + (j + 1), exp = SkinExp[j] }
                    };
                }
            }
        }
    }
}
