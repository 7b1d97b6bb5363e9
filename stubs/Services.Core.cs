// In-memory stand-in for Unity Services Core (Unity.Services.Core), written from the game's callers.
// There is no cloud project: initialising completes at once.
using System.Threading.Tasks;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync()
        {
            return Task.CompletedTask;
        }
    }
}
