/*
 * One request: the target order's id, the data key, and the value stored under it.
 */
using System;

namespace UniversalCommunicatorPlugin.App.Models
{
    public class SendExternalData
    {
        public Guid Order { get; set; }
        public string Key { get; set; }
        public string ExternalData { get; set; }
    }
}
