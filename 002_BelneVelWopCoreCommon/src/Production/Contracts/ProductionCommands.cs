using System.Windows.Input;

namespace BelneVel.WopCore.Common.Production.Contracts
{
    /// <summary>
    /// Defines <see cref="RoutedCommand"/> relatives to production management.
    /// </summary>
    public static class ProductionCommands
    {
        /// <summary>
        /// Gets the routed command for saving the current production.
        /// </summary>
        public static RoutedCommand SaveCommand
        {
            get
            {
                // Each command is created lazily on first access and then reused, so every binding
                // gets the same instance; this is not synchronized across threads.
                if (saveCommand is null)
                    saveCommand = new RoutedCommand(nameof(SaveCommand), typeof(ProductionCommands));
                return saveCommand;
            }
        }

        /// <summary>
        /// Gets the routed command for reloading the current production.
        /// </summary>
        public static RoutedCommand ReloadCommand
        {
            get
            {
                if(reloadCommand is null)
                    reloadCommand = new RoutedCommand(nameof(ReloadCommand), typeof(ProductionCommands));
                return reloadCommand;
            }
         
        }

        /// <summary>
        /// Gets the routed command for adding a virtual repo.
        /// </summary>
        public static RoutedCommand AddVirtualRepoCommand
        {
            get
            {
                if ( addVirtualRepoCommand is null)
                    addVirtualRepoCommand = new RoutedCommand(nameof(AddVirtualRepoCommand), typeof(ProductionCommands));
                return addVirtualRepoCommand;
            }
            
            }

        /// <summary>
        /// Gets the routed command used to add a production.
        /// </summary>
        public static RoutedCommand ProductionAdd
        {
            get
            {
                if(productionAdd is null)
                    productionAdd = new RoutedCommand(nameof(ProductionAdd), typeof(ProductionCommands));
                return productionAdd;
            }
            
        }

        /// <summary>
        /// Gets the routed command used to delete a production.
        /// </summary>
        public static RoutedCommand ProductionDelete
        {
            get
            {
                if(productionDelete is null)
                    productionDelete = new RoutedCommand(nameof(ProductionDelete), typeof(ProductionCommands));
                return productionDelete;
            }
        }

        /// <summary>
        /// Gets the routed command for duplicating a production.
        /// </summary>
        public static RoutedCommand ProductionCopy
        {
            get
            {
                if(productionCopy is null)
                    productionCopy = new RoutedCommand(nameof(ProductionCopy), typeof(ProductionCommands));
                return productionCopy;
            }
           
        }

        /// <summary>
        /// Gets the routed command for pasting a production.
        /// </summary>
        public static RoutedCommand ProductionPaste
        {
            get
            {
                if(productionPaste is null)
                    productionPaste = new RoutedCommand(nameof(ProductionPaste), typeof(ProductionCommands));
                return productionPaste;
            }
            
            }

        /// <summary>
        /// Gets the routed command for exporting a production.
        /// </summary>
        public static RoutedCommand ProductionExport
        {
            get
            {
                if(productionExport is null)
                    productionExport = new RoutedCommand(nameof(ProductionExport), typeof(ProductionCommands));
                return productionExport;
            }
           
        }

        /// <summary>
        /// Gets the routed command for importing a production.
        /// </summary>
        public static RoutedCommand ProductionImport
        {
            get
            {
                if (productionImport is null)
                    productionImport = new RoutedCommand(nameof(ProductionImport), typeof(ProductionCommands));
                return productionImport;
            }
            
        }

        /// <summary>
        /// Gets the routed command for changing the name of a production.
        /// </summary>
        public static RoutedCommand ProductionRename
        {
            get
            {
                if (productionRename is null)
                    productionRename = new RoutedCommand(nameof(ProductionRename), typeof(ProductionCommands));
                return productionRename;
            }
            
        }

        /// <summary>
        /// Gets the routed command for open a trajectory to edit it.
        /// </summary>
        public static RoutedCommand TrajectoryOpen
        {
            get
            {
                if(trajectoryOpen is null)
                    trajectoryOpen = new RoutedCommand(nameof(TrajectoryOpen), typeof(ProductionCommands));
                return trajectoryOpen;
            }
            
        }

        /// <summary>
        /// Gets the routed command for open a trajectory to edit a selection.
        /// </summary>
        public static RoutedCommand TrajectoryOpenSelection
        {
            get
            {
                if(trajectoryOpenSelection is null)
                    trajectoryOpenSelection = new RoutedCommand(nameof(TrajectoryOpenSelection), typeof(ProductionCommands));
                return trajectoryOpenSelection;
            }
            
        }

        /// <summary>
        /// Gets the routed command for adding a trajectory.
        /// </summary>
        public static RoutedCommand TrajectoryAdd
        {
            get
            {
                if(trajectoryAdd is null)
                    trajectoryAdd = new RoutedCommand(nameof(TrajectoryAdd), typeof(ProductionCommands));
                return trajectoryAdd;
            }
            
        }

        /// <summary>
        /// Gets the routed command for deleting a trajectory.
        /// </summary>
        public static RoutedCommand TrajectoryDelete
        {
            get
            {
                if(trajectoryDelete is null)
                    trajectoryDelete = new RoutedCommand(nameof(TrajectoryDelete), typeof(ProductionCommands));
                return trajectoryDelete;
            }
           
        }

        /// <summary>
        /// Gets the routed command for changing the name of a trajectory.
        /// </summary>
        public static RoutedCommand TrajectoryRename
        {
            get
            {
                if(trajectoryRename is null)
                    trajectoryRename = new RoutedCommand(nameof(TrajectoryRename), typeof(ProductionCommands));
                return trajectoryRename;
            }
            
        }

        /// <summary>
        /// Gets the routed command for exporting a trajectory.
        /// </summary>
        public static RoutedCommand TrajectoryExport
        {
            get
            {
                if(trajectoryExport is null)
                    trajectoryExport = new RoutedCommand(nameof(TrajectoryExport), typeof(ProductionCommands));
                return trajectoryExport;
            }
          
        }

        /// <summary>
        /// Gets the routed command for importing a trajectory.
        /// </summary>
        public static RoutedCommand TrajectoryImport
        {
            get
            {
                if(trajectoryImport is null)
                    trajectoryImport = new RoutedCommand(nameof(TrajectoryImport), typeof(ProductionCommands));
                return trajectoryImport;
            }
            
        }

        /// <summary>
        /// Gets the routed command for duplicating a trajectory.
        /// </summary>
        public static RoutedCommand TrajectoryCopy
        {
            get
            {
                if(trajectoryCopy is null)
                    trajectoryCopy = new RoutedCommand(nameof(TrajectoryCopy), typeof(ProductionCommands));
                return trajectoryCopy;
            }
          
        }

        /// <summary>
        /// Gets the routed command for pasting a trajectory
        /// </summary>
        public static RoutedCommand TrajectoryPaste
        {
            get
            {
                if(trajectoryPaste is null)
                    trajectoryPaste = new RoutedCommand(nameof(TrajectoryPaste), typeof(ProductionCommands));
                return trajectoryPaste;
            }
           
        }

        /// <summary>
        /// Gets the routed command for adding a trajctory call.
        /// </summary>
        public static RoutedCommand CallAdd
        {
            get
            {
                if(callAdd is null)
                    callAdd = new RoutedCommand(nameof(CallAdd), typeof(ProductionCommands));
                return callAdd;
            }
          
        }

        /// <summary>
        /// Gets the routed command for duplicating a trajectory call.
        /// </summary>
        public static RoutedCommand CallDuplicate
        {
            get
            {
                if(callDuplicate is null)
                    callDuplicate = new RoutedCommand(nameof(CallDuplicate), typeof(ProductionCommands));
                return callDuplicate;
            }
           
        }

        /// <summary>
        /// Gets the routed command for deleting a trajectory call
        /// </summary>
        public static RoutedCommand CallDelete
        {
            get
            {
                if(callDelete is null)
                    callDelete = new RoutedCommand(nameof(CallDelete), typeof(ProductionCommands));
                return callDelete;
            }
         
        }

        /// <summary>
        /// Gets the routed command for editing the equation for the execution of a trajectory call.
        /// </summary>
        public static RoutedCommand EditEquation
        {
            get
            {
                if(editEquation is null)
                    editEquation = new RoutedCommand(nameof(EditEquation), typeof(ProductionCommands));
                return editEquation;
            }
          
        }

        private static RoutedCommand saveCommand;
        private static RoutedCommand reloadCommand;
        private static RoutedCommand addVirtualRepoCommand;
        private static RoutedCommand productionAdd;

        private static RoutedCommand productionDelete;
        private static RoutedCommand productionCopy;
        private static RoutedCommand productionPaste;
        private static RoutedCommand productionExport;
        private static RoutedCommand productionImport;
        private static RoutedCommand productionRename;
        private static RoutedCommand trajectoryOpen;
        private static RoutedCommand trajectoryOpenSelection;
        private static RoutedCommand trajectoryAdd;
        private static RoutedCommand trajectoryDelete;
        private static RoutedCommand trajectoryRename;
        private static RoutedCommand trajectoryExport;
        private static RoutedCommand trajectoryImport;
        private static RoutedCommand trajectoryCopy;
        private static RoutedCommand trajectoryPaste;
        private static RoutedCommand callAdd;
        private static RoutedCommand callDuplicate;
        private static RoutedCommand callDelete;
        private static RoutedCommand editEquation;
    }
}
