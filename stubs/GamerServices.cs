// Stands in for XNA 4's Microsoft.Xna.Framework.GamerServices (Xbox sign-in, guide and marketplace), which
// MonoGame 3.8.3 lacks; only the members the project calls. There is no Xbox service here:
// - Guide.IsTrialMode answers true (a trial) unless a test's own call sets Guide.SimulateTrialMode = false;
//   Guide.ShowMarketplace opens nothing and never completes a purchase; Guide.IsVisible is always false.
// - The keyboard and message-box dialogs complete at once, calling the callback before Begin returns: the
//   keyboard gives back the default text its caller passed, the message box no button (null).
// - Nobody signs in: SignedInGamer.SignedIn/SignedOut are never raised by the stand-in. A test can hand a
//   gamer to the code that listens (new SignedInEventArgs(new SignedInGamer(PlayerIndex.One, "name"))).
//   A gamer is never signed in to Live, so it has no privilege to buy content.
// - GamerServicesComponent is a game component that does nothing more.
using System;
using System.Collections.Generic;
using System.IO;
using Stubs;

namespace Microsoft.Xna.Framework.GamerServices
{
    public static class Guide
    {
        /// <summary>True (a trial) until a test's own call sets it false.</summary>
        public static bool SimulateTrialMode { get; set; } = true;

        public static bool IsTrialMode => SimulateTrialMode;

        public static bool IsVisible => false;

        /// <summary>There is no marketplace: nothing is bought, the licence stays as it is.</summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description,
            string defaultText, AsyncCallback callback, object state)
        {
            return AsyncOperation.Start(defaultText, callback, state, false);
        }

        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return (string)AsyncOperation.End(result);
        }

        public static IAsyncResult BeginShowMessageBox(string title, string text, IEnumerable<string> buttons,
            int focusButton, MessageBoxIcon icon, AsyncCallback callback, object state)
        {
            return AsyncOperation.Start(null, callback, state, false);
        }
    }

    public enum MessageBoxIcon
    {
        Error
    }

    public sealed class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
        }
    }

    public sealed class SignedInGamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn
        {
            add { }
            remove { }
        }

        public static event EventHandler<SignedOutEventArgs> SignedOut
        {
            add { }
            remove { }
        }

        public SignedInGamer(PlayerIndex playerIndex, string gamertag)
        {
            PlayerIndex = playerIndex;
            Gamertag = gamertag;
            Privileges = new GamerPrivileges(this);
        }

        public PlayerIndex PlayerIndex { get; }
        public string Gamertag { get; }
        public GamerPrivileges Privileges { get; }

        public bool IsSignedInToLive => false;

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object state)
        {
            return AsyncOperation.Start(new GamerProfile(), callback, state, false);
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return (GamerProfile)AsyncOperation.End(result);
        }
    }

    public sealed class GamerPrivileges
    {
        private readonly SignedInGamer gamer;

        internal GamerPrivileges(SignedInGamer gamer)
        {
            this.gamer = gamer;
        }

        /// <summary>Buying needs Live, which nobody is signed in to.</summary>
        public bool AllowPurchaseContent => gamer.IsSignedInToLive;
    }

    public sealed class GamerProfile
    {
        /// <summary>A blank picture (a 1x1 grey bitmap): no profile has one here.</summary>
        public Stream GetGamerPicture()
        {
            MemoryStream picture = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(picture);
            writer.Write((byte)'B');
            writer.Write((byte)'M');
            writer.Write(58);      // file size
            writer.Write(0);       // reserved
            writer.Write(54);      // offset of the pixels
            writer.Write(40);      // header size
            writer.Write(1);       // width
            writer.Write(1);       // height
            writer.Write((short)1);
            writer.Write((short)24);
            writer.Write(0);       // no compression
            writer.Write(4);       // size of the pixels
            writer.Write(new byte[16]);
            writer.Write(new byte[] { 128, 128, 128, 0 });
            writer.Flush();
            picture.Position = 0;
            return picture;
        }
    }

    public sealed class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; }
    }

    public sealed class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer)
        {
            Gamer = gamer;
        }

        public SignedInGamer Gamer { get; }
    }
}
