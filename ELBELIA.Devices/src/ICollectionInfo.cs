/*
 * Supplies collection text and an image path for display.
 */
namespace ELBELIA.Devices
{
    public interface ICollectionInfo
    {
        string CollectionVerbage { get; }
        string CollectionImagePath { get; }
    }
}
