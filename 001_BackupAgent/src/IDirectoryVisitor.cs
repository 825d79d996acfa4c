using System.IO;

namespace BackupAgent
{
    //VISITOR: what DirectoryTraverser does with each directory and file it walks
    interface IDirectoryVisitor
    {
        bool EnterDirectory(DirectoryInfo dirInfo, Logger logger, Settings settings, SftpConnection client, string[] includes, DirectoryInfo sourceTree);

        void VisitFile(FileInfo fileInfo, Logger logger, Settings settings, SftpConnection client, string[] includes, DirectoryInfo sourceTree);
    }
}
