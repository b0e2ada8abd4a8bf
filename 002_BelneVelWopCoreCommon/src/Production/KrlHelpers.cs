/*
 * Reads, generates and parses KRL text for a production. Text is handled as lines: SplitLines
 * breaks it on '\n', and AggregateLines joins it back with Environment.NewLine and trims the whole
 * result. Header lines starting with "&" carry "&PARAM key = value" attributes that can be read,
 * added, changed or removed. Each template file is taken from the production's source folder when
 * present, otherwise from an embedded resource or the data folder. The generators splice lines
 * produced by the Production into the template, and the parsers read those blocks back into
 * StrUserCycleWop and CallModuleStatement records while appending problems to a caller-supplied
 * error list.
 */
using BelneVel.WopCore.Common.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace BelneVel.WopCore.Common.Production
{
    /// <summary>
    /// All members are static, and the only state they share is the set of Regex fields below, each
    /// built once when the class is first used.
    /// </summary>
    public static class KrlHelpers
    {

        /// <summary>
        /// Matches "INT X_CodePlc = &lt;signed integer&gt;" with an optional ";" tail, anchored
        /// only at the end, so a "GLOBAL" or "DECL" prefix is allowed; for "GLOBAL INT X_CodePlc =
        /// 12 ; cell" plcValue is "12" and comment is " cell".
        /// </summary>
        private static Regex RegexCodePlcDecl = new Regex(@"INT\s+X_CodePlc\s*=\s*(?<plcValue>-?\d+)\s*(;((?<comment>[\W\w]+)|))?$", RegexOptions.IgnoreCase);
        /// <summary>
        /// Multiline lets ^ match at every line start; "DEF" must be followed by whitespace, so a
        /// "DEFDAT" line never matches here, and Name may be empty.
        /// </summary>
        private static Regex RegexDefDecl = new Regex(@"^\s*DEF\s+(?<Name>[a-z0-9_]*)\s*\(" , RegexOptions.IgnoreCase | RegexOptions.Multiline);
        /// <summary>
        /// Name stops at the first character outside letters, digits and underscore, so text after
        /// it such as " PUBLIC" is not part of the group.
        /// </summary>
        private static Regex RegexDefDatDecl = new Regex(@"^\s*DEFDAT\s+(?<Name>[a-z0-9_]*)", RegexOptions.IgnoreCase | RegexOptions.Multiline);
        /// <summary>
        /// Eqnum takes exactly one digit, so "Equation1" through "Equation9" are recognised, and
        /// callIndex is the number inside the brackets.
        /// </summary>
        private static Regex Regex_GlobalEquationExpression = new Regex(@"X_UserCycle_WOP\[(?<callIndex>\d+)\]\.Equation(?<Eqnum>\d{1})", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);
        /// <summary>
        /// Used only on the variable part of an assignment, such as "X_UserCycle_WOP[3]", to read
        /// the call index.
        /// </summary>
        private static Regex Regex_EquationVariable = new Regex(@"X_UserCycle_WOP\[(?<callIndex>\d+)\]", RegexOptions.IgnoreCase | RegexOptions.Singleline | RegexOptions.CultureInvariant);

        #region Param attribute fonctions

        /// <summary>
        /// Returns "" both when the content is empty (the overload returns null) and when the key
        /// has no &amp;PARAM line.
        /// </summary>
        public static string GetParamAttributes(string krlContent, string attributeKey)
        {
            var paramAttributes = GetParamAttributes(krlContent, new string[] { attributeKey });
            if (paramAttributes != null && paramAttributes.ContainsKey(attributeKey))
            {
                return paramAttributes[attributeKey];
            }
            return "";
        }

        /// <summary>
        /// Returns null for empty content and an empty dictionary when there are no &amp;PARAM
        /// lines; dictionary keys are the requested keys exactly as passed.
        /// </summary>
        public static IDictionary<string, string> GetParamAttributes(string krlContent, params string[] attributeKeys)
        {
            if (string.IsNullOrEmpty(krlContent))
            {
                return null;
            }
            Dictionary<string, string> dict = new Dictionary<string, string>();
            var lines = krlContent.SplitLines();
            // Every line starting with "&" is looked at, not only the leading header, and "&PARAM"
            // is matched case-insensitively before being cut off.
            var linesComments = lines.Where(l => l.Trim().StartsWith("&"));
            var paramAttrs = linesComments.Where(l => l.Trim().StartsWith("&PARAM", StringComparison.InvariantCultureIgnoreCase)).Select(l => l.Substring("&PARAM".Length).Trim());
            if (paramAttrs.Any())
            {
                foreach (var key in attributeKeys)
                {
                    // The key is a case-insensitive prefix test, so key "Speed" also matches
                    // "SpeedMax = 3"; if two &PARAM lines match, SingleOrDefault throws
                    // InvalidOperationException.
                    var singleParam = paramAttrs.SingleOrDefault(pl => pl.StartsWith(key, StringComparison.InvariantCultureIgnoreCase));
                    if (!string.IsNullOrEmpty(singleParam))
                    {
                        // The value is the text between the first and second '=', so for "&PARAM
                        // Speed = 100" and key "speed" the entry is "speed" -> "100".
                        string singleParamValue = singleParam.Split('=')[1].Trim();
                        dict.Add(key, singleParamValue);
                    }
                }
            }
            return dict;
        }
        /// <summary>
        /// Add or change &PARAM Attributes in Krl content
        /// </summary>
        /// <param name="krlContent">krl content to modify</param>
        /// <param name="attributes">attributes to add or change key:name value:value</param>
        /// <returns></returns>
        public static string AddOrChangeParamAttributes(string krlContent, params KeyValuePair<string, string>[] attributes)
        {
            // Empty content gives null rather than the unchanged text.
            if (string.IsNullOrEmpty(krlContent))
            {
                return null;
            }
            var lines = krlContent.SplitLines().ToList();
            // N counts every "&" line in the content, and RemoveRange then drops the first N
            // lines, which assumes all "&" lines form one block at the very top.
            var linesComments = lines.Where(l => l.Trim().StartsWith("&")).ToList();
            lines.RemoveRange(0, linesComments.Count);
            foreach (var att in attributes)
            {
                // Only the &PARAM line whose key equals this key is dropped. The new
                // "&PARAM key = value" line is then added at the end of the header.
                linesComments.RemoveAll(a => a.Trim().StartsWith("&PARAM", StringComparison.InvariantCultureIgnoreCase)
                    && a.Trim().Substring("&PARAM".Length).Split('=')[0].Trim().Equals(att.Key, StringComparison.InvariantCultureIgnoreCase));
                linesComments.Add("&PARAM " + att.Key + " = " + att.Value);
            }
            // The edited header goes back in front of the body, so any added or changed attributes
            // end up as the last header lines.
            lines.InsertRange(0, linesComments);
            // AggregateLines trims the whole result, so leading and trailing blank lines are lost
            // and line ends become Environment.NewLine.
            var newKrlContent = lines.AggregateLines();
            return newKrlContent;
        }

        public static string AddOrChangeParamAttributes(string krlContent, IDictionary<string, string> attributes)
        {
            // Pairs are applied in the dictionary's enumeration order; with duplicate keys in the
            // array form the last value would win, which a dictionary cannot hold.
            return AddOrChangeParamAttributes(krlContent, attributes.ToArray());
        }

        /// <summary>
        /// remove param attributes from krl content
        /// </summary>
        /// <param name="krlContent"></param>
        /// <param name="attributeKeys"></param>
        /// <returns></returns>
        public static string RemoveParamAttributes(string krlContent, params string[] attributeKeys)
        {
            // Empty content gives null, as in AddOrChangeParamAttributes.
            if (string.IsNullOrEmpty(krlContent))
            {
                return null;
            }
            var lines = krlContent.SplitLines().ToList();
            // The same top-block assumption as in AddOrChangeParamAttributes applies: as many
            // lines as there are "&" lines are cut from the start.
            var linesComments = lines.Where(l => l.Trim().StartsWith("&")).ToList();
            lines.RemoveRange(0, linesComments.Count);
            foreach (var att in attributeKeys)
            {
                // Both tests are case-sensitive substring tests, so key "Speed" also removes
                // "&PARAM SpeedMax = 1" and any &PARAM line whose value contains "Speed", while
                // "&param" lines are never removed.
                linesComments.RemoveAll(a => a.Contains("&PARAM") && a.Contains(att));
            }
            lines.InsertRange(0, linesComments);
            var newKrlContent = lines.AggregateLines();
            return newKrlContent;
        }

        /// <summary>
        /// Split en line with '\n'
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static IEnumerable<string> SplitLines(this string text)
        {
            // Splitting on '\n' and trimming '\r' handles both "\r\n" and "\n" endings; a trailing
            // newline yields a final empty string and empty text yields one empty line.
            return Array.ConvertAll(text.Split(new[] { '\n' }, StringSplitOptions.None), l => l.Trim('\r'));
        }

        /// <summary>
        /// aggregate lines, line end by new line
        /// </summary>
        /// <param name="lines"></param>
        /// <returns></returns>
        public static string AggregateLines(this IEnumerable<string> lines)
        {
            // Every line gets a newline appended and the total is then trimmed, which also strips
            // the first line's indentation and the final newline; the generators add one back.
            var cpyContent = lines.Aggregate("", (cum, line) => cum + line + Environment.NewLine);
            return cpyContent.Trim();
        }

        #endregion

        #region resources files
        /// <summary>
        /// A WopUserCycleEquation.sub in the production's SourceFolder wins; without a production
        /// or that file, the embedded resource copy is returned.
        /// </summary>
        public static string GetWopUserCycleEquationKrl(Production prod = null)
        {
            // try to get the Wop User user krl  from production folder
            if (prod != null)
            {
                var filepath = Path.Combine(prod.SourceFolder, "WopUserCycleEquation.sub");
                if (File.Exists(filepath))
                {
                    return File.ReadAllText(filepath);
                }
            }

            // get the krl from the resources as fall back
            return ResourcesUtils.GetFileText(typeof(KrlHelpers), "BelneVel.WopCore.Common.Production.Resources.WopUserCycleEquation.sub");
        }

        /// <summary>
        /// Same lookup order as GetWopUserCycleEquationKrl, for WopUserWorkPath.src.
        /// </summary>
        public static string GetWopUserWorkPathKrl(Production prod = null)
        {
            // try to get the Wop User user workpath krl from production folder
            if (prod != null)
            {
                var filepath = Path.Combine(prod.SourceFolder, "WopUserWorkPath.src");
                if (File.Exists(filepath))
                {
                    return File.ReadAllText(filepath);
                }
            }

            // get the rkl from the resources as fall back
            return ResourcesUtils.GetFileText(typeof(KrlHelpers), "BelneVel.WopCore.Common.Production.Resources.WopUserWorkPath.src");
        }

        #endregion

        #region WopUserParams.dat
        /// <summary>
        /// Lookup order is the production source folder, then the template under the data folder,
        /// and "" when neither file exists.
        /// </summary>
        public static string GetWopUserParamsKrl(DataProduction dataBase, Production prod = null)
        {
            // try to get the Wop User parameter krl from production folder
            if (prod != null)
            {
                var filepath = Path.Combine(prod.SourceFolder, "WopUserParams.dat");
                if (File.Exists(filepath))
                {
                    return File.ReadAllText(filepath);
                }
            }

            var wpFilePath = Path.Combine(dataBase.DataFolder, "WopUserParamsTemplate\\WopUserParams.dat");
            if (File.Exists(wpFilePath))
            {
                return File.ReadAllText(wpFilePath);
            }
            return "";
        }

        public static string AddOrChangeCodePLCWopUserParamsKrl(string krlContent, int newCodePlc)
        {
            var lines = krlContent.SplitLines().ToArray();
            return AddOrChangeCodePLCWopUserParamsKrl(lines, newCodePlc);
        }

        /// <summary>
        /// Rewrites the existing X_CodePlc declaration in place or, when there is none, inserts a
        /// new one directly after the DEFDAT line.
        /// </summary>
        public static string AddOrChangeCodePLCWopUserParamsKrl(string[] krlLines, int newCodePlc)
        {
            var lines = krlLines.ToList();
            // More than one matching line makes SingleOrDefault throw InvalidOperationException.
            var codePlcLine = lines.SingleOrDefault(line => RegexCodePlcDecl.IsMatch(line));
            if (!string.IsNullOrEmpty(codePlcLine))
            {
                int codePlcLineIndex = lines.IndexOf(codePlcLine);
                // The comment group is re-prefixed with ";" and dropped when empty; "INT X_CodePlc
                // = 3 ; cell A" with 7 becomes "GLOBAL INT X_CodePlc=7 ; cell A", losing the
                // original indentation and prefix.
                var comment = ";" + RegexCodePlcDecl.Match(codePlcLine).Groups["comment"].Value;
                if (comment.Trim().Equals(";"))
                {
                    comment = "";
                }
                lines[codePlcLineIndex] = string.Format("GLOBAL INT {0}={1} {2}", "X_CodePlc", newCodePlc, comment);
            }
            else
            {
                // add X_CodePlc global declaration
                int afterDefdatIndex = (lines.FindIndex(line => line.TrimStart().StartsWith("DEFDAT", StringComparison.InvariantCultureIgnoreCase))) + 1;
                // FindIndex returns -1 when no line starts with DEFDAT, so the index becomes 0 and
                // the declaration is put at the very top.
                lines.Insert(afterDefdatIndex, string.Format("GLOBAL INT {0}={1}", "X_CodePlc", newCodePlc));
            }
            var newKrlContent = lines.AggregateLines();
            return newKrlContent.Trim();
        }


        public static bool GetCodePLCWopUserParamsKrl(string krlContent, out int codePlc)
        {
            var lines = krlContent.SplitLines().ToArray();
            return GetCodePLCWopUserParamsKrl(lines, out codePlc);
        }

        /// <summary>
        /// True only when exactly one declaration line exists and its value fits an int; a value
        /// such as "99999999999" fails TryParse and gives false with 0.
        /// </summary>
        public static bool GetCodePLCWopUserParamsKrl(string[] krlLines, out int codePlc)
        {
            var lines = krlLines.ToList();
            // As in the add/change overload, two declaration lines make SingleOrDefault throw
            // instead of returning false.
            var codePlcLine = lines.SingleOrDefault(line => RegexCodePlcDecl.IsMatch(line));
            if (!string.IsNullOrEmpty(codePlcLine))
            {
                if (int.TryParse(RegexCodePlcDecl.Match(codePlcLine).Groups["plcValue"].Value, out codePlc))
                {
                    return true;
                }
            }
            codePlc = 0;
            return false;
        }


        #endregion

        #region WopUserCycleEquation.sub
        /// <summary>
        /// generate the WopUserCycleEquation.sub with the content of production
        /// </summary>
        /// <param name="prod"></param>
        public static string GenerateWopUserCycleEquationKrl(Production prod)
        {
            // The template comes from the production folder or the resource fallback, then its
            // assignment block is replaced.
            var krlContent = GetWopUserCycleEquationKrl(prod);
            return GenerateWopUserCycleEquationKrl(prod, krlContent.SplitLines());
        }

        public static string GenerateWopUserCycleEquationKrl(Production prod, IEnumerable<string> krlContent)
        {
            // The Production supplies the ready-made assignment lines that are spliced in.
            return GenerateWopUserCycleEquationKrl(prod.UserCyclesToKrl(), krlContent);
        }

        internal static string GenerateWopUserCycleEquationKrl(string[] krlUserCycles, IEnumerable<string> krlContent)
        {
            // for the moment only insert the user cycle in the file
            var lines = krlContent.ToList();
            // This query is lazy over lines, so every index has to be read out before lines is
            // modified, which both branches below do.
            var lineWithNumLines = lines.Select((line, num) => new { Ligne = line.Trim(), Index = num });
            var listOfUserAssign = lineWithNumLines.Where(lineWithNumline => lineWithNumline.Ligne.StartsWith("X_UserCycle_WOP", StringComparison.InvariantCultureIgnoreCase));

            int startKrlIndex = 2;
            int endKrlIndex = 0;
            var listUserCycles = krlUserCycles.ToList();

            if (listOfUserAssign != null && listOfUserAssign.Count() > 0)
            {
                // The whole span from the first to the last X_UserCycle_WOP line is replaced,
                // including any comment or other lines lying between them.
                startKrlIndex = listOfUserAssign.Min(lineWithNumline => lineWithNumline.Index);
                endKrlIndex = listOfUserAssign.Max(lineWithNumline => lineWithNumline.Index);
                // One blank line right after the last assignment is removed together with the
                // block.
                if (string.IsNullOrEmpty(lines[endKrlIndex + 1].Trim()))
                {
                    endKrlIndex++;
                }
                lines.RemoveRange(startKrlIndex, (endKrlIndex - startKrlIndex) + 1);
                lines.InsertRange(startKrlIndex, listUserCycles);
            }
            else
            {
                // Without existing assignments, everything between the DEF line and the last line
                // starting with "END" is cleared; for ["DEF X()", ";c", "END"] and cycles [a, b]
                // the result is DEF X(), "", a, b, "", END.
                startKrlIndex = lineWithNumLines.SingleOrDefault(lineWithNumline => lineWithNumline.Ligne.StartsWith("DEF", StringComparison.InvariantCultureIgnoreCase)).Index + 1;
                endKrlIndex = lineWithNumLines.LastOrDefault(lineWithNumline => lineWithNumline.Ligne.StartsWith("END", StringComparison.InvariantCultureIgnoreCase)).Index - 1;
                lines.RemoveRange(startKrlIndex, (endKrlIndex - startKrlIndex) + 1);
                // cumulate cycle
                listUserCycles.Insert(0, "");
                listUserCycles.Add("");
                lines.InsertRange(startKrlIndex, listUserCycles);
            }
            
            // A newline is appended because AggregateLines trims away the last one.
            var userWorkpathKrlContent = lines.AggregateLines() + Environment.NewLine;

            return userWorkpathKrlContent;
        }

        #endregion

        #region WopUserWorkPath

        public static string GenerateWopUserWorkPathKrl(Production prod)
        {
            // Template lookup as in GetWopUserWorkPathKrl, then its SWITCH body is replaced.
            var krlContent = GetWopUserWorkPathKrl(prod);
            return GenerateWopUserWorkPathKrl(prod, krlContent.SplitLines());
        }

        public static string GenerateWopUserWorkPathKrl(Production prod, IEnumerable<string> krlContent)
        {
            // The Production supplies the CASE/call lines that go into the SWITCH body.
            return GenerateWopUserWorkPathKrl(prod.CallsToKrl(), krlContent);
        }

        internal static string GenerateWopUserWorkPathKrl(string[] krlCalls, IEnumerable<string> krlContent)
        {
            // for the moment, insert the user call in the file
            var lines = krlContent.ToList();
            var numberedLines = lines.Select((Line, num) => new { Ligne = Line.Trim(), Index = num });
            // Only the first SWITCH, DEFAULT and ENDSWITCH lines count; "ENDSWITCH" does not start
            // with "SWITCH", so the two searches never pick the same line.
            var switchEntry = numberedLines.FirstOrDefault(ano => ano.Ligne.StartsWith("SWITCH", StringComparison.InvariantCultureIgnoreCase));
            var defaultEntry = numberedLines.FirstOrDefault(ano => ano.Ligne.StartsWith("DEFAULT", StringComparison.InvariantCultureIgnoreCase));
            var endSwitchEntry = numberedLines.FirstOrDefault(ano => ano.Ligne.StartsWith("ENDSWITCH", StringComparison.InvariantCultureIgnoreCase));

            string newKrlUserWorkPath;
            if (switchEntry != null && (defaultEntry != null || endSwitchEntry!=null))
            {
                var switchLine = switchEntry.Index;
                // The replaced region ends before DEFAULT when there is one, so the DEFAULT branch
                // and everything after it are kept; otherwise it ends before ENDSWITCH.
                var endAsignation = defaultEntry == null ? endSwitchEntry.Index : defaultEntry.Index;
                var startKrlIndex = switchLine + 1;
                var endKrlIndex = endAsignation - 1;
                var contents = krlCalls;
                var count = endKrlIndex - startKrlIndex + 1;
                if (count > 0)
                {
                    lines.RemoveRange(startKrlIndex, count);
                }
                lines.InsertRange(startKrlIndex, contents);
            }
            else
            {
                // not a valid WopUserWorkPath.src
            }

            // When no SWITCH block is found the template is returned unchanged apart from the
            // AggregateLines normalisation and a final newline.
            newKrlUserWorkPath = lines.AggregateLines() + Environment.NewLine;

            return newKrlUserWorkPath;
        }
        #endregion

        #region Parsing and rebuild call functions
        internal static IEnumerable<StrUserCycleWop> ParseUserCycleEquationKrl(string krlContent, IList<ProductionParseError> errors)
        {
            if (!string.IsNullOrEmpty(krlContent))
            {
                // num is the 0-based index in the original text and is what error entries report.
                var numberedLines = krlContent.SplitLines().Select((line, num) => new { line = line.Trim(), num = num });
                var filterComment = numberedLines.Where(lineNum => !lineNum.line.StartsWith(";", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(lineNum.line));
                // Splitting with a count of 2 cuts off everything after the first ';' as a
                // trailing comment.
                var removeEndComment = filterComment.Select(lineNum => new { line = lineNum.line.Split(new[] { ';' }, 2)[0], num = lineNum.num });
                var assignmentLines = removeEndComment.Where(lineNum => lineNum.line.StartsWith("X_UserCycle_WOP", StringComparison.InvariantCultureIgnoreCase));
                if (!assignmentLines.Any())
                {
                    return new StrUserCycleWop[] { };
                }

                // A count of 3 keeps later '.' and '=' in the expression:
                // "X_UserCycle_WOP[2].GlobalEquation = X_UserCycle_WOP[2].Equation1" gives
                // variable, element "GlobalEquation", and the full right-hand side.
                var splitedAssigLines = assignmentLines.Select(AssignmentLine => new { NumLine = AssignmentLine.num, Parts = AssignmentLine.line.Split(new[] { '.', '=' }, 3).Select(part => part.Trim()).ToArray() });
                var lineEquationParts = splitedAssigLines.Select(part => new
                {
                    NumLine = part.NumLine,
                    Variable = part.Parts[0],
                    StrucElem = part.Parts[1],
                    Expression = part.Parts[2]
                });

                // look for duplicated assigned
                var lineEquationPartsgroupBy = lineEquationParts.GroupBy(LineEquationParts => LineEquationParts.Variable + LineEquationParts.StrucElem, StringComparer.InvariantCultureIgnoreCase);
                // Groups are keyed case-insensitively by variable plus element, such as
                // "X_UserCycle_WOP[1]Equation1", and every line of a group with two or more
                // assignments gets its own "Multi Assignments" error.
                foreach (var duplicateAssignGroup in lineEquationPartsgroupBy)
                {
                    if (duplicateAssignGroup.Count() > 1)
                    {
                        duplicateAssignGroup.ToList().ForEach(item => errors.Add(new ProductionParseError { Type = "Multi Assignments", Target = "WopUserCycleEquation", LineNum = item.NumLine, Text = duplicateAssignGroup.Key }));
                    }
                }

                // GroupBy keeps source order inside a group, so the last assignment of each
                // element is the one used.
                var assignByCalls = lineEquationPartsgroupBy.Select(GpEquationParts => GpEquationParts.Last());

                List<StrUserCycleWop> arrWopUserCycles = new List<StrUserCycleWop>();
                int index = 0;
                // One StrUserCycleWop is built per variable, and Index is its position by first
                // appearance, not the bracket number: if [3] is assigned before [1], [3] gets
                // Index 0.
                var groupByCalls = assignByCalls.GroupBy(Parts => Parts.Variable, StringComparer.InvariantCultureIgnoreCase);
                if (groupByCalls != null)
                {
                    foreach (var assignmentsByCall in groupByCalls)
                    {
                        // search call contract usage
                        int callIndex = -1;
                        Match decl = Regex_EquationVariable.Match(assignmentsByCall.Key);
                        if (decl.Success)
                        {
                            // callIndex stays -1 when the bracket number cannot be read, which
                            // makes every global-equation reference report a bad index.
                            if (int.TryParse(decl.Groups["callIndex"].Value, out int call))
                            {
                                callIndex = call;
                            }
                        }
                        // Keys are unique because duplicates were reduced to their last assignment
                        // above; lookups ignore case, so "CycleCode" and "cyclecode" are the same.
                        var contractValues = assignmentsByCall.ToDictionary(elems => elems.StrucElem, expr => expr.Expression, StringComparer.InvariantCultureIgnoreCase);
                        // Elements other than the six looked up are ignored, missing ones give 0
                        // or null, and a CycleCode that is not an integer makes int.Parse throw
                        // FormatException.
                        arrWopUserCycles.Add(new StrUserCycleWop
                        {
                            Index = index,
                            CodeCycle = contractValues.ContainsKey("cyclecode") ? int.Parse(contractValues["cyclecode"]) : 0,
                            Equation1 = contractValues.ContainsKey("equation1") ? contractValues["equation1"] : null,
                            Equation2 = contractValues.ContainsKey("equation2") ? contractValues["equation2"] : null,
                            Equation3 = contractValues.ContainsKey("equation3") ? contractValues["equation3"] : null,
                            GlobalEquation = ParseGlobalEquation(contractValues.ContainsKey("globalequation") ? contractValues["globalequation"] : null, callIndex, errors),
                            PathName = contractValues.ContainsKey("pathname[]") ? contractValues["pathname[]"] : null,
                        });
                        index++;
                    }
                    return arrWopUserCycles;
                }
            }
            // Empty content, like a file without assignments, yields an empty array.
            return new StrUserCycleWop[] { };
        }

        /// <summary>
        /// Replaces each X_UserCycle_WOP[n].EquationK reference in the global equation by "ConditionK", and records an error when n is not callNum.
        /// </summary>
        /// <param name="expressionKrl"></param>
        /// <param name="callNum"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        private static string ParseGlobalEquation(string expressionKrl, int callNum, IList<ProductionParseError> errors)
        {
            // A missing global equation stays null rather than becoming an empty string.
            if (string.IsNullOrEmpty(expressionKrl))
                return null;
            var parsed = expressionKrl;
            var regEquation = Regex_GlobalEquationExpression.Match(parsed);
            // Each pass searches again from the start; the loop ends because "ConditionK" no
            // longer matches. "X_UserCycle_WOP[2].Equation1 AND X_UserCycle_WOP[2].Equation3" with
            // callNum 2 becomes "Condition1 AND Condition3".
            while (regEquation.Success)
            {
                int.TryParse(regEquation.Groups["Eqnum"].Value, out int equNum);
                // A bracket number too large for int leaves callIndex at 0, which is then compared
                // with callNum like any other value.
                int.TryParse(regEquation.Groups["callIndex"].Value, out int callIndex);
                // This is the four-argument Replace extension at the end of the class, which swaps
                // only the matched span.
                parsed = parsed.Replace(string.Format("{0}{1}", "Condition", equNum), regEquation.Index, regEquation.Length);
                if (callIndex != callNum)
                {
                    // LineNum holds the call index, not a line number, for this error type.
                    errors.Add(new ProductionParseError { Type = "GlobalEquation", Target = "WopUserCycleEquation", LineNum = callNum, Text = "Equation bad index used" });
                }
                regEquation = Regex_GlobalEquationExpression.Match(parsed);
            }
            return parsed;
        }


        /// <summary>
        /// parse the user calls from the workpath krl
        /// </summary>
        /// <param name="krlContent"></param>
        /// <param name="errors"></param>
        /// <returns></returns>
        internal static IEnumerable<CallModuleStatement> ParseUserWorkPathKrl(string krlContent, IList<ProductionParseError> errors)
        {
            // Collects one CallStatement per accepted CASE before they are reduced to module calls
            // at the end.
            var caseStatements = new List<CallStatement>();

            if (!string.IsNullOrEmpty(krlContent))
            {
                var numberedLines = krlContent.SplitLines().Select((line, num) => new { line = line.Trim(), num = num });
                var filterComment = numberedLines.Where(lineNum => !lineNum.line.StartsWith(";", StringComparison.InvariantCultureIgnoreCase) && !string.IsNullOrEmpty(lineNum.line)).ToArray();
                // Lines left empty after cutting a trailing comment are dropped as well, so
                // removeEndComment holds only code with its original line number.
                var removeEndComment = filterComment.Select(lineNum => new { line = lineNum.line.Split(new[] { ';' }, 2)[0], num = lineNum.num }).Where(lineNum => !string.IsNullOrEmpty(lineNum.line)).ToArray();
                // Index is the position inside removeEndComment, so the SWITCH and ENDSWITCH
                // indexes below address that array, not file lines.
                var numberedLine = removeEndComment.Select((lineNum, index) => new { LineNum = lineNum, Index = index });
                var startswitchLines = numberedLine.Where(indexerLine => indexerLine.LineNum.line.StartsWith("SWITCH", StringComparison.InvariantCultureIgnoreCase));
                var endswitchLines = numberedLine.Where(indexerLine => indexerLine.LineNum.line.StartsWith("ENDSWITCH", StringComparison.InvariantCultureIgnoreCase));
                if (startswitchLines.Any() && endswitchLines.Any())
                {
                    var switchLineNum = startswitchLines.First().Index;
                    var endSwitchLineNum = endswitchLines.First().Index;

                    // parse all case with corresponding call and expr
                    var lc = switchLineNum + 1;
                    // Scanning stops at DEFAULT, so calls under the default branch are never read.
                    while (lc < endSwitchLineNum && !removeEndComment[lc].line.StartsWith("DEFAULT", StringComparison.InvariantCultureIgnoreCase))
                    {
                        var currentLine = removeEndComment[lc].line.Trim();
                        if (currentLine.StartsWith("CASE", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // "CASE 5" gives 5. A CASE whose label is not a single integer, or is
                            // negative (the "CASE -1" written for no calls), is skipped along with
                            // its body.
                            var val = currentLine.ToUpperInvariant().Replace("CASE", "").Trim();
                            int caseValue = -1;
                            if (int.TryParse(val, out caseValue) && caseValue >= 0)
                            {
                                var numLine = removeEndComment[lc].num;
                                var moduleCallsCurCase = new List<CallModuleStatement>();
                                lc++;
                                // The inner loop stops at the next CASE, DEFAULT or ENDSWITCH; the
                                // ENDSWITCH found above ensures one of these is reached.
                                while (!removeEndComment[lc].line.StartsWith("CASE", StringComparison.InvariantCultureIgnoreCase)
                                    && !removeEndComment[lc].line.StartsWith("DEFAULT", StringComparison.InvariantCultureIgnoreCase)
                                    && !removeEndComment[lc].line.StartsWith("ENDSWITCH", StringComparison.InvariantCultureIgnoreCase)
                                    )
                                {
                                    //get module call
                                    var caller = removeEndComment[lc].line.Split('(');
                                    // Only a line with exactly one '(' counts as a call:
                                    // "MyMod(1,2)" gives module "MyMod" and parameters "1,2",
                                    // while a line without '(' or with nested parentheses is
                                    // skipped.
                                    if (caller != null && caller.Length == 2)
                                    {
                                        var callName = caller[0].Trim();
                                        // TrimEnd removes every trailing ')', not just one.
                                        var modParam = caller[1].Trim().TrimEnd(')').Trim();
                                        moduleCallsCurCase.Add(new CallModuleStatement { NumLine = removeEndComment[lc].num, CodeCycle = caseValue, ModuleCalled = callName, ModuleParameters = modParam });
                                    }
                                    lc++;
                                }
                                var callStat = new CallStatement { NumLine = numLine, CodeCycle = caseValue, Modules = moduleCallsCurCase.ToArray() };
                                caseStatements.Add(callStat);
                                // lc already points at the next CASE, DEFAULT or ENDSWITCH, so the
                                // outer loop resumes there without incrementing.
                                continue;
                            }
                        }
                        if (removeEndComment[lc].line.StartsWith("DEFAULT", StringComparison.InvariantCultureIgnoreCase) || removeEndComment[lc].line.StartsWith("ENDSWITCH", StringComparison.InvariantCultureIgnoreCase))
                        {
                            break;
                        }
                        // Reached for lines outside any accepted CASE body, including skipped CASE
                        // lines, whose bodies are then stepped over line by line.
                        lc++;
                    }

                    // Each CASE yields exactly one entry: only its first call is kept, and a CASE
                    // without a call gives an entry with empty module and parameters carrying the
                    // CASE line number.
                    var moduleCalls = new List<CallModuleStatement>();
                    foreach (var caseStatement in caseStatements)
                    {
                        if (caseStatement.Modules.Length > 0)
                        {
                            moduleCalls.Add(caseStatement.Modules.First());
                        }
                        else
                        {
                            moduleCalls.Add(new CallModuleStatement { NumLine = caseStatement.NumLine, CodeCycle = caseStatement.CodeCycle, ModuleCalled = "", ModuleParameters = "" });
                        }
                    }

                    return moduleCalls;

                }
            }
            return new CallModuleStatement[] { };
        }
        #endregion

        #region rename modules

        /// <summary>
        /// Rename the module in the DEF section.
        /// </summary>
        /// <param name="srcContent"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string RenameModuleSrc(string srcContent, string name)
        {
            // Only the first DEF line is changed and only the name span is replaced, so "DEF
            // Old_Mod( )" with "NewMod" becomes "DEF NewMod( )"; without a match the text is
            // returned unchanged.
            var match = RegexDefDecl.Match(srcContent);
            if (match.Success)
            {
                var groupName = match.Groups["Name"];
                string newsrc = srcContent.Substring(0, groupName.Index) + name + srcContent.Substring(groupName.Index + groupName.Length);
                srcContent = newsrc;
            }

            return srcContent;
        }

        /// <summary>
        /// Rename the module in the DEFDAT section.
        /// </summary>
        /// <param name="datContent"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static string RenameModuleDat(string datContent, string name)
        {
            // Only the first DEFDAT name is replaced and any following text such as " PUBLIC"
            // stays, for example "DEFDAT Old PUBLIC" becomes "DEFDAT New PUBLIC".
            var match = RegexDefDatDecl.Match(datContent);
            if (match.Success)
            {
                var groupName = match.Groups["Name"];
                string newDat = datContent.Substring(0, groupName.Index) + name + datContent.Substring(groupName.Index + groupName.Length);
                datContent = newDat;
            }

            return datContent;
        }

        #endregion

        /// <summary>
        /// save product id 
        /// </summary>
        /// <param name="production"></param>
        /// <param name="rootFolder"></param>
        public static void SaveProductId(Production production, string rootFolder)
        {
            // The target folder must already exist; File.WriteAllText does not create it and
            // throws DirectoryNotFoundException.
            var idFilepath = Path.Combine(rootFolder, "R1\\TP\\WOPCore\\User\\Production", "ProductID.txt");
            var sbId = new StringBuilder();
            sbId.AppendLine(";Do not modify");
            // ReadProductId returns the text after "ID=", trimmed, so this round-trips the
            // production name apart from surrounding whitespace.
            sbId.AppendLine("ID=" + production.Name);
            File.WriteAllText(idFilepath, sbId.ToString());
        }

        /// <summary>
        /// Every exception is swallowed and reported like a missing file: false with a null id.
        /// </summary>
        public static bool ReadProductId(string rootFolder, out string productId)
        {
            try
            {
                var idFilepath = Path.Combine(rootFolder, "R1\\TP\\WOPCore\\User\\Production", "ProductID.txt");
                if (File.Exists(idFilepath))
                {
                    var prodinfoLines = File.ReadAllLines(idFilepath);
                    foreach (var line in prodinfoLines)
                    {
                        var trimmedLine = line.Trim();

                        // The ";Do not modify" line is passed over because it does not start with
                        // "ID="; the first ID line wins, in any letter case.
                        if (trimmedLine.StartsWith("ID=", StringComparison.InvariantCultureIgnoreCase))
                        {
                            productId = trimmedLine.Substring("ID=".Length).Trim();
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

            productId = null;
            return false;
        }
        #region string helper

        /// <summary>
        /// Replaces part of a string at a given starting point.
        /// The part may be any length.
        /// Text is not deleted.
        /// </summary>
        /// <param name="initial">Initial string</param>
        /// <param name="newValue">Text to replace into initial string</param>
        /// <param name="start">Starting character position</param>
        /// <param name="length">Length of characters to replace</param>
        /// <returns></returns>
        public static string Replace(this string initial, string newValue, int start, int length)
        {
            // The text before start and after start+length is kept, so "abcdef".Replace("XY", 1,
            // 3) gives "aXYef"; a start or length past the end makes Substring throw
            // ArgumentOutOfRangeException.
            var before = initial.Substring(0, start);
            var after = initial.Substring(start + length);
            return before + newValue + after;
        }
        #endregion
    }
}
