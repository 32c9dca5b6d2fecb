namespace ServerClasses
{
    /// <summary>
    /// VIP flags; each value is also the number of its VIP room.
    /// </summary>
    [System.Flags]
    public enum SubscribeType
    {
        None = 0,
        Silver = 1,
        Gold = 2,
        Platinum = 4,
    }

    /// <summary>
    /// The answer of farkle.php?m=6: the messages queued for this player.
    /// </summary>
    public class MessageData
    {
        public string Error;
        public string[] Data;
    }

    public class FBUser
    {
        public long uid;
        public string first_name;
        public string pic;
        public UnityEngine.Texture2D Avatar;
        public int ChipsCount;
        public int Score;
        public int Raiting;
        public int TotalWins;
        public int LastActivityDay;
        public SubscribeType Subscribe;
    }

    /// <summary>
    /// Field names mirror the JSON keys LitJson maps onto, so renaming one breaks parsing.
    /// </summary>
    public class FBUserScore
    {
        public int c; // = ChipsCount
        public int s; // = Score
        public int r; // = Raiting
        public int w; // = TotalWins
        public int d; // = LastActivityDay
        public int s2; // = Subscribe
        public int dt;
        public string k;
    }

    public class FBError
    {
        public string message;
        public string type;
    }

    public class FBFriendList
    {
        /// <summary>
        /// Stays null when the response holds no friend array; callers treat that as a failed fetch
        /// and show an error.
        /// </summary>
        public FBUser[] data;
        public FBError error;
    }

    public class MultiplayerTablesData
    {
        public MultiplayerTable[] Data;
    }

    public class MultiplayerTable
    {
        public string oid;
        public int bet;
        public string opic;
        public string ona;
        public bool bli;

        public TablesLineController TLController;
        public int Pos;
    }
}
