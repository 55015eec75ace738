// Stand-in for Photon Realtime and ExitGames.Client.Photon: players, rooms, options, events and disconnect causes.
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace ExitGames.Client.Photon
{
    /// <summary>Photon's table: a missing key reads as null.</summary>
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get => TryGetValue(key, out var value) ? value : null;
            set => base[key] = value;
        }
    }

    public class EventData
    {
        public byte Code;

        public object CustomData { get; set; }

        public int Sender { get; set; }
    }

    public struct SendOptions
    {
        public static SendOptions SendReliable = new SendOptions { Reliability = true };

        public bool Reliability;
    }
}

namespace Photon.Realtime
{
    public enum DisconnectCause
    {
        None,
        DnsExceptionOnConnect,
        ServerTimeout,
        DisconnectByServerLogic,
        DisconnectByClientLogic
    }

    internal static class ErrorCode
    {
        public const short GameFull = 32765;
        public const short GameDoesNotExist = 32758;
        public const short GameIdAlreadyExists = 32766;
    }

    public enum ReceiverGroup
    {
        Others,
        All,
        MasterClient
    }

    public class RaiseEventOptions
    {
        public ReceiverGroup Receivers;
    }

    public interface IOnEventCallback
    {
        void OnEvent(EventData photonEvent);
    }

    public class Player
    {
        private string _nickName;

        internal Player(int actorNumber, string nickName, bool isLocal)
        {
            ActorNumber = actorNumber;
            _nickName = nickName;
            IsLocal = isLocal;
        }

        public int ActorNumber { get; internal set; }

        public bool IsLocal { get; }

        public string NickName
        {
            // For the local player this reads PhotonNetwork.NickName, so setting it has no visible
            // effect; Photon returns the value set.
            get => IsLocal ? PhotonNetwork.NickName : _nickName;
            set => _nickName = value;
        }

        public override string ToString() => $"#{ActorNumber} '{NickName}'";
    }

    public class RoomOptions
    {
        public int MaxPlayers { get; set; }

        public bool IsOpen { get; set; } = true;

        public bool IsVisible { get; set; } = true;

        public Hashtable CustomRoomProperties;

        public string[] CustomRoomPropertiesForLobby;
    }

    public class RoomInfo
    {
        internal RoomInfo(string name, RoomOptions options)
        {
            Name = name;
            MaxPlayers = options.MaxPlayers;
            IsOpen = options.IsOpen;
            IsVisible = options.IsVisible;
            CustomProperties = options.CustomRoomProperties ?? new Hashtable();
        }

        public string Name { get; }

        public int MaxPlayers { get; }

        public bool IsOpen { get; }

        public bool IsVisible { get; }

        public Hashtable CustomProperties { get; }

        /// <summary>
        /// Gives 0 here for a listed room, whereas Photon's lobby list carries the room's player
        /// count.
        /// </summary>
        public virtual int PlayerCount => 0;
    }

    public class Room : RoomInfo
    {
        internal readonly List<Player> players = new List<Player>();

        internal Room(string name, RoomOptions options, string region) : base(name, options) => Region = region;

        internal string Region { get; }

        internal int nextActor = 1;

        public Player MasterClient => players.FirstOrDefault();

        public override int PlayerCount => players.Count;

        /// <summary>
        /// Builds a new dictionary on each call, whereas Photon returns the room's own.
        /// </summary>
        public Dictionary<int, Player> Players => players.ToDictionary(p => p.ActorNumber);

        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            // The values are applied at once here; Photon sends them to the server and updates the
            // room when it answers.
            foreach (var pair in propertiesToSet)
                CustomProperties[pair.Key] = pair.Value;
            return true;
        }
    }
}
