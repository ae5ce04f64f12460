// Stands in for Xbox LIVE (Microsoft.Xna.Framework.GamerServices, which MonoGame lacks): local profiles sign in
// without a network, the Guide writes its message boxes, messages and marketplace visits to the console, the game
// stays in trial mode and the marketplace sells nothing.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GamerPrivilegeException : Exception { }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public abstract class Gamer
    {
        public static readonly SignedInGamerCollection SignedInGamers = new SignedInGamerCollection();
        public string Gamertag { get; internal set; }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        public static event EventHandler<SignedOutEventArgs> SignedOut;
        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsGuest { get { return false; } }

        internal static void SignIn(PlayerIndex index)
        {
            SignedInGamer gamer = new SignedInGamer { PlayerIndex = index, Gamertag = "Player " + ((int)index + 1) };
            SignedInGamers.Add(gamer);
            if (SignedIn != null) SignedIn(null, new SignedInEventArgs(gamer));
        }
    }

    public class SignedInGamerCollection : List<SignedInGamer>
    {
        public SignedInGamer this[PlayerIndex index] { get { return Find(g => g.PlayerIndex == index); } }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public static class Guide
    {
        class Done : IAsyncResult
        {
            public object AsyncState { get; set; }
            public WaitHandle AsyncWaitHandle { get; } = new ManualResetEvent(true);
            public bool CompletedSynchronously { get { return true; } }
            public bool IsCompleted { get { return true; } }
            public int? Button;
        }

        static IAsyncResult Finish(Done result, AsyncCallback callback)
        {
            if (callback != null) callback(result);
            return result;
        }

        public static bool IsVisible { get { return false; } }

        // Unpaid; only a test may set it.
        public static bool IsTrialMode { get; internal set; } = true;

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (PlayerIndex i = PlayerIndex.One; (int)i < paneCount; i++)
                if (Gamer.SignedInGamers[i] == null) SignedInGamer.SignIn(i);
        }

        public static void ShowMarketplace(PlayerIndex player) { Console.WriteLine("Marketplace shown for player " + player + ": nothing bought"); }

        public static void ShowComposeMessage(PlayerIndex player, string text, IEnumerable<Gamer> recipients) { Console.WriteLine("Message from player " + player + ": " + text); }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text, IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            // Completes at once with focusButton as the chosen button, so EndShowMessageBox never
            // gives null. In XNA the box stays up until the player picks a button or cancels,
            // which gives null.
            return Finish(new Done { AsyncState = state, Button = focusButton }, callback);
        }

        public static int? EndShowMessageBox(IAsyncResult result) { return ((Done)result).Button; }

        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return Finish(new Done { AsyncState = state }, callback);
        }

        public static IAsyncResult BeginShowStorageDeviceSelector(PlayerIndex player, AsyncCallback callback, object state)
        {
            return BeginShowStorageDeviceSelector(callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result) { return new StorageDevice(); }

        /// <summary>
        /// Gives an empty string for any result, where XNA returns the text the player typed.
        /// </summary>
        public static string EndShowKeyboardInput(IAsyncResult result) { return string.Empty; }
    }
}
