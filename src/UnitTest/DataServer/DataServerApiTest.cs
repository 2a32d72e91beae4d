/*
 * Sends requests to a data server whose host and port come from BACKEND_HOST and BACKEND_PORT,
 * then asserts on each response. Start registers the server and marks the manager connected. It
 * then queues a login and eight further requests on ExternalThreadExecuter in the order written.
 * Every response callback passes its assert method to MainThreadExecuter. Each assert method fails
 * on a null response, otherwise checks IsOk and compares contents with fixed values the server's
 * data must match. Only GetTimedRewardAssert calls Pass.
 */
using Assets.Network.DataServer;
using TelraRio.GlobalComponent;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnitTest.DataServer
{
    /// <summary>
    /// Example of setup for TestSuite usage
    /// </summary>
    [IntegrationTest.DynamicTest("Menu")] // Tag into which scene Test should be loaded
    [IntegrationTest.Timeout(30)]
    public class DataServerApiTest : MonoBehaviour
    {
        const string testReceipt = "{\"Store\":\"GooglePlay\",\"TransactionID\":\"GPA.3332-9716-0144-81767\",\"Payload\":\"{\\\"json\\\":\\\"{\\\\\\\"orderId\\\\\\\":\\\\\\\"GPA.3332-9716-0144-81767\\\\\\\",\\\\\\\"packageName\\\\\\\":\\\\\\\"com.brarorix.TestPurchasing\\\\\\\",\\\\\\\"productId\\\\\\\":\\\\\\\"com.brarorix.test_consumed_1\\\\\\\",\\\\\\\"purchaseTime\\\\\\\":1504155437603,\\\\\\\"purchaseState\\\\\\\":0,\\\\\\\"purchaseToken\\\\\\\":\\\\\\\"PURCHASE_TOKEN_PLACEHOLDER\\\\\\\"}\\\",\\\"signature\\\":\\\"SIGNATURE_PLACEHOLDER\\\"}\"}";
        /// <summary>
        /// The product id sent by InAppGetSingle, which is expected back unchanged in
        /// InAppGetSingleAssert.
        /// </summary>
        const string testInAppId = "com.iap.casebig";

        public DataServerApiTest()
        {
        }

        public void Start()
        {
            //Setting server info
            var testDataServerInfo = new List<Assets.Code.Common.Firebase.FirebaseManager.DataServerInfo>();
            // Points the data-server client at a single host before any request is queued.
            testDataServerInfo.Add(new Assets.Code.Common.Firebase.FirebaseManager.DataServerInfo() { ip = Environment.GetEnvironmentVariable("BACKEND_HOST") ?? "127.0.0.1", port = int.Parse(Environment.GetEnvironmentVariable("BACKEND_PORT") ?? "8080"), version = "1-0" });

            // The server list and connected flag are set before any request is queued.
            // BACKEND_PORT must parse as an integer, because a non-numeric value makes int.Parse
            // throw before this line runs.
            DataServerManager.SetDSList(testDataServerInfo);
            DataServerManager.DataSereverConnected = true;

            //Do api tests
            ExternalThreadExecuter.Instance.Run(() =>
            {
                // Each response is reposted to MainThreadExecuter, so IntegrationTest calls and
                // gameObject are only touched from Unity's main thread.
                Action<LoginResponse> loginRequestHandler = (loginResponse) => { MainThreadExecuter.Instance.Run(() => LoginAssert(loginResponse)); };
                // Login is queued first, but Start does not wait for the login response before
                // queuing the other requests.
                DataServerManager.LogInDataServer("qwerty", DataServerLoginType.Tester, "Tester-1", 10000, null, loginRequestHandler);
            });

            ExternalThreadExecuter.Instance.Run(() =>
            {
                DataServerManager.GetPlayerInfo((playerResponse) => { MainThreadExecuter.Instance.Run(() => GetPlayerAssert(playerResponse)); });
            });


            ExternalThreadExecuter.Instance.Run(() =>
            {
                DataServerManager.GetAllStuffs((stuffsResponse) => { MainThreadExecuter.Instance.Run(() => GetAllStuffsAssert(stuffsResponse)); });
            });



            ExternalThreadExecuter.Instance.Run(() =>
            {
                DataServerManager.StuffBuy(37, 5, (buyResponse) => { MainThreadExecuter.Instance.Run(() => StuffBuyAssert(buyResponse)); });
            });

            ExternalThreadExecuter.Instance.Run(() =>
            {
                DataServerManager.OpenCase(37, (openResponse) => { MainThreadExecuter.Instance.Run(() => OpenCaseAssert(openResponse)); });
            });



            ExternalThreadExecuter.Instance.Run(() =>
            {
                DataServerManager.InAppGetAll((getAllResponse) => { MainThreadExecuter.Instance.Run(() => InAppGetAllAssert(getAllResponse)); });
            });

            ExternalThreadExecuter.Instance.Run(() =>
            {
                DataServerManager.InAppGetSingle(testInAppId, (getSingleResponse) => { MainThreadExecuter.Instance.Run(() => InAppGetSingleAssert(getSingleResponse)); });
            });

            ExternalThreadExecuter.Instance.Run(() =>
            {
                DataServerManager.GetAllMessages((getMessagesResponse) => { MainThreadExecuter.Instance.Run(() => GetMessagesAssert(getMessagesResponse)); });
            });
            ExternalThreadExecuter.Instance.Run(() =>
            {
                // GetTimedRewardAssert is the only callback that calls Pass, so this response
                // decides when the test completes. Without it, the run ends at the 30-second
                // timeout.
                DataServerManager.GetTimedReward(0, (getTimedRewardResponse) => { MainThreadExecuter.Instance.Run(() => GetTimedRewardAssert(getTimedRewardResponse)); });
            });
        }

        /// <summary>
        /// Each assert method starts by failing and returning on a null response, so the checks
        /// after it never read from a null object.
        /// </summary>
        public void LoginAssert(LoginResponse res)
        {
            if (res == null)
            {
                IntegrationTest.Fail(gameObject, "LoginResponse: Good request, response should not be null");
                return;
            }
            // This is one combined condition: success flag set, data present, message empty and a
            // non-empty authToken. If any part is false, the same message is reported.
            IntegrationTest.Assert(res.IsOk == true && res.data != null && string.IsNullOrEmpty(res.message) == true && string.IsNullOrEmpty(res.data.authToken) == false, "LoginResponse: Good request, response should be good");
        }

        public void GetPlayerAssert(PlayerInfoResponse res)
        {
            if (res == null)
            {
                IntegrationTest.Fail(gameObject, "PlayerInfoResponse: Good request, response should not be null");
                return;
            }
            IntegrationTest.Assert(res.IsOk == true, "PlayerInfoResponse: Good request, response should be ok");
            // Expects the logged-in account's name to be exactly "tester", with the case included.
            IntegrationTest.Assert(res.data.name == "tester", "PlayerInfoResponse: Good request, player name should be \"tester\"");
        }

        public void GetAllStuffsAssert(GetStuffInfoResponse res)
        {
            if (res == null)
            {
                IntegrationTest.Fail(gameObject, "GetStuffInfoResponse: Good request, response should not be null");
                return;
            }
            IntegrationTest.Assert(res.IsOk == true, "GetStuffInfoResponse: Good request, response should be ok");
            // The count is exact, so adding or removing stuff types on the server changes the
            // outcome of this check.
            IntegrationTest.Assert(res.data.Length == 40, "GetStuffInfoResponse: Good request, there should be 10 stuff types");
        }

        public void StuffBuyAssert(StuffBuyResponse res)
        {
            if (res == null)
            {
                IntegrationTest.Fail(gameObject, "StuffBuyResponse: Good request, response should not be null");
                return;
            }
            IntegrationTest.Assert(res.IsOk == true, "StuffBuyResponse: Good request, response should be ok");
        }

        public void OpenCaseAssert(OpenCaseResponse res)
        {
            if (res == null)
            {
                IntegrationTest.Fail(gameObject, "OpenCaseResponse: Good request, response should not be null");
                return;
            }
            IntegrationTest.Assert(res.IsOk == true, "OpenCaseResponse: Good request, response should be ok");
        }

        public void InAppRegisterAssert(InAppRegisterResponse res)
        {
            if (res == null)
            {
                IntegrationTest.Fail(gameObject, "InAppRegisterResponse: Good request, response should not be null");
                return;
            }
            IntegrationTest.Assert(res.IsOk == true, "InAppRegisterResponse: Good request, response should be ok");
        }

        public void InAppGetAllAssert(InAppGetAllResponse res)
        {
            if (res == null)
            {
                IntegrationTest.Fail(gameObject, "InAppGetAllResponse: Good request, response should not be null");
                return;
            }
            IntegrationTest.Assert(res.IsOk == true, "InAppGetAllResponse: Good request, response should be ok");
            // The check requires exactly 7 in-app entries, so it follows the server's current
            // in-app list.
            IntegrationTest.Assert(res.data.Length == 7, "InAppGetAllResponse: Should be 2 InApps");
        }

        public void InAppGetSingleAssert(InAppGetSingleResponse res)
        {
            if (res == null)
            {
                IntegrationTest.Fail(gameObject, "InAppGetSingleResponse: Good request, response should not be null");
                return;
            }
            IntegrationTest.Assert(res.IsOk == true, "InAppGetSingleResponse: Good request, response should be ok");
            // Compares against testInAppId, the same id that was sent in the request.
            IntegrationTest.Assert(res.data.id == testInAppId, "InAppGetSingleResponse: id should be 'com.iap.casebig'");
        }

        public void GetMessagesAssert(GetMessagesResponse res)
        {
            if (res == null)
            {
                IntegrationTest.Fail(gameObject, "GetMessagesResponse: Good request, response should not be null");
                return;
            }
            IntegrationTest.Assert(res.IsOk == true, "GetMessagesResponse: Good request, response should be ok");
            // Passes only while the account has no reward messages waiting.
            IntegrationTest.Assert(res.rewardMessages.Count == 0, "GetMessagesResponse: should be 0 message");
        }
        public void GetTimedRewardAssert(TimedRewardResponse res)
        {
            if (res == null)
            {
                IntegrationTest.Fail(gameObject, "GetTimedRewardAssert: Good request, response should not be null");
                return;
            }
            IntegrationTest.Assert(res.IsOk == true, "GetTimedRewardAssert: Good request, response should be ok");
            // Both timed-reward values are compared exactly: exp must be 50 and Period must be
            // 90000.
            IntegrationTest.Assert(res.data.exp == 50, "GetTimedRewardAssert: Good request, there should be 50 exp");
            IntegrationTest.Assert(res.data.Period == 90000, "GetTimedRewardAssert: Good request, there should be 10000 period");


            // Nothing in this method checks whether the other callbacks have already run before
            // Pass is called.
            IntegrationTest.Pass(gameObject);
        }



    }
}
