/*
 * Attribute for classes only that pairs an HTTP verb with a relative URL, as the request classes
 * use it.
 */
using System;

namespace SolsaVel.Core.Api
{
    [AttributeUsage(AttributeTargets.Class)]
    public class ApiRoute : Attribute
    {
        public string Url { get; private set; }  
        public string Verb { get; private set; }

        public ApiRoute(string verb, string url)
        {
            Verb = verb;
            Url = url;
        }
    }
}
