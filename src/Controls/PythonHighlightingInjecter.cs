/*
 * Builds a Python syntax-highlighting definition for AvalonEdit from an XSHD document held in a
 * string. It registers the definition with the shared HighlightingManager under the name Python
 * for .py and .pyw files. AvalonEditor's static constructor calls InjectPythonHighLighting, so the
 * definition exists before any editor sets its highlighting.
 */
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using System.IO;
using System.Xml;

namespace quant.Controls
{
    class PythonHighlightingInjecter
    {
        /// <summary>
        /// In this verbatim string a doubled double quote stands for one quote, so the six-quote
        /// Begin and End tags mean a triple double quote and the two-quote tags mean one double
        /// quote. The XML attributes are delimited by single quotes.
        /// </summary>
        private static readonly string pythonDefinition = @"<?xml version='1.0'?>
            <SyntaxDefinition name='Python' extensions='.py;.pyw' xmlns='http://icsharpcode.net/sharpdevelop/syntaxdefinition/2008'>
	            <Color name='Comment' foreground='Green' exampleText='# comment' />
	            <Color name='String' foreground='Gray' exampleText='name = ""abc""'/>
	            <Color name='MethodCall' foreground='Purple' exampleText='def Hello()'/>
	            <Color name='NumberLiteral' foreground='DarkBlue' exampleText='3.1415f'/>
	            <Color name='Keywords' fontWeight='bold' foreground='Blue' exampleText='if'/>

	            <Property name='DocCommentMarker' value='///' />

	            <RuleSet name='CommentMarkerSet'>
		            <Keywords fontWeight='bold' foreground='Red'>
			            <Word>TODO</Word>
			            <Word>FIXME</Word>
		            </Keywords>
		            <Keywords fontWeight='bold' foreground='#E0E000'>
			            <Word>HACK</Word>
			            <Word>UNDONE</Word>
		            </Keywords>
	            </RuleSet>

	            <RuleSet>
		            <Span color='Comment' ruleSet='CommentMarkerSet'>
			            <Begin>\#</Begin>
		            </Span>

		            <Span color='String' multiline='true'>
			            <Begin>'''</Begin>
			            <End>'''</End>
		            </Span>
		            <Span color='String' multiline='true'>
			            <Begin>""""""</Begin>
			            <End>""""""</End>
		            </Span>

		            <Span color='String'>
			            <Begin>""</Begin>
			            <End>""</End>
			            <RuleSet>
				            <Span begin='\\' end='.'/>
			            </RuleSet>
		            </Span>
		            <Span color='String'>
			            <Begin>'</Begin>
			            <End>'</End>
			            <RuleSet>
				            <Span begin='\\' end='.'/>
			            </RuleSet>
		            </Span>

		            <Keywords color='Keywords'>
			            <Word>and</Word>
			            <Word>as</Word>
			            <Word>assert</Word>
			            <Word>break</Word>
			            <Word>class</Word>
			            <Word>continue</Word>
			            <Word>def</Word>
			            <Word>del</Word>
			            <Word>elif</Word>
			            <Word>else</Word>
			            <Word>except</Word>
			            <Word>exec</Word>
			            <Word>False</Word>
			            <Word>finally</Word>
			            <Word>for</Word>
			            <Word>from</Word>
			            <Word>global</Word>
			            <Word>if</Word>
			            <Word>import</Word>
			            <Word>in</Word>
			            <Word>is</Word>
			            <Word>lambda</Word>
			            <Word>None</Word>
			            <Word>nonlocal</Word>
			            <Word>not</Word>
			            <Word>or</Word>
			            <Word>pass</Word>
			            <Word>print</Word>
			            <Word>raise</Word>
			            <Word>return</Word>
			            <Word>True</Word>
			            <Word>try</Word>
			            <Word>while</Word>
			            <Word>with</Word>
			            <Word>yield</Word>
			            <Word>async</Word>
			            <Word>await</Word>
		            </Keywords>

		            <Rule color='MethodCall'>
			            \b
			            [\d\w_]+  # an identifier
			            (?=\s*\() # followed by (
		            </Rule>
		            <Rule color='NumberLiteral'>
			            \b0[xX][0-9a-fA-F]+  # hex number
			            |
			            (	\b\d+(\.[0-9]+)?   #number with optional floating point
			            |	\.[0-9]+           #or just starting with floating point
			            )
			            ([eE][+-]?[0-9]+)? # optional exponent
		            </Rule>
	            </RuleSet>
            </SyntaxDefinition>";


        public static void InjectPythonHighLighting()
        {
            // The text is written into an in-memory stream and flushed so the XML reader receives
            // all of it.
            var stream = new MemoryStream();
            var writer = new StreamWriter(stream);
            writer.Write(pythonDefinition);
            writer.Flush();
            // Writing leaves the position at the end, so the stream is rewound, or the reader
            // would find nothing to read.
            stream.Position = 0;
            // Passing the manager as the resolver lets the definition refer to other definitions
            // that are already registered.
            var highlighting = HighlightingLoader.Load(new XmlTextReader(stream), HighlightingManager.Instance);
            // Registered both by name and by extension, so a lookup by either one returns this
            // definition.
            HighlightingManager.Instance.RegisterHighlighting("Python", new[] { ".py", ".pyw" }, highlighting);
        }
    }
}
