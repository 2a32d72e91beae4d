/*
 * An item kind for cases, adding a logo sprite and a name colour that defaults to white.
 */
using System;
using UnityEngine;

[Serializable]
public class CaseStuffItem : StuffItemBase
{
    public Sprite LogoImage;
    public Color NameColor = Color.white;
}
