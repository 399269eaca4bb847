/*
 * Each change edits CurrentUser and marks it changed through NewChanges. The file is written
 * through UserAssistant.Save only when save is true; otherwise the change stays in memory until
 * some later save.
 */
namespace LANTAVAN.DataStore.Public
{
    /// <summary>
    /// Changes the current player's progress, saving when asked.
    /// </summary>
    public static class GameStateAssistant
    {
        public static int CareerCash
        {
            get { return UserAssistant.CurrentUser.CareerCash; }
        }

        public static void UpdateCareerCash(int amount, bool save)
        {
            // A negative amount subtracts, and the total is not clamped.
            UserAssistant.CurrentUser.CareerCash += amount;
            Changed(save);
        }

        public static void SetWinningsMultiplier(float multiplier, bool save)
        {
            UserAssistant.CurrentUser.WinningsMultiplier = multiplier;
            Changed(save);
        }

        public static void UnlockCar(string key, bool save)
        {
            // The indexer adds or overwrites the key, so unlocking the same car twice does no
            // harm.
            UserAssistant.CurrentUser.CarUnlocks[key] = 1;
            Changed(save);
        }

        public static void UnlockCars(bool save)
        {
            UserAssistant.CurrentUser.UnlockCars = 1;
            Changed(save);
        }

        public static void UnlockQuickRace(bool save)
        {
            UserAssistant.CurrentUser.UnlockQuickRace = 1;
            Changed(save);
        }

        public static void UnlockAllTheThings(bool save)
        {
            UserAssistant.CurrentUser.AllTheThings = 1;
            Changed(save);
        }

        private static void Changed(bool save)
        {
            UserAssistant.CurrentUser.NewChanges();
            if (save) UserAssistant.Save(null);
        }
    }
}
