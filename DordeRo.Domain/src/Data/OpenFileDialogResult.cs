/*
 * Pairs a chosen file's name with its path. Both are set by the only constructor, though the
 * setters remain public.
 */
namespace DordeRo.Domain.Data
{
    public class OpenFileDialogResult
    {
        public string FileName { get; set; }
        public string FilePath { get; set; }

        public OpenFileDialogResult(string fileName, string filePath)
        {
            FileName = fileName;
            FilePath = filePath;
        }
    }
}
