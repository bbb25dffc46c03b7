/*
 * Holds a command's name plus the request and reply text that Protocol records for it.
 */
namespace LANNOTRA
{
    //what one command did
    public struct CmdDebug
    {
        public string name;
        public string sent;
        public string received;

        public CmdDebug(string cmdName)
        {
            name = cmdName;
            sent = string.Empty;
            received = string.Empty;
        }
    }
}
