/*
 * Lets a device take a data position and an identifier setup, and prepare for collection.
 */
namespace ELBELIA.Devices
{
    public interface ICollectionAware
    {
        DataPosition DataPosition { get; set; }
        IdentifierConfiguration Identifiers { get; set; }
        void SetupForCollect();
    }
}
