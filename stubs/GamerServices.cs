// Stand-in for the Xbox 360's gamer services (Microsoft.Xna.Framework.GamerServices): sign-in,
// guide, marketplace and the guide's keyboard, which MonoGame does not have. Every player index has
// a signed-in local profile that may purchase. The game is unpaid, so it is in trial mode, and only
// a test's own assignment Guide.SimulateTrialMode = false changes that. No marketplace sells anything
// here. The keyboard is the console: one line of standard input. There is one storage device.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Storage;

namespace Microsoft.Xna.Framework.GamerServices
{
    public enum MessageBoxIcon { None, Error, Warning, Alert }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game) { }
    }

    public class GamerPrivileges
    {
        public bool AllowPurchaseContent => true;
    }

    public class Gamer
    {
        public static readonly Dictionary<PlayerIndex, SignedInGamer> SignedInGamers =
            Enum.GetValues<PlayerIndex>().ToDictionary(index => index, index => new SignedInGamer("Player " + ((int)index + 1)));

        public string Gamertag { get; protected set; }
    }

    public class SignedInGamer : Gamer
    {
        public SignedInGamer(string gamertag) { Gamertag = gamertag; }

        public GamerPrivileges Privileges { get; } = new GamerPrivileges();
    }

    public static class Guide
    {
        private static volatile bool isVisible;

        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode => SimulateTrialMode;

        public static bool IsVisible => isVisible;

        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            Console.WriteLine("Every player is signed in already.");
        }

        public static void ShowMarketplace(PlayerIndex player)
        {
            Console.WriteLine("No marketplace is available: the game stays in trial mode.");
        }

        /// <summary>
        /// One device is attached, so it is chosen at once, and the callback runs with it.
        /// </summary>
        public static IAsyncResult BeginShowStorageDeviceSelector(AsyncCallback callback, object state)
        {
            return Done(new StorageDevice(), callback, state);
        }

        public static StorageDevice EndShowStorageDeviceSelector(IAsyncResult result)
        {
            return ((Task<StorageDevice>)result).Result;
        }

        /// <summary>
        /// Reads one line of standard input on a background thread. An empty line keeps the default
        /// text, and the end of input cancels. The guide is hidden before the callback runs.
        /// </summary>
        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + description + " [" + defaultText + "]");
            isVisible = true;
            Task<string> input = Task.Factory.StartNew(_ =>
            {
                string line = Console.ReadLine();
                isVisible = false;
                return line == "" ? defaultText : line;
            }, state);
            if (callback != null) { input.ContinueWith(done => callback(done)); }
            return input;
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((Task<string>)result).Result;
        }

        public static IAsyncResult BeginShowMessageBox(PlayerIndex player, string title, string text,
            IEnumerable<string> buttons, int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            Console.WriteLine(title + ": " + text);
            return Done<int?>(focusButton, callback, state);
        }

        private static IAsyncResult Done<T>(T result, AsyncCallback callback, object state)
        {
            TaskCompletionSource<T> done = new TaskCompletionSource<T>(state);
            done.SetResult(result);
            callback?.Invoke(done.Task);
            return done.Task;
        }
    }
}
