/*
 * Holds the shared folder and file names, variable names and keys used by the production code,
 * plus lazy validators for production names, PLC codes and trajectory names. Each validator is an
 * iterator that yields one localized message per broken rule, so a sequence with no messages means
 * the value is accepted. Nothing is checked until the caller enumerates the result. Localized text
 * comes from the optional resource accessor. When the accessor is null, or returns null, the bare
 * key without its "WP-" prefix is yielded instead. Duplicate checks read the productions and the
 * global repository reached through DataProduction.
 */
using BelneVel.Common.ResourceAccess;
using BelneVel.WopCore.Common.Production.Contracts;
using BelneVel.WopCore.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BelneVel.WopCore.Common.Production
{
    public static class ProductionAccess
    {
        public const string EnableProductionVariableName = "X_ProductionMode_Enable";
        public const string EnableGlobalTrajVariableName = "X_GlobalTrajMode_Enable";
        public const string WopProductionRootSourceFolder = @"WopCore\DataProd";
        public const string TemplatesSourceFolder = @"TrajectoriesTemplates";
        public const string TrajectoriesSourceFolder = @"Trajectories";
        public const string CommonTrajectoriesSourceFolder = "CommonTrajectories";
        public const string ProductionsSourceFolder = @"Productions";
        /// <summary>
        /// Trajectory combines a production's SourceFolder with this folder name to find its .src
        /// modules and to measure each trajectory's RelativeFolder.
        /// </summary>
        public const string TrajectoriesOfProdSourceFolder = @"Working Paths";
        public const string TrashFolder = "Trash";

        ///********************************************
        ///         RAM FOLDER                          *  
        ///********************************************

        public const string DataModuleTemplatePath = @"WopUserParamsTemplate\WopUserParams.dat";


        public const string EquationVariableName = "X_UserCycle_WOP";
        public const int MaxCallCount = 50;

        public const string EquationVariableDisplay = "Condition";

        public const string CodePlcVariableName = "X_CodePlc";

        /// <summary>
        /// Trajectory.TryGetAttributes looks up this key among a module's parameter attributes to
        /// choose its template. When the key is absent or empty, the repository's DefaultTemplate
        /// is used.
        /// </summary>
        public const string AttributeTemplateNameKey = "WOPTEMPLATENAME";
        public const string DefaultTemplateName = "WopCoreTemplatePath";

        ///********************************************
        ///         KRC FOLDER                          *  
        ///********************************************


        public const string ProductionKrcFolder = @"R1\TP\WOPCore\User\Production";
        /// <summary>
        /// Trajectory.KrcModulPath places production trajectories under this folder inside the RAM
        /// folder, and GlobalTrajectory.KrcModulPath uses the next constant in the same way.
        /// </summary>
        public  const string TrajectoriesKrcFolder = @"R1\Program\Working Paths";
        public const string GlobalTrajectoriesKrcFolder = @"R1\Program\Working Paths Global";

        public const string EquationModuleName = "WopUserCycleEquation.sub";
        public const string CallModuleName = "WopUserWorkPath.src";
        public const string DataModuleName = "WopUserParams.dat";

        public const string ProductIDName = "ProductID.txt";

        internal static bool OptionAllowSameTrajectoryName = true;
        internal static bool OptionAllowSelectTrajectoryIdCalledByAnotherProd = true;

        /// <summary>
        /// Rejects an empty name outright. A name equal to initialValue, ignoring case, is not
        /// checked again, so renaming "Prod1" to "PROD1" yields nothing. Any other name is checked
        /// for a case-insensitive clash with an existing production, for membership in wrongNames,
        /// and otherwise for characters that are not allowed in paths or file names.
        /// </summary>
        public static IEnumerable<string> ValidProductionName(string value, string initialValue, DataProduction dataProduction, IEnumerable<string> wrongNames, IResourceAccessor resource)
        {
            if (string.IsNullOrEmpty(value) == true)
            {
                yield return resource?.GetString(null, "WP-ProductionNameEmpty") ?? "ProductionNameEmpty";
            }
            else
            {
                if (string.IsNullOrEmpty(initialValue) || initialValue.Equals(value, System.StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    if (dataProduction?.ProductionRepository.Productions.Any(p => p.Name.Equals(value, System.StringComparison.InvariantCultureIgnoreCase)) ?? false)
                    {
                        yield return resource?.GetString(null, "WP-ProductionNameExist") ?? "ProductionNameExist";
                    }
                    // The name-exists message and this one can both be yielded. The character
                    // check in the else branch runs only when the name is not already listed as
                    // wrong.
                    if (wrongNames?.Any(text => text.Equals(value, System.StringComparison.InvariantCultureIgnoreCase)) ?? false)
                    {
                        yield return resource?.GetString(null, "WP-ProductionNameWrong") ?? "ProductionNameWrong";
                    }
                    else
                    {
                        // The union covers characters invalid in either a path or a file name, so
                        // a name such as "Line/2" is rejected because the production name becomes
                        // a folder name.
                        char[] chars = System.IO.Path.GetInvalidPathChars()
                                  .Union(System.IO.Path.GetInvalidFileNameChars())
                                  .ToArray();
                        if (value?.IndexOfAny(chars) > -1)
                        {
                            yield return resource?.GetString(null, "WP-ProductionNameWrong") ?? "ProductionNameWrong";
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Code 0 counts as empty. A changed code must not already be used by another production
        /// and must pass Production.IsValidCode; both messages may be yielded together.
        /// </summary>
        public static IEnumerable<string> ValidProductionCode(int value, int initialValue, DataProduction dataProduction, IResourceAccessor resource)
        {
            if (value == 0)
            {
                yield return resource?.GetString(null, "WP-ProductionCodeEmpty") ?? "ProductionCodeEmpty";
            }
            else
            {
                if (value != initialValue)
                {
                    if (dataProduction?.ProductionRepository.Productions.Any(p => (p.CodePLC == value)) ?? false)
                    {
                        yield return resource?.GetString(null, "WP-ProductionCodeExist") ?? "ProductionCodeExist";
                    }
                    if (Production.IsValidCode(value) == false)
                    {
                        yield return resource?.GetString(null, "WP-ProductionCodeWrong") ?? "ProductionCodeWrong";
                    }
                }
                else
                {
                    // An unchanged code is normally counted once, for its own production. It is
                    // reported as a duplicate only when a second production shares it. For
                    // example, if two productions use code 5, the count is 2. Codes of 0 or less
                    // are never counted here.
                    if (dataProduction?.ProductionRepository.Productions.Count(p => (p.CodePLC > 0 && p.CodePLC == value)) > 1)
                    {
                        yield return resource?.GetString(null, "WP-ProductionCodeExist") ?? "ProductionCodeExist";
                    }
                }
            }
        }

        /// <summary>
        /// Name uniqueness is scoped by context. Local checks the given production's trajectories
        /// and the global repository. TransfertToGlobal checks every other production plus the
        /// global repository. Any other context checks all productions, including this one, plus
        /// the global repository. wrongNames is consulted only when no clash is found. The format
        /// and length checks then always run for a changed name.
        /// </summary>
        public static IEnumerable<string> ValidTrajectoryName(string value, string initialValue, Production production,
                                                              TrajectoryNameValidationContext context, IEnumerable<string> wrongNames,
                                                              IResourceAccessor resource)
        {
            if (string.IsNullOrEmpty(value) == true)
            {
                yield return resource?.GetString(null, "WP-TrajectoryNameEmpty") ?? "TrajectoryNameEmpty"; ;
            }
            else
            {
                if (string.IsNullOrEmpty(initialValue) || initialValue.Equals(value, System.StringComparison.InvariantCultureIgnoreCase) == false)
                {
                    if (context == TrajectoryNameValidationContext.Local)
                    {
                        // In the Local branch the production's own trajectories are read without a
                        // null check, so callers in this context must pass a production.
                        var exist = production.Trajectories.Any(traj => traj.Name.Equals(value, StringComparison.InvariantCultureIgnoreCase));
                        var globalExist = production?.DataBase?.GlobalRepository.Trajectories.Any(traj => traj.Name.Equals(value, StringComparison.InvariantCultureIgnoreCase));

                        if (exist || globalExist == true)
                        {
                            yield return resource?.GetString(null, "WP-TrajectoryNameExist") ?? "TrajectoryNameExist";
                        }
                        else if (wrongNames?.Any(text => text.Equals(value, System.StringComparison.InvariantCultureIgnoreCase)) == true)
                        {
                            yield return resource?.GetString(null, "WP-TrajectoryNameWrong") ?? "TrajectoryNameWrong";
                        }
                    }
                    else
                    {
                        bool? exist;

                        if (context == TrajectoryNameValidationContext.TransfertToGlobal)
                        {
                            exist = production?.DataBase?.ProductionRepository.Productions.Where(prod => prod != production)
                                                                                          .SelectMany(prod => prod.Trajectories)
                                                                                          .Any(traj => traj.Name.Equals(value, StringComparison.InvariantCultureIgnoreCase));
                        }
                        else
                        {
                            exist = production?.DataBase?.ProductionRepository.Productions.SelectMany(prod => prod.Trajectories)
                                                                                          .Any(traj => traj.Name.Equals(value, StringComparison.InvariantCultureIgnoreCase));
                        }

                        var globalExist = production?.DataBase?.GlobalRepository.Trajectories.Any(traj => traj.Name.Equals(value, StringComparison.InvariantCultureIgnoreCase));

                        if (exist == true || globalExist == true)
                        {
                            yield return resource?.GetString(null, "WP-TrajectoryNameExist") ?? "TrajectoryNameExist";
                        }
                        else if (wrongNames?.Any(text => text.Equals(value, System.StringComparison.InvariantCultureIgnoreCase)) == true)
                        {
                            yield return resource?.GetString(null, "WP-TrajectoryNameWrong") ?? "TrajectoryNameWrong";
                        }
                    }


                    // The format and length checks sit outside the context branch, so a changed
                    // name can yield up to three messages: a clash or wrong name, a bad format,
                    // and too long.
                    if (TrajectoryNameValidChar.IsMatch(value) == false)
                    {
                        yield return resource?.GetString(null, "WP-TrajectoryFormatName") ?? "TrajectoryFormatName"; ;
                    }
                    // A name of 25 characters or more is rejected. "Path_0123456789012345678" is
                    // 24 characters and passes this check.
                    if (value.Length > 24)
                    {
                        yield return resource?.GetString(null, "WP-TrajectoryNameTooLong") ?? "TrajectoryNameTooLong"; ;
                    }
                }

            }
        }

        /// <summary>
        /// A name must start with at least one ASCII letter and may then contain only letters,
        /// digits and underscores. "Weld_1" matches, while "1Weld", "weld-a" and names containing
        /// spaces do not.
        /// </summary>
        public static Regex TrajectoryNameValidChar = new Regex(@"^([a-zA-Z]+)([a-zA-Z0-9_]*)$");
    }
}
