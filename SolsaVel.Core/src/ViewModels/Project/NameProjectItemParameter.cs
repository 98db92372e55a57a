/*
 * Navigation parameter for the naming screen: item type, title, current name, names already taken,
 * and a continue callback that is excluded from JSON serialization.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SolsaVel.Core.ViewModels.Measurement;

namespace SolsaVel.Core.ViewModels.Project
{
    public class NameProjectItemParameter
    {
        public NewProjectItemType Type { get; set; }
        public string Title { get; set; }
        public string CurrentName { get; set; }
        public List<string> InvalidValues { get; set; }

        [JsonIgnore]
        public Action<string> ActionOnContinue { get; set; }
    }
}
