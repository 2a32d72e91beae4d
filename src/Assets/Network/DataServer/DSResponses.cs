/*
 * Holds the data classes for data server replies, which the request classes fill by deserializing
 * JSON. Every response type derives from DSResponseBase; the requests set its HTTP status and
 * headers after parsing, while the server code and message come from the JSON. The payload classes
 * describe players, stuff types, case drops, in-app items, messages and timed rewards. Clone
 * methods copy the catalog data, and explicit operators turn timed reward items into case-opening
 * results. GetForSerialize builds a copy of a timed reward in the wire form that uses a type
 * string and a data dictionary.
 */
using Network;
using System;
using System.Collections.Generic;
using System.Net;
using UnityEngine;
using static Assets.Network.DataServer.TimedRewardData;

namespace Assets.Network.DataServer
{
    /// <summary>
    /// Base class for all responses. The headers and httpCode fields come from the HTTP layer,
    /// while code and message come from the server's JSON body.
    /// </summary>
    public abstract class DSResponseBase
    {
        public WebHeaderCollection headers;
        public HttpStatusCode httpCode;
        public DSResponseCode code;
        public string message;

        protected DSResponseBase()
        {
        }

        /// <summary>
        /// Both checks must pass. A local validation failure leaves httpCode at its default of 0,
        /// and an HTTP 200 reply with a non-Ok server code still counts as failed.
        /// </summary>
        public bool IsOk => httpCode == HttpStatusCode.OK && code == DSResponseCode.Ok;

        /// <summary>
        /// For example, a missing token produces "HTTP code: 0, DataServer code: NoDataServerError,
        /// DataServer message: ..." with the local text.
        /// </summary>
        public string GetErrorMessage()
        {
            return $"HTTP code: {httpCode}, DataServer code: {code}, DataServer message: {message}";
        }
    }

    public class LoginResponse : DSResponseBase
    {
        public LoginData data;

        public LoginResponse() : base()
        {
        }
    }

    public class PlayerInfoResponse : DSResponseBase
    {
        public PlayerData data;

        public PlayerInfoResponse() : base()
        {
        }
    }

    public class PlayerRegisterResponse : DSResponseBase
    {
        public PlayerData data;

        public PlayerRegisterResponse() : base()
        {
        }
    }

    public class GetStuffInfoResponse : DSResponseBase
    {
        public StuffType[] data;

        public GetStuffInfoResponse() : base()
        {
        }
    }

    public class OpenCaseResponse : DSResponseBase
    {
        public OpenCaseData data;

        public OpenCaseResponse() : base()
        {
        }
    }

    public class StuffBuyResponse : DSResponseBase
    {
        public StuffBuyResponse() : base()
        {
        }
    }

    public class InAppRegisterResponse : DSResponseBase
    {
        public InAppRegisterResponse() : base()
        {
        }
    }

    public class UpdateAllPlayersResponse : DSResponseBase
    {
        public UpdateAllPlayersResponse() : base()
        {
        }
    }

    public class AddAllMessagesResponse : DSResponseBase
    {
        public AddAllMessagesResponse() : base()
        {
        }
    }

    public class DeleteAllMessagesResponse : DSResponseBase
    {
        public DeleteAllMessagesResponse() : base()
        {
        }
    }

    public class GetMessagesResponse : DSResponseBase
    {
        public MessageData[] data;

        /// <summary>
        /// Starts as an empty list so that GetAllMessagesRequest can append the decoded reward
        /// messages from each entry without a null check.
        /// </summary>
        public List<RewardMessage> rewardMessages = new List<RewardMessage>();
        public GetMessagesResponse() : base()
        {
        }
    }

    public class InAppGetAllResponse : DSResponseBase
    {
        public InAppData[] data;

        public InAppGetAllResponse() : base()
        {
        }
    }

    public class InAppGetSingleResponse : DSResponseBase
    {
        public InAppData data;

        public InAppGetSingleResponse() : base()
        {
        }
    }

    public class TimedRewardResponse : DSResponseBase
    {
        public TimedRewardData data;

        public TimedRewardResponse() : base()
        {
        }
    }

    /// <summary>
    /// Describes a timed reward. The server stores its kind as the type string and its parameters
    /// in the data dictionary, while InfoForSerialize holds the same details in typed form when a
    /// reward is being built for sending.
    /// </summary>
    [Serializable]
    public class TimedRewardData
    {
        [Serializable]
        public class RewardInfoForSerialize
        {
            /// <summary>
            /// The member names are kept in lower case because GetForSerialize writes them into the
            /// type string via ToString.
            /// </summary>
            public enum RewardType
            {
                time = 0,
                count = 1
            }

            public long Period;
            public int Count;
            public RewardType Type;

            public RewardInfoForSerialize Clone()
            {
                return new RewardInfoForSerialize()
                {
                    Period = Period,
                    Count = Count,
                    Type = Type
                };
            }
        }

        public bool available = true;

        public string name;

        public string type;

        public string Type
        {
            get
            {
                return type;
            }
            set
            {
                type = value;
            }
        }

        /// <summary>
        /// Maps parameter names to values, such as "getPeriod" for time rewards and "count" for
        /// count rewards. It may be null.
        /// </summary>
        public Dictionary<string, long> data;

        /// <summary>
        /// Gives 0 when data is null or has no "getPeriod" key. For example, data {"getPeriod":
        /// 3600} gives 3600.
        /// </summary>
        public long Period => data != null && data.ContainsKey("getPeriod") ? data["getPeriod"] : 0;

        public int money;

        public int exp;

        public TimedRewardStuff[] stuffs;

        public int id;

        /// <summary>
        /// Typed reward settings. They are turned into type and data only by GetForSerialize.
        /// </summary>
        public RewardInfoForSerialize InfoForSerialize;
        /// <summary>
        /// Builds a new reward from the typed settings: type becomes the enum name, and data gets a
        /// single entry chosen by that type. Calling it on a reward without InfoForSerialize also
        /// assigns a fresh default to this instance. That default has Type time and Period 0, so
        /// the copy gets type "time" and data {"getPeriod": 0}.
        /// </summary>
        public TimedRewardData GetForSerialize()
        {
            if (InfoForSerialize == null)
            {
                InfoForSerialize = new RewardInfoForSerialize();
            }

            TimedRewardData itemForSerialize = new TimedRewardData();
            itemForSerialize.available = available;
            itemForSerialize.exp = exp;
            itemForSerialize.id = id;
            itemForSerialize.money = money;
            // The copy and this reward share the same stuffs array, so changing its elements
            // affects both.
            itemForSerialize.stuffs = stuffs;
            itemForSerialize.type = InfoForSerialize.Type.ToString();
            itemForSerialize.data = new Dictionary<string, long>();
            // The copy carries the settings only through type and data, not in typed form.
            itemForSerialize.InfoForSerialize = null;
            switch (InfoForSerialize.Type)
            {
                case RewardInfoForSerialize.RewardType.time:
                    // The dictionary was just created, so the key is added here, and the next line
                    // writes the same value again.
                    if (!itemForSerialize.data.ContainsKey("getPeriod"))
                    {
                        itemForSerialize.data.Add("getPeriod", InfoForSerialize.Period);
                    }
                    itemForSerialize.data["getPeriod"] = InfoForSerialize.Period;
                    break;
                case RewardInfoForSerialize.RewardType.count:
                    if (!itemForSerialize.data.ContainsKey("count"))
                    {
                        itemForSerialize.data.Add("count", InfoForSerialize.Count);
                    }
                    itemForSerialize.data["count"] = InfoForSerialize.Count;
                    break;
            }

            return itemForSerialize;
        }

        /// <summary>
        /// Turns a reward into a case-opening result by copying money and experience and converting
        /// each stuff item with the TimedRewardStuff cast. Null stuffs gives an empty array, not
        /// null. For example, two reward items give a stuff array of length 2.
        /// </summary>
        public static explicit operator OpenCaseData(TimedRewardData reward)
        {
            OpenCaseData openCaseData = new OpenCaseData();
            openCaseData.exp = reward.exp;
            openCaseData.money = reward.money;
            List<CaseStuff> stuff = new List<CaseStuff>();
            if (reward.stuffs != null)
            {
                foreach (var item in reward.stuffs)
                {
                    stuff.Add((CaseStuff)item);
                }
            }
            openCaseData.stuff = stuff.ToArray();
            return openCaseData;
        }
    }

    [Serializable]
    public class TimedRewardStuff
    {
        public int count;
        public int typeId;

        /// <summary>
        /// Copies typeId and count field by field into a new CaseStuff.
        /// </summary>
        public static explicit operator CaseStuff(TimedRewardStuff rewardItem)
        {
            return new CaseStuff()
            {
                typeId = rewardItem.typeId,
                count = rewardItem.count
            };
        }
    }

    public class MessageDataInPlayerInfo
    {
        public long created;
        public string content;
    }

    public class MessageData
    {
        public string message;
        public string userId;
    }

    [Serializable]
    public class RewardMessage
    {
        public int money;
        public int exp;
        public global::Network.RoundReward.RewardType rewardType;
        public RewardMessageStuff[] stuffs;
        public string description;
    }

    [Serializable]
    public class RewardMessageStuff
    {
        public int typeId;
        public int count;
    }

    public class LoginData
    {
        public string authToken;
    }

    /// <summary>
    /// Player profile as returned by the server. The id field is a dictionary, while GetId returns
    /// stringId.
    /// </summary>
    public class PlayerData
    {
        public Dictionary<string, object> attributes;
        public bool emailVerified;
        public PlayerStuff[] stuffs;
        public int exp;
        public int money;
        public string token;
        public string email;
        public string name;
        public long created;
        public long updated;
        public string[] transactions;
        public Dictionary<string, string> id;
        public string stringId;
        public string staticToken;
        public Dictionary<string, object> rewardHistory;
        public List<RewardMessage> deserializeMessages;
        public MessageDataInPlayerInfo[] messages;

        public string GetId()
        {
            return stringId;
        }
    }

    [Serializable]
    public class InAppData
    {
        public string title;
        public string description;
        public int price;
        public InAppStuff[] stuffs;
        public int money;
        public int exp;
        public string id;

        public IAPController.Item IAPItem;
    }

    [Serializable]
    public class DefaultStuff
    {
        public int count;
        public int typeId;
    }

    public class InAppStuff
    {
        public int count;
        public int typeId;
    }

    public class PlayerStuff
    {
        public int count;
        public int typeId;
        public long endTime;
        public long remain;
    }

    [Serializable]
    public class StuffType
    {
        /// <summary>
        /// A new StuffType starts with available set to true and id set to -1 until these fields
        /// are assigned.
        /// </summary>
        public StuffType()
        {
            available = true;
            id = -1;
        }

        public string name;
        public int cost;
        public int exp;
        public bool stackable;
        public bool available;
        public int id;
        public CaseDropVariant[] open;
        public long duration;

        /// <summary>
        /// Copies the scalar fields and builds a new open array of cloned drop variants, so the
        /// clone's drop list can be edited without touching the original. A null open stays null.
        /// </summary>
        public StuffType Clone()
        {
            StuffType cloneStuff = new StuffType
            {
                name = name,
                available = available,
                cost = cost,
                exp = exp,
                stackable = stackable,
                id = id,
                duration = duration
            };

            if (open != null)
            {
                CaseDropVariant[] newOpen = new CaseDropVariant[open.Length];
                for (int i = 0; i < open.Length; i++) { newOpen[i] = open[i].Clone(); }
                cloneStuff.open = newOpen;
            }

            return cloneStuff;
        }
    }

    [Serializable]
    public class Chance
    {
        public float from;
        public float to;
    }

    [Serializable]
    public class CaseDropVariant
    {
        public Chance chance;
        public int money;
        public int exp;
        public CaseStuff[] stuffs;

        public CaseDropVariant Clone()
        {
            // Null stuffs stays null; otherwise each CaseStuff is cloned. The chance object is not
            // cloned, so the original and the copy share the same Chance instance.
            CaseStuff[] newStuffs = stuffs == null ? null : new CaseStuff[stuffs.Length];
            if (newStuffs != null)
            {
                for (int i = 0; i < stuffs.Length; i++)
                {
                    newStuffs[i] = stuffs[i].Clone();
                }
            }

            return new CaseDropVariant
            {
                chance = chance,
                money = money,
                exp = exp,
                stuffs = newStuffs
            };
        }
    }

    [Serializable]
    public class CaseStuff
    {
        public int count;
        public int typeId;

        public CaseStuff Clone()
        {
            return new CaseStuff
            {
                count = count,
                typeId = typeId
            };
        }
    }

    /// <summary>
    /// Result of opening a case, built from a timed reward by the explicit operator on
    /// TimedRewardData.
    /// </summary>
    public class OpenCaseData
    {
        public CaseStuff[] stuff;
        public int money;
        public int exp;
    }
}
