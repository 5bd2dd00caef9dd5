/*
 * A recorded session: the platform, written by name through StringEnumConverter, and the ordered
 * list of per-frame updates.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using WaveTestCore.Model;

namespace ScreenShot.Models
{
    public class Timeline
    {
        [JsonConverter(typeof(StringEnumConverter))]
        public Platform Platform { get; set; }
        public List<Update> Updates { get; set; } = new List<Update>() { };
    }
}
