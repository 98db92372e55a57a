/*
 * Names preference keys; ProtectedSettings builds a new list on every access, so callers may
 * modify it without changing what later calls return.
 */
using System.Collections.Generic;

namespace SolsaVel.Core.Utilities
{
    public static class PreferenceUtilities
    {
        public const string UserKey = "user_key";
        public const string ModulesKey = "modules_key";
        public const string FeaturesKey = "features_key";
        public const string ModuleFeaturesKey = "module_features_key";

        public static List<string> ProtectedSettings {
            get => new()
            {
                UserKey,
                ModulesKey,
                FeaturesKey,
                ModuleFeaturesKey,
                "HasCrashed",
                "AnonymousId"
            };
        }
    }
}
