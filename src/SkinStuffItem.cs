/*
 * A store skin tied to one character type, and named after it.
 */
using System;
using TelraRio.Character;

[Serializable]
public class SkinStuffItem : StuffItemBase
{
    public CharacterType ForCharacter;

    public string GetPreNameStrig()
    {
        return "Skin for " + ForCharacter;
    }
}
