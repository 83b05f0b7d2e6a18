// Stand-in for AvalonEdit's HighlightingManager: keeps the registered highlighting definitions by name.
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public class HighlightingManager : IHighlightingDefinitionReferenceResolver
    {
        private readonly Dictionary<string, IHighlightingDefinition> definitionsByName = new Dictionary<string, IHighlightingDefinition>();

        public static HighlightingManager Instance { get; } = new HighlightingManager();

        /// <summary>
        /// The extensions are ignored here, and Instance starts with no definitions, unlike
        /// AvalonEdit's manager, which comes with its built-in ones.
        /// </summary>
        public void RegisterHighlighting(string name, string[] extensions, IHighlightingDefinition highlighting)
        {
            lock (definitionsByName)
            {
                definitionsByName[name] = highlighting;
            }
        }

        public IHighlightingDefinition GetDefinition(string name)
        {
            lock (definitionsByName)
            {
                definitionsByName.TryGetValue(name, out var definition);
                return definition;
            }
        }
    }
}
