/*
 * An item kind for money; it adds nothing to StuffItemBase.
 */
using System;

[Serializable]
public class MoneyStuffItem : StuffItemBase
{
}
