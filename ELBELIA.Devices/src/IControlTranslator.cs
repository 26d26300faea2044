/*
 * Pulls a control byte out of the raw bytes of a command or of a reply.
 */
namespace ELBELIA.Devices
{
    public interface IControlTranslator
    {
        byte GetControlFromCommand(byte[] data);
        byte GetControlFromReply(byte[] data);
    }
}
