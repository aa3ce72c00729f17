// Stands in for the Firebase app core (Firebase.FirebaseApp): the dependency check the game runs before
// using any Firebase service. Everything Firebase needs is present here.
using System.Threading.Tasks;

namespace Firebase
{
    public enum DependencyStatus { Available }

    public static class FirebaseApp
    {
        public static DependencyStatus CheckDependencies() => DependencyStatus.Available;

        public static Task FixDependenciesAsync() => Task.CompletedTask;
    }
}
