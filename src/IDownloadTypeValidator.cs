/*
 * Contract that accepts or rejects a download by its file extension.
 */
namespace Downloads
{
    public interface IDownloadTypeValidator
    {
        bool Validate(string fileExtension);
    }
}
