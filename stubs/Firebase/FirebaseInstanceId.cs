// Stands in for Firebase Instance ID (Firebase.InstanceId): the push token of this install, made once per data folder.
using System;
using System.Threading.Tasks;
using StandIns;

namespace Firebase.InstanceId
{
    public class FirebaseInstanceId
    {
        const string TokenFile = "firebase_instance_token.txt";

        public static FirebaseInstanceId DefaultInstance { get; } = new FirebaseInstanceId();

        public Task<string> GetTokenAsync() => Task.FromResult(Token);

        internal static string Token => LocalFiles.StableId(TokenFile, () => "local-" + Guid.NewGuid().ToString("N"));
    }
}
