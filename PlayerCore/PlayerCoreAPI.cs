/*
 * Hands out one shared PlayerCore, created lazily on the first GetCore call.
 */
namespace PlayerCore
{
    public static class PlayerCoreAPI
    {
        private static IPlayerCore core = null;

        public static IPlayerCore GetCore()
        {
            if (core == null) core = new PlayerCore();
            return core;
        }
    }
}
