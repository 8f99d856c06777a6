using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VagabondK;

namespace Talletro.Client;

/// <summary>
/// Provides common functionality for <see cref="O:Microsoft.Win32.OpenFileDialog" /> and <see cref="O:Microsoft.Win32.SaveFileDialog" />.
/// </summary>
/// <remarks>This class is abstract. You can not instantiate it.</remarks>
public abstract class FileDialog : NotifyPropertyChangeObject
{
    /// <summary>
    /// Displays the dialog box.
    /// </summary>
    /// <returns>true if the user clicks OK; false if the user cancels. If the result is true, information for the selected file can be found in the <see cref="P:Microsoft.Win32.FileDialog.FileName" />, <see cref="P:Microsoft.Win32.FileDialog.FileNames" />, <see cref="P:Microsoft.Win32.FileDialog.SafeFileName" /> or <see cref="P:Microsoft.Win32.FileDialog.SafeFileNames" />  property of the dialog box.</returns>
    public abstract Task<bool?> ShowDialogAsync();

    /// <summary>
    /// Gets or sets a value indicating whether the dialog box automatically appends an extension to a file name if the user omits an extension.
    /// </summary>
    /// <value>true if the dialog box automatically adds an extension to a file name if the user omits the extension; otherwise, false. The default value is false.</value>
    public bool AddExtension
    {
        // Each option is kept in the observable object's value store, so setting it raises a
        // change notification for binding. The argument to Get is the value returned before the
        // option is first set.
        get => Get(false);
        set => Set(value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the dialog box displays a warning if the user specifies a file name that does not exist.
    /// </summary>
    /// <value>true if the dialog box displays a warning if the user specifies a file name that does not exist; otherwise, false. The default value is false.</value>
    public virtual bool CheckFileExists
    {
        get => Get(false);
        set => Set(value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the dialog box displays a warning if the user specifies a path that does not exist.
    /// </summary>
    /// <value>true if the dialog box displays a warning when the user specifies a path that does not exist; otherwise, false. The default value is false.</value>
    public bool CheckPathExists
    {
        get => Get(false);
        set => Set(value);
    }

    /// <summary>
    /// Gets or sets the default file name extension.
    /// </summary>
    /// <value>The default file name extension. The default value is an empty string ("").</value>
    public string DefaultExt
    {
        get => Get(string.Empty);
        set => Set(value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the dialog box returns <see cref="P:System.IO.FileStream.SafeFileHandle" /> , otherwise returns as NTFS symbolic link.
    /// </summary>
    /// <value>true if the dialog box returns <see cref="P:System.IO.FileStream.SafeFileHandle" /> ; otherwise, false. The default value is false.</value>
    public bool DereferenceLinks
    {
        get => Get(false);
        set => Set(value);
    }

    /// <summary>
    /// Gets or sets a string containing the full path of the file selected in a <see cref="O:Microsoft.Win32.FileDialog" />.
    /// </summary>
    /// <value>A string that is the full path of the file selected in the dialog box. The default value is an empty string ("").</value>
    public string FileName
    {
        get => Get(string.Empty);
        set => Set(value);
    }

    /// <summary>
    /// Gets or sets the filter string that determines what types of files are displayed from either a <see cref="O:Microsoft.Win32.OpenFileDialog" /> or a <see cref="O:Microsoft.Win32.SaveFileDialog" />.
    /// </summary>
    /// <value>The file filter string, which determines the choices that appear in the "Files of type" or "Save as type" box. The default value is an empty string ("").</value>
    public string Filter
    {
        get => Get(string.Empty);
        set => Set(value);
    }

    /// <summary>
    /// Gets or sets the index of the filter currently selected.
    /// </summary>
    /// <value>A value that corresponds to the index of the selected item in the file filter. The default is 1, which selects the first file filter.</value>
    public int FilterIndex
    {
        // The index counts from 1, matching the documented default that selects the first filter.
        get => Get(1);
        set => Set(value);
    }

    /// <summary>
    /// Gets or sets the initial directory displayed by the dialog box.
    /// </summary>
    /// <value>The initial directory that is displayed by a dialog box. The default value is an empty string ("").</value>
    public string InitialDirectory
    {
        get => Get(string.Empty);
        set => Set(value);
    }

    /// <summary>
    /// Gets or sets a string to be displayed in the title bar of the dialog box.
    /// </summary>
    /// <value>The string displayed in the title bar of the dialog box. The default value is an empty string ("").</value>
    public string Title
    {
        get => Get(string.Empty);
        set => Set(value);
    }

    /// <summary>
    /// Gets or sets a value indicating whether the dialog box accepts only valid Win32 file names.
    /// </summary>
    /// <value>true if the dialog box accepts only valid Win32 file names; otherwise, false. The default value is false.</value>
    public bool ValidateNames
    {
        get => Get(false);
        set => Set(value);
    }

    /// <summary>
    /// Gets a list containing one file name for each file selected.
    /// </summary>
    /// <value>An array of type string containing the file name of each selected file.</value>
    public string[] FileNames
    {
        // The default is a factory, so each dialog gets its own one-element array holding an empty
        // string rather than an empty array; code checking for no selection has to look for that
        // empty entry.
        get => Get(() => new string[] { string.Empty });
        set => Set(value);
    }

    /// <summary>
    /// Gets the file name and extension for the file selected in the dialog box. The file name does not include the path.
    /// </summary>
    /// <value>The file name and extension for the file selected in the dialog box. The default value is an empty string ("").</value>
    public string SafeFileName
    {
        get => Get(string.Empty);
        set => Set(value);
    }

    /// <summary>
    /// Gets an array of the file names and extensions of the files selected in the dialog box. The file names do not include the path.
    /// </summary>
    /// <value>An array of the file names and extensions of all selected files in the dialog box. The default value is an empty string array ({""}).</value>
    public string[] SafeFileNames
    {
        // This uses the same per-instance factory default as FileNames, a single empty entry.
        get => Get(() => new string[] { string.Empty });
        set => Set(value);
    }
}
