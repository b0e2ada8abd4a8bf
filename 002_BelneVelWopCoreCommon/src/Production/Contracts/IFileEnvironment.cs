using System.Collections.Generic;
using System.IO;

namespace BelneVel.WopCore.Common.Production.Contracts
{
    public interface IFileEnvironment
    {
        /// <summary>
        /// Creates a directory at the given path.
        /// </summary>
        void CreateDirectory(string path);

        /// <summary>
        /// Deletes a directory and its content.
        /// </summary>
        /// <param name="path">the folder to delete</param>
        void DeleteDirectory(string path);

        /// <summary>
        /// Moves directory content into another directory.
        /// </summary>
        /// <param name="sourcePath">the folder to move</param>
        /// <param name="targetPath">the folder to be moved in</param>
        void MoveDirectory(string sourcePath, string targetPath);

        /// <summary>
        /// Has the same parameters as Directory.GetFiles, so an implementation can forward to it or
        /// redirect it.
        /// </summary>
        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);
        /// <summary>
        /// Lists subdirectories that match the pattern, with the same parameters as
        /// Directory.GetDirectories.
        /// </summary>
        string[] GetDirectories(string path, string searchPattern, SearchOption searchOption);

        /// <summary>
        /// Tells whether a directory exists at the given path.
        /// </summary>
        bool DirectoryExists(string path);

        /// <summary>
        /// Determines whether a file in a given path exists.
        /// </summary>
        /// <param name="path">the file path</param>
        /// <returns>True if the file exists</returns>
        bool FileExists(string path);

        /// <summary>
        /// Deletes a file located at a given path.
        /// </summary>
        /// <param name="path">the file path</param>
        void DeleteFile(string path);

        /// <summary>
        /// Moves a file located at a given path to somwhere else.
        /// </summary>
        /// <param name="sourcePath">the file path</param>
        /// <param name="targetPath">the path to the destination</param>
        void MoveFile(string sourcePath, string targetPath);

        /// <summary>
        /// Sets or changes attributes stored in the file at the given path, as KrlHelpers does for
        /// text.
        /// </summary>
        void AddOrChangeParamAttributes(string path, params KeyValuePair<string, string>[] attributes);
        /// <summary>
        /// Reads the requested attributes from the file at the given path.
        /// </summary>
        IDictionary<string, string> GetParamAttributes(string path, params string[] attributeKeys);
    }
}
