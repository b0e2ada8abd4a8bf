using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BelneVel.Common.Technology;
using BelneVel.Common.Technology.Krl;
using BelneVel.Common.Technology.TechHandler2;
using BelneVel.Krl;
using BelneVel.Krl.Messenger;
using BelneVel.Krl.Parsing;
using BelneVel.SeldeTra.SmartHmi.Common;
using System.Text.RegularExpressions;

namespace BelneVel.SeldeTra.SmartHmi.Helpers
{
#if HELPER_VARIABLETYPE // left out: VariableType.cs is built, where None is a bit of its own so Is(x, None) holds only for None
    /// <summary>
    /// Bit groups combine in one value: source in the low nibble (MaskSource), scope in 0x30
    /// (MaskScope), data type from 0x100 up (MaskType). A declared global INT variable is Variable
    /// | Global | Int = 0x421.
    /// </summary>
    [Flags]
    public enum VariableType
    {
        /// <summary>
        /// Not variable
        /// </summary>
        None = 0x00,

        // Source type
        Variable = 0x01,

        Value = 0x02,

        MaskSource = 0x0F,

        // Scope
        Local = 0x10,

        Global = 0x20,

        MaskScope = 0x30,

        // Type Type
        Char = 0x100,

        Bool = 0x200,

        Int = 0x400,

        Real = 0x800,

        Frame = 0x1000,

        Axis = 0x2000,

        Pos = 0x4000,

        E6Axis = 0x8000,

        E6Pos = 0x10000,

        Untypped = 0x20000,

        /// <summary>
        /// Undeclared sits inside MaskType, so it takes the place of a data type for names the
        /// provider does not know.
        /// </summary>
        Undeclared = 0x100000,

        MaskType = 0xFFF00,

        /// <summary>
        /// Several bits OR'ed together, so Is(MaskPoint) would need every point bit at once; use
        /// IsPoint to test for any one of them.
        /// </summary>
        MaskPoint = Frame | Axis | E6Axis | Pos | E6Pos
    }
#endif

    internal static class Helper
    {


        private static KrlModel KRC;
        private static MessageHandler message;

        #region The Helpers for all question on Variables

        /// <summary>
        /// The global regular expression for a valid variable name.
        /// </summary>
        public static Regex VariableValidRegex = new Regex(validName, RegexOptions.Compiled);

        /// <summary>
        /// The global regular expression for a valid constant value (Int or Real but no value)
        /// </summary>
        public static Regex ConstantValidRegex = new Regex(@"^-?\d+(|\.?\d+)$");

        /// <summary>
        /// The global regular expression for a valid variable name.
        /// </summary>
        private const string validName = @"^(?<Name>[A-Za-z\$]{1}[\w\d\$\.,\[\]]*)$";

        /// <summary>
        /// Regular expression to get the correct displayName
        /// </summary>
        private const string REGEX_NAME_WITH_INDEX = @"(?=\S{2,23}$)(^[\D$]+)(\d+$)";

        /// <summary>
        /// Regular expression to check if the name given of a point is valid
        /// </summary>
        private const string REGEX_POINT_NAME = @"^[\w\d]{1,23}\z";

        /// <summary>
        /// Regular expression to check if globalsPoints variable file is selected
        /// </summary>
        private const string GLOBALPOINTS_FILE_FORMAT = @"(\$\w+\.dat)$";

        /// <summary>
        /// Function for create Out(...) block in Krl
        /// </summary>
        /// <param name="index">index of $out</param>
        /// <param name="value">value to given to out</param>
        /// <returns></returns>
        public static Assignment OutAssignment(string index, object value)
        {
            IdReference variable = new IdReference { Name = "$OUT" };
            // The index text is put into the brackets of $OUT unchanged.
            variable.Indices.Add(new ExpressionArithmetic { DummyExpression = index });
            Assignment OUT = new Assignment(variable);
            bool boolValue = value is bool ? (bool)value : false;
            // A bool is used as is; a string reading true or false, in any case, becomes a bool
            // literal; any other string is written as a variable or signal name.
            if (value is bool || bool.TryParse((string)value, out boolValue))
            {
                OUT.SetRight(boolValue);
            }
            else OUT.SetRight(new IdReference { Name = (string)value });

            return OUT;
        }

        /// <summary>
        /// Function for create fct_CALL in Krl
        /// </summary>
        /// <param name="fctName">function name</param>
        /// <param name="args">args for function</param>
        /// <returns></returns>
        public static Statement GenerateCallFree(string fctName, params object[] args)
        {
            string param = string.Empty;

            // Only KrlElement and string arguments are written; arguments of other types are
            // skipped.
            foreach (var arg in args)
            {
                if (arg is KrlElement)
                {
                    param += (arg as KrlElement).ToKrl() + ", ";
                }
                else if (arg is string)
                {
                    param += arg.ToString() + ", ";
                }
            }

            if (!string.IsNullOrEmpty(param))
            {
                // Drops the trailing ", ". Example: GenerateCallFree("F", "a", "b") gives "F (a,
                // b)"; no arguments give "F ()".
                param = param.Substring(0, param.Length - 2);
            }

            string fct = fctName + " (" + param + ")";

            StatementGeneral func = new StatementGeneral { Stuff = fct };

            return func;
        }

        /// <summary>
        /// Calculate TypeType variable
        /// </summary>
        /// <param name="provider">The Provider to expose variables</param>
        /// <param name="text">The string to calculate</param>
        /// <returns></returns>
        public static VariableType GetFieldValueType(VariableProvider provider, string text)
        {
            VariableType vt = VariableType.None;

            // check null or empty
            if (string.IsNullOrEmpty(text))
            {
                return VariableType.None;
            }

            text = text.Trim();

            // check constants or a variable
            if (!ConstantValidRegex.IsMatch(text))
            {
                if (!VariableValidRegex.IsMatch(text))
                {
                    return VariableType.None;
                }
            }

            // Found variable
            if (provider.IsLocalVariableDeclared(text))
            {
                vt = VariableType.Variable;

                vt |= VariableType.Local;
            }
            else if (provider.IsVariableDeclared(text))
            {
                vt = VariableType.Variable;

                vt |= VariableType.Global;
            }
            else  // Check the type
            {
                bool bool_value;
                int int_value;
                double double_value;

                // bool.TryParse ignores case, so TRUE and false become Bool values even though
                // they also pass the variable-name pattern.
                if (bool.TryParse(text, out bool_value))
                {
                    vt = VariableType.Value;
                    vt |= VariableType.Bool;
                }
                else if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int_value))
                {
                    vt = VariableType.Value;
                    vt |= VariableType.Int;
                }
                else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double_value))
                {
                    vt = VariableType.Value;
                    vt |= VariableType.Real;
                }
                else
                {
                    // A name that is neither declared nor a literal is marked Undeclared and gets
                    // no further type.
                    vt = VariableType.Variable;

                    vt |= VariableType.Undeclared;
                }
            }

            // Type of variable
            if (vt.Is(VariableType.Variable) && !vt.Is(VariableType.Undeclared))
            {
                switch (provider.GetTypeOfVariable(text))
                {
                    case KrlVariableTypes.CHAR:
                        vt |= VariableType.Char;
                        break;

                    case KrlVariableTypes.INT:
                        vt |= VariableType.Int;
                        break;

                    case KrlVariableTypes.REAL:
                        vt |= VariableType.Real;
                        break;

                    case KrlVariableTypes.BOOL:
                        vt |= VariableType.Bool;
                        break;

                    case KrlVariableTypes.FRAME:
                        vt |= VariableType.Frame;
                        break;

                    case KrlVariableTypes.POS:
                        vt |= VariableType.Pos;
                        break;

                    case KrlVariableTypes.E6POS:
                        vt |= VariableType.E6Pos;
                        break;

                    case KrlVariableTypes.AXIS:
                        vt |= VariableType.Axis;
                        break;

                    case KrlVariableTypes.E6AXIS:
                        vt |= VariableType.E6Axis;
                        break;

                    default:
                        vt |= VariableType.Untypped;
                        break;
                }
            }

            return vt;
        }

        /// <summary>
        /// Has a given flag
        /// </summary>
        /// <param name="e">base enum</param>
        /// <param name="value">value to check</param>
        /// <returns>True if has a value</returns>
        public static bool Is(this VariableType e, VariableType value)
        {
            try
            {
                // True only when every bit of value is set in e, so a multi-bit mask passes only
                // if all its bits are present.
                return (e & value) == value;
            }
            catch (Exception)
            {
                throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Is a point type
        /// </summary>
        /// <param name="e">base enum</param>
        /// <returns>True if has a point flag</returns>
        public static bool IsPoint(this VariableType e)
        {
            return (e.Is(VariableType.E6Axis) ||
                e.Is(VariableType.Axis) ||
                e.Is(VariableType.Frame) ||
                e.Is(VariableType.E6Pos) ||
                e.Is(VariableType.Pos));
        }

        public static bool IsCartesianPoint(this VariableType e)
        {
            return (e.Is(VariableType.Frame) ||
                e.Is(VariableType.E6Pos) ||
                e.Is(VariableType.Pos));
        }

        public static bool IsArticularPoint(this VariableType e)
        {
            return (e.Is(VariableType.E6Axis) ||
                e.Is(VariableType.Axis));
        }

        /// <summary>
        /// Convert to Type of point
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static PositionType ToPositionType(this VariableType e)
        {
            // Only point bits are kept; if none or more than one is set, the result is TYP_E6POS.
            VariableType mask = e & VariableType.MaskPoint;

            if (mask.IsPoint())
            {
                switch (mask)
                {
                    case VariableType.Frame:
                        return PositionType.TYP_FRAME;

                    case VariableType.Pos:
                        return PositionType.TYP_POS;

                    case VariableType.Axis:
                        return PositionType.TYP_AXIS;

                    case VariableType.E6Axis:
                        return PositionType.TYP_E6AXIS;

                    case VariableType.E6Pos:
                    default:
                        return PositionType.TYP_E6POS;
                }
            }
            else
                return PositionType.TYP_E6POS;
        }

        /// <summary>
        /// Convert from Position type to Variable type
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public static VariableType ToVariableType(this PositionType e)
        {
            switch (e)
            {
                case PositionType.TYP_E6POS:
                    return VariableType.E6Pos;

                case PositionType.TYP_FRAME:
                    return VariableType.Frame;

                case PositionType.TYP_POS:
                    return VariableType.Pos;

                case PositionType.TYP_AXIS:
                    return VariableType.Axis;

                case PositionType.TYP_E6AXIS:
                    return VariableType.E6Axis;

                // TYP_INIT_PARAM and any unknown value map to E6Pos.
                case PositionType.TYP_INIT_PARAM:
                default:
                    return VariableType.E6Pos;
            }
        }

        /// <summary>
        /// Check if a variable is a Global or Main Variable
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="variableName"></param>
        /// <returns></returns>
        public static bool isGlobalVariable(VariableProvider provider, string variableName)
        {
            try
            {
                if (provider.IsVariableDeclared(variableName))
                {

                    string path = provider.GetPathOfVariable(variableName);

                    // A declared variable counts as global only when its declaring file ends in a
                    // name starting with $ and ending in .dat, compared ignoring case. Any
                    // exception from the provider gives false.
                    if (Regex.IsMatch(path, GLOBALPOINTS_FILE_FORMAT, RegexOptions.IgnoreCase))
                        return true;
                    else if (provider.IsVariableDeclared(variableName))
                        return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Verify if a variable-type belongs to the range of a variable declared Local or Global
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static bool IsVariableDeclaredLocalOrGlobal(this VariableType type)
        {
            return type.Is(VariableType.Variable) && (type.Is(VariableType.Local) || type.Is(VariableType.Global));
        }

        /// <summary>
        /// Get values o a field
        /// </summary>
        /// <typeparam name="T">Typo of value</typeparam>
        /// <param name="text">The string to calculate</param>
        /// <param name="value">value calculated</param>
        /// <param name="variableProvider">The Provider to expose variables</param>
        /// <returns></returns>
        public static bool GetValue<T>(this string text, VariableProvider variableProvider, out T value)
        {
            try
            {
                VariableType fieldType = Helper.GetFieldValueType(variableProvider, text);

                // Analize type of field
                if (typeof(T) == typeof(int) && fieldType.Is(VariableType.Int))
                {
                    value = fieldType.Is(VariableType.Variable) ?
                        (T)(object)variableProvider.GetIntVariable(text) : (T)(object)int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
                    return true;
                }

                if (typeof(T) == typeof(double) && (fieldType.Is(VariableType.Real) || fieldType.Is(VariableType.Int)))
                {
                    value = fieldType.Is(VariableType.Variable) ?
                        (T)(object)variableProvider.GetDoubleVariable(text) : (T)(object)double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
                    return true;
                }

                if (typeof(T) == typeof(bool) && fieldType.Is(VariableType.Bool))
                {
                    value = fieldType.Is(VariableType.Variable) ?
                        (T)(object)variableProvider.GetBoolVariable(text) : (T)(object)bool.Parse(text);
                    return true;
                }
            }
            catch
            {
                // Don't do anything
            }

            // Any type mismatch, unsupported T or exception ends here with false and default(T).
            value = default(T);

            return false;
        }

        /// <summary>
        /// Create a new Variable type point
        /// </summary>
        /// <param name="provider">Provider</param>
        /// <param name="pointName">Name of point</param>
        /// <param name="type">Type of point</param>
        public static void CreateVariablePoint(InlineFormProviderBase provider, string pointName, string type)
        {
            // The type may come with a leading '#'; it is stripped and the rest parsed ignoring
            // case. A name that does not parse leaves UNKNOWN, and no point structure is built.
            string name = type.TrimStart(new char[] { '#' });
            KrlVariableTypes varType = KrlVariableTypes.UNKNOWN;

            try
            {
                varType = (KrlVariableTypes)Enum.Parse(typeof(KrlVariableTypes), name, true);
            }
            catch (Exception) { }

            GenericStructure GenS = null;

            switch (varType)
            {
                case KrlVariableTypes.AXIS: GenS = new AxisStructure(provider, pointName); break;
                case KrlVariableTypes.E6AXIS: GenS = new E6AxisStructure(provider, pointName); break;
                case KrlVariableTypes.FRAME: GenS = new FrameStructure(provider, pointName); break;
                case KrlVariableTypes.POS: GenS = new PosStructure(provider, pointName); break;
                case KrlVariableTypes.E6POS: GenS = new E6PosStructure(provider, pointName); break;
            }

            provider.Module.Redeclare(GenS);
        }

        private static void CreateModel(bool refresh)
        {
            // The model is kept in a static field and built once; pass refresh to rebuild it after
            // programs on disk change.
            if (refresh || KRC == null)
            {
                message = new MessageHandler();
                KRC = new KrlModel(message);
                string path = "C:\\KRC\\ROBOTER\\KRC\\R1";
                // Every .src file under the robot folder and its subfolders is loaded into the
                // model.
                string[] srcFiles = Directory.GetFiles(path, "*.src", SearchOption.AllDirectories);
                string[] fileSrc = Directory.GetFiles(path, "*.dat", SearchOption.AllDirectories);
                KRC.AddModuleParts(srcFiles);
            }
        }

        public static IEnumerable<string> GetAllKrlFunction(bool refresh = false)
        {
            CreateModel(refresh);
            // Only functions without parameters are kept, and only global ones are returned, each
            // written as Name().
            var functions = KRC.GetFunctions().Where(f=>f.ParamterDefinitions == null  || f.ParamterDefinitions.Count == 0);
            // Get all global function (cause$Custom could be present mutiple time
            var globalsFunc = functions.Where(f => f.Global);
            var results = globalsFunc.Select(f => f.Name + "()");

            // The query is lazy: it runs against the cached model when the caller enumerates it.
            return results;
        }

        /// <summary>
        /// Returns velocity units based on move type
        /// </summary>
        /// <param name="moveType">Move type</param>
        /// <returns>Velocity unit. If move type and blend mode are not defined - returns empty string</returns>
        public static string GetVelocityUnit(MotionType moveType)
        {
            switch (moveType)
            {
                // PTP speed is given as a percentage, LIN and CIRC path speed in m/s.
                case MotionType.TYP_PTP:
                    return "%";

                case MotionType.TYP_LIN:
                case MotionType.TYP_CIRC:
                    return "m/s";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns APO units based on APO distance type
        /// </summary>
        /// <param name="blendingType">Blend mode</param>
        /// <returns>APO unit. If not defined - returns empty string</returns>
        public static string GetApoUnit(BlendingMode blendingType)
        {
            switch (blendingType)
            {
                // CDIS is a distance in mm, CVEL a percentage of speed and CORI an angle in
                // degrees.
                case BlendingMode.CDIS:
                    return "mm";

                case BlendingMode.CVEL:
                    return "%";

                case BlendingMode.CORI:
                    return "GRAD";

                default:
                    return "";
            }
        }

        /// <summary>
        /// Returns initial point name 
        /// </summary>
        /// <param name="provider">Variable provider</param>
        /// <param name="displayName">Display name for point</param>
        /// <returns>Initial point name</returns>
        public static string GetInitialDisplayName(VariableProvider provider, string displayName)
        {
            Match displayNameMatch = Regex.Match(displayName, REGEX_NAME_WITH_INDEX);

            if (displayNameMatch.Success)
            {
                // Any index the caller typed is reset to 1, so the search always starts from the
                // lowest free number.
                displayName = displayNameMatch.Groups[1].Value + "1";

                return GetNextDisplayName(provider, displayName);
            }

            return displayName;
        }

        /// <summary>
        /// Returns next available point name 
        /// </summary>
        /// <param name="provider">Variable provider</param>
        /// <param name="displayName">Display name for point</param>
        /// <returns>Next point name</returns>
        public static string GetNextDisplayName(VariableProvider provider, string displayName)
        {
            // Raises the trailing number until the provider reports no initialized variable of
            // that name. Example: with P1 and P2 taken, "P1" becomes "P3".
            while (provider.IsVariableInitialized(displayName))
            {
                Match variableNameMatch = Regex.Match(displayName, REGEX_NAME_WITH_INDEX);

                if (variableNameMatch.Success)
                {
                    int namePointNumber = int.Parse(variableNameMatch.Groups[2].Value) + 1;
                    displayName = variableNameMatch.Groups[1].Value + namePointNumber;
                }
                else
                {
                    // Names without a trailing number, or that grow past 23 characters, stop the
                    // loop and are returned as they stand, so it cannot spin forever.
                    break;
                }
            }
            return displayName;
        }

        /// <summary>
        /// Compute next available fast-point name 
        /// </summary>
        /// <param name="provider">Variable provider</param>
        /// <param name="point">Point</param>
        /// <returns>Next point name</returns>
        public static string GetNextDisplayName(VariableProvider provider, PointModel point)
        {
            // The first character of the computed name is dropped before it is handed back.
            return GetNextDisplayName(provider, point.xName).Substring(1);
        }

        /// <summary>
        /// Compute initial fast-point name 
        /// </summary>
        /// <param name="provider">Variable provider</param>
        /// <param name="point">Point</param>
        /// <returns>Next point name</returns>
        public static string GetInitialDisplayName(VariableProvider provider, PointModel point)
        {
            // As above, the first character of the computed name is dropped.
            return GetInitialDisplayName(provider, point.xName).Substring(1);
        }

        /// <summary>
        /// Checks if point is correct
        /// </summary>
        /// <param name="pointName">Point name</param>
        /// <returns>Does correct name match with regex</returns>
        /// <remarks> Point name has to be 1-23 chars length. Precluded chars are ".,[],)"</remarks>
        public static bool IsPointNameValid(string pointName)
        {
            // The pattern is anchored, so the whole name must be 1 to 23 word characters.
            return Regex.IsMatch(pointName, REGEX_POINT_NAME);
        }

        /// <summary>
        /// Gives the pointName or a complete point's name if he one have parameters
        /// </summary>
        /// <param name="provider"></param>
        /// <param name="pointName">Point name</param>
        /// <returns>Call the complete name of the point [Table,x,y] or the pointname</returns>
        public static string RealParamTable(VariableProvider provider, string pointName)
        {
            if (!string.IsNullOrEmpty(pointName) && pointName.Contains("["))
            {
                string pointTable = pointName;
                string value;
                int indexEnd = 0;
                int lastIndex = 0;

                // Walks the bracket indices left to right, one more pass than there are commas,
                // and swaps each index name for the value of that variable. Example: with i = 3
                // and j = 4, "P[i,j]" becomes "P[3,j]" on the first pass, then "P[3,4]".
                for (int EOMTableIndex = pointName.Count(f => f == ','); EOMTableIndex >= 0; EOMTableIndex--)
                {
                    // The first pass starts at the opening bracket; later passes move to the next
                    // comma after the value just inserted, so the lengths of inserted values never
                    // shift the search.
                    if (EOMTableIndex == pointName.Count(f => f == ','))
                        lastIndex = pointTable.IndexOf('[');
                    else
                        lastIndex = pointTable.IndexOf(',', lastIndex + 1);

                    string sousChaine = pointTable.Substring(lastIndex + 1);

                    // Every index but the last ends at a comma; the last one ends at the closing
                    // bracket.
                    if (EOMTableIndex >= 1)
                        indexEnd = sousChaine.IndexOf(',');
                    else
                        indexEnd = sousChaine.IndexOf("]");

                    string subString = sousChaine.Substring(0, indexEnd);

                    // If an index cannot be read as a variable, the marker string is returned in
                    // place of a name.
                    try { value = provider.GetVariable<string>(subString); }
                    catch { return "ErreurParam!"; }

                    pointTable = pointTable.Remove(lastIndex + 1, subString.Length);
                    pointTable = pointTable.Insert(lastIndex + 1, value);
                }

                // Puts an X in front of the point name, after the dot when the name has a member
                // part, then reads that variable to prove the X-named companion exists. Example:
                // "P[3,4]" is checked as "XP[3,4]", "A.P[3]" as "A.XP[3]".
                if (pointTable.Contains('.'))
                    pointTable = pointTable.Insert(pointTable.IndexOf(".") + 1, "X");
                else
                    pointTable = "X" + pointTable;
                try { string testVarExist = provider.GetVariable<string>(pointTable); }
                catch { return "ErreurVar!"; }

                // Takes the X back out, so on success the caller gets the resolved name without
                // it, e.g. "P[3,4]".
                if (pointTable.Contains('.'))
                    pointName = pointTable.Remove(pointTable.IndexOf(".") + 1, 1);
                else
                    pointName = pointTable.Substring(1, pointTable.Length - 1);
            }
            return pointName;
        }
    }
    #endregion
}
