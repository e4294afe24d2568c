// Stand-in for the Firebase Unity SDK core (Firebase.FirebaseApp). Not the real SDK: the
// dependency check answers Available at once, and the default app only carries its name.
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase
{
    public enum DependencyStatus
    {
        Available,
        UnavailableOther
    }

    public sealed class FirebaseApp
    {
        public static FirebaseApp DefaultInstance { get; } = new FirebaseApp("__FIRAPP_DEFAULT");

        public string Name { get; }

        FirebaseApp(string name)
        {
            Name = name;
        }

        public static Task<DependencyStatus> CheckAndFixDependenciesAsync()
        {
            Debug.Log("Firebase: dependencies checked, Available");
            return Task.FromResult(DependencyStatus.Available);
        }
    }
}
