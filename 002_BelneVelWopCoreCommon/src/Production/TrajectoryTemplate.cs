using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using BelneVel.WopCore.Common.Properties;

namespace BelneVel.WopCore.Common.Production
{
    /// <summary>
    /// Trajectory template
    /// </summary>
    public class TrajectoryTemplate
    {
        /// <summary>
        /// The preview image is loaded once, on the first read of Image (WPF only); a changed image
        /// file is picked up only when a new template object is built.
        /// </summary>
        internal TrajectoryTemplate(DataProduction dataBase, string name)
        {
            DataBase = dataBase;
            Name = name;
        }

        private DataProduction DataBase { get; }

        /// <summary>
        /// The name of trajectory template.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The image representation of trajectory.
        /// </summary>
        public System.Windows.Media.ImageSource Image
        {
            get
            {
                if (image == null) LoadImage();
                return (System.Windows.Media.ImageSource)(image ?? defaultImage);
            }
        }

        /// <summary>
        /// Gets the full file path to the template, without extension.
        /// </summary>
        public string SourceFilePath => Path.Combine(DataBase.DataFolder, "TrajectoriesTemplates", Name);

      

        /// <summary>
        /// Gets the path to the template. 
        /// </summary>
        /// <returns>The full file path to the template files, without extension.</returns>
        /// <remarks>If no template with the given name exist, the path of the default template will be returned.</remarks>
        public string GetTemplateSourceFilePath()
        {
            // Only the .src file decides whether the template exists; a lone .dat file does not
            // count.
            var path = SourceFilePath+".src";

            if (!File.Exists(path))
            {
                if (!string.IsNullOrEmpty(DataBase.DefaultTemplatePath))
                {
                    // When the named template has no .src file, the default template path is used
                    // instead; if that is also empty, the missing path is returned unchanged.
                    path = Path.ChangeExtension(DataBase.DefaultTemplatePath, ".src");
                }
            }
            // Passing null strips the extension, so callers append ".src" or ".dat" themselves.
            var result = Path.ChangeExtension(path,null);
            return result;
        }

        private void LoadImage()
        {
            // The order sets priority: when several images share the name, .png wins over .jpg,
            // and .jpg over .ico.
            var imageFileExtensions = new[] { ".png", ".jpg" , ".ico"};
            var imagesPath = imageFileExtensions.Select(imageext => SourceFilePath + imageext);

            if (imagesPath.Any(imagePath => File.Exists(imagePath)))
            {
                // The cache is static and shared by all templates; it is created on the first
                // template that has an image file.
                if (imagesLibrary == null)
                {
                    imagesLibrary = new Dictionary<string, object>();
                    imagesLibraryTime = new Dictionary<string, DateTime>();

                }

                // The file is checked again here, so an image deleted between the two checks makes
                // First throw.
                var existingPath = imagesPath.First(imagePath => File.Exists(imagePath));

                if (!imagesLibrary.ContainsKey(existingPath))
                {
                    var imageSource = new BitmapImage();

                    using (FileStream stream = File.OpenRead(existingPath))
                    {
                        imageSource.BeginInit();
                        // OnLoad reads the whole stream before it is disposed at the end of the
                        // using block, so the file is not kept locked.
                        imageSource.CacheOption = BitmapCacheOption.OnLoad;
                        imageSource.StreamSource = stream;
                        imageSource.EndInit();
                        // Freezing makes the bitmap read-only and usable from threads other than
                        // the one that created it.
                        imageSource.Freeze();
                    }

                    imagesLibrary.Add(existingPath, imageSource);
                    imagesLibraryTime.Add(existingPath, File.GetLastWriteTimeUtc(existingPath));

                }
                else
                {
                    // The cache key is the path, so a file rewritten in place is detected only
                    // through its last write time and then reloaded.
                    if (imagesLibraryTime[existingPath] != File.GetLastWriteTimeUtc(existingPath))
                    {
                        var imageSource = new BitmapImage();

                        using (FileStream stream = File.OpenRead(existingPath))
                        {
                            imageSource.BeginInit();
                            imageSource.CacheOption = BitmapCacheOption.OnLoad;
                            imageSource.StreamSource = stream;
                            imageSource.EndInit();
                            imageSource.Freeze();
                        }

                        imagesLibrary[existingPath] = imageSource;
                        imagesLibraryTime[existingPath] = File.GetLastWriteTimeUtc(existingPath);
                    }
                }
                image = imagesLibrary[existingPath];
            }
            else
            {
                // The default image is built once from the embedded resource and shared by every
                // template that has no image file.
                if (defaultImage == null)
                {
                    defaultImage = System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(
                        Resources.defaultTraj.GetHbitmap(),
                        IntPtr.Zero, System.Windows.Int32Rect.Empty,
                        BitmapSizeOptions.FromEmptyOptions());
                    ((System.Windows.Media.ImageSource)defaultImage).Freeze();

                }
                image = defaultImage;
            }
            
        }

        static Regex RegexDefDecl = new Regex(@"^\s*DEF\s+(?<Name>[a-z0-9_]*)\s*\(", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        static Regex RegexDefDatDecl = new Regex(@"^\s*DEFDAT\s+(?<Name>[a-z0-9_]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);

        // Held as object (ImageSource) so that the class loads where WPF is missing (Mono).
        private object image;
        private static object defaultImage;
        private static Dictionary<string, object> imagesLibrary;
        private static Dictionary<string, DateTime> imagesLibraryTime;
    }
}
