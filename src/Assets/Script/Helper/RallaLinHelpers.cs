namespace RallaLin
{
    // RallaLin's names for the DStore helpers: the same static members, one implementation.
    public class Utils : DStore.Utils { }

    public class Date : DStore.Date { }

    public class Check : DStore.Check { }

    public class Caculate : DStore.Caculate { }
}
