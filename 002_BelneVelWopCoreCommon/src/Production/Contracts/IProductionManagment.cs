using System.Collections.Generic;

namespace BelneVel.WopCore.Common.Production.Contracts
{
    /// <summary>
    /// Defines the contract for the production management.
    /// </summary>
    public interface IProductionManagment
    {
        /// <summary>
        /// Gets the current <see cref="Production"/>.
        /// </summary>
        Production CurrentProduction { get; }

        /// <summary>
        /// Gets the current <see cref="DataProduction"/> of the workspace.
        /// </summary>
        DataProduction DataBase { get; }

        /// <summary>
        /// Gets a value that indicates whether the workspace manages multiple productions.
        /// </summary>
        bool IsMultiProduction { get; }

        /// <summary>
        /// Gets a value that indicates whether global trajectories repository is accessible and enabled in the current workspace.
        /// </summary>
        bool IsGlobalTrajectoriesMode { get; }

        /// <summary>
        /// Adds a new production.
        /// </summary>
        void AddNewProduction();

        /// <summary>
        /// Opens an edit window for the given <see cref="Production"/>.
        /// </summary>
        void EditProduction(Production production);

        /// <summary>
        /// Deletes the given collection of <see cref="Production"/>
        /// </summary>
        /// <param name="productions">a collection of productions to delete</param>
        void DeleteProduction(IEnumerable<Production> productions);

        /// <summary>
        /// Renames a <see cref="Production"/>.
        /// </summary>
        /// <param name="production">the production to rename</param>
        void RenameProduction(Production production, string newName);

        /// <summary>
        /// Recodes a <see cref="Production"/>.
        /// </summary>
        /// <param name="production">the production to recode</param>
        void ReCodeProduction(Production production, int newCode);
      
        /// <summary>
        /// Adds a new <see cref="Call"/> to the current <see cref="Production"/> without any <see cref="Call.Trajectory"/> targeted.
        /// </summary>
        /// <param name="targetProduction"></param>
        void AddNewCall(Production targetProduction);

        /// <summary>
        /// Deletes the selected collection of <see cref="Call"/> calls.
        /// </summary>
        /// <param name="calls">the collection of call selected</param>
        void DeleteCall(IEnumerable<Call> calls);

        /// <summary>
        /// Add a call to an existing trajectory.
        /// </summary>
        /// <param name="targetCall">the <see cref="Call"/> without any <see cref="Call.Trajectory"/> targeted.</param>
        void SelectTrajectoryToCall(Call targetCall);

        /// <summary>
        /// Adds a new local <see cref="Trajectory" /> into the target <see cref="Production" />.
        /// </summary>
        /// <param name="targetProduction">The target production.</param>
        void AddNewTrajectory(Production targetProduction);
        /// <summary>
        /// Shows a window for renaming a local trajectory.
        /// </summary>
        /// <param name="trajectory">the local trajectory to rename</param>
        void RenameTrajectory(Trajectory trajectory);

        /// <summary>
        /// Removes the given collection of local <see cref="Trajectory" /> trajectories.
        /// </summary>
        /// <param name="trajectories">The  collection of local trajectories.</param>
        void RemoveTrajectory(IEnumerable<Trajectory> trajectories);

        /// <summary>
        /// Duplicate a <code>Trajectory</code> object.
        /// </summary>
        /// <param name="trajectory">Trajectory to duplicate</param>
        void DuplicateTrajectory(Trajectory trajectory);

        /// <summary>
        /// Export the <code>Trajectories</code> into others Production.
        /// </summary>
        /// <param name="trajectories">Trajectories to export into other productions</param>
        void ExportTrajectory(IEnumerable<TrajectoryBase> trajectories);

        /// <summary>
        /// Imports trajectories into the target production.
        /// </summary>
        /// <param name="targetProduction">The production receiving the trajectories.</param>
        /// <param name="sourcesFilePath">Paths of the trajectories to import</param>
        void ImportTrajectory(Production targetProduction, IEnumerable<string> sourcesFilePath);

        /// <summary>
        /// Opens the editor for the given trajectory.
        /// </summary>
        /// <param name="trajectory">The trajectory.</param>
        void OpenEditTrajectory(TrajectoryBase trajectory);

        /// <summary>
        /// Opens the editor on a selection of the given trajectory.
        /// </summary>
        /// <param name="trajectory">The trajectory.</param>
        void OpenSelectionTrajectory(TrajectoryBase trajectory);

        /// <summary>
        /// Adds a new global <see cref="Trajectory"/> into the global repository.
        /// </summary>
        void AddNewGlobalTrajectory();

        /// <summary>
        /// Duplicates a global trajectory.
        /// </summary>
        /// <param name="trajectory">Trajectory to duplicate</param>
        void DuplicateGlobalTrajectory(TrajectoryBase trajectory);

        /// <summary>
        /// Shows a window for renaming a global trajectory.
        /// </summary>
        /// <param name="trajectory">the global trajectory to rename</param>
        void RenameGlobalTrajectory(GlobalTrajectory trajectory);

        /// <summary>
        /// Supprimes the given <see cref="Trajectory" /> from global repository and all the productions using it.
        /// </summary>
        /// <param name="trajectory">The trajectory.</param>
        void RemoveGlobalTrajectory(GlobalTrajectory trajectory);

        /// <summary>
        /// Edit the selected <code>Call</code> expression.
        /// </summary>
        /// <param name="call">Call to edit</param>
        void EditEquation(Call call);

        /// <summary>
        /// Moves a local trajectory to global repository.
        /// </summary>
        /// <param name="trajectory">the trajectory to move</param>
        void TransfertToGlobal(Trajectory trajectory);

        /// <summary>
        /// Moves a global trajectory back into local trajectories, the reverse of
        /// TransfertToGlobal.
        /// </summary>
        void TransfertToLocal(GlobalTrajectory trajectory);

        /// <summary>
        /// Works out which production is currently held in memory.
        /// </summary>
        Production DetermineCurrentProductionInRam();
        /// <summary>
        /// Updates the production from the in-memory state; the return value tells whether this
        /// succeeded.
        /// </summary>
        bool UpdateProductionFromRam();
    }
}
