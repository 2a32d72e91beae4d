using System.Collections.Generic;
using System.Linq;
using Assets.Network.DataServer;
using TelraRio.Character;
using UnityEngine;

/// <summary>
/// The store catalogue (AllStuff, set in the inspector, info from the data server), what the
/// local player owns, and on a game server what each connected player owns.
/// </summary>
public class Stuff : MonoBehaviour
{
    public static Stuff Singletone { get; private set; }

    public StuffCollection AllStuff = new StuffCollection();

    public StuffCollection LockalStuffOnClient = new StuffCollection();

    public Dictionary<ClientId, StuffCollection> StuffForPlayerOnServer = new Dictionary<ClientId, StuffCollection>();

    private void Awake()
    {
        Singletone = this;
    }

    /// <summary>
    /// Catalogue items that are on sale.
    /// </summary>
    public T[] GetItemsForStoreView<T>() where T : StuffItemBase
    {
        return AllStuff.Items.OfType<T>().Where(item => item.MainInfo.available).ToArray();
    }

    public bool PersonageExistForClient(CharacterType characterType)
    {
        return LockalStuffOnClient.PersonageExist(characterType);
    }

    public void SetPlayerItemsByClientIdOnServer(ClientId client, PlayerStuff[] stuffs)
    {
        StuffForPlayerOnServer[client] = AllStuff.GetOwned(stuffs);
    }

    public void SetLocalPlayerItems(PlayerStuff[] stuffs)
    {
        LockalStuffOnClient = AllStuff.GetOwned(stuffs);
    }

    /// <summary>
    /// The data server's info replaces the inspector's for the items it knows.
    /// </summary>
    public void SetCatalogue(StuffType[] stuffTypes)
    {
        foreach (var item in AllStuff.Items)
        {
            var info = stuffTypes.FirstOrDefault(type => type.id == item.Id);
            if (info != null)
                item.MainInfo = info;
        }
    }
}
