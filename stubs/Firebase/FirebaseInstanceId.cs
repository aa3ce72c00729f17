// Stands in for Firebase Instance ID (Firebase.InstanceId): the push token of this install, the same at every start of the install.
using System.Threading.Tasks;
using StandIns;

namespace Firebase.InstanceId
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId DefaultInstance { get; } = new FirebaseInstanceId();

        public Task<string> GetTokenAsync() => Task.FromResult(Token);

        internal static string Token => "local-" + InstallIds.Hex("instance id token", 32);
    }
}
