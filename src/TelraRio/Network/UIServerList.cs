using System.Collections;
using System.Collections.Generic;
using Assets.Code.Common.Firebase;
using UnityEngine;
using UnityEngine.UI;

namespace TelraRio.Network
{
    /// <summary>
    /// The select-server screen's list: each time it is shown it asks for the known game servers and shows one
    /// button per server (title, players/max); pressing one picks that server for the direct connect.
    /// </summary>
    public class UIServerList : MonoBehaviour
    {
        public Transform Content;
        public Button ServerButton;

        private readonly List<GameObject> items = new List<GameObject>();

        private void OnEnable()
        {
            StartCoroutine(ShowServers());
        }

        private IEnumerator ShowServers()
        {
            foreach (var item in items)
            {
                Destroy(item);
            }
            items.Clear();

            var request = FirebaseManager.Instance.UpdateKnownServers();
            yield return request;

            if (request.Result.resultInfo != FirebaseManager.RequestResult.Ok)
            {
                UIMenu.Instance.ShowNoInternetPanel();
                yield break;
            }

            foreach (var server in request.Result.result)
            {
                var selected = server;
                var button = Instantiate(ServerButton, Content);
                button.name = "Server" + items.Count;
                button.gameObject.SetActive(true);
                button.GetComponentInChildren<Text>().text = string.Format("{0} {1}/{2}", server.title, server.clients, server.maxClients);
                button.onClick.AddListener(() => ConnectManager.Instance.SetDirectServer(selected));
                items.Add(button.gameObject);
            }
        }
    }
}
