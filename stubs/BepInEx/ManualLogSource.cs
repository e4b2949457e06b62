// Stand-in for BepInEx: the plugin's log source, writing to the console.
using System;

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName)
        {
            _sourceName = sourceName;
        }

        // Problems go to standard error so the host and tests can tell them apart from normal output.
        public void LogWarning(object data) => Console.Error.WriteLine("[Warning: " + _sourceName + "] " + data);
    }
}
