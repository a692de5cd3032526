/*
 * Turns any object into a JSON string using JsonConvert's default settings, with nothing else
 * configured here.
 */
using Newtonsoft.Json;

namespace Callavio.Core
{
    public static class Commons
    {
        //#############################################################
        // JSON METHODS
        //#############################################################
        public static string ConvertToJson(object item)
        {
            return JsonConvert.SerializeObject(item);
        }
    }
}
