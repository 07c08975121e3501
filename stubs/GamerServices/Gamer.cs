// Stand-in for the gamer types of Microsoft.Xna.Framework.GamerServices (XNA 3.1): Xbox LIVE
// profiles are not rebuilt. Nobody is signed in, so SignedInGamers holds no gamer; only a test's
// own call to SignedInGamers.SYS_SignIn puts one there.
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework.GamerServices
{
    /// <summary>
    /// A gamer: a signed-in profile or a network player.
    /// </summary>
    public abstract class Gamer
    {
        static readonly SignedInGamerCollection g_signedInGamers = new SignedInGamerCollection();

        /// <summary>
        /// The profiles signed in on this machine: none.
        /// </summary>
        public static SignedInGamerCollection SignedInGamers { get { return g_signedInGamers; } }

        /// <summary>
        /// The gamer's name.
        /// </summary>
        public string Gamertag { get; protected set; }

        /// <summary>
        /// Any object the game attaches to the gamer.
        /// </summary>
        public object Tag { get; set; }

        /// <summary>
        /// The gamer's profile.
        /// </summary>
        public GamerProfile GetProfile()
        {
            return new GamerProfile();
        }

        public IAsyncResult BeginGetProfile(AsyncCallback callback, object state)
        {
            return GuideAsyncResult.Complete(state, GetProfile(), callback);
        }

        public GamerProfile EndGetProfile(IAsyncResult result)
        {
            return (GamerProfile)((GuideAsyncResult)result).Result;
        }

        public override string ToString()
        {
            return Gamertag;
        }
    }

    /// <summary>
    /// A profile signed in on this machine. The stand-in signs nobody in, so none is ever made.
    /// </summary>
    public sealed class SignedInGamer : Gamer
    {
        /// <summary>
        /// Raised when a profile signs in (never).
        /// </summary>
        public static event EventHandler<SignedInEventArgs> SignedIn;

        /// <summary>
        /// Raised when a profile signs out (never).
        /// </summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        SignedInGamer()
        {
        }

        /// <summary>
        /// Test-only: a profile on the given controller for the network stand-in. It is not signed
        /// in: SignedInGamers stays empty until the test's SignedInGamers.SYS_SignIn.
        /// </summary>
        internal static SignedInGamer SYS_Create(PlayerIndex playerIndex, string gamertag)
        {
            SignedInGamer gamer = new SignedInGamer();
            gamer.PlayerIndex = playerIndex;
            gamer.Gamertag = gamertag;
            return gamer;
        }

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get { return false; } }
        public GamerPrivileges Privileges { get { return new GamerPrivileges(); } }
    }

    /// <summary>
    /// What a profile may do: nothing that needs LIVE.
    /// </summary>
    public sealed class GamerPrivileges
    {
        public bool AllowPurchaseContent { get { return false; } }
        public bool AllowOnlineSessions { get { return false; } }
    }

    /// <summary>
    /// The signed-in profiles, by controller: all empty, unless a test signed one in.
    /// </summary>
    public sealed class SignedInGamerCollection
    {
        readonly List<SignedInGamer> m_gamers = new List<SignedInGamer>();

        /// <summary>
        /// The profile signed in on the controller; null when there is none.
        /// </summary>
        public SignedInGamer this[PlayerIndex index]
        {
            get
            {
                foreach (SignedInGamer gamer in m_gamers)
                {
                    if (gamer.PlayerIndex == index) return gamer;
                }
                return null;
            }
        }

        /// <summary>
        /// Test-only: signs the profile in on its controller (the SignedIn event is not raised).
        /// </summary>
        internal void SYS_SignIn(SignedInGamer gamer)
        {
            m_gamers.Add(gamer);
        }

        /// <summary>
        /// Test-only: signs the profile out again.
        /// </summary>
        internal void SYS_SignOut(SignedInGamer gamer)
        {
            m_gamers.Remove(gamer);
        }
    }

    /// <summary>
    /// A gamer's profile: the region of this machine and no picture.
    /// </summary>
    public sealed class GamerProfile
    {
        public RegionInfo Region { get { return RegionInfo.CurrentRegion; } }
        public Texture2D GamerPicture { get { return null; } }
    }

    public sealed class SignedInEventArgs : EventArgs
    {
        public SignedInEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    public sealed class SignedOutEventArgs : EventArgs
    {
        public SignedOutEventArgs(SignedInGamer gamer) { Gamer = gamer; }
        public SignedInGamer Gamer { get; private set; }
    }

    /// <summary>
    /// Thrown when a gamer lacks a privilege an operation needs.
    /// </summary>
    public class GamerPrivilegeException : Exception
    {
        public GamerPrivilegeException() { }
        public GamerPrivilegeException(string message) : base(message) { }
    }
}
