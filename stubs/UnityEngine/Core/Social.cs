// Stand-in for Unity's Social API (platform sign-in): no sign-in service here, so authentication always fails.
using System;

namespace UnityEngine
{
    public static class Social
    {
        public static LocalUser localUser { get; } = new LocalUser();

        public class LocalUser
        {
            public string id
            {
                get { return "0"; }
            }

            public string userName
            {
                get { return string.Empty; }
            }

            public bool authenticated
            {
                get { return false; }
            }

            public void Authenticate(Action<bool> callback)
            {
                callback(false);
            }
        }
    }
}
