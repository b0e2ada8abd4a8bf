/*
 * Holds the data and RAM folder paths, the dispatcher, and the repositories that make up a
 * production data set. The constructor stores only the paths and the dispatcher, and Initialize
 * supplies the global repository. Load then fills the trajectory templates, the global repository
 * and the productions, in that order. The production and template repositories are created on
 * first access and receive this object, so they reach the folders and each other through it.
 */
using System.Windows.Threading;
using BelneVel.WopCore.Common.Production.Contracts;

namespace BelneVel.WopCore.Common.Production
{
    public class DataProduction
    {
        private string dataFolder;
        private string ramFolder;
        private ProductionRepository productionRepository;
        private TrajectoryTemplateRepository trajectoryTemplateRepository;

        public DataProduction(string dataFolder, string ramFolder, Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
            this.dataFolder = dataFolder;
            this.ramFolder = ramFolder;
        }

        public void Initialize(IGlobalRepository globalRepository)
        {
            GlobalRepository = globalRepository;
        }

        public Dispatcher Dispatcher { get; }

        /// <summary>
        /// Runs the action on the dispatcher's thread, at once when already on it, as
        /// Dispatcher.Invoke does (Mono's WindowsBase has no working Invoke).
        /// </summary>
        public void Invoke(System.Action action)
        {
            if (Dispatcher.CheckAccess()) action();
            else Dispatcher.Invoke(DispatcherPriority.Send, action);
        }

        public string DataFolder => dataFolder;

        public string RamFolder => ramFolder;

        public ProductionRepository ProductionRepository
        {
            get
            {
                return productionRepository ?? (productionRepository = new ProductionRepository(this));
            }
        }

        public IGlobalRepository GlobalRepository { get; private set; }

        public TrajectoryTemplateRepository TrajectoryTemplateRepository
        {
            get
            {
                return trajectoryTemplateRepository ?? (trajectoryTemplateRepository = new TrajectoryTemplateRepository(this));
            }
        }

        public string DefaultTemplatePath { get; set; }

        public void Load()
        {
            TrajectoryTemplateRepository.Load();
            // If Initialize was never called, GlobalRepository is null and this step is skipped,
            // while templates and productions still load.
            GlobalRepository?.Load(this);
            ProductionRepository.Load();
        }
    }
}
