/*
 * Shows per-object network send statistics as on-screen labels, one label per followed object.
 * Outside calls record sends: ServerUpdate(GameObject) and ClientUpdate count per-object sends,
 * and CountUpdate counts the overall total. Update keeps each label over its object every frame.
 * About once a second it turns each object's count into a share of the total, colours the label
 * from red to green, and resets the counters. The single instance is reached through the static
 * Instance and clears its table when a scene loads.
 */
using System.Linq;
using TelraRio.Character.CharacterController;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TelraRio.Network;

namespace Assets.Network
{
    public class DebugManager : MonoBehaviour
    {
        /// <summary>
        /// Keeps a rolling set of up to maxCount debug cubes. After the limit is reached, each call
        /// moves the oldest cube to the new pose instead of creating another.
        /// </summary>
        public class DebugObjectsInstantiate
        {
            private System.Collections.Generic.Queue<GameObject> DebugObjects = new System.Collections.Generic.Queue<GameObject>();

            public void DebugInstantiateCube(Vector3 pos, Quaternion rot, int maxCount = 10)
            {
                GameObject newobj;
                // New cubes have their collider turned off so that they do not affect physics.
                if (DebugObjects.Count < maxCount)
                {
                    newobj = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    newobj.GetComponent<Collider>().enabled = false;
                    DebugObjects.Enqueue(newobj);
                }
                else
                {
                    // The oldest cube is moved to the back of the queue, so the next reuse picks
                    // the one after it.
                    newobj = DebugObjects.Dequeue();
                    DebugObjects.Enqueue(newobj);
                }
                newobj.transform.position = pos;
                newobj.transform.rotation = rot;

                // This applies when maxCount is smaller than on an earlier call. For example, 12
                // queued cubes with maxCount 10 lose the two oldest.
                if (DebugObjects.Count > maxCount)
                {
                    while (DebugObjects.Count > maxCount)
                    {
                        Destroy(DebugObjects.Dequeue());
                    }
                }
            }
        }

        public GameObject DebugInfoPrefab;
        public Camera Camera;
        /// <summary>
        /// Set in Awake; the last object to wake replaces any earlier one.
        /// </summary>
        public static DebugManager Instance;

        public Player player;
        /// <summary>
        /// Total send count for the current one-second window; UpdateInfo divides each object's
        /// count by it and then resets it.
        /// </summary>
        private int sendCount;

        /// <summary>
        /// Links one followed object to its spawned label and holds that object's send counters for
        /// the current window.
        /// </summary>
        class DebugBox
        {
            internal GameObject followObject;
            internal GameObject gameObject;
            internal Text text;
            internal Renderer renderer;
            internal int sendCount;
            internal float sendRate;
            internal float lastRate;

            internal DebugBox(GameObject target, Object prefab)
            {
                followObject = target;
                gameObject = (GameObject)Instantiate(prefab, Vector3.zero, Quaternion.identity);
                text = gameObject.GetComponentInChildren<Text>();
                gameObject.name = string.Format("Debug object for [{0}]", target.name);
                renderer = gameObject.gameObject.GetComponentInChildren<Renderer>();
                sendCount = 0;
                sendRate = 0.5f;
            }
        }

        /// <summary>
        /// Maps each followed object to its label data. Entries are created on the first send and
        /// removed when the object is destroyed.
        /// </summary>
        private System.Collections.Generic.Dictionary<GameObject, DebugBox> debugObjects;

        private float updateTime = 0f;

        private void Awake()
        {
            Instance = this;
            debugObjects = new System.Collections.Generic.Dictionary<GameObject, DebugBox>();
        }

        void Start()
        {
            // Each scene load empties the table, so labels are created again on the first send
            // after that.
            SceneManager.sceneLoaded += ClearDebugObjects;
        }

        private void ClearDebugObjects(Scene scene, LoadSceneMode mode)
        {
            debugObjects.Clear();
        }

        /// <summary>
        /// A client counts every call. The server counts only calls for the client whose avatar
        /// belongs to the watched player.
        /// </summary>
        public void CountUpdate(ClientId client = null)
        {
            if (!ClientManager.IsServer ||
                (ClientManager.IsServer && null != player && player == AvatarManager.Instance.ServerOnlyAvatarList[client].Player))
            {
                sendCount++;
            }
        }

        public void ClientUpdate(ClientId client, NSendableObject sendableObject)
        {
            // Only sends to the watched player's client are counted; nothing happens if no player
            // is set.
            if (null == player || player != AvatarManager.Instance.ServerOnlyAvatarList[client].Player)
            {
                return;
            }

            GameObject target = sendableObject.Controller.gameObject;

            BindDebugInfo(target);

            debugObjects[target].sendCount++;
            // Stores the object's most recent priority, which the server-side label shows in
            // brackets.
            debugObjects[target].lastRate = sendableObject.LastPriority;
        }

        private void BindDebugInfo(GameObject target)
        {
            DebugBox value;
            if (!debugObjects.TryGetValue(target, out value))
            {
                value = new DebugBox(target, DebugInfoPrefab);
                debugObjects.Add(target, value);
            }
        }

        /// <summary>
        /// Counts a send of the target in debug builds only, creating its label the first time the
        /// target is seen.
        /// </summary>
        public void ServerUpdate(GameObject target)
        {
            if (!Debug.isDebugBuild)
            {
                return;
            }

            BindDebugInfo(target);
            debugObjects[target].sendCount++;
        }

        void Update()
        {
            UpdatePosition();

            if (ClientManager.IsServer)
            {
                ServerUpdate();
            }
            else
            {
                ClientUpdate();
            }
        }

        private void ServerUpdate()
        {
            updateTime += Time.deltaTime;
            // Subtracting 1 instead of setting the timer to zero keeps the leftover time. A frame
            // longer than two seconds still triggers only one refresh.
            if (updateTime > 1)
            {
                UpdateInfo(true);
                updateTime -= 1;
            }
        }

        private void ClientUpdate()
        {
            updateTime += Time.deltaTime;
            if (updateTime > 1)
            {
                UpdateInfo(false);
                updateTime -= 1;
            }
        }

        private void UpdatePosition()
        {
            // Iterates over a copy so that entries can be removed during the loop.
            foreach (var value in debugObjects.ToList())
            {
                // A destroyed object's entry and label are dropped.
                if (value.Key == null)
                {
                    Destroy(value.Value.gameObject);
                    debugObjects.Remove(value.Key);
                    continue;
                }

                // Objects behind the camera or level with it have their label moved off screen.
                // Without this check, WorldToScreenPoint would place it at a mirrored point.
                if (Vector3.Dot(Camera.transform.forward, value.Key.transform.position - Camera.transform.position) <= 0)
                {
                    value.Value.text.transform.position = new Vector3(-1000, -1000, 0);
                }
                else
                {
                    // The label sits 2 world units above the object and is then shifted 65 pixels
                    // to the right on screen.
                    value.Value.text.transform.position = Camera.WorldToScreenPoint(value.Key.transform.position + new Vector3(0, 2, 0)) + new Vector3(65, 0, 0);
                }
            }
        }

        private void UpdateInfo(bool isServer)
        {
            foreach (var item in debugObjects)
            {
                if (item.Value.sendCount > sendCount)
                {
                    Debug.LogFormat("Sended {0} > send count {1}", item.Value.sendCount, sendCount);
                }
                // For example, 30 sends out of a total of 60 gives 0.5. A total of zero gives 0,
                // which avoids dividing by zero.
                float percent = sendCount == 0 ? 0 : (float)item.Value.sendCount / sendCount;

                item.Value.sendCount = 0;

                // The label goes from red at 0 to green at 1; 0.5 gives an olive colour.
                item.Value.text.color = new Color(1 - percent, percent, 0);

                if (isServer)
                {
                    item.Value.sendCount = 0;
                    // Server labels show the share followed by the last priority, such as
                    // 0.5[0.123].
                    item.Value.text.text = string.Format("{0}[{1}]", percent, item.Value.lastRate.ToString("0.000"));
                }
                else
                {
                    item.Value.sendRate = percent;
                    item.Value.text.text = percent.ToString(".00");
                }
            }
            // The shared total resets only after every object has been compared against it.
            sendCount = 0;
        }
    }
}
