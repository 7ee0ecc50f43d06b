/*
 * Carries a file path and a placeholder map for callers to fill; the map starts empty and is only
 * mutated, never replaced.
 */
using System.Collections.Generic;

namespace Renlenia.RegistryModifier
{
    public class StartArgs
    {
        private string _filePath;
        private readonly IDictionary<string, string> _placeholderMap = new Dictionary<string, string>();

        public string FilePath
        {
            get => _filePath;
            set => _filePath = value;
        }

        public IDictionary<string, string> PlaceholderMap => _placeholderMap;
    }
}
