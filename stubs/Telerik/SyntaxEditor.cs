// Plain stand-in for Telerik UI for WPF (commercial, not served by any registry): only the members QualeBex calls; it does not behave like the real controls.
// Syntax editor document and taggers. The document only keeps its text; taggers colour nothing.
using System.Collections.Generic;
using Telerik.Windows.Controls;

namespace Telerik.Windows.SyntaxEditor.Core.Text
{
    public class TextDocument
    {
        private string text;

        public TextDocument()
            : this(string.Empty)
        {
        }

        public TextDocument(string text)
        {
            this.text = text ?? string.Empty;
        }

        public TextSnapshot CurrentSnapshot
        {
            get
            {
                return new TextSnapshot(text);
            }
        }

        public void Insert(int position, string value)
        {
            text = text.Insert(position, value ?? string.Empty);
        }

        public override string ToString()
        {
            return text;
        }
    }

    public class TextSnapshot
    {
        private readonly string text;

        internal TextSnapshot(string text)
        {
            this.text = text;
        }

        public string GetText()
        {
            return text;
        }
    }
}

namespace Telerik.Windows.Controls.SyntaxEditor.Taggers
{
    public interface ITagger
    {
    }

    public class SqlTagger : ITagger
    {
        public SqlTagger(RadSyntaxEditor editor)
        {
        }
    }

    public class TaggersRegistry
    {
        private readonly List<ITagger> taggers = new List<ITagger>();

        public void RegisterTagger(ITagger tagger)
        {
            taggers.Add(tagger);
        }
    }
}
