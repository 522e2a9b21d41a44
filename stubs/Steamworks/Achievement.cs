// Stand-in for Facepunch.Steamworks' Steamworks.Data.Achievement: a plain stand-in, not Facepunch's or Valve's code.
// Achievements are remembered in memory by the local client (SteamUserStats).
namespace Steamworks.Data
{
    public struct Achievement
    {
        internal string Value;

        public Achievement(string name)
        {
            Value = name;
        }

        public bool State => SteamUserStats.Achieved.Contains(Value);

        public bool Trigger(bool apply = true)
        {
            if (!SteamClient.IsValid)
            {
                return false;
            }
            SteamUserStats.Achieved.Add(Value);
            return true;
        }
    }
}
