/*
 * Declares a disposable file-transfer connection, configured through a Parameters dictionary, that
 * opens and closes and copies, moves or deletes files.
 */
using System;
using System.Collections;

namespace BRABEVIO.ProcessCommon.IO.FileTransfer
{
	public interface IFileTransfer : IDisposable
	{
        IDictionary Parameters { get; set; }
        void OpenConnection();
        void CloseConnection();
        void CopyFile(string filenameFrom, string filenameTo, bool overwrite);
        void DeleteFile(string filenameFrom);
        void MoveFile(string filenameFrom, string filenameTo, bool overwrite);
    }
}
