/*
 * Holds store items in one array per kind. Each array starts empty, so Items and the lookups never
 * meet a null array. Id lookups scan the five arrays in order through Items and return the first
 * match. GetOwned turns a player's records into a collection of the same shape.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Network.DataServer;
using TelraRio.Character;

/// <summary>
/// Store items by kind: the whole catalogue, or what one player owns.
/// </summary>
[Serializable]
public class StuffCollection
{
    public CharacterStuffItem[] PersonageStuffItems = new CharacterStuffItem[0];
    public SkinStuffItem[] SkinStuffItems = new SkinStuffItem[0];
    public BoostStuffItem[] BoostStuffItems = new BoostStuffItem[0];
    public CaseStuffItem[] CaseStuffItems = new CaseStuffItem[0];
    public MoneyStuffItem[] MoneyStuffItems = new MoneyStuffItem[0];

    public IEnumerable<StuffItemBase> Items
    {
        get
        {
            return PersonageStuffItems.Concat<StuffItemBase>(SkinStuffItems).Concat(BoostStuffItems)
                .Concat(CaseStuffItems).Concat(MoneyStuffItems);
        }
    }

    public bool Exist(int id)
    {
        return GetItemById(id) != null;
    }

    public StuffItemBase GetItemById(int id)
    {
        return Items.FirstOrDefault(item => item.Id == id);
    }

    public T GetItemById<T>(int id) where T : StuffItemBase
    {
        // Returns null both when the id is missing and when the item is of another kind.
        return GetItemById(id) as T;
    }

    public bool PersonageExist(CharacterType characterType)
    {
        return GetPersonageByType(characterType) != null;
    }

    public CharacterStuffItem GetPersonageByType(CharacterType characterType)
    {
        return PersonageStuffItems.FirstOrDefault(item => item.CharacterType == characterType);
    }

    public BoostStuffItem[] GetActiveBoosts()
    {
        // A boost counts as active while its Remain is above zero.
        return BoostStuffItems.Where(item => item.Remain > 0).ToArray();
    }

    /// <summary>
    /// The items of this catalogue a player owns; unknown type ids are skipped.
    /// </summary>
    public StuffCollection GetOwned(PlayerStuff[] stuffs)
    {
        // A null array counts as no records. Each record whose typeId is in this catalogue becomes
        // an owned item through Own, and OfType sorts the results back by kind.
        var owned = (stuffs ?? new PlayerStuff[0])
            .Where(stuff => Exist(stuff.typeId))
            .Select(stuff => GetItemById(stuff.typeId).Own(stuff)).ToList();
        return new StuffCollection
        {
            PersonageStuffItems = owned.OfType<CharacterStuffItem>().ToArray(),
            SkinStuffItems = owned.OfType<SkinStuffItem>().ToArray(),
            BoostStuffItems = owned.OfType<BoostStuffItem>().ToArray(),
            CaseStuffItems = owned.OfType<CaseStuffItem>().ToArray(),
            MoneyStuffItems = owned.OfType<MoneyStuffItem>().ToArray()
        };
    }
}
