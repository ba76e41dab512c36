// Stand-in for Windows file security under Mono, whose NativeObjectSecurity throws from InternalGet and
// InternalSet off Windows: a module initializer patches both overloads of each, with Harmony, to succeed
// without effect, so that the program's GetAccessControl and SetAccessControl calls run unchanged.
using System.Linq;
using System.Security.AccessControl;
using HarmonyLib;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace obnefen._1
{
    internal static class Seguranca
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Iniciar()
        {
            var harmony = new Harmony("obnefen._1.seguranca");
            var ignorar = new HarmonyMethod(typeof(Seguranca), nameof(Ignorar));
            foreach (var metodo in AccessTools.GetDeclaredMethods(typeof(NativeObjectSecurity))
                                              .Where(m => m.Name == "InternalGet" || m.Name == "InternalSet"))
                harmony.Patch(metodo, ignorar);
        }

        private static bool Ignorar() => false;
    }
}
