// Stand-in for AvalonEdit's HighlightingLoader: reads an XSHD syntax definition into a definition
// known by its name (the stand-in editor does not colour text).
using System.Xml;
using System.Xml.Linq;

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        public static IHighlightingDefinition Load(XmlReader reader, IHighlightingDefinitionReferenceResolver resolver)
        {
            var root = XDocument.Load(reader).Root;
            return new XshdDefinition((string)root.Attribute("name"));
        }

        private sealed class XshdDefinition : IHighlightingDefinition
        {
            public XshdDefinition(string name)
            {
                Name = name;
            }

            public string Name { get; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
