// Stand-in for the Office programs Word and PowerPoint (Microsoft.Office.Interop.Word,
// .PowerPoint) that the search opens attachments with: the types it names, compiled into
// the add-in as embedded interop types are. None of the programs is installed here, so creating
// one fails as COM activation of an unregistered class does.
using System.Collections;
using System.Runtime.InteropServices;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Word
{
    public interface _Application { Documents Documents { get; } }

    public class Application : _Application
    {
        public Application() { throw new COMException("Class not registered: Word.Application"); }
        public Documents Documents { get { return null; } }
    }

    public interface Documents
    {
        Document Open(object FileName, object ConfirmConversions = null, object ReadOnly = null, object AddToRecentFiles = null, object PasswordDocument = null, object PasswordTemplate = null, object Revert = null, object WritePasswordDocument = null, object WritePasswordTemplate = null, object Format = null, object Encoding = null, object Visible = null);
    }

    public interface _Document { void Close(object SaveChanges = null, object OriginalFormat = null, object RouteDocument = null); }
    public interface Document : _Document { Paragraphs Paragraphs { get; } }
    public interface Paragraphs : IEnumerable { }
    public interface Paragraph { Range Range { get; } }
    public interface Range { string Text { get; } }
}

namespace Microsoft.Office.Interop.PowerPoint
{
    public interface _Application { Presentations Presentations { get; } }

    public class Application : _Application
    {
        public Application() { throw new COMException("Class not registered: PowerPoint.Application"); }
        public Presentations Presentations { get { return null; } }
    }

    public interface Presentations { Presentation Open(string FileName, MsoTriState ReadOnly, MsoTriState Untitled, MsoTriState WithWindow); }
    public interface Presentation { Slides Slides { get; } void Close(); }
    public interface Slides : IEnumerable { }
    public interface Slide { Shapes Shapes { get; } }
    public interface Shapes : IEnumerable { }
    public interface Shape { MsoTriState HasTextFrame { get; } TextFrame TextFrame { get; } }
    public interface TextFrame { MsoTriState HasText { get; } TextRange TextRange { get; } }
    public interface TextRange { string Text { get; } }
}
