/*
 * Defines a TextDocument attached property so that a RadSyntaxEditor's Document can be bound from
 * XAML. GetTextDocument and SetTextDocument are the standard accessors. Each time the attached
 * value changes, OnDocumentChanged copies the new document into the editor.
 */
using System.Windows;
using Telerik.Windows.Controls;
using Telerik.Windows.SyntaxEditor.Core.Text;

namespace QualeBex.Core
{
    public class SyntaxEditorAttachedProperties
    {
        public static readonly DependencyProperty TextDocumentProperty = DependencyProperty.RegisterAttached("TextDocument", typeof(TextDocument), typeof(SyntaxEditorAttachedProperties),
            new PropertyMetadata(OnDocumentChanged));

        public static TextDocument GetTextDocument(DependencyObject obj)
        {
            return (TextDocument)obj.GetValue(TextDocumentProperty);
        }

        public static void SetTextDocument(DependencyObject obj, TextDocument value)
        {
            obj.SetValue(TextDocumentProperty, value);
        }

        private static void OnDocumentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The as cast gives null for a target that is not a RadSyntaxEditor, and the
            // assignment below then throws. A null new value sets Document to null.
            RadSyntaxEditor editor = d as RadSyntaxEditor;
            TextDocument document = e.NewValue as TextDocument;

            editor.Document = document;
        }
    }
}
