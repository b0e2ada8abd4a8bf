/*
 * Keeps an observable list of trajectory templates in step with the .src files in the data
 * folder's TrajectoriesTemplates directory, and builds the KRL source and data text for a new
 * module from a template. Until Load runs, DefaultTemplate is null, so GetTrajectoryTemplate
 * returns null for an unknown name. Templates is a read-only view over the private collection, so
 * each add, remove or clear made here reaches whoever watches it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using BelneVel.WopCore.Common.Production.Contracts;

namespace BelneVel.WopCore.Common.Production
{
    public class TrajectoryTemplateRepository
    {
        public TrajectoryTemplateRepository(DataProduction dataBase)
        {
            DataBase = dataBase;
            templates = new ObservableCollection<TrajectoryTemplate>();
            Templates = new ReadOnlyObservableCollection<TrajectoryTemplate>(templates);
        }
        public DataProduction DataBase { get; }

        public TrajectoryTemplate DefaultTemplate { get; private set; }

        public ReadOnlyObservableCollection<TrajectoryTemplate> Templates { get; }
        private readonly ObservableCollection<TrajectoryTemplate> templates;

        /// <summary>
        /// Lookup ignores case, so "Weld" and "WELD" share one template object. The guard keeps
        /// duplicates out, which matters because SingleOrDefault throws when more than one item
        /// matches.
        /// </summary>
        public TrajectoryTemplate AddExistingTrajectoryTemplate(string name)
        {
            var template = Templates.SingleOrDefault(tt => tt.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (template == null)
            {
                template = new TrajectoryTemplate(DataBase,name);
                templates.Add(template);
            }
            return template;
        }

        /// <summary>
        /// Falls back to DefaultTemplate, the "Empty" template rebuilt by each Load, when no name
        /// matches.
        /// </summary>
        public TrajectoryTemplate GetTrajectoryTemplate(string name)
        {
            var result = templates.SingleOrDefault(t => t.Name.ToLowerInvariant() == name.ToLowerInvariant());
            if (result == null)
            {
                return DefaultTemplate;
            }
            else
                return result;
            
        }

        public void GetTemplateContents(TrajectoryTemplate template,string moduleName, out string srcContent, out string datContent)
        {
            // The template resolves its own path and switches to the database's default template
            // path when its .src file is missing.
            var fileWithoutExt = template.GetTemplateSourceFilePath();
            //BEWARE : opting for this method to standardize the source with .src and .dat

            string srcPath = fileWithoutExt+".src";
            string _src_content = "";
            // The .src and .dat files are checked separately, so an existing .src with no .dat
            // still gets a stub DEFDAT.
            if (File.Exists(srcPath))
            {
                _src_content = File.ReadAllText(srcPath);
                _src_content = KrlHelpers.AddOrChangeParamAttributes(_src_content, new[] { new KeyValuePair<string, string>("WOPTEMPLATENAME", template.Name) });
                srcContent = KrlHelpers.RenameModuleSrc(_src_content, moduleName);
            }
            else
            {
                // Fallback for module "Traj1" gives "DEF Traj1 () ", two newlines, then " END" and
                // a newline.
                srcContent = "DEF " + moduleName + " () " + Environment.NewLine + Environment.NewLine + " END" + Environment.NewLine;
            }

            var datpath = fileWithoutExt+".dat";
            string _dat_content = "";
            if (File.Exists(datpath))
            {
                _dat_content = File.ReadAllText(datpath);
                _dat_content = KrlHelpers.AddOrChangeParamAttributes(_dat_content, new[] { new KeyValuePair<string, string>("WOPTEMPLATENAME", template?.Name) });
                datContent = KrlHelpers.RenameModuleDat(_dat_content, moduleName);
            }
            else
            {
                datContent = "DEFDAT " + moduleName + " () " + Environment.NewLine + Environment.NewLine + " ENDDAT" + Environment.NewLine;
            }
        }

        public void Load()
        {
            LoadFromFolder(Path.Combine(DataBase.DataFolder, "TrajectoriesTemplates"));
           
            
        }

        private void LoadFromFolder(string folder)
        {
            // These are the paths of templates already held. They are compared with the files on
            // disk so that existing template objects, and their cached images, are kept rather
            // than rebuilt.
            var existingSrcFiles = templates.Select( t=> t.SourceFilePath +".src").ToList();
            // The default template is rebuilt on every load, so its image is read again on next use.
            DefaultTemplate = new TrajectoryTemplate(DataBase, "Empty");

            if (Directory.Exists(folder))
            {
                
                // Templates are keyed by file name and SourceFilePath assumes the top folder, so
                // only the top folder is searched.
                var currentSrcFiles = Directory.GetFiles(folder, "*.src", SearchOption.TopDirectoryOnly);
                // Example: held A and B, disk has b.src and C.src. Comparison ignores case, so C
                // is new, A is deleted and B stays.
                var newTemplatePaths = currentSrcFiles.Except(existingSrcFiles, StringComparer.InvariantCultureIgnoreCase).Select(rel => Path.ChangeExtension(rel, null)).ToList();
                var deletedSrcFiles =existingSrcFiles.Except(currentSrcFiles, StringComparer.InvariantCultureIgnoreCase).ToList();

                if (newTemplatePaths?.Any() == true)
                {
                    foreach (var templatePath in newTemplatePaths)
                    {
                        // An error on one file is dropped so the remaining new templates still
                        // load.
                        try
                        {
                            string templateName = Path.GetFileNameWithoutExtension(templatePath);
                            AddExistingTrajectoryTemplate(templateName);
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
                if (deletedSrcFiles?.Any() == true)
                {
                    foreach (var deleted in deletedSrcFiles)
                    {
                        var removedModul = Path.ChangeExtension(deleted, null);
                        // Matches the template whose path without extension equals the deleted
                        // file's path without extension.
                        var oldTemplate = templates.SingleOrDefault(t => t.SourceFilePath.Equals(removedModul, StringComparison.InvariantCultureIgnoreCase));
                        if (oldTemplate != null)
                        {
                            templates.Remove(oldTemplate);
                        }
                    }
                }

            }
            else
            {
                // A missing folder empties the list, but DefaultTemplate is still set.
                templates.Clear();
            }
        }
    }
}
