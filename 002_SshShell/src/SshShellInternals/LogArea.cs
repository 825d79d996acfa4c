/*
 * Defines three internal log categories, numbered zero to two by default.
 */
namespace SshShellInternals
{
    internal enum LogArea
    {
        
        Info,
        
        Command,
        
        Response,
    }
}
