/*
 * An item kind that carries a single CharacterType.
 */
using System;
using TelraRio.Character;

[Serializable]
public class CharacterStuffItem : StuffItemBase
{
    public CharacterType CharacterType;
}
