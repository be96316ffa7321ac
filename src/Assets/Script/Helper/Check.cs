namespace DStore
{
    /// <summary>
    /// What an id stands for, and input checks (RallaLin.Check is the same class).
    ///
    /// Ids are six digits; the leading digits tell the kind (the data tables and the server use the same blocks):
    ///   100000-199999 material (goods for the shelves; 101101 is in groups 101100 and 101000)
    ///   200000-299999 worker
    ///   300000-399999 customer
    ///   617000-619999 inventory (617xxx tickets and items, 618xxx worker pieces, 619xxx select boxes)
    ///   620000-620999 evolution material (worker promotion items, kept with the materials)
    ///   850000-859999 appearance (store decoration)
    ///   880000-880999 interest tag
    ///   881000-881999 personality tag
    ///   990000-999999 resource (990001 coin, 990004 social coin, 990010 soy sauce ...)
    /// </summary>
    public class Check
    {
        private const int MATERIAL_MIN = 100000;
        private const int MATERIAL_MAX = 199999;
        private const int WORKER_MIN = 200000;
        private const int WORKER_MAX = 299999;
        private const int CUSTOMER_MIN = 300000;
        private const int CUSTOMER_MAX = 399999;
        private const int INVENTORY_MIN = 617000;
        private const int INVENTORY_MAX = 619999;
        private const int EVOLUTION_MATERIAL_MIN = 620000;
        private const int EVOLUTION_MATERIAL_MAX = 620999;
        private const int APPEARANCE_MIN = 850000;
        private const int APPEARANCE_MAX = 859999;
        private const int INTEREST_TAG_MIN = 880000;
        private const int INTEREST_TAG_MAX = 880999;
        private const int PERSONALITY_TAG_MIN = 881000;
        private const int PERSONALITY_TAG_MAX = 881999;
        private const int RESOURCE_MIN = 990000;
        private const int RESOURCE_MAX = 999999;

        private const int PASSWORD_MIN_LENGTH = 6;
        private const int PASSWORD_MAX_LENGTH = 16;

        public static bool IsCustomer(int id)
        {
            return id >= CUSTOMER_MIN && id <= CUSTOMER_MAX;
        }

        public static bool IsWorker(int id)
        {
            return id >= WORKER_MIN && id <= WORKER_MAX;
        }

        public static bool IsMaterial(int id)
        {
            return id >= MATERIAL_MIN && id <= MATERIAL_MAX;
        }

        public static bool IsInventory(int id)
        {
            return id >= INVENTORY_MIN && id <= INVENTORY_MAX;
        }

        /// <summary>An id written as text.</summary>
        public static bool IsInventory(string id)
        {
            return IsInventory(int.Parse(id));
        }

        public static bool IsEvolutionMaterial(int id)
        {
            return id >= EVOLUTION_MATERIAL_MIN && id <= EVOLUTION_MATERIAL_MAX;
        }

        public static bool IsAppearance(int id)
        {
            return id >= APPEARANCE_MIN && id <= APPEARANCE_MAX;
        }

        public static bool IsInterestTag(int id)
        {
            return id >= INTEREST_TAG_MIN && id <= INTEREST_TAG_MAX;
        }

        public static bool IsPersonalityTag(int id)
        {
            return id >= PERSONALITY_TAG_MIN && id <= PERSONALITY_TAG_MAX;
        }

        public static bool IsResource(int id)
        {
            return id >= RESOURCE_MIN && id <= RESOURCE_MAX;
        }

        /// <summary>An account is digits only, in whole groups of three (the panels show it as "123 456 789").</summary>
        public static bool IsValidAccount(string account)
        {
            if (string.IsNullOrEmpty(account) || account.Length % 3 != 0)
            {
                return false;
            }
            foreach (char c in account)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>A password is 6 to 16 letters and digits.</summary>
        public static bool IsValidPassword(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length < PASSWORD_MIN_LENGTH || password.Length > PASSWORD_MAX_LENGTH)
            {
                return false;
            }
            foreach (char c in password)
            {
                if (!((c >= '0' && c <= '9') || (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z')))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
