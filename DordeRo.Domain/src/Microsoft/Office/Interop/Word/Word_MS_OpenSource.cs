/*
 * Declares a local subset of Word's COM automation types: the application and its document
 * collection, documents, ranges, selections, windows, content controls, shapes and the enums used
 * for fixed-format export. Each interface is ComImport with Word's interface GUID, and
 * TypeIdentifier lets the runtime treat it as equivalent to a same-named type declared or embedded
 * in another assembly. Methods marked InternalCall have no managed body; the runtime forwards each
 * call to Word through COM interop. DispId binds each member to Word's dispatch identifier, and
 * MarshalAs fixes how strings, interfaces and variants cross the boundary. Members chain from
 * Application through Documents.Open to a Document, then on to ranges, the active window's
 * selection, content controls and export.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Word
{

    /// <summary>
    /// For enums, equivalence is matched on the scope string and the full Word type name given
    /// here, so both must stay unchanged. Member values must equal Word's own numbers because they
    /// reach Word as plain integers.
    /// </summary>
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdContentControlType")]
    [Guid("D837E0A6-EB0E-3F7F-B8BE-9C0F05401CCD")]
    public enum WdContentControlType
    {
        wdContentControlRichText = 0,
        wdContentControlText = 1,
        wdContentControlPicture = 2,
        wdContentControlComboBox = 3,
        wdContentControlDropdownList = 4,
        wdContentControlBuildingBlockGallery = 5,
        wdContentControlDate = 6,
        wdContentControlGroup = 7,
        wdContentControlCheckBox = 8,
        wdContentControlRepeatingSection = 9,
    }

    /// <summary>
    /// Only Documents is declared, so the application object exposes nothing else through this
    /// interface.
    /// </summary>
    [Guid("00020970-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface Application
    {
        [DispId(6)]
        Documents Documents
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(6)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [Guid("0002096B-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface Document
    {
        [DispId(20)]
        Characters Characters
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(20)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(34)]
        Window ActiveWindow
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(34)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(29)]
        StoryRanges StoryRanges
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(29)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Every argument is an optional VARIANT passed by ref. C# lets callers omit such ref
        /// arguments on a COM method, and an omitted one reaches Word as a missing value, so Word
        /// uses its own default.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1105)]
        void Close([In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveChanges, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object OriginalFormat, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object RouteDocument);

        /// <summary>
        /// Unlike Close, all fourteen arguments are required and passed by value, so a caller must
        /// supply each one. The output path goes as a BSTR, and the enum arguments take the values
        /// declared below.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(552)]
        void ExportAsFixedFormat([In][MarshalAs(UnmanagedType.BStr)] string OutputFileName, [In] WdExportFormat ExportFormat, [In] bool OpenAfterExport, [In] WdExportOptimizeFor OptimizeFor, [In] WdExportRange Range, [In] int From, [In] int To, [In] WdExportItem Item, [In] bool IncludeDocProps, [In] bool KeepIRM, [In] WdExportCreateBookmarks CreateBookmarks, [In] bool DocStructureTags, [In] bool BitmapMissingFonts, [In] bool UseISO19005_1);
    }

    /// <summary>
    /// Has no members; InlineShapes.AddPicture is the only place it appears, as that method's
    /// return type.
    /// </summary>
    [Guid("000209A8-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface InlineShape
    {
    }

    [Guid("0002096C-0000-0000-C000-000000000046")]
    [DefaultMember("Item")]
    [TypeIdentifier]
    [ComImport]
    public interface Documents : IEnumerable
    {
        /// <summary>
        /// FileName is the only required argument, and the other fifteen may be omitted. It is
        /// still a ref VARIANT, but C# allows passing a value such as a path string to a COM ref
        /// parameter without ref.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(19)]
        [return: MarshalAs(UnmanagedType.Interface)]
        Document Open([In][MarshalAs(UnmanagedType.Struct)] ref object FileName, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object ConfirmConversions, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object ReadOnly, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object AddToRecentFiles, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object PasswordDocument, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object PasswordTemplate, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Revert, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object WritePasswordDocument, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object WritePasswordTemplate, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Format, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Encoding, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Visible, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object OpenAndRepair, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object DocumentDirection, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object NoEncodingDialog, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object XMLTransform);
    }

    [Guid("0002095E-0000-0000-C000-000000000046")]
    [DefaultMember("Text")]
    [TypeIdentifier]
    [ComImport]
    public interface Range
    {
        /// <summary>
        /// Dispatch identifier 0 is the COM default value, which matches DefaultMember("Text"), so
        /// late-bound use of the range itself reads or writes its text.
        /// </summary>
        [DispId(0)]
        string Text
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        [DispId(311)]
        ShapeRange ShapeRange
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(311)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(319)]
        InlineShapes InlineShapes
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(319)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [DispId(320)]
        Range NextStoryRange
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(320)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Makes this range the current selection, which the window's Selection members such as
        /// Copy then act on.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(65535)]
        void Select();

        [DispId(424)]
        ContentControls ContentControls
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(424)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [DefaultMember("Item")]
    [Guid("000209A9-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface InlineShapes : IEnumerable
    {
        /// <summary>
        /// FileName is a plain BSTR. LinkToFile, SaveWithDocument and Range are optional VARIANTs
        /// that may be omitted.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(100)]
        [return: MarshalAs(UnmanagedType.Interface)]
        InlineShape AddPicture([In][MarshalAs(UnmanagedType.BStr)] string FileName, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object LinkToFile, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object SaveWithDocument, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Range);
    }

    [DefaultMember("Item")]
    [TypeIdentifier]
    [Guid("0002095D-0000-0000-C000-000000000046")]
    [ComImport]
    public interface Characters : IEnumerable
    {
        /// <summary>
        /// Returns a Range for the collection's last character.
        /// </summary>
        [DispId(4)]
        Range Last
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [Guid("EE95AFE3-3026-4172-B078-0E79DAB5CC3D")]
    [TypeIdentifier]
    [ComImport]
    public interface ContentControl
    {
        [DispId(1)]
        Range Range
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// DeleteContents has a C# default of false, so a bare Delete() call sends false to Word.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(8)]
        void Delete([In] bool DeleteContents = false);

        /// <summary>
        /// The title can be read and written, both as a BSTR.
        /// </summary>
        [DispId(12)]
        string Title
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(12)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    [Guid("147553BC-4DC5-3681-A445-D1C4BEA414AD")]
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdExportOptimizeFor")]
    public enum WdExportOptimizeFor
    {
        wdExportOptimizeForPrint = 0,
        wdExportOptimizeForOnScreen = 1,
    }

    [Guid("000209B2-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface TextFrame
    {
        [DispId(1001)]
        Range TextRange
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1001)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [TypeIdentifier]
    [Guid("00020975-0000-0000-C000-000000000046")]
    [DefaultMember("Text")]
    [ComImport]
    public interface Selection
    {
        [DispId(0)]
        string Text
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }

        /// <summary>
        /// Copy and Paste act on the current selection, so a Range must be selected before copying
        /// it this way.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(120)]
        void Copy();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(121)]
        void Paste();

        /// <summary>
        /// Extends the selection to the whole story that contains it.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(524)]
        void WholeStory();

        [DispId(1034)]
        ContentControls ContentControls
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(1034)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }

    [Guid("00020962-0000-0000-C000-000000000046")]
    [DefaultMember("Caption")]
    [ComImport]
    [TypeIdentifier]
    public interface Window
    {
        [DispId(4)]
        Selection Selection
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(4)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        /// <summary>
        /// Caption is dispatch identifier 0, matching the interface's DefaultMember.
        /// </summary>
        [DispId(0)]
        string Caption
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [return: MarshalAs(UnmanagedType.BStr)]
            get;
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(0)]
            [param: In]
            [param: MarshalAs(UnmanagedType.BStr)]
            set;
        }
    }

    [Guid("804CD967-F83B-432D-9446-C61A45CFEFF0")]
    [DefaultMember("Item")]
    [TypeIdentifier]
    [ComImport]
    public interface ContentControls : IEnumerable
    {
        /// <summary>
        /// This GetEnumerator hides the one inherited from IEnumerable and binds to COM's standard
        /// enumeration identifier. The custom marshaler wraps Word's IEnumVARIANT as a managed
        /// IEnumerator, so foreach works over the controls.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();

        /// <summary>
        /// Type becomes rich text when omitted. Range is an optional VARIANT and may be left out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ContentControl Add([In][Optional][DefaultParameterValue(WdContentControlType.wdContentControlRichText)] WdContentControlType Type, [In][Optional][MarshalAs(UnmanagedType.Struct)] ref object Range);
    }

    [Guid("5D7E6F43-3E57-353C-95E1-52E9783BE2BE")]
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdExportFormat")]
    public enum WdExportFormat
    {
        /// <summary>
        /// Values start at 17 to match Word's constants, so default(WdExportFormat), which is 0,
        /// names no member.
        /// </summary>
        wdExportFormatPDF = 17,
        wdExportFormatXPS = 18,
    }

    [Guid("D67854FC-9A45-33F6-A4D3-DC0002A53CE9")]
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdExportItem")]
    public enum WdExportItem
    {
        wdExportDocumentContent = 0,
        /// <summary>
        /// The values skip from 0 to 7 because they mirror Word's numbers, not a consecutive
        /// sequence.
        /// </summary>
        wdExportDocumentWithMarkup = 7,
    }

    [Guid("000209B5-0000-0000-C000-000000000046")]
    [DefaultMember("Item")]
    [TypeIdentifier]
    [ComImport]
    public interface ShapeRange : IEnumerable
    {
        /// <summary>
        /// Declares only enumeration, marshalled the same way as in ContentControls, so shapes come
        /// back as object and must be cast, for example to Shape.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdExportRange")]
    [Guid("20D65698-7CDC-3A68-A83D-D52A76FEA1A4")]
    public enum WdExportRange
    {
        wdExportAllDocument = 0,
        wdExportSelection = 1,
        wdExportCurrentPage = 2,
        /// <summary>
        /// The values must match Word's own numbers.
        /// </summary>
        wdExportFromTo = 3,
    }

    [Guid("42A64EC8-BC68-3DBC-8BF0-58A8CBA4AB3E")]
    [TypeIdentifier("00020905-0000-0000-c000-000000000046", "Microsoft.Office.Interop.Word.WdExportCreateBookmarks")]
    public enum WdExportCreateBookmarks
    {
        wdExportCreateNoBookmarks = 0,
        wdExportCreateHeadingBookmarks = 1,
        wdExportCreateWordBookmarks = 2,
    }

    [DefaultMember("Item")]
    [TypeIdentifier]
    [Guid("0002098C-0000-0000-C000-000000000046")]
    [ComImport]
    public interface StoryRanges : IEnumerable
    {
        /// <summary>
        /// Enumeration is the only member; each item comes back as object and must be cast to Range
        /// to reach its Text or NextStoryRange.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }

    [Guid("000209A0-0000-0000-C000-000000000046")]
    [TypeIdentifier]
    [ComImport]
    public interface Shape
    {
        /// <summary>
        /// TextFrame is the only member, so a shape's text is reached through TextFrame.TextRange.
        /// </summary>
        [DispId(121)]
        TextFrame TextFrame
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [DispId(121)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
    }
}
