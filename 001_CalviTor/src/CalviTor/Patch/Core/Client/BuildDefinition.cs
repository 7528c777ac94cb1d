using System.Collections.Generic;
using System.Linq;
using CalviTor.Patch.Core.Client.IO;

namespace CalviTor.Patch.Core.Client
{
    /// <summary>
    /// The files of one build (its build.json). Which language-tagged files an install takes is
    /// set by UpdateCustomizedEntrySubset; until then only untagged files are in the subset.
    /// </summary>
    public class BuildDefinition
    {
        public List<FileDefinition> Entries { get; set; } = new List<FileDefinition>();

        private string[] _gameLanguages = new string[0];
        private string[] _audioLanguages = new string[0];

        /// <summary>
        /// With append the given languages are added to the current ones; otherwise they replace
        /// them.
        /// </summary>
        public void UpdateCustomizedEntrySubset(string[] gameLanguages, string[] audioLanguages, bool append)
        {
            _gameLanguages = append ? _gameLanguages.Union(gameLanguages).ToArray() : gameLanguages;
            _audioLanguages = append ? _audioLanguages.Union(audioLanguages).ToArray() : audioLanguages;
        }

        public List<FileDefinition> GetEntrySubset()
        {
            return Entries.Where(e =>
                (string.IsNullOrEmpty(e.GameLanguage) || _gameLanguages.Contains(e.GameLanguage)) &&
                (string.IsNullOrEmpty(e.AudioLanguage) || _audioLanguages.Contains(e.AudioLanguage))).ToList();
        }
    }
}
