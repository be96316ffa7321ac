// Stand-in for the SimpleJSON plug-in, written from the game's calls (not the published source).
using System.Text;

namespace SimpleJSON
{
    /// <summary>A JSON null. Reads as null / "" / 0 / false; == null is true.</summary>
    public class JSONNull : JSONNode
    {
        /// <summary>Shared instance (a null holds no data, so one is enough).</summary>
        internal static readonly JSONNull Instance = new JSONNull();

        public JSONNull()
        {
        }

        public override bool IsNull { get { return true; } }

        /// <summary>An empty array that is not put anywhere.</summary>
        public override JSONArray AsArray { get { return new JSONArray(); } }

        /// <summary>An empty object that is not put anywhere.</summary>
        public override JSONObject AsObject { get { return new JSONObject(); } }

        internal override void WriteTo(StringBuilder aSB)
        {
            aSB.Append("null");
        }
    }
}
