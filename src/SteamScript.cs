/*
 * Constructing a SteamScript only calls OnEnable, whose body is empty.
 */
using Steamworks;

namespace NowherePatrol
{
    public class SteamScript
    {
        public SteamScript()
        {
            OnEnable();
        }

        void OnEnable()
        {

        }
    }
}
