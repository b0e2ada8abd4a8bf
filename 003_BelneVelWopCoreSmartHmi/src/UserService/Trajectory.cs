/*
 * Describes a trajectory source file for display. From the path it derives Name (file name without
 * extension) and KrcPath (full path without extension), and reads module information through
 * KRCFileInfo. For example, "C:\R1\Weld.src" gives Name "Weld" and KrcPath "C:\R1\Weld". Refresh
 * then picks the titles: a resource string selected by CommentKey wins, otherwise the module
 * comment is used, trimmed. With a comment, PrimaryTitle is the comment and SecondTitle the name;
 * without one, PrimaryTitle is the name and SecondTitle is empty.
 */
using System;
using System.Text;
using System.IO;
using BelneVel.KRL;
using BelneVel.Common.ResourceAccess;
using BelneVel.KrcFileLib;
using BelneVel.CoreUtil.Windows;
using BelneVel.WopCore.Common.Utils;

namespace BelneVel.WopCore.SmartHmi.UserService
{
    /// <summary>
    /// Object Model of a system of User service
    /// </summary>
    public class Trajectory : NotifyPropertyChanged
    {
        string SrcPath;
        KRCFileInfo Krcfileinfo = null;

        internal Trajectory(string srcPath, IIndexedResourceAccessor resources)
        {
            this.Resources = resources;
            this.Refresh(srcPath);
        }

        public IIndexedResourceAccessor Resources
        { get; }

        public string Name
        {
            get; private set;
        }

        public string KrcPath
        {
            get; private set;
        }

        public bool IsSystem
        {
            get; set;
        }

        /// <summary>
        /// Déclare que le programme ne doit pas toucher l'état de la trajectoire (sémaphore DI8)
        /// </summary>
        public bool CanBeAffectByUser
        {
            get; set;
        }

        public string CommentKey
        {
            get; set;
        }

        public bool HasComment
        {
            get; private set;
        }

        public string PrimaryTitle
        {
            get; private set;
        }

        public string SecondTitle
        {
            get; private set;
        }

        public DateTime LastModify
        {
            get; private set;
        }

        /// <summary>
        /// An empty path changes only SrcPath; Name, KrcPath and the file info keep their previous
        /// values.
        /// </summary>
        public void Refresh(string srcPath)
        {
            this.SrcPath = srcPath;
            if (!string.IsNullOrEmpty(SrcPath))
            {
                this.Name = Path.GetFileNameWithoutExtension(SrcPath);
                this.KrcPath = Path.ChangeExtension(SrcPath, null);
                Krcfileinfo = new KRCFileInfo(SrcPath);

            }
            this.Refresh();
        }

        /// <summary>
        /// When CommentKey is set, the file is not read and LastModify is left unchanged.
        /// Exceptions are swallowed, so titles keep their previous values, but the change
        /// notifications still fire.
        /// </summary>
        public void Refresh()
        {
            try
            {

                string comment = "";

                if (!string.IsNullOrEmpty(CommentKey))
                {
                    comment = Resources.GetString(this, CommentKey);
                }
                else if (Krcfileinfo != null && Krcfileinfo.Exists)
                {
                    comment = Krcfileinfo.KRLModulInfo.Comment;
                    LastModify = Krcfileinfo.LastWriteTime;
                    if (!string.IsNullOrEmpty(comment))
                    {
                        comment = comment.Trim();

                    }
                }

                if (string.IsNullOrEmpty(comment))
                {
                    this.PrimaryTitle = Name;
                    this.SecondTitle = "";
                    this.HasComment = false;
                }
                else
                {
                    this.PrimaryTitle = comment;
                    this.SecondTitle = Name;
                    this.HasComment = true;
                }
            }
            catch (Exception)
            {
            }
            FirePropertyChanged("Name", "HasComment", "SecondTitle", "PrimaryTitle");
        }

    }
}
