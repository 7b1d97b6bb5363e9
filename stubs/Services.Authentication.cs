// In-memory stand-in for Unity Authentication (Unity.Services.Authentication), written from the game's callers.
// Nobody is signed in until something calls SignInAnonymouslyAsync; the player id is made up on sign-in.
using System;
using System.Threading.Tasks;

namespace Unity.Services.Authentication
{
    public class AuthenticationService
    {
        public static AuthenticationService Instance { get; } = new AuthenticationService();

        public bool IsSignedIn { get; private set; }
        public string PlayerId { get; private set; }

        public Task SignInAnonymouslyAsync()
        {
            if (!IsSignedIn)
            {
                PlayerId = Guid.NewGuid().ToString("N");
                IsSignedIn = true;
            }
            return Task.CompletedTask;
        }

        public void SignOut()
        {
            IsSignedIn = false;
            PlayerId = null;
        }
    }
}
