// Stand-in for the VISA library's NationalInstruments.Visa.ResourceManager: it finds and opens the
// instruments attached to one static stand-in bus.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace NationalInstruments.Visa
{
    public class ResourceManager : IDisposable
    {
        /// <summary>
        /// The stand-in bus: resource name to instrument. The example or a test attaches instruments here.
        /// </summary>
        public static readonly Dictionary<string, MessageBasedSession> Bus = new Dictionary<string, MessageBasedSession>();

        /// <summary>
        /// VISA resource expression: '?' is any one character, '*' repeats what stands before it, '(A|B)' is either.
        /// </summary>
        public IEnumerable<string> Find(string expression)
        {
            var pattern = new Regex("^" + expression.Replace("?", ".") + "$");
            return Bus.Keys.Where(name => pattern.IsMatch(name)).ToList();
        }

        public MessageBasedSession Open(string resourceName)
        {
            return Bus[resourceName];
        }

        public void Dispose()
        {
        }
    }
}
