// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (the console's sign-in, guide and
// billing), which MonoGame does not have. Nothing here is a real service: the game is always in
// trial mode (only a test's own call may change that), nobody is signed in until ShowSignIn signs in
// one local profile on PlayerIndex.One, not signed in to Live and without the privilege to buy,
// and the guide shows nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon
    {
        None,
        Error,
        Warning,
        Alert
    }

    public sealed class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public sealed class GamerPrivileges
    {
        public bool AllowPurchaseContent { get; internal set; }
    }

    public class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();
    }

    public sealed class SignedInGamer : Gamer
    {
        public PlayerIndex PlayerIndex { get; internal set; }
        public bool IsSignedInToLive { get; internal set; }
        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public sealed class SignedInGamerCollection : IEnumerable<SignedInGamer>
    {
        private readonly List<SignedInGamer> gamers = new List<SignedInGamer>();

        public int Count
        {
            get { return gamers.Count; }
        }

        public SignedInGamer this[int index]
        {
            get { return gamers[index]; }
        }

        /// <summary>
        /// The profile signed in on that pad, or null.
        /// </summary>
        public SignedInGamer this[PlayerIndex playerIndex]
        {
            get { return gamers.Find(gamer => gamer.PlayerIndex == playerIndex); }
        }

        internal void Add(SignedInGamer gamer)
        {
            gamers.Add(gamer);
        }

        public IEnumerator<SignedInGamer> GetEnumerator()
        {
            return gamers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public static class Guide
    {
        /// <summary>
        /// Unpaid: true unless a test sets it.
        /// </summary>
        public static bool IsTrialMode { get; set; } = true;

        public static bool IsVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Signs in one local profile on PlayerIndex.One, offline and without purchase privilege.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            if (Gamer.SignedInGamers[PlayerIndex.One] == null)
            {
                Gamer.SignedInGamers.Add(new SignedInGamer { PlayerIndex = PlayerIndex.One });
            }
        }

        /// <summary>
        /// There is no marketplace: nothing opens and nothing is bought.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex playerIndex)
        {
        }

        /// <summary>
        /// The guide shows nothing; the box is answered at once with no button chosen.
        /// </summary>
        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            var result = new CompletedResult(state);
            callback?.Invoke(result);
            return result;
        }
    }

    /// <summary>
    /// An asynchronous call that has already finished.
    /// </summary>
    internal sealed class CompletedResult : IAsyncResult
    {
        public CompletedResult(object state)
        {
            AsyncState = state;
        }

        public object AsyncState { get; }
        public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
        public bool CompletedSynchronously
        {
            get { return true; }
        }
        public bool IsCompleted
        {
            get { return true; }
        }
    }
}
