// Stand-in for MonoMod's generated hook assembly (MMHOOK_RoR2), not MonoMod itself: the On.RoR2.BodyCatalog.Init hook.
namespace On.RoR2
{
    public static class BodyCatalog
    {
        public delegate void orig_Init();

        public delegate void hook_Init(orig_Init orig);

        public static event hook_Init Init;

        // The hooked method runs through each hook, the last added outermost, each handed the rest as orig.
        internal static void Run(orig_Init original)
        {
            if (Init != null)
            {
                foreach (hook_Init hook in Init.GetInvocationList())
                {
                    orig_Init inner = original;
                    original = () => hook(inner);
                }
            }
            original();
        }
    }
}
