namespace DataSchema
{
    // Numbers the game shares with its data tables and the server.
    public static class Definition
    {
        // The resources' item ids (MaterialData, the language table's names)
        public enum ItemName
        {
            COIN = 990001,
            REVENUE_COIN = 990002,
            SOCIAL_COIN = 990004,
            SOY_SAUCE = 990010,
            PAID_SOY_SAUCE = 990011
        }

        // The sides of a war: indexes of an opponent's score list
        public enum GameSide
        {
            SELF = 0,
            OPPONENT = 1
        }
    }
}
